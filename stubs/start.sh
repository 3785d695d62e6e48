#!/bin/bash
# Starts MaPSetup under Mono with the stand-ins of stubs/: the download server on a free port
# serving the folder PACKAGES, sc and regsvr32 on PATH, the ODBC administrator at the path that
# the DB dialog starts, and an Xvfb that outlives the first instance when there is no display.
# Usage: stubs/start.sh PACKAGES [switches of MaPSetup]
# MAPSETUP_HOST names the download server in the URL (default 127.0.0.1; a proxy skips loopback).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
packages=$(cd "$1" && pwd)
shift
out="$root/src/bin/Debug/net48"
[ -f "$out/MaPSetup.exe" ] && [ -f "$root/stubs/ODBCAD32/bin/Debug/net48/ODBCAD32.exe" ] || dotnet build "$root/MaPSetup.slnx"

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 "$root/stubs/download-server/server.py" "$packages" "$port" &
server=$!
trap 'kill $server' EXIT

mkdir -p /SysWOW64
cp "$root/stubs/ODBCAD32/bin/Debug/net48/ODBCAD32.exe" /SysWOW64/ODBCAD32.EXE
export PATH="$root/stubs/path:$PATH" MONO_IOMAP=all MONO_PATH="$out"
export MAPSETUP_WEB_URL="http://${MAPSETUP_HOST:-127.0.0.1}:$port/download/" MAPSETUP_KS_IP=127.0.0.1
export windir="${windir:-/var/lib/mapsetup/windows}"
sc > /dev/null # Windows always has the services key that AsInstalace reads
if [ -z "$DISPLAY" ]; then
  [ -e /tmp/.X11-unix/X77 ] || Xvfb :77 -screen 0 1280x1024x24 -noreset &
  export DISPLAY=:77
  sleep 1
fi

mono "$out/MaPSetup.exe" "$@"
# The first instance ends once it has started the second one in %TEMP%/MaP.
while pgrep -f "MaP/MaPSetup.exe" > /dev/null; do sleep 1; done
