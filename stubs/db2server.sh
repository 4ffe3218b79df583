#!/usr/bin/env bash
# Stands in for the DB2 server: installs and starts a local PostgreSQL server,
# creates the role db2admin (password db2admin) and the database db2test owned
# by it, then loads stubs/db2server.sql (the stand-in catalog and routines).
#
# Usage: bash stubs/db2server.sh        (as root; safe to run again)
# Environment: DB2_HOST (default localhost), DB2_PORT (default 5432), DB2_DATABASE (default db2test).
set -euo pipefail

DB2_HOST="${DB2_HOST:-localhost}"
DB2_PORT="${DB2_PORT:-5432}"
DB2_ROLE="db2admin"
DB2_ROLE_PASSWORD="db2admin"
DB2_DATABASE="${DB2_DATABASE:-db2test}"
SCRIPT_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
SQL_FILE="$SCRIPT_DIR/db2server.sql"

export DEBIAN_FRONTEND=noninteractive

log()
{
    echo "db2server: $*"
}

# 1. install PostgreSQL from Debian's packages if it is missing
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || ! command -v pg_lsclusters >/dev/null 2>&1; then
    log "installing postgresql"
    apt-get update
    apt-get install -y postgresql
fi

# 2. the installed version (the highest one under /usr/lib/postgresql)
PG_VERSION="$(ls -1 /usr/lib/postgresql | grep -E '^[0-9]+$' | sort -n | tail -n 1)"
if [ -z "$PG_VERSION" ]; then
    log "no PostgreSQL version found under /usr/lib/postgresql" >&2
    exit 1
fi
log "PostgreSQL version $PG_VERSION"

# 3. make sure a cluster exists
if ! pg_lsclusters -h | awk -v v="$PG_VERSION" '$1 == v && $2 == "main"' | grep -q .; then
    log "creating cluster $PG_VERSION/main on port $DB2_PORT"
    pg_createcluster --port="$DB2_PORT" "$PG_VERSION" main
fi

# 4. start it (nothing to do when it already runs)
if pg_lsclusters -h | awk -v v="$PG_VERSION" '$1 == v && $2 == "main" && $4 == "online"' | grep -q .; then
    log "cluster $PG_VERSION/main already running"
else
    log "starting cluster $PG_VERSION/main"
    pg_ctlcluster "$PG_VERSION" main start || true
fi

# 5. wait until it accepts connections
PG_BIN="/usr/lib/postgresql/$PG_VERSION/bin"
ready=0
for _ in $(seq 1 60); do
    if "$PG_BIN/pg_isready" -q -h "$DB2_HOST" -p "$DB2_PORT"; then
        ready=1
        break
    fi
    sleep 1
done
if [ "$ready" -ne 1 ]; then
    log "server does not accept connections on $DB2_HOST:$DB2_PORT" >&2
    pg_lsclusters >&2 || true
    exit 1
fi
log "server accepts connections on $DB2_HOST:$DB2_PORT"

# 6. role and database (as the postgres superuser over the local socket)
as_postgres()
{
    runuser -u postgres -- "$@"
}

psql_admin()
{
    as_postgres psql -X -q -p "$DB2_PORT" -v ON_ERROR_STOP=1 -d postgres "$@"
}

if [ "$(psql_admin -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$DB2_ROLE'")" != "1" ]; then
    log "creating role $DB2_ROLE"
    psql_admin -c "CREATE ROLE $DB2_ROLE WITH LOGIN SUPERUSER PASSWORD '$DB2_ROLE_PASSWORD'"
else
    psql_admin -c "ALTER ROLE $DB2_ROLE WITH LOGIN SUPERUSER PASSWORD '$DB2_ROLE_PASSWORD'"
fi

if [ "$(psql_admin -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB2_DATABASE'")" != "1" ]; then
    log "creating database $DB2_DATABASE"
    psql_admin -c "CREATE DATABASE $DB2_DATABASE OWNER $DB2_ROLE"
fi

# 7. load the stand-in catalog and routines
log "loading $SQL_FILE into $DB2_DATABASE"
PGPASSWORD="$DB2_ROLE_PASSWORD" PGOPTIONS="-c client_min_messages=warning" psql -X -q -h "$DB2_HOST" -p "$DB2_PORT" -U "$DB2_ROLE" -d "$DB2_DATABASE" \
    -v ON_ERROR_STOP=1 -f "$SQL_FILE"

log "ready: server=$DB2_HOST:$DB2_PORT;database=$DB2_DATABASE;user id=$DB2_ROLE;password=$DB2_ROLE_PASSWORD"
