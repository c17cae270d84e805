#!/usr/bin/env bash
# Builds the library and runs all tests against a throwaway PostgreSQL 15 on 127.0.0.1,
# which it creates from src/Database/now.sql and stops afterwards.
set -euo pipefail
cd "$(dirname "$0")"

as_postgres() { if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$@"); else "$@"; fi; }

pgdata=$(mktemp -d)
[ "$(id -u)" = 0 ] && chown postgres "$pgdata"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
stop() { as_postgres pg_ctl -D "$pgdata/data" -m fast stop >/dev/null 2>&1 || true; rm -rf "$pgdata"; }
trap stop EXIT

as_postgres initdb -D "$pgdata/data" -U postgres -A trust >/dev/null
as_postgres pg_ctl -D "$pgdata/data" -l "$pgdata/data/log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $port -k $pgdata/data" start >/dev/null
psql -q -h 127.0.0.1 -p "$port" -U postgres -c "CREATE DATABASE now" >/dev/null
psql -q -h 127.0.0.1 -p "$port" -U postgres -d now -v ON_ERROR_STOP=1 -f src/Database/now.sql >/dev/null

export NOW_CONNECTION_STRING="Host=127.0.0.1;Port=$port;Username=postgres;Database=now"
dotnet build Now.slnx
dotnet test Now.slnx "$@"
