#!/usr/bin/env bash
# Host stand-in for IIS: stops what start.sh started on that port (argument, else $PORT, else 8080).
PORT=${1:-${PORT:-8080}}
RUN=/tmp/erarestservice-$PORT
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
exit 0
