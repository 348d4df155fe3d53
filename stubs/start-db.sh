#!/usr/bin/env bash
# Stand-in for the SQL Server that the library talks to: starts this machine's PostgreSQL (Debian's
# postgresql, installed where missing), makes the role and the database that the data source
# "default" of src/DataSource.config names, and loads src/Schema.sql into that database afresh.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
config="$here/../src/DataSource.config"

attr() { # attr NAME: the attribute NAME of the data source "default"
  grep 'name="default"' "$config" | sed -n "s/.* $1=\"\([^\"]*\)\".*/\1/p"; }
db=$(attr database); user=$(attr user); password=$(attr password)

if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
[ -n "$(pg_lsclusters -h | awk -v v="$version" '$1==v && $2=="main"')" ] || pg_createcluster "$version" main
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres -v user="$user" -v password="$password" <<'SQL'
select format('create role %I', :'user')
 where not exists (select 1 from pg_roles where rolname = :'user') \gexec
select format('alter role %I login password %L', :'user', :'password') \gexec
SQL
as_postgres -c "drop database if exists \"$db\" with (force)" -c "create database \"$db\" owner \"$user\""
PGPASSWORD="$password" psql -v ON_ERROR_STOP=1 -q -h localhost -U "$user" -d "$db" -f "$here/../src/Schema.sql"
