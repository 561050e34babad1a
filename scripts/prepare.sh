#!/usr/bin/env bash
# Installs what is missing (Debian's mono-complete, mariadb-server, xvfb), starts MariaDB, and gives
# database $1 to the user torvofen, with src/Schema.sql loaded once. With "new" as $2 the database
# is made anew.
set -euo pipefail
cd "$(dirname "$0")/.."
DB=$1
if ! command -v mono >/dev/null || ! command -v mysqld >/dev/null || ! command -v xvfb-run >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server xvfb curl >/dev/null
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
if [ "${2:-}" = new ]; then
  mysql -uroot -e "drop database if exists $DB"
fi
mysql -uroot <<SQL
create database if not exists $DB;
create user if not exists torvofen@'localhost' identified by 'torvofen';
create user if not exists torvofen@'127.0.0.1' identified by 'torvofen';
grant all on $DB.* to torvofen@'localhost';
grant all on $DB.* to torvofen@'127.0.0.1';
SQL
if [ -z "$(mysql -uroot -N -e "show tables from $DB like 'BSccVestigingen'")" ]; then
  mysql -uroot "$DB" < src/Schema.sql
fi
