#!/usr/bin/env bash
# Stops what run.sh started (MariaDB keeps running).
cd "$(dirname "$0")"
run=$(pwd)/.run
[ -f "$run/nginx/nginx.pid" ] && nginx -c "$run/nginx/nginx.conf" -s stop
for p in fastcgi license push update easemob sms mail; do [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null; rm -f "$run/$p.pid"; done
pkill -f "fastcgi-mono-server4.exe /applications=/:$(pwd)/004_MELVABEX" 2>/dev/null
exit 0
