#!/usr/bin/env bash
# Installs PostgreSQL with apt-get where it is missing, starts its cluster and sets the password of
# the default connection string (postgres/postgres on localhost). Can be run again and again.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
pg_lsclusters -h | grep -q "^$version main " || pg_createcluster "$version" main
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
runuser -u postgres -- psql -q -c "ALTER USER postgres PASSWORD 'postgres'"
