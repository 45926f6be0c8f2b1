#!/usr/bin/env bash
# Starts the web portal site (CalleriaWeb): fastcgi-mono-server4 serving this folder (pages, and the
# build output in bin/) on 127.0.0.1:FCGI_PORT behind nginx on 127.0.0.1:HTTP_PORT.
#   CalleriaWeb/serve.sh [HTTP_PORT [FCGI_PORT]]      (defaults 8088 and HTTP_PORT+1000)
# The database is the SQL Server stand-in on 127.0.0.1 at web.config's port (install/Config.ini's,
# 14330). SQL_PORT=N serves a copy of the site whose connection string points at port N instead.
# Runs in the foreground; Ctrl+C or TERM stops both servers, and so does the end of process PARENT_PID
# when set (tests), which also removes the run folder.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
HTTP_PORT=${1:-8088}
FCGI_PORT=${2:-$((HTTP_PORT + 1000))}
RUN=${RUN_DIR:-/tmp/calleriaweb-$HTTP_PORT}
SITE=$HERE
[ -f "$HERE/bin/CalleriaWeb.dll" ] || { echo "build first: dotnet build CalleriaWeb/CalleriaWeb.csproj" >&2; exit 1; }
mkdir -p "$RUN/logs"
if [ -n "${SQL_PORT:-}" ]; then
  SITE=$RUN/site
  rm -rf "$SITE" && mkdir -p "$SITE"
  (cd "$HERE" && tar --exclude=./obj --exclude=./App_Data -cf - .) | tar -xf - -C "$SITE"
  sed -i "s/127\.0\.0\.1,[0-9]*/127.0.0.1,$SQL_PORT/" "$SITE/web.config"
fi
cat > "$RUN/nginx.conf" <<EOF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/logs/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/body; fastcgi_temp_path $RUN/fastcgi; proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi; scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $SITE;
    location / {
      index Login.aspx;
      fastcgi_index Login.aspx;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
EOF
export MONO_IOMAP=all
fastcgi-mono-server4 /socket=tcp:127.0.0.1:$FCGI_PORT /applications=/:"$SITE" &
FPID=$!
nginx -c "$RUN/nginx.conf" -p "$RUN" -g 'daemon off;' &
NPID=$!
trap 'kill $FPID $NPID 2>/dev/null; wait; if [ -n "${PARENT_PID:-}" ]; then rm -rf "$RUN"; fi' EXIT INT TERM
echo "CalleriaWeb: http://127.0.0.1:$HTTP_PORT/Login.aspx (site $SITE)"
if [ -n "${PARENT_PID:-}" ]; then
  while kill -0 "$PARENT_PID" 2>/dev/null && kill -0 $FPID 2>/dev/null && kill -0 $NPID 2>/dev/null; do sleep 1; done
else
  wait -n $FPID $NPID
fi
