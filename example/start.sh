#!/usr/bin/env bash
# Builds the connector, lays out this web root from its two parts and serves it with nginx and the
# Mono FastCGI server on http://127.0.0.1:8080/ until stopped (Ctrl+C).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"

need=()
{ command -v mono >/dev/null && [ -f /usr/lib/mono/4.5/System.Web.Mvc.dll ]; } || need+=(mono-devel libmono-system-web-mvc3.0-cil)
command -v nginx >/dev/null || need+=(nginx)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi

for part in "$root"/Sitecore.Connector.CMP/*.csproj "$root"/Sitecore.Connector.ContentHub.DAM/*.csproj; do
  dotnet build "$part" -c Release
done
mkdir -p "$here/bin" "$here/App_Config/Include" "$here/App_Data/items" "$here/Views/MContentHub" "$here/App_Data/ServiceBus/localhost/hub_in/replies"
for output in "$root"/Sitecore.Connector.*/bin/Release/net48; do
  cp "$output"/*.dll "$here/bin/"
done
cp "$root"/Sitecore.Connector.*/App_Config/Include/*.config "$here/App_Config/Include/"
cp "$root"/Sitecore.Connector.*/App_Data/items/*.xml "$here/App_Data/items/"
cp "$root"/Sitecore.Connector.ContentHub.DAM/Views/MContentHub/*.cshtml "$here/Views/MContentHub/"

conf="$(mktemp -d)/nginx.conf"
cat > "$conf" <<NGINX
pid $(dirname "$conf")/nginx.pid;
error_log stderr;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $here;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
NGINX
fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:9000 &
trap 'kill $! 2>/dev/null' EXIT
echo "Serving $here on http://127.0.0.1:8080/"
nginx -c "$conf" -g 'daemon off;'
