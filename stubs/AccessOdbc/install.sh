#!/bin/sh
# Builds the stand-in for the Microsoft Access ODBC driver and registers it with unixODBC under
# the driver's exact name, installing what the build and the app's System.Data.Odbc need.
set -e
cd "$(dirname "$0")"
if ! command -v odbcinst >/dev/null || [ ! -f /usr/include/sqlext.h ] || [ ! -f /usr/include/sqlite3.h ]; then
    apt-get update -qq && apt-get install -y -qq gcc unixodbc unixodbc-dev odbcinst libsqlite3-dev sqlite3 >/dev/null
fi
gcc -shared -fPIC -O2 -o libaccessodbc.so accessodbc.c -lsqlite3
printf '[Microsoft Access Driver (*.mdb, *.accdb)]\nDriver=%s/libaccessodbc.so\n' "$PWD" | odbcinst -i -d -r >/dev/null
