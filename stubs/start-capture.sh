#!/usr/bin/env bash
# Starts the capture app: its server stand-in in the background (stubs/CaptureServer/start.sh, as root:
# devserver.example and the updater's esp.dravario.com mapped to this machine, https on port 443), then
# the Android head on the device runner. Arguments go to the runner: --zebra starts it on a Zebra TC57.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/CaptureServer -nologo -v q && dotnet build TALDEVAN.Droid -nologo -v q && dotnet build stubs/AndroidDevice -nologo -v q
setsid stubs/CaptureServer/start.sh > /tmp/capture-server.log 2>&1 &
server=$!
trap 'kill -- -$server' EXIT
dotnet run --no-build --project stubs/AndroidDevice -- TALDEVAN.Droid/bin/Debug/net10.0/TALDEVAN.Droid.dll "$@"
