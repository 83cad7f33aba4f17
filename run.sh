#!/usr/bin/env bash
# Builds the program and starts it from its output folder (under Xvfb when no display is set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/ZendaVex.csproj -c Release -v q -nologo
cd src/bin/Release/net48
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono ZendaVex.exe
else
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono ZendaVex.exe
fi
