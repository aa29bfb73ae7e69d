#!/usr/bin/env bash
# Starts the portal stand-in and the app's host (the text screen), pointed at it.
set -euo pipefail
cd "$(dirname "$0")"
export IXVOZA_PORTAL="${IXVOZA_PORTAL:-http://127.0.0.1:5080}"
dotnet build stubs/Host/Host.csproj -nologo -v q >/dev/null
dotnet build stubs/Portal/Portal.csproj -nologo -v q >/dev/null
log="${TMPDIR:-/tmp}/ixvoza-portal.log"
dotnet stubs/Portal/bin/Debug/net10.0/Portal.dll >"$log" 2>&1 &
portal=$!
trap 'kill $portal 2>/dev/null' EXIT
porta="${IXVOZA_PORTAL##*:}"; porta="${porta%%/*}"
for _ in $(seq 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$porta") 2>/dev/null && break
  sleep 0.2
done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll
