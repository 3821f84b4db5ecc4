#!/bin/bash
# Starts the SQL Server stand-in: Debian's PostgreSQL cluster, a SQL login sa (password $GOODSQL_SA_PASSWORD, or the one below),
# SQL Server's fixed server roles, the master and msdb databases, then the stand-in itself on 127.0.0.1:<port> (default 14330).
# It also answers the SQL Server Browser protocol on 127.0.0.1 UDP 1434, as instance STANDIN on that port.
# Does nothing that is already done; run as root.
set -euo pipefail
cd "$(dirname "$0")"
port=${1:-14330}
password=${GOODSQL_SA_PASSWORD:-GoodSql.Stand-in1}

version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q " online " || pg_ctlcluster "$version" main start
until pg_isready -q -h 127.0.0.1; do sleep 0.5; done

su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
DO \$\$BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'sa') THEN CREATE ROLE sa LOGIN SUPERUSER PASSWORD '$password'; END IF;
  PERFORM 1;
END\$\$;
DO \$\$DECLARE r text; BEGIN
  FOREACH r IN ARRAY ARRAY['sysadmin', 'serveradmin', 'securityadmin', 'processadmin', 'setupadmin', 'bulkadmin', 'diskadmin', 'dbcreator'] LOOP
    IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = r) THEN EXECUTE format('CREATE ROLE %I NOLOGIN', r); END IF;
  END LOOP;
END\$\$;
SQL
for database in master msdb; do
	su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$database'\"" | grep -q 1 || su postgres -c "createdb -O sa $database"
done

if ! (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
	dotnet build -v q -nologo SqlServer.csproj -o bin/standin >/dev/null
	nohup dotnet bin/standin/SqlServerStandIn.dll "$port" > bin/standin.log 2>&1 &
	until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.5; done
fi
echo "SQL Server stand-in on 127.0.0.1,$port (login sa)"
