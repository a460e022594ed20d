#!/usr/bin/env bash
# SQL Server stand-in: starts Debian's PostgreSQL and gives the stand-in its role and
# database (its default --postgres setting). Run as root.
set -euo pipefail
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
psql_postgres() { su postgres -c "psql -tAc \"$1\""; }
[ "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname='tabaco'")" = 1 ] || psql_postgres "CREATE ROLE tabaco LOGIN PASSWORD 'tabaco'"
[ "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname='tabaco_tds'")" = 1 ] || psql_postgres "CREATE DATABASE tabaco_tds OWNER tabaco"
