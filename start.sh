#!/usr/bin/env bash
# Starts the tool on this machine: builds it, starts the stand-in diagnostic server, then runs it
# on Mono with stubs/ on PATH, on the display in $DISPLAY or, where there is none, under xvfb-run.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src" -c Release -v quiet -nologo
export PATH="$here/stubs:$PATH" MONO_IOMAP=all
# Where the event log stand-in (stubs/advapi32.c) finds <name>.evtx.
export EVENTLOG_DIR="${EVENTLOG_DIR:-/var/log/eventlog}"
# The default output folder is the desktop folder.
mkdir -p "$HOME/Desktop"
# The stand-in for the diagnostic server, at the port that App.config's URLs name.
python3 "$here/stubs/diagserver.py" 18080 1024 > /dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
exe="$here/src/bin/Release/net48/DocabLogCollector.exe"
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
