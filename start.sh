#!/usr/bin/env bash
# Demarre Dorvatro (http://127.0.0.1:8080/Dorvatro.asmx) et la doublure X3 (http://127.0.0.1:8081/CAdxWebServiceXmlCC.asmx)
# avec fastcgi-mono-server4 derriere nginx, sur une copie neuve des donnees de la doublure DocuWare.
# Arret : ./start.sh stop
set -e
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/.run
stop() {
    for f in "$RUN/nginx.pid" "$RUN/mono.pid"; do
        pid=$(cat "$f" 2>/dev/null) || continue
        kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
        rm -f "$f"
    done
}
stop
[ "$1" = stop ] && { echo "Dorvatro arrete"; exit 0; }

dotnet build -nologo -v q src/Dorvatro.csproj >/dev/null
rm -rf src/App_Data/docuware && mkdir -p src/App_Data/docuware "$RUN"
cp stubs/DocuWare.Platform.ServerClient/data/*.xml src/App_Data/docuware/

cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    server { listen 127.0.0.1:8080; root $ROOT/src; location / { include /etc/nginx/fastcgi.conf; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9000; } }
    server { listen 127.0.0.1:8081; root $ROOT/stubs/SageX3; location / { include /etc/nginx/fastcgi.conf; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9000; } }
}
CONF
nohup fastcgi-mono-server4 --applications="*:8080:/:$ROOT/src,*:8081:/:$ROOT/stubs/SageX3" \
    --socket=tcp:127.0.0.1:9000 >"$RUN/mono.log" 2>&1 &
echo $! >"$RUN/mono.pid"
nginx -c "$RUN/nginx.conf" -p "$RUN"

# Le premier appel compile les pages : on attend les deux WSDL
for url in http://127.0.0.1:8080/Dorvatro.asmx?WSDL http://127.0.0.1:8081/CAdxWebServiceXmlCC.asmx?WSDL; do
    for i in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done
    curl -sf -o /dev/null "$url" || { echo "$url ne repond pas (voir $RUN/mono.log)"; exit 1; }
done
echo "Dorvatro : http://127.0.0.1:8080/Dorvatro.asmx ; doublure X3 : http://127.0.0.1:8081/CAdxWebServiceXmlCC.asmx ; arret : ./start.sh stop"
