#!/usr/bin/env bash
# Host stand-in for IIS: starts Mono's FastCGI server with the web root src/EraRestService and
# nginx in front of it, both bound to 127.0.0.1, and waits until the service answers.
# Usage: bash stubs/host/start.sh [port]   (port: argument, else $PORT, else 8080)
# Stop:  bash stubs/host/stop.sh [port]
# Files of a run (logs, and LogHelper's event log in eventlog/) are in /tmp/erarestservice-<port>.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/../.." && pwd)
PORT=${1:-${PORT:-8080}}
FASTCGI_PORT=${FASTCGI_PORT:-$((PORT + 1))}
RUN=/tmp/erarestservice-$PORT
WEBROOT=$ROOT/src/EraRestService

[ -f "$WEBROOT/bin/EraRestService.dll" ] || { echo "not built: run dotnet build first" >&2; exit 1; }
bash "$(dirname "$0")/stop.sh" "$PORT" >/dev/null 2>&1 || true
mkdir -p "$RUN/nginx" "$RUN/eventlog"
sed -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" -e "s|@WEBROOT@|$WEBROOT|g" \
    "$(dirname "$0")/nginx.conf.template" > "$RUN/nginx.conf"

MONO_EVENTLOG_TYPE=local:$RUN/eventlog MONO_IOMAP=all nohup fastcgi-mono-server4 \
    /applications=/:"$WEBROOT"/ /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"

for _ in $(seq 1 120); do
    if curl -fs "http://127.0.0.1:$PORT/EraRestService.svc/Test" >/dev/null 2>&1; then
        echo "EraRestService is up: http://127.0.0.1:$PORT/EraRestService.svc/ (event log: $RUN/eventlog)"
        exit 0
    fi
    sleep 1
done
echo "EraRestService did not answer; see $RUN/fastcgi.log" >&2
exit 1
