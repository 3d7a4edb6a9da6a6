#!/usr/bin/env bash
# Starts the bookings viewer: its server stand-in in the background, then the viewer on the device
# runner's Forms host, with the viewer's server setting (BOOKINGS_SERVER) pointed at the stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/BookingsServer -nologo -v q && dotnet build TALDEVAN/ESP.csproj -nologo -v q && dotnet build stubs/AndroidDevice -nologo -v q
dotnet stubs/BookingsServer/bin/Debug/net10.0/BookingsServer.dll http://127.0.0.1:5080 > /tmp/bookings-server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
BOOKINGS_SERVER=http://127.0.0.1:5080 dotnet run --no-build --project stubs/AndroidDevice -- TALDEVAN/bin/Debug/net10.0 --forms-app TALDEVAN.Views.BookingsApp,ESP
