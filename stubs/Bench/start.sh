#!/usr/bin/env bash
# Starts the bench stand-ins: the pty pairs for the COM ports (/dev/ttyUSB90 = SKS6,
# /dev/ttyUSB91 = device, direct), the ioctl shim for Mono's SerialPort, and the bench program
# (device on TCP 127.0.0.1:5001 and on the pty, SKS6 on the other pty). Extra arguments go to the
# bench program (see `mono Bench.exe --help`); a bench already running is restarted with them.
set -euo pipefail
args=("$@")
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
gcc -shared -fPIC -o "$root/stubs/serial/libptyioctl.so" "$root/stubs/serial/ptyioctl.c" -ldl
# A pair is still alive while both links resolve (a pty vanishes when its socat ends).
for pair in "/dev/ttyUSB90 /tmp/bench_sks6" "/dev/ttyUSB91 /tmp/bench_dev"; do
    set -- $pair
    if [ ! -e "$1" ] || [ ! -e "$2" ]; then
        rm -f "$1" "$2"
        setsid socat "pty,link=$1,raw,echo=0" "pty,link=$2,raw,echo=0" >/dev/null 2>&1 < /dev/null &
    fi
done
for i in $(seq 50); do [ -e /dev/ttyUSB90 ] && [ -e /dev/ttyUSB91 ] && break; sleep 0.1; done
dotnet build "$here/Bench.csproj" -v q -nologo >/dev/null
# Only the bench this script started (its id is kept in bench.pid) is ended for a restart.
pidfile="$here/bench.pid"
if [ -f "$pidfile" ]; then
    pid="$(cat "$pidfile")"
    kill "$pid" 2>/dev/null || true
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$pidfile"
fi
setsid mono "$here/bin/Debug/net48/Bench.exe" "${args[@]}" > /tmp/bench.log 2>&1 < /dev/null &
echo $! > "$pidfile"
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/5001) 2>/dev/null && break; sleep 0.1; done
