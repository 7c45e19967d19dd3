#!/bin/sh
# Starts the portal on 127.0.0.1:${PORTAL_PORT:-8080}: fastcgi-mono-server4 serves this folder
# (built by the README's build command) behind nginx. Ends both on Ctrl-C.
site="$(cd "$(dirname "$0")" && pwd)"
port="${PORTAL_PORT:-8080}"
fastcgi="${FASTCGI_PORT:-9000}"
tmp="$(mktemp -d)"
mkdir -p "$tmp/body" "$tmp/fastcgi" "$tmp/proxy"
sed "s#@SITE@#$site#; s#@TMP@#$tmp#g; s#@PORT@#$port#; s#@FASTCGI@#$fastcgi#" "$site/nginx.conf" > "$tmp/nginx.conf"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fastcgi" /printlog=false &
mono_pid=$!
trap 'kill $mono_pid 2>/dev/null' EXIT INT TERM
echo "portal at http://127.0.0.1:$port/"
nginx -c "$tmp/nginx.conf" -g 'daemon off;'
