#!/usr/bin/env bash
# Starts the services the archives module needs on this machine (PostgreSQL, Redis, RabbitMQ) and loads its database.
# Installs them from Debian when missing. Safe to run twice: the database is made anew only when
# it is missing, when stubs/sqlserver.sql or db/schema.sql changed since it was loaded, or with --fresh.
set -euo pipefail
cd "$(dirname "$0")"
DB=garlavex
SQL_FILES="stubs/sqlserver.sql 002_GARLAVEXArchivesDataAccess/db/schema.sql"

missing=""
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || missing="$missing postgresql"
command -v redis-server >/dev/null || missing="$missing redis-server"
command -v rabbitmq-server >/dev/null || missing="$missing rabbitmq-server"
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --bind 127.0.0.1 --save "" --dir /tmp >/dev/null
if ! rabbitmq-diagnostics -q check_port_connectivity >/dev/null 2>&1; then
    rabbitmq-server -detached >/dev/null 2>&1 || true
    for _ in $(seq 60); do rabbitmq-diagnostics -q check_port_connectivity >/dev/null 2>&1 && break; sleep 1; done
fi
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_lsclusters -h | grep -q "^$ver main .* online" || pg_ctlcluster "$ver" main start
for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done

psql_pg() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
psql_pg -d postgres -c "ALTER USER postgres PASSWORD 'postgres'" >/dev/null

hash=$(cat $SQL_FILES | md5sum | cut -d' ' -f1)
loaded=$(psql_pg -d postgres -tA -c "SELECT shobj_description(oid, 'pg_database') FROM pg_database WHERE datname = '$DB'")
if [ "${1:-}" = "--fresh" ] || [ "$loaded" != "$hash" ]; then
    psql_pg -d postgres -c "DROP DATABASE IF EXISTS $DB WITH (FORCE)" -c "CREATE DATABASE $DB" -c "ALTER DATABASE $DB SET search_path = dbo, public"
    for f in $SQL_FILES; do psql_pg -d "$DB" < "$f"; done
    psql_pg -d postgres -c "COMMENT ON DATABASE $DB IS '$hash'"
fi
