#!/bin/bash
# The start: builds, runs the stand-in server (stubs/Server) on 127.0.0.1:PORT (default 8080) in the background,
# runs the game (host/) with standard input attached, and stops the server at the end.
# State between starts is kept in run/ (server state, the game's persistent data); logs: run/server.log, run/game.log.
# ARTIFACTS=DIR builds into DIR instead of the tree's bin/obj. Extra arguments go to the game (e.g. --server URL).
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
if [ -n "$ARTIFACTS" ]; then
  OPT="--artifacts-path $ARTIFACTS"; HOST=$ARTIFACTS/bin/Host/debug/Host.exe; SERVER=$ARTIFACTS/bin/Server/debug/Server.exe
else
  OPT=""; HOST=host/bin/Debug/net48/Host.exe; SERVER=stubs/Server/bin/Debug/net48/Server.exe
fi
mkdir -p run
for p in host/Host.csproj stubs/Server/Server.csproj; do
  dotnet build $p $OPT -nologo -v q > run/build.log || { cat run/build.log >&2; exit 1; }
done
mono "$SERVER" "$PORT" --state run/server-state.json > run/server.log 2>&1 &
SERVER_PID=$!
trap 'kill $SERVER_PID 2>/dev/null' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.2; done
UNITY_PERSISTENT_DATA_PATH=${UNITY_PERSISTENT_DATA_PATH:-run/persistent} mono "$HOST" --server "http://127.0.0.1:$PORT/" --log run/game.log "$@"
