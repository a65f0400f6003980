#!/usr/bin/env bash
# Stand-in for the update web service (stubs/UpdateService): makes the site the stand-in serves
# from catalogue/ beside this script:
#   <site>/catalogue.xml    copied
#   <site>/files/           catalogue/files/*: a directory named *.exe is compiled (mcs) and
#                           Authenticode-signed (signcode), any other directory is zipped (zip),
#                           a file is copied; made anew on each run
#   <site>/signing.pfx      the publisher certificate with its key (no password), made once:
#   <site>/cert/            root.cer root.pvk (a stand-in root, to be trusted on this machine),
#                           leaf.pvk leaf.cer leaf.spc (the publisher, signed by that root)
# The publisher's name is the first of the program's RequiredFileSigningSubjects, as
# "<UpdateService.exe> --signing-subject" prints it.
# usage: prepare.sh <site> <UpdateService.exe>
set -euo pipefail

if [ $# -ne 2 ]; then
	echo "usage: $0 <site> <UpdateService.exe>" >&2
	exit 1
fi
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1/cert"
site=$(cd "$1" && pwd)
cert=$site/cert

if [ ! -f "$site/signing.pfx" ]; then
	subject=$(mono "$2" --signing-subject)
	(
		cd "$cert"
		rm -f root.cer root.pvk leaf.pvk leaf.cer leaf.spc
		makecert -r -n "CN=Update service stand-in root" -cy authority -sv root.pvk root.cer > /dev/null
		# makecert writes either the .pfx or the .cer: the same certificate twice (same key, serial
		# and validity; makecert ends a -b day at 23:59:59, hence yesterday) gives both.
		leaf=(-n "CN=$subject" -ic root.cer -iv root.pvk -cy end -eku 1.3.6.1.5.5.7.3.3 -# "$(date +%s)"
			-b "$(date -u -d yesterday +%m/%d/%Y)" -e 12/31/2039 -sv leaf.pvk)
		makecert "${leaf[@]}" -p12 "$site/signing.pfx.new" "" unused.cer > /dev/null
		makecert "${leaf[@]}" leaf.cer > /dev/null
		cert2spc leaf.cer root.cer leaf.spc > /dev/null
		rm -f unused.cer
	)
	mv "$site/signing.pfx.new" "$site/signing.pfx"
fi

cp "$here/catalogue/catalogue.xml" "$site/catalogue.xml"
rm -rf "$site/files"
mkdir "$site/files"
for source in "$here/catalogue/files/"*; do
	name=$(basename "$source")
	target=$site/files/$name
	if [ -d "$source" ] && [[ $name == *.exe ]]; then
		mcs -nologo -out:"$target" "$source"/*.cs
		signcode -spc "$cert/leaf.spc" -v "$cert/leaf.pvk" -a sha256 -n "$name" "$target" > "$site/files/.signcode.log" \
			|| { cat "$site/files/.signcode.log" >&2; exit 1; }
		rm -f "$target.bak" "$site/files/.signcode.log"
	elif [ -d "$source" ]; then
		if command -v zip > /dev/null; then
			(cd "$source" && zip -q -X -r "$target" .)
		else
			(cd "$source" && python3 -m zipfile -c "$target" *)
		fi
	else
		cp -p "$source" "$target"
	fi
done
echo "$site"
