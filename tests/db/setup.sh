#!/bin/sh
# Starts the local MariaDB server (if needed) and loads the test schema (tests/db/shop.sql) as root.
set -e
mariadb -e "select 1" >/dev/null 2>&1 || service mariadb start
mariadb < "$(dirname "$0")/shop.sql"
