#!/usr/bin/env bash
# TORNEBEX on this machine: "bash run.sh test" builds and runs the tests, "bash run.sh start" serves the site.
# MariaDB runs from .data/mysql on 127.0.0.1:3307; the site is served by mono-fastcgi-server4 behind nginx.
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
data="$top/.data"
sock="$data/mysql.sock"
export MONO_IOMAP=all
sql() { mariadb --socket="$sock" -uroot "$@"; }

started=""
db_start() {
  mkdir -p "$data"
  if ! mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; then
    started=yes
    [ -d "$data/mysql" ] || mariadb-install-db --user=root --datadir="$data/mysql" --auth-root-authentication-method=socket >/dev/null
    mariadbd --user=root --datadir="$data/mysql" --socket="$sock" --bind-address=127.0.0.1 --port=3307 \
      --lower-case-table-names=1 --character-set-server=utf8mb4 --pid-file="$data/mysql.pid" --log-error="$data/mysql.log" > /dev/null 2>&1 &
    for _ in $(seq 60); do mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1 && break; sleep 1; done
  fi
  sql -e "CREATE USER IF NOT EXISTS 'tornebex'@'127.0.0.1' IDENTIFIED BY 'tornebex'; GRANT ALL ON *.* TO 'tornebex'@'127.0.0.1';"
}

# db_load NAME [FILE]: creates database NAME from db/schema.sql, db/seed.sql and FILE where it is missing.
db_load() {
  if [ -z "$(sql -N -e "SHOW DATABASES LIKE '$1'")" ]; then
    sql -e "CREATE DATABASE $1 CHARACTER SET utf8mb4"
    cat db/schema.sql db/seed.sql ${2:-} | sql "$1"
  fi
}

case "${1:-}" in
  test)
    db_start
    # A MariaDB that this run started stops with it.
    [ -z "$started" ] || trap 'mariadb-admin --socket="$sock" -uroot shutdown' EXIT
    sql -e "DROP DATABASE IF EXISTS tornebex_test"
    db_load tornebex_test tests/data.sql
    dotnet test tests/TORNEBEX.Tests.csproj "${@:2}"
    ;;
  start)
    db_start
    db_load tornebex
    dotnet build src/TORNEBEX.csproj
    port="${PORT:-8080}"
    sed -e "s#@PORT@#$port#; s#@DATA@#$data#g; s#@SITE@#$top/src#" nginx.conf > "$data/nginx.conf"
    fastcgi-mono-server4 --applications=/:"$top/src" --socket=tcp:127.0.0.1:9000 --printlog --loglevels=Standard > "$data/fastcgi.log" 2>&1 &
    nginx -c "$data/nginx.conf"
    echo "TORNEBEX: http://127.0.0.1:$port/Login.aspx (admin / 123456); stop: kill $! and nginx -c $data/nginx.conf -s stop"
    ;;
  *) echo "usage: bash run.sh test|start"; exit 2 ;;
esac
