#!/usr/bin/env bash
# Builds the four parts and runs all tests. Installs Mono and Xvfb when they are missing, starts a
# local PostgreSQL 15 on port 5432 with the login role elvozo (password elvozo) and the database
# talmelia made anew from 002_Installer/cmd.sql, and an Xvfb display :99.
set -eu
cd "$(dirname "$0")"
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else sh -c "$1"; fi; }
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v Xvfb >/dev/null || need="$need xvfb"
command -v tmux >/dev/null || need="$need tmux"
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
PG=/usr/lib/postgresql/15/bin
DATA=/tmp/elvozo-pg
if ! pg_isready -q -h localhost -p 5432; then
  rm -rf "$DATA" && mkdir -p "$DATA"
  [ "$(id -u)" = 0 ] && chown postgres "$DATA"
  as_pg "$PG/initdb -D $DATA -A scram-sha-256 --auth-local=trust >/dev/null"
  as_pg "$PG/pg_ctl -D $DATA -l $DATA/log -o '-p 5432 -k /tmp' -w start >/dev/null"
fi
as_pg "psql -q -h /tmp -p 5432 -d postgres" <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS talmelia WITH (FORCE);
DROP ROLE IF EXISTS elvozo;
CREATE ROLE elvozo LOGIN PASSWORD 'elvozo';
CREATE DATABASE talmelia OWNER elvozo;
SQL
PGPASSWORD=elvozo psql -q -h localhost -U elvozo -d talmelia -v ON_ERROR_STOP=1 -f 002_Installer/cmd.sql >/dev/null
pgrep -x Xvfb >/dev/null || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
export DISPLAY=:99 LANG=pl_PL.UTF-8 DOTNET_CLI_UI_LANGUAGE=en
dotnet build ElvoZo.slnx
dotnet test tests/Tests.csproj --no-build "$@"
