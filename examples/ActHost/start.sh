#!/bin/sh
# The start command: builds everything, runs the service stand-in on this machine (SERVICE_URL, by default
# http://127.0.0.1:5080) and the host stand-in with the plug-in; arguments such as MDS_token=abc reach the host.
set -e
cd "$(dirname "$0")/../.."
dotnet build LorviZa.slnx -nologo -v quiet
export SERVICE_URL="${SERVICE_URL:-http://127.0.0.1:5080}"
dotnet stubs/Service/bin/Debug/net10.0/Service.dll "${SERVICE_URL##*:}" &
trap 'kill $!' EXIT
mono examples/ActHost/bin/Debug/net48/ActHost.exe "$@"
