#!/usr/bin/env bash
# Stand-in for the capture app's server: maps the dev host devserver.example (Constants.Remotes) and the
# updater's host esp.dravario.com to this machine and serves https://devserver.example/mobile/... and
# https://esp.dravario.com/ESPCapture.apk (STATE_DIR/ESPCapture.apk) on port 443 (run as root).
# Usage: stubs/CaptureServer/start.sh [STATE_DIR]   (default ~/.taldevan-capture-server)
set -euo pipefail
for HOST in devserver.example esp.dravario.com; do
    grep -Eq "^127\.0\.0\.1[[:space:]].*\b${HOST//./\\.}\b" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts
done
exec dotnet run --project "$(dirname "$0")" -- "${1:-$HOME/.taldevan-capture-server}" https://127.0.0.1:443
