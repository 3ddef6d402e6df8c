/*
 * Applies an update package and restarts the program. It reads its paths from the command line,
 * then waits up to about 45 seconds for every process named after the executable to exit. It
 * extracts the first .7z archive in the update folder over the executable folder, then launches
 * the executable again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.Principal;

namespace GrapeCity.Tools.Updater {
    internal class Program {
        static string folder = "";
        static string exeFolder = "";
        static string exeName = "";
        static bool uninstall = false;
        private const string MutexName = @"{E900B5D0-C2A5-4D33-A4D4-BB43DB85B30C}";
        
        static void Main(string[] args) {
            foreach (var item in args) {
                if (item.StartsWith("-f")) {
                    folder = item.Substring(2).Trim();
                }
                if (item.StartsWith("-x")) {
                    exeFolder = item.Substring(2).Trim();
                }
                if (item.StartsWith("-e")) {
                    exeName = item.Substring(2).Trim();
                }
                if (item.StartsWith("-u")) {
                    uninstall = true;
                }
            }

            if (String.IsNullOrEmpty(folder)
                || String.IsNullOrEmpty(exeFolder)
                || !Directory.Exists(folder)
                || !Directory.Exists(exeFolder)
                ) { return; }

            var procCount = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)).Count();
            // Tries run from 1 to 9, so there are at most nine 5-second sleeps before giving up.
            for (int tryCount = 1; procCount > 0 && tryCount != 10; tryCount++) {
                Thread.Sleep(5000);
                procCount = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)).Count();
            }

            if (procCount > 0) {
                // If the program is still running, the updater quits without touching any files.
                Environment.Exit(0);
            }

            string sevenZip = Path.Combine(folder, "GC7z.exe");
            string file = Directory.GetFiles(folder, "*.7z")?.FirstOrDefault();
            if (file == null)
                return;
            if (!File.Exists(sevenZip))
                return;
            var extract = new Process();
            extract.StartInfo = new ProcessStartInfo() {
                CreateNoWindow = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = sevenZip,
                Arguments = $"x \"{file}\" -o\"{exeFolder}\" -aoa"
            };
            extract.Start();
            // Extraction must finish before the relaunch so that the new files are in place.
            extract.WaitForExit();
            var exe = new Process() {
                StartInfo = new ProcessStartInfo() {
                    FileName = Path.Combine(exeFolder, exeName),
                    Arguments = uninstall ? "-u" : "",
                    Verb="runas"
                }
            };
            exe.Start();
        }

        static void CheckMutexAndReSpawn() {
        }
    }
}
