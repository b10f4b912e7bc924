#!/usr/bin/env bash
# Installs what is missing (Debian's Mono, Xvfb), builds every project, starts the stand-ins and
# runs every test.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v update-ca-certificates >/dev/null || need+=(ca-certificates)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build Backend.sln -nologo -v quiet
dotnet build stubs/WebApis -nologo -v quiet -o out/stubs/WebApis

# The web services' stand-in: an HTTP proxy on 127.0.0.1 whose TLS certificates come from a local
# test CA, trusted by the machine and by Mono. Tests reach it through the program's proxy setting.
# WEBAPIS_PROXY and WEBAPIS_CA may name another port and CA folder (a second checkout beside this one).
export WEBAPIS_PROXY=${WEBAPIS_PROXY:-127.0.0.1:8877}
ca=${WEBAPIS_CA:-out/ca}
port=${WEBAPIS_PROXY##*:}
dotnet out/stubs/WebApis/WebApis.dll make-ca "$ca" >/dev/null
if ! cmp -s "$ca/ca.crt" /usr/local/share/ca-certificates/backend-webapis-test-ca.crt; then
    cp "$ca/ca.crt" /usr/local/share/ca-certificates/backend-webapis-test-ca.crt
    update-ca-certificates >/dev/null 2>&1
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
dotnet out/stubs/WebApis/WebApis.dll "$port" "$ca" > out/webapis.log 2>&1 &
webapis=$!
trap 'kill $webapis 2>/dev/null || true' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done

# The MongoDB stand-in (stubs/MongoServer): a MongoDB wire-protocol server on 127.0.0.1 over its own
# data file. MONGOSERVER may name another port; the tests read it. Its stop joins the exit trap above.
export MONGOSERVER=${MONGOSERVER:-127.0.0.1:27821}
dotnet build stubs/MongoServer -nologo -v quiet -o out/stubs/MongoServer
dotnet out/stubs/MongoServer/MongoServer.dll "${MONGOSERVER##*:}" > out/mongoserver.log 2>&1 &
mongoserver=$!
trap "kill $mongoserver 2>/dev/null || true; $(trap -p EXIT | sed "s/^trap -- '\(.*\)' EXIT$/\1/")" EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/${MONGOSERVER##*:}) 2>/dev/null && break; sleep 0.2; done

dotnet test tests/Tests.csproj --no-build -nologo "$@"
