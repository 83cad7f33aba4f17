#!/usr/bin/env bash
# Installs what the program, its stand-ins and its tests need (Debian, as root). Safe to run again.
set -euo pipefail
PACKAGES="mono-devel xvfb xauth libgdiplus libsqlite3-0 mariadb-server mariadb-client socat gcc cups printer-driver-cups-pdf xdotool imagemagick"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi
command -v dotnet >/dev/null || { echo "the .NET SDK (dotnet) is needed on PATH" >&2; exit 1; }
echo "setup: done"
