#!/bin/bash
# Stops the sites and the mail server that start.sh started (PostgreSQL keeps running).
RUN="$(cd "$(dirname "$0")/.." && pwd)/run"
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop
if [ -f "$RUN/fastcgi.pid" ]; then
	PID=$(cat "$RUN/fastcgi.pid")
	kill "$PID" 2>/dev/null
	# Its port is free once it has gone.
	for i in $(seq 1 30); do kill -0 "$PID" 2>/dev/null || break; sleep 1; done
fi
[ -f "$RUN/smtp.pid" ] && kill "$(cat "$RUN/smtp.pid")" 2>/dev/null
rm -f "$RUN/fastcgi.pid" "$RUN/nginx.pid" "$RUN/smtp.pid"
