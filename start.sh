#!/usr/bin/env bash
# Builds the site and the SQL Server stand-in, starts them behind nginx on http://127.0.0.1:8080/
# and stops them all on exit. "./start.sh test" starts on a fresh database, runs the tests and stops.
set -e
root=$(cd "$(dirname "$0")" && pwd)
web=$root/src/HRSOFTWARE/HRSOFTWARE
run=$root/.run
mkdir -p "$run"
dotnet build "$web/HRSOFTWARE.csproj" -v q -nologo
dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -v q -nologo -o "$run/sqlserver"
[ "$1" = test ] && rm -f "$run/asset.db"
trap 'rc=$?; kill $(jobs -p) 2>/dev/null; wait; exit $rc' EXIT
trap 'exit 130' INT TERM
dotnet "$run/sqlserver/SqlServer.dll" "$web/App_Data/asset.sql" "$run/asset.db" 1433 &
fastcgi-mono-server4 /applications=/:"$web"/ /socket=tcp:127.0.0.1:9000 &
cat > "$run/nginx.conf" <<CONF
daemon off; user root; pid $run/nginx.pid; error_log $run/nginx.log;
events {}
http {
  access_log off; client_max_body_size 20m; client_body_temp_path $run; fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:8080;
    root $web;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" &
for i in $(seq 180); do curl -sf -o /dev/null http://127.0.0.1:8080/Login/Index && break; sleep 1; done
if [ "$1" = test ]; then
  dotnet test "$root/tests" -nologo | tee "$run/test.log"
  sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$run/test.log"
  grep -q "Failed: *0," "$run/test.log"
else
  echo "Open http://127.0.0.1:8080/"
  wait
fi
