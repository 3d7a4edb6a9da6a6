#!/usr/bin/env bash
# Stand-in for the capture app's server: maps the dev host devserver.example (Constants.Remotes) to
# this machine and serves https://devserver.example/mobile/... on port 443 (run as root).
# Usage: stubs/CaptureServer/start.sh [STATE_DIR]   (default ~/.taldevan-capture-server)
set -euo pipefail
HOST=devserver.example
grep -Eq "^127\.0\.0\.1[[:space:]].*\b${HOST//./\\.}\b" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts
exec dotnet run --project "$(dirname "$0")" -- "${1:-$HOME/.taldevan-capture-server}" https://127.0.0.1:443
