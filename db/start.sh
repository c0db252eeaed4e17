#!/usr/bin/env bash
# Starts the local PostgreSQL 15 (with PostGIS) that the tests and the example use.
# Does nothing when it already runs.
set -euo pipefail

PGBIN=/usr/lib/postgresql/15/bin
PGDATA="${TELMEREX_PGDATA:-/tmp/telmerex-pg}"
PGPORT="${TELMEREX_PGPORT:-5432}"

if [ ! -f /usr/share/postgresql/15/extension/postgis.control ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15-postgis-3 >/dev/null
fi

if pg_isready -h 127.0.0.1 -p "$PGPORT" -q; then
    exit 0
fi

if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA"
    chown postgres:postgres "$PGDATA"
    su postgres -c "$PGBIN/initdb -D $PGDATA -U postgres --auth=trust -E UTF8" >/dev/null
fi

chown -R postgres:postgres "$PGDATA"
su postgres -c "$PGBIN/pg_ctl -D $PGDATA -l $PGDATA/server.log -o '-h 127.0.0.1 -p $PGPORT -k /tmp' -w start" >/dev/null
