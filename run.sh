#!/usr/bin/env bash
# Builds the program, starts its stand-ins (MariaDB, the bench: device on TCP 127.0.0.1:5001 and
# on /dev/ttyUSB91, SKS6 calibrator on /dev/ttyUSB90; CUPS with a PDF printer; the ARSHIN
# converter in the output's ARSHIN folder) and starts the program from its output
# folder (under Xvfb when no display is set). Arguments go to the bench (`--help` lists them).
set -euo pipefail
cd "$(dirname "$0")"
root="$(pwd)"
dotnet build src/ZendaVex.csproj -c Release -v q -nologo
bash stubs/mysql/start.sh
bash stubs/Bench/start.sh "$@"
bash stubs/printer/setup.sh
dotnet build stubs/ArshinConverter/ArshinConverter.csproj -c Release -v q -nologo
mkdir -p src/bin/Release/net48/ARSHIN
cp stubs/ArshinConverter/bin/Release/net48/ARSHINFormatExporter.exe stubs/ArshinConverter/arshin_params.txt src/bin/Release/net48/ARSHIN/
cd src/bin/Release/net48
mkdir -p Settings/Exe
# Points the program at the stand-ins unless settings exist already.
if [ ! -f Settings/Exe/settings.txt ]; then
    cat > Settings/Exe/settings.txt <<'XML'
<?xml version="1.0" encoding="utf-8"?>
<Settings>
  <IPAddress>127.0.0.1</IPAddress>
  <IPPort>5001</IPPort>
  <CommPort>/dev/ttyUSB91</CommPort>
  <CommPortSks6>/dev/ttyUSB90</CommPortSks6>
</Settings>
XML
fi
# MySQL settings (read from Settings\mysqlsettings.txt; the program never writes it)
if [ ! -f Settings/mysqlsettings.txt ]; then
    cat > Settings/mysqlsettings.txt <<'XML'
<?xml version="1.0" encoding="utf-8"?>
<DBMYSQLSettings>
  <IpAddress>127.0.0.1</IpAddress>
  <IpPort>3306</IpPort>
  <Login>zendavex</Login>
  <Password>zendavex</Password>
</DBMYSQLSettings>
XML
fi
export MONO_IOMAP=all
export LD_PRELOAD="$root/stubs/serial/libptyioctl.so"
if [ -n "${DISPLAY:-}" ]; then
    exec mono ZendaVex.exe
else
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono ZendaVex.exe
fi
