#!/usr/bin/env bash
# Starts the server replacement, then the app (ZALNOZA.Droid) on the console; the server ends with the app.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q --nologo stubs/Server/Server.csproj >/dev/null
dotnet build -v q --nologo ZALNOZA.Droid/ZALNOZA.Droid.csproj >/dev/null
port=${ZALNOZA_SERVER_PORT:-5080}
dotnet run --no-build --project stubs/Server/Server.csproj > "${ZALNOZA_SERVER_LOG:-server.log}" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
ZALNOZA_SERVER=${ZALNOZA_SERVER:-http://127.0.0.1:$port} dotnet run --no-build --project ZALNOZA.Droid/ZALNOZA.Droid.csproj
