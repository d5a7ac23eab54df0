#!/usr/bin/env bash
# Starts the game's server stand-in and the game (example/) together; the server stops when the game ends.
set -euo pipefail
cd "$(dirname "$0")"
grep -q "game-server.example" /etc/hosts || echo "127.0.0.1 game-server.example" >> /etc/hosts
dotnet build Game.sln >/dev/null
# The shooting test scene needs no server.
if [ "${1-}" = "--scene" ]; then
    exec dotnet example/bin/Debug/net10.0/Example.dll "$@"
fi
# The engine stand-in's WWW points the dev server's address and the datasheet download at this machine.
export GAME_URL_MAP="${GAME_URL_MAP-http://192.168.0.2:5679/=http://127.0.0.1:5679/ https://drive.google.com/=http://127.0.0.1:5679/drive/}"
# One server on the game's port at a time (the tests take the same lock).
exec 9>/tmp/game-server-5679.lock
flock 9
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$@" >/dev/null &
server=$!
trap 'kill $server' EXIT
sleep 1
dotnet example/bin/Debug/net10.0/Example.dll
