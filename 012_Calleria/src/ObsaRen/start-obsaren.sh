#!/usr/bin/env bash
# Starts the ObsaRen web service (the server's IIS site) on http://127.0.0.1:${OBSAREN_PORT:-8086}/:
# nginx in front of fastcgi-mono-server4 serving this folder; backup files are served as static files
# under /backupdb/. `start-obsaren.sh stop` stops both. Build first: dotnet build ObsaRen.csproj.
# With OBSAREN_PARENT_PID set (tests), both stop when that process ends.
set -euo pipefail
SITE="$(cd "$(dirname "$0")" && pwd)"
PORT="${OBSAREN_PORT:-8086}"
FCGI_PORT="${OBSAREN_FCGI_PORT:-9086}"
RUN="${OBSAREN_RUN:-/tmp/obsaren-$PORT}"
if [ "${1:-start}" = "stop" ]; then
  for p in nginx fastcgi; do
    [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
    rm -f "$RUN/$p.pid"
  done
  exit 0
fi
mkdir -p "$RUN" "$SITE/backupdb"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN; fastcgi_temp_path $RUN; proxy_temp_path $RUN; uwsgi_temp_path $RUN; scgi_temp_path $RUN;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location /backupdb/ { alias $SITE/backupdb/; default_type application/octet-stream; }
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 3600;
    }
  }
}
CONF
MONO_IOMAP=all setsid fastcgi-mono-server4 /socket=tcp:127.0.0.1:$FCGI_PORT /applications=/:"$SITE" < /dev/null > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
setsid nginx -c "$RUN/nginx.conf" < /dev/null > "$RUN/nginx.log" 2>&1 &
if [ -n "${OBSAREN_PARENT_PID:-}" ]; then
  setsid bash -c "while kill -0 $OBSAREN_PARENT_PID 2>/dev/null; do sleep 2; done; OBSAREN_RUN='$RUN' '$SITE/start-obsaren.sh' stop" < /dev/null > /dev/null 2>&1 &
fi
for i in $(seq 1 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && exit 0
  sleep 0.2
done
echo "ObsaRen: nginx did not start, see $RUN" >&2
exit 1
