#!/usr/bin/env bash
# Starts the local MariaDB server if it is not running, and creates the program's databases and user.
set -euo pipefail
if ! mysqladmin -uroot status >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin -uroot status >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS melvabex CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE DATABASE IF NOT EXISTS melvabex_test CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'melvabex'@'localhost' IDENTIFIED BY 'melvabex';
CREATE USER IF NOT EXISTS 'melvabex'@'127.0.0.1' IDENTIFIED BY 'melvabex';
GRANT ALL ON `melvabex%`.* TO 'melvabex'@'localhost';
GRANT ALL ON `melvabex%`.* TO 'melvabex'@'127.0.0.1';
SQL
