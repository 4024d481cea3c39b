#!/usr/bin/env bash
# Starts (or with "stop", stops) the site: fastcgi-mono-server4 behind nginx, on http://127.0.0.1:8080/.
set -u
cd "$(dirname "$0")/../004_TalreFen"
run=/tmp/talrefen-site

if [ "${1:-start}" = stop ]; then
    [ -f $run/nginx.pid ] && kill "$(cat $run/nginx.pid)"
    [ -f $run/fastcgi.pid ] && kill "$(cat $run/fastcgi.pid)"
    exit 0
fi

mkdir -p $run
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > $run/fastcgi.log 2>&1 &
echo $! > $run/fastcgi.pid
nginx -p "$PWD/" -c site/nginx.conf || exit 1
for i in $(seq 1 100); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && exit 0
    sleep 0.5
done
echo "the site did not answer; see $run" >&2
exit 1
