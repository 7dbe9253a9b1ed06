#!/bin/bash
# Builds EasyLeave and serves it on http://127.0.0.1:8080/ until stopped.
set -e
cd "$(dirname "$0")"
app=$PWD/src/EasyLeave
dotnet build "$app" -v q -nologo
[ -f "$app/App_Data/Database1.db" ] || sqlite3 "$app/App_Data/Database1.db" < "$app/App_Data/Database1.sql"
mkdir -p run "$app"/App_Data/mail/{tmp,new,cur}
trap 'kill $(jobs -p) 2>/dev/null' EXIT
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$app/App_Data/mail" &
fastcgi-mono-server4 --applications=/:"$app" --socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -e run/nginx.log &
wait
