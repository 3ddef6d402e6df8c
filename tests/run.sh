#!/bin/bash
# Builds the updater, then runs it under mono on updates that it lays out in a temp folder.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q >/dev/null || exit 1
T=$(mktemp -d) && trap 'rm -rf "$T"' EXIT
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
mkdir -p "$T/src/sub" && echo new > "$T/src/data.txt" && echo deep > "$T/src/sub/deep.txt"
printf '#!/bin/sh\necho "$*" > "$(dirname "$0")/started"\n' > "$T/src/App.exe" && chmod +x "$T/src/App.exe"
(cd "$T/src" && 7z a -bd "$T/u.7z" . >/dev/null)
cp /bin/sleep "$T/App"
# lay <case>: an update folder with the archive and the stand-in, an application folder with an older data.txt and App.exe
lay() { mkdir -p "$T/$1/upd" "$T/$1/app" && cp "$T/u.7z" stubs/GC7z.exe "$T/$1/upd/" && echo old > "$T/$1/app/data.txt" && cp "$T/src/App.exe" "$T/$1/app/"; }
run() { mono bin/Debug/net48/Updater.exe -f"$T/$1/upd" -x"$T/$1/app" -eApp.exe "${@:2}" >/dev/null; }
started() { for i in {1..10}; do [ -f "$T/$1/app/started" ] && return 0; sleep 0.3; done; return 1; }

lay up && run up
check update 'started up && [ -z "$(cat $T/up/app/started)" ] && grep -qx new $T/up/app/data.txt && [ -f $T/up/app/sub/deep.txt ]'

lay un && run un -u
check uninstall 'started un && grep -qx -- -u $T/un/app/started'

lay wt; "$T/App" 7 & s=$SECONDS; sleep 0.5; run wt
check waits '[ $((SECONDS - s)) -ge 5 ] && started wt && grep -qx new $T/wt/app/data.txt'

lay gu; "$T/App" 60 & p=$!; s=$SECONDS; sleep 0.5; run gu; t=$((SECONDS - s)); kill $p
check "gives up" '[ $t -ge 45 ] && [ $t -lt 50 ] && ! started gu && grep -qx old $T/gu/app/data.txt'

lay g1 && mono bin/Debug/net48/Updater.exe -f -x"$T/g1/app" -eApp.exe >/dev/null
lay g2 && mono bin/Debug/net48/Updater.exe -f"$T/g2/upd" -x"$T/g2/none" -eApp.exe >/dev/null
lay g3 && rm "$T/g3/upd/u.7z" && run g3
lay g4 && rm "$T/g4/upd/GC7z.exe" && run g4 2>/dev/null; r4=$?
check guards '[ $r4 -eq 0 ] && [ ! -e $T/g2/none ] && ! started g1 && ! started g3 && ! started g4 && ! grep -q new $T/g*/app/data.txt'

echo "$pass passed, $fail failed"
[ $fail -eq 0 ]
