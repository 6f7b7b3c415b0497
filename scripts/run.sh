#!/usr/bin/env bash
# The portal on this machine. Usage: scripts/run.sh install|build|start|stop|test
#   install  Debian packages (Mono, fastcgi host, nginx, MariaDB, SMTP sink) and npm packages
#   build    the portal and the tests
#   start    MariaDB (schema and seed on first start), Azurite, the SMTP sink, the portal behind
#            nginx: pages on http://127.0.0.1/, the API on https://127.0.0.1/
#   stop     everything start started
#   test     install, build, start, run the tests, stop; prints "N passed, N failed"
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
APP="$ROOT/src"
DB_PORT=3307
SOCK="$RUN/mysql/mysqld.sock"
mkdir -p "$RUN"

install() {
  if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null || ! command -v nginx >/dev/null \
     || [ ! -f /usr/lib/mono/4.5/fastcgi-mono-server4.exe ] || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null \
     || [ ! -d /usr/lib/mono/gac/Microsoft.Web.Infrastructure ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 \
      libmono-microsoft-web-infrastructure1.0-cil nginx-light mariadb-server python3-aiosmtpd openssl
  fi
  (cd "$ROOT" && npm install --no-audit --no-fund --silent)
  mkdir -p "$APP/Scripts/lib"
  cp -r "$ROOT/node_modules/jquery" "$ROOT/node_modules/datatables.net" "$ROOT/node_modules/datatables.net-dt" "$APP/Scripts/lib/"
}

build() {
  dotnet build "$APP/MinoVex.csproj" -nologo -v q
  dotnet build "$ROOT/tests/MinoVex.Tests/MinoVex.Tests.csproj" -nologo -v q
}

wait_for() { # command, what
  for _ in $(seq 1 120); do if eval "$1" >/dev/null 2>&1; then return 0; fi; sleep 0.5; done
  echo "$2 did not start" >&2; return 1
}

start_db() {
  local fresh=0
  if [ ! -d "$RUN/mysql" ]; then
    fresh=1
    mariadb-install-db --no-defaults --user=mysql --datadir="$RUN/mysql" --auth-root-authentication-method=normal --skip-test-db >/dev/null
  fi
  chown -R mysql "$RUN/mysql"; chmod o+x "$RUN"
  mariadbd --no-defaults --user=mysql --datadir="$RUN/mysql" --bind-address=127.0.0.1 --port=$DB_PORT \
    --socket="$SOCK" --pid-file="$RUN/mysql/mysqld.pid" --log-error="$RUN/mysql/mysqld.log" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_unicode_ci &
  wait_for "mariadb-admin --no-defaults --socket=$SOCK -uroot ping" MariaDB
  if [ $fresh = 1 ]; then
    mariadb --no-defaults --socket="$SOCK" -uroot -e "CREATE DATABASE minovex CHARACTER SET utf8mb4; CREATE USER 'minovex'@'127.0.0.1' IDENTIFIED BY 'minovex'; GRANT ALL ON minovex.* TO 'minovex'@'127.0.0.1';"
    mariadb --no-defaults --socket="$SOCK" -uroot minovex < "$APP/App_Data/schema.sql"
    mariadb --no-defaults --socket="$SOCK" -uroot minovex < "$APP/App_Data/seed.sql"
  fi
}

start() {
  start_db
  mkdir -p "$RUN/azurite" "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur" "$RUN/nginx"
  "$ROOT/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$RUN/azurite" \
    --loose --skipApiVersionCheck --silent --disableTelemetry > "$RUN/azurite.log" 2>&1 &
  echo $! > "$RUN/azurite.pid"
  /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
  echo $! > "$RUN/smtp.pid"
  if [ ! -f "$RUN/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=127.0.0.1" \
      -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$RUN/key.pem" -out "$RUN/cert.pem" 2>/dev/null
  fi
  cat > "$RUN/nginx.conf" <<NGINX
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/body; fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy; uwsgi_temp_path $RUN/nginx/uwsgi; scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:80; root $APP;
    location / { include /etc/nginx/fastcgi_params; fastcgi_pass 127.0.0.1:9000;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_param PATH_INFO ""; }
  }
  server {
    listen 127.0.0.1:443 ssl; root $APP;
    ssl_certificate $RUN/cert.pem; ssl_certificate_key $RUN/key.pem;
    location / { include /etc/nginx/fastcgi_params; fastcgi_pass 127.0.0.1:9000;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_param PATH_INFO "";
      fastcgi_param HTTPS on; }
  }
}
NGINX
  mono /usr/lib/mono/4.5/fastcgi-mono-server4.exe --applications=/:"$APP" --socket=tcp:127.0.0.1:9000 \
    > "$RUN/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  nginx -p "$RUN" -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &
  echo $! > "$RUN/nginx.master.pid"
  wait_for "curl -s -o /dev/null http://127.0.0.1:10000/" Azurite
  wait_for "curl -s -o /dev/null --max-time 120 http://127.0.0.1/Account/Login" "The portal"
}

stop() {
  for name in nginx.master fastcgi smtp azurite mysql/mysqld; do
    if [ -f "$RUN/$name.pid" ]; then
      pid=$(cat "$RUN/$name.pid")
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
      rm -f "$RUN/$name.pid"
    fi
  done
}

test() {
  install
  build
  stop
  rm -rf "$RUN/mysql" "$RUN/mail" "$RUN/azurite"
  trap stop EXIT
  start
  local runner; runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
  set +e
  MINOVEX_RUN="$RUN" mono "$runner" "$ROOT/tests/MinoVex.Tests/bin/MinoVex.Tests.dll" -noshadow -parallel none "$@" | tee "$RUN/test.log"
  set -e
  local line; line=$(grep -E "^=== TEST EXECUTION SUMMARY ===" -A3 "$RUN/test.log" | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" | tail -1)
  local total errors failed skipped
  read -r total errors failed skipped <<< "$(echo "$line" | grep -oE "[0-9]+" | tr '\n' ' ')"
  total=${total:-0}; errors=${errors:-1}; failed=${failed:-0}; skipped=${skipped:-0}
  echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
  [ "$failed" = 0 ] && [ "$errors" = 0 ] && [ "$total" != 0 ]
}

"$@"
