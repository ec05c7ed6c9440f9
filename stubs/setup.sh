# Installs what the project needs, starts MariaDB (standing in for SQL Server), loads its data.
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb mariadb-server >/dev/null
mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
mariadb-admin ping >/dev/null 2>&1 || (mariadbd --user=mysql >/tmp/mariadb.log 2>&1 &)
for i in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
mariadb < "$(dirname "$0")/mariadb.sql"
