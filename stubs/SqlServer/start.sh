#!/bin/bash
# SQL Server stand-in: starts its PostgreSQL cluster (creating it the first time) and the stand-in
# in the background, then waits until the stand-in's port answers. `start.sh stop` stops both.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
settings="${SQLSERVER_SETTINGS:-$here/sqlserver.settings}"
get() {   # a setting: env SQLSERVER_<KEY>, else the settings file
  local v="$(printenv "SQLSERVER_$1" || true)"
  [ -n "$v" ] || v="$(grep -E "^$1=" "$settings" | tail -1 | cut -d= -f2-)"
  echo "$v"
}
PG_DATA="$(get PG_DATA)"; PG_HOST="$(get PG_HOST)"; PG_PORT="$(get PG_PORT)"; PG_USER="$(get PG_USER)"
HOST="$(get LISTEN_HOST)"; PORT="$(get LISTEN_PORT)"
PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)"   # Debian's PostgreSQL server
RUN="$PG_HOST"                      # log files and pid file go beside the socket
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/bash -c "$*"; else bash -c "$*"; fi; }
answers() { (exec 3<>"/dev/tcp/$HOST/$PORT") 2>/dev/null; }

if [ "${1:-}" = stop ]; then
  [ -f "$RUN/standin.pid" ] && kill "$(cat "$RUN/standin.pid")" 2>/dev/null || true
  rm -f "$RUN/standin.pid"
  as_pg "$PGBIN/pg_ctl -D '$PG_DATA' -m fast stop" >/dev/null 2>&1 || true
  exit 0
fi

mkdir -p "$RUN" "$(dirname "$PG_DATA")"
[ "$(id -u)" = 0 ] && chown postgres "$RUN" "$(dirname "$PG_DATA")"
if [ ! -f "$PG_DATA/PG_VERSION" ]; then
  as_pg "$PGBIN/initdb -D '$PG_DATA' -U '$PG_USER' --auth=trust -E UTF8 --locale=C.UTF-8" > "$RUN/initdb.log"
fi
if ! as_pg "$PGBIN/pg_ctl -D '$PG_DATA' status" >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl -D '$PG_DATA' -w -l '$RUN/postgres.log' start -o \"-p $PG_PORT -k $RUN -c listen_addresses='' -c max_connections=200\"" >/dev/null
fi

if answers; then echo "SQL Server stand-in already answers on $HOST,$PORT"; exit 0; fi
dotnet build "$here/SqlServerStandIn.csproj" -c Release -v q -nologo > "$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
nohup dotnet "$here/bin/Release/net10.0/SqlServerStandIn.dll" "--settings=$settings" > "$RUN/standin.log" 2>&1 &
echo $! > "$RUN/standin.pid"
for _ in $(seq 1 60); do
  if answers; then echo "SQL Server stand-in answers on $HOST,$PORT (log: $RUN/standin.log)"; exit 0; fi
  kill -0 "$(cat "$RUN/standin.pid")" 2>/dev/null || break
  sleep 1
done
echo "SQL Server stand-in did not start:"; cat "$RUN/standin.log"; exit 1
