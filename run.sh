#!/usr/bin/env bash
# Starts the game server stand-in on 127.0.0.1:$GAME_AUTH_PORT (5480 by default) in the background,
# runs the host (the start) against it and stops the server when the host ends.
# Usage: ./run.sh [host options]   (default: --seconds 20; see host/Program.cs)
set -euo pipefail
cd "$(dirname "$0")"
PORT="${GAME_AUTH_PORT:-5480}"

dotnet build stubs/GameServer/GameServer.csproj -nologo -v q -clp:NoSummary\;ErrorsOnly
dotnet build host/Host.csproj -nologo -v q -clp:NoSummary\;ErrorsOnly

dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$PORT" &
SERVER=$!
trap 'kill "$SERVER" 2>/dev/null || true' EXIT
for _ in $(seq 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
  sleep 0.2
done

if [ $# -eq 0 ]; then set -- --seconds 20; fi
dotnet host/bin/Debug/net10.0/Host.dll --port "$PORT" "$@"
