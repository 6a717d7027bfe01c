#!/usr/bin/env bash
# Starts the API stand-in (stubs/ExpenseApi) on a free loopback port and the device stand-in
# (stubs/Device) against it; the API stand-in stops when the device quits.
# Usage: stubs/start.sh [--data DIR]   (the device's storage; .device/ under the current folder by default)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
for project in ExpenseApi Device; do
  build=$(dotnet build "$root/stubs/$project" -v q -nologo 2>&1) || { echo "$build" >&2; exit 1; }
done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
api_log=$(mktemp)
dotnet "$root/stubs/ExpenseApi/bin/Debug/net10.0/ExpenseApi.dll" --urls "http://127.0.0.1:$port" >"$api_log" 2>&1 &
api=$!
trap 'kill $api 2>/dev/null; rm -f "$api_log"' EXIT
until grep -q "Now listening" "$api_log"; do
  kill -0 $api 2>/dev/null || { cat "$api_log" >&2; exit 1; }
  sleep 0.2
done
API_BASE_URL="http://127.0.0.1:$port/" dotnet "$root/stubs/Device/bin/Debug/net10.0/Microsoft.Maui.UnitTests.dll" "$@"
