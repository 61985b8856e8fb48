#!/usr/bin/env bash
# Starts MELVABEX: MariaDB, the licence, push, update and IM server stand-ins, fastcgi-mono-server4 and nginx on 127.0.0.1:8080.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=$root/.run
mkdir -p "$run/nginx"
export MONO_IOMAP=all
bash scripts/db.sh
dotnet build 004_MELVABEX/MELVABEX.csproj -nologo -v q
# A stand-in (stubs/<folder>/server.py) on its port, once; its pid and log under .run/<name>.
stub() {
  if [ -d "stubs/$2" ] && ! [ -f "$run/$1.pid" ]; then
    (python3 "stubs/$2/server.py" 127.0.0.1 "$3" >"$run/$1.log" 2>&1 & echo $! >"$run/$1.pid")
  fi
}
stub license LicenseServer 8091
stub push Push 8092
stub easemob Easemob 8094
stub update UpdateServer 8093
stub sms Sms 8100
# The mail server (Debian's dovecot with stubs/Mail/dovecot.conf): IMAP 127.0.0.1:8110, POP3 8111.
stub mail Mail 8110
if ! [ -f "$run/fastcgi.pid" ]; then
  (fastcgi-mono-server4 /applications=/:"$root/004_MELVABEX" /socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1 & echo $! >"$run/fastcgi.pid")
fi
cat >"$run/nginx/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy; uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:8080;
    root $root/004_MELVABEX;
    # As IIS hides bin/: the assemblies, the build's obj/ and the objects file are not served.
    location ~ ^/(bin|obj|credential)/ { return 404; }
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
[ -f "$run/nginx/nginx.pid" ] || nginx -c "$run/nginx/nginx.conf"
for i in $(seq 1 30); do (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null && break; sleep 1; done
echo "MELVABEX: http://127.0.0.1:8080/"
