#!/bin/bash
# Builds, starts PostgreSQL, creates the databases from db/ when missing, sets the admin
# password, and starts the sites (fastcgi-mono-server4 behind nginx: the server, the work item
# tracker and the stand-in index service) and the stand-in mail server. Settings: settings.env.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
. "$ROOT/scripts/settings.env"
RUN="$ROOT/run"
mkdir -p "$RUN"
export MONO_IOMAP=all

[ "$1" = "--no-build" ] || dotnet build "$ROOT/VaultSuite.slnx" -v q -nologo

# PostgreSQL
PGVER=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$PGVER" main start 2>/dev/null || true
until runuser -u postgres -- psql -qAt -c "SELECT 1" >/dev/null 2>&1; do sleep 1; done
asadmin() { runuser -u postgres -- psql -qAt -v ON_ERROR_STOP=1 "$@"; }
if [ -z "$(asadmin -c "SELECT 1 FROM pg_roles WHERE rolname = '$VAULT_DB_USER'")" ]; then
	echo "CREATE ROLE :\"user\" LOGIN PASSWORD :'pw'" | asadmin -v user="$VAULT_DB_USER" -v pw="$VAULT_DB_PASSWORD"
fi
export PGPASSWORD="$VAULT_DB_PASSWORD"
asuser() { psql -qAt -v ON_ERROR_STOP=1 -h "$VAULT_DB_HOST" -p "$VAULT_DB_PORT" -U "$VAULT_DB_USER" "$@"; }
for db in master:sgmaster vault:sgvault dragnet:sgdragnet; do
	name=${db#*:}
	if [ -z "$(asadmin -c "SELECT 1 FROM pg_database WHERE datname = '$name'")" ]; then
		echo "CREATE DATABASE :\"db\" OWNER :\"user\"" | asadmin -v db="$name" -v user="$VAULT_DB_USER"
		# The scripts' batch lines (GO, and the database's CREATE and USE) are for the setup program.
		sed -e '/^GO\r\?$/d' -e '/^CREATE DATABASE /d' -e '/^USE /d' "$ROOT/db/${db%%:*}_ddl.sql" | asuser -d "$name" >/dev/null
		# A new sgmaster's admin gets the password of the settings; an installed one keeps its own.
		if [ "$name" = sgmaster ]; then
			HASH=$(VAULT_ADMIN_PASSWORD="$VAULT_ADMIN_PASSWORD" python3 -c 'import os,hashlib,base64;print(base64.b64encode(hashlib.sha256(os.environ["VAULT_ADMIN_PASSWORD"].encode("utf-16-le")).digest()).decode())')
			echo "UPDATE users SET password = :'hash' WHERE userid = 1" | asuser -d sgmaster -v hash="$HASH"
		fi
	fi
done

# The sites' settings
SITE="$ROOT/VaultService/src"
CONN="Host=$VAULT_DB_HOST;Port=$VAULT_DB_PORT;Username=$VAULT_DB_USER;Password=$VAULT_DB_PASSWORD"
INDEX="$ROOT/stubs/VaultIndexService"
TRACKER="$ROOT/Mantis/src"
DAV="$ROOT/telrara/src"
for dir in "$SITE" "$INDEX" "$TRACKER"; do
	cat > "$dir/connections.config" <<XML
<connectionStrings>
  <add name="sgmaster" connectionString="$CONN;Database=sgmaster" />
  <add name="sgvault" connectionString="$CONN;Database=sgvault" />
  <add name="sgdragnet" connectionString="$CONN;Database=sgdragnet" />
</connectionStrings>
XML
done
# The key that signs the session tokens, made once for this installation
[ -s "$RUN/token.key" ] || head -c 32 /dev/urandom | base64 > "$RUN/token.key"
TOKEN_KEY=$(cat "$RUN/token.key")
cat > "$SITE/log.config" <<XML
<appSettings>
  <add key="LogFile" value="$RUN/sgvault.log" />
  <add key="BackupFolder" value="$RUN/backups" />
  <add key="TokenKey" value="$TOKEN_KEY" />
</appSettings>
XML
cat > "$TRACKER/log.config" <<XML
<appSettings>
  <add key="LogDirectory" value="$RUN" />
  <add key="TokenKey" value="$TOKEN_KEY" />
</appSettings>
XML

mkdir -p "$RUN/dav"
cat > "$DAV/telrara.config" <<XML
<appSettings>
  <add key="telraraVaultServer" value="127.0.0.1:$VAULT_HTTP_PORT" />
  <add key="telraraRepository" value="$VAULT_DAV_REPOSITORY" />
  <add key="telraraWorkingDirectory" value="$RUN/dav" />
  <add key="vaultLogPath" value="$RUN/telrara.log" />
  <add key="telraraLogEnabled" value="true" />
</appSettings>
XML

# fastcgi-mono-server4 and nginx, and the stand-in mail server (stubs/SmtpSink)
"$ROOT/scripts/stop.sh" >/dev/null 2>&1 || true
nohup python3 "$ROOT/stubs/SmtpSink/smtp_sink.py" "$VAULT_SMTP_PORT" "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
echo $! > "$RUN/smtp.pid"
nohup fastcgi-mono-server4 /applications=/VaultService:"$SITE",/VaultIndexService:"$INDEX",/VaultPro:"$TRACKER",/telrara:"$DAV" /socket=tcp:127.0.0.1:$VAULT_FCGI_PORT \
	> "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
	access_log $RUN/nginx-access.log;
	client_body_temp_path $RUN;
	server {
		listen 127.0.0.1:$VAULT_HTTP_PORT;
		root $RUN/www;
		location ~ ^/(VaultService|VaultIndexService|VaultPro|telrara)(/|$) {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:$VAULT_FCGI_PORT;
		}
	}
}
CONF
mkdir -p "$RUN/www" && ln -sfn "$SITE" "$RUN/www/VaultService" && ln -sfn "$INDEX" "$RUN/www/VaultIndexService" && ln -sfn "$TRACKER" "$RUN/www/VaultPro" && ln -sfn "$DAV" "$RUN/www/telrara"
nginx -c "$RUN/nginx.conf"

# Wait for the services to answer (the first request compiles a site).
for i in $(seq 1 120); do
	if curl -sf "http://127.0.0.1:$VAULT_HTTP_PORT/VaultService/VaultService.asmx" >/dev/null &&
		curl -sf "http://127.0.0.1:$VAULT_HTTP_PORT/VaultPro/DragnetWebService.asmx" >/dev/null; then
		echo "Started: http://127.0.0.1:$VAULT_HTTP_PORT/VaultService/VaultService.asmx"
		echo "Started: http://127.0.0.1:$VAULT_HTTP_PORT/VaultPro/DragnetWebService.asmx"
		exit 0
	fi
	sleep 1
done
echo "The service did not answer; see $RUN" >&2
exit 1
