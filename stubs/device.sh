#!/usr/bin/env bash
# Starts the replacement server with its sample data and the app on the stand-in device, pointed at it.
# Device commands are read from standard input, one a line (see README).
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-5080}
for p in Server Device; do dotnet build -v q --nologo stubs/$p/$p.csproj >&2; done
dotnet stubs/Server/bin/Debug/net10.0/Server.dll stubs/Server/tournament.json --urls "http://127.0.0.1:$port" >&2 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
export PELTAFEN_API_URL="http://127.0.0.1:$port" PELTAFEN_DOCDB_URL="http://127.0.0.1:$port/" PELTAFEN_FILES_URL="http://127.0.0.1:$port"
export PELTAFEN_DATA_DIR=${PELTAFEN_DATA_DIR:-$(mktemp -d)}
dotnet stubs/Device/bin/Debug/net10.0/Device.dll
