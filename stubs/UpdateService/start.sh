#!/usr/bin/env bash
# Stand-in for the update web service (stubs/UpdateService): builds it, makes its site
# (prepare.sh), makes this machine trust the stand-in's root certificate (Mono's certificate
# store of this user, which the program's signature checks use), points the program at the
# stand-in and serves http://localhost:<port>/UpdateWebService.asmx until stopped.
# usage: start.sh <port> [<site>]     (site defaults to bin/site beside this script)
set -euo pipefail

if [ $# -lt 1 ] || [ $# -gt 2 ]; then
	echo "usage: $0 <port> [<site>]" >&2
	exit 1
fi
here=$(cd "$(dirname "$0")" && pwd)
site=${2:-$here/bin/site}

dotnet build "$here/UpdateService.csproj" -nologo -v quiet >&2
exe=$here/bin/Debug/UpdateService.exe
"$here/prepare.sh" "$site" "$exe" > /dev/null
certmgr -add -c Trust "$site/cert/root.cer" > /dev/null
exec mono "$exe" "$1" "$site" --point-client
