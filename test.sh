#!/usr/bin/env bash
# Installs what is missing (as root, Debian), starts PostgreSQL, builds Program.sln and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
need=""
for p in mono-complete xvfb xauth postgresql mosquitto; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='program'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE program LOGIN PASSWORD 'program'\""
su postgres -c "psql -qc 'ALTER ROLE program CREATEDB'"   # the mixer lines create their process database
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='program'\"" | grep -q 1 ||
  su postgres -c "psql -qc 'CREATE DATABASE program OWNER program'"
if [ -f database/schema.sql ]; then
  PGPASSWORD=program psql -q -h 127.0.0.1 -U program -d program -v ON_ERROR_STOP=1 -f database/schema.sql
fi
dotnet build Program.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all timeout 1800 xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll
