#!/bin/bash
# Starts PingUtility with its stand-ins: the XTend radio modem on /dev/ttyUSB0 (radios 3EB3 and
# 3EB4, Norvizo instruments 5 and 7 answer) and the GPS receiver on /dev/ttyUSB1. Without a
# display it runs under Xvfb. The radio and GPS ports are saved in PingUtility.ini on the first
# start, as a user would choose them.
set -e
cd "$(dirname "$0")"
source ./setup.sh
dotnet build PondAeration.slnx -nologo -v q
mono stubs/xtend/bin/Debug/net48/XtendStandIn.exe /dev/ttyUSB0 --radio 3EB3,3EB4 --norvizo 5,7 &
XTEND=$!
mono stubs/gps/bin/Debug/net48/GpsStandIn.exe /dev/ttyUSB1 30.6954 -88.0399 7 &
GPS=$!
trap 'kill $XTEND $GPS 2>/dev/null' EXIT
sleep 2
INI='/usr/share/PingUtility\\PingUtility.ini'
[ -e "$INI" ] || printf 'XtendPort=/dev/ttyUSB0\r\nGpsPort=/dev/ttyUSB1\r\n' > "$INI"
if [ -n "$DISPLAY" ]; then
    env $PING_ENV mono PingUtility/src/bin/Debug/net48/PingUtility.exe
else
    env $PING_ENV xvfb-run -a -s "-screen 0 1024x768x24" mono PingUtility/src/bin/Debug/net48/PingUtility.exe
fi
