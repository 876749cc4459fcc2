#!/usr/bin/env bash
# Start script (stand-in for a Windows machine with the spacedesk driver installed): seeds the
# spacedesk stand-in with N clients (SPACEDESK_CLIENTS, 4 by default), starts the time server
# stand-in, registers the default browser stand-in and runs the program under Xvfb with one screen
# more than clients, the first primary. Standard input goes to the browser stand-in; arguments go to
# the program. State (registry, home, browser.log) is kept in SPACEWALL_STATE, /tmp/spacewall by
# default, so it lasts from one start to the next. The X display is :99, or SPACEWALL_DISPLAY.
set -e
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/../src/bin/Debug/net48/ChromiumConcept.exe"
clients=${SPACEDESK_CLIENTS:-4}
export SPACEWALL_STATE=${SPACEWALL_STATE:-/tmp/spacewall}
export MONO_REGISTRY_PATH="$SPACEWALL_STATE/registry" HOME="$SPACEWALL_STATE/home"
mkdir -p "$MONO_REGISTRY_PATH" "$HOME"
[ -f "$exe" ] || dotnet build "$here/../src" -v q >&2
csharp -s "$here/spacedesk.csx" "$clients"
cp "$here/browser.exe" "$SPACEWALL_STATE/browser.exe"
csharp -e "Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"HTTP\\shell\\open\\command\").SetValue(null, \"\\\"$SPACEWALL_STATE/browser.exe\\\" %1\");"
# The time server stand-in: any HTTP answer carries the Date header that the licence check reads.
python3 -m http.server --bind 127.0.0.1 8123 --directory "$SPACEWALL_STATE" >/dev/null 2>&1 &
trap 'kill $!' EXIT
screens=""
for n in $(seq 0 "$clients"); do screens="$screens -screen $n 800x600x24"; done
xvfb-run -n "${SPACEWALL_DISPLAY:-99}" -s "$screens +xinerama -ac" mono "$exe" "$@"
