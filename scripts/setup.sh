#!/bin/bash
# Runs the server configuration program (CustomActionExe) with its stand-ins: PostgreSQL
# and the stand-in SQL Server (stubs/SqlServer) over it, the stand-in IIS's configuration
# (run/iis/applicationHost.config, one site "Default Web Site" on port VAULT_HTTP_PORT) and
# Mono's registry (run/registry) where IIS's setup records its version. The program's options
# follow the ones given here: the SQL Server and its sa login, and the sites' folders of this
# repository. Starts Xvfb when there is no display. Settings: settings.env. The exit code is
# the program's.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
. "$ROOT/scripts/settings.env"
RUN="$ROOT/run"
mkdir -p "$RUN"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$RUN/registry}"
export IIS_APPLICATIONHOST_CONFIG="${IIS_APPLICATIONHOST_CONFIG:-$RUN/iis/applicationHost.config}"
export VAULT_SQL_PORT VAULT_SQL_SA_PASSWORD VAULT_SQL_DB_PREFIX VAULT_DB_HOST VAULT_DB_PORT VAULT_DB_USER VAULT_DB_PASSWORD

[ "$1" = "--no-build" ] && shift || dotnet build "$ROOT/VaultSuite.slnx" -v q -nologo

PGVER=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$PGVER" main start 2>/dev/null || true
until runuser -u postgres -- psql -qAt -c "SELECT 1" >/dev/null 2>&1; do sleep 1; done
if [ -z "$(runuser -u postgres -- psql -qAt -c "SELECT 1 FROM pg_roles WHERE rolname = '$VAULT_DB_USER'")" ]; then
	echo "CREATE ROLE :\"user\" LOGIN PASSWORD :'pw'" | runuser -u postgres -- psql -q -v user="$VAULT_DB_USER" -v pw="$VAULT_DB_PASSWORD"
fi
# The stand-in SQL Server creates the databases as this role.
echo "ALTER ROLE :\"user\" CREATEDB" | runuser -u postgres -- psql -q -v user="$VAULT_DB_USER"

if ! (exec 3<>"/dev/tcp/127.0.0.1/$VAULT_SQL_PORT") 2>/dev/null; then
	nohup mono "$ROOT/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" > "$RUN/sqlserver-$VAULT_SQL_PORT.log" 2>&1 &
	SQLPID=$!
	echo $SQLPID > "$RUN/sqlserver-$VAULT_SQL_PORT.pid"
	until (exec 3<>"/dev/tcp/127.0.0.1/$VAULT_SQL_PORT") 2>/dev/null; do kill -0 $SQLPID || exit 1; sleep 1; done
fi

if [ ! -f "$IIS_APPLICATIONHOST_CONFIG" ]; then
	mkdir -p "$(dirname "$IIS_APPLICATIONHOST_CONFIG")" "$RUN/wwwroot"
	cat > "$IIS_APPLICATIONHOST_CONFIG" <<XML
<configuration><system.applicationHost><applicationPools /><sites>
  <site name="Default Web Site" id="1">
    <application path="/" applicationPool="DefaultAppPool"><virtualDirectory path="/" physicalPath="$RUN/wwwroot" /></application>
    <bindings><binding protocol="http" bindingInformation="*:$VAULT_HTTP_PORT:" /></bindings>
  </site>
</sites></system.applicationHost></configuration>
XML
fi
INETSTP="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/inetstp"
if [ ! -f "$INETSTP/values.xml" ]; then
	mkdir -p "$INETSTP"
	printf '<values>\n<value name="MajorVersion"\ntype="int">10</value>\n</values>\n' > "$INETSTP/values.xml"
fi

if [ -z "$DISPLAY" ]; then
	export DISPLAY=:${VAULT_XVFB_DISPLAY:-77}
	pgrep -f "Xvfb $DISPLAY" >/dev/null || { nohup Xvfb "$DISPLAY" -screen 0 1024x768x24 > "$RUN/xvfb.log" 2>&1 & sleep 1; }
fi
set +e
cd "$RUN"
mono "$ROOT/CustomActionExe/bin/Debug/net48/CustomActionExe.exe" "/sqlserver=127.0.0.1,$VAULT_SQL_PORT" /sqluser=sa "/sqlpw=$VAULT_SQL_SA_PASSWORD" \
	"/vaultdir=$ROOT/VaultService/src" "/vaultprodir=$ROOT/Mantis/src" "/indexdir=$ROOT/stubs/VaultIndexService" "/webdavdir=$ROOT/telrara/src" "$@"
