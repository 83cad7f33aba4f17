#!/usr/bin/env bash
# Builds everything, starts the stand-ins the tests use (MariaDB, the bench with its COM-port pty
# pairs) and runs the tests under Mono and a virtual display. The program takes its work folder
# from the running exe's folder, so the xunit console runner is started from the tests' output
# folder (the build copies it there).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ZendaVex.sln -v q -nologo
bash stubs/mysql/start.sh
bash stubs/printer/setup.sh
bash stubs/Bench/start.sh
cd tests/ZendaVex.Tests/bin/Debug/net48
LD_PRELOAD="$OLDPWD/stubs/serial/libptyioctl.so" \
    xvfb-run -a -s "-screen 0 1280x1024x24" mono xunit.console.exe ZendaVex.Tests.dll -noappdomain "$@"
