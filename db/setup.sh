#!/usr/bin/env bash
# Installs MariaDB when it is missing, starts it when it is not running, creates the user that the
# default connection setting names, and loads db/schema.sql.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
    nohup mariadbd --user=mysql --datadir=/var/lib/mysql >/tmp/mariadb.log 2>&1 &
    for _ in $(seq 1 60); do
        mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
    mariadb-admin ping --silent >/dev/null
fi

mariadb -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'sapinventory'@'localhost' IDENTIFIED BY 'sapinventory';
CREATE USER IF NOT EXISTS 'sapinventory'@'127.0.0.1' IDENTIFIED BY 'sapinventory';
GRANT ALL ON faster.* TO 'sapinventory'@'localhost', 'sapinventory'@'127.0.0.1';
GRANT ALL ON integration.* TO 'sapinventory'@'localhost', 'sapinventory'@'127.0.0.1';
SQL
mariadb -uroot < schema.sql
