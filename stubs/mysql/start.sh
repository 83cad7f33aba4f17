#!/usr/bin/env bash
# Stand-in for the MySQL server the program writes its results to: starts MariaDB on
# 127.0.0.1:3306 when it is not running, creates the program's user (zendavex/zendavex) and loads
# adi.sql (the registry tables the program writes but does not create). Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
alive() { mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 ping >/dev/null 2>&1; }
if ! alive; then
    if [ ! -d /var/lib/mysql/mysql ]; then
        mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
    fi
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid mysqld_safe --user=mysql --bind-address=127.0.0.1 --port=3306 </dev/null >/dev/null 2>&1 &
    for _ in $(seq 60); do alive && break; sleep 0.5; done
    alive || { echo "MariaDB did not start on 127.0.0.1:3306" >&2; exit 1; }
fi
mariadb -u root <<'SQL'
CREATE USER IF NOT EXISTS 'zendavex'@'localhost' IDENTIFIED BY 'zendavex';
CREATE USER IF NOT EXISTS 'zendavex'@'127.0.0.1' IDENTIFIED BY 'zendavex';
GRANT ALL PRIVILEGES ON *.* TO 'zendavex'@'localhost', 'zendavex'@'127.0.0.1';
SQL
mariadb -u root < adi.sql
