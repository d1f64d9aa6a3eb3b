#!/bin/bash
# Stops the sites and the mail server that start.sh started (PostgreSQL keeps running).
RUN="$(cd "$(dirname "$0")/.." && pwd)/run"
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
[ -f "$RUN/smtp.pid" ] && kill "$(cat "$RUN/smtp.pid")" 2>/dev/null
rm -f "$RUN/fastcgi.pid" "$RUN/nginx.pid" "$RUN/smtp.pid"
