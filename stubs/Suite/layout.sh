#!/usr/bin/env bash
# Stand-in for an installation of the host suite (PG5 2.1): builds the suite stand-in projects
# beside this script and lays out <targetdir> as the suite's installation folder, for the update
# manager's /InstallDir=<targetdir>:
#
#   <targetdir>/LanverexLib52.dll Spglib52.dll Saialib52.dll Sfup52.exe SInstall52.exe  (2.1.300.0)
#   <targetdir>/FW/                  firmware shipped with the suite (.blk, made here)
#   <targetdir>/Documents/           common documents (LanverexLib.GetCommonDocumentsDir)
#       Libs/BasicIo/                library LX_BASIC_IO V2.1.100 (.saialin)
#       Templates/Heating.stplib     Fupla templates LX_HEATING_TEMPLATES V1.0.2 (+ Heating/)
#       Projects/HeatingSample.zip   sample project LX_SAMPLE_HEATING V1.0.0
#       LocalDir/ Archive/           (no USER.KEY: no key files are made)
#   <targetdir>/AppData/             user local application data (no REGISTRATION.KEY)
#
# Documents/Firmware/ is not made: the update manager copies FW/ there on its first check.
# Firmware in FW/: module LX3.M5540 (id 0111) 1.20.04, module LX1.M2120 (ids 0203 0204) 1.14.20.
# Files already in <targetdir> are replaced; nothing else there is removed.
set -euo pipefail

if [ $# -ne 1 ]; then
	echo "usage: $0 <targetdir>" >&2
	exit 1
fi
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
target=$(cd "$1" && pwd)

dotnet build "$here/Suite.slnx" -c Release -nologo -v quiet >&2
for f in LanverexLib52/bin/Release/LanverexLib52.dll Spglib52/bin/Release/Spglib52.dll \
	Saialib52/bin/Release/Saialib52.dll Sfup52/bin/Release/Sfup52.exe SInstall52/bin/Release/SInstall52.exe; do
	cp "$here/$f" "$target/"
done

mkdir -p "$target/Documents/LocalDir" "$target/Documents/Archive" "$target/Documents/Projects" "$target/AppData"
cp -R "$here/data/Documents/." "$target/Documents/"
rm -f "$target/Documents/Projects/HeatingSample.zip"
if command -v zip > /dev/null; then
	(cd "$here/data/SampleProject" && zip -q -X "$target/Documents/Projects/HeatingSample.zip" HeatingSample.lanverex5pj)
else
	(cd "$here/data/SampleProject" && python3 -m zipfile -c "$target/Documents/Projects/HeatingSample.zip" HeatingSample.lanverex5pj)
fi

# --- firmware (.blk as 007 FileInformation.Blk reads it) ---
# 88 88 88 00, big-endian header size, then little-endian fields type/length/value, then the code.
le32() { printf "\\x$(printf %02x $(($1 & 255)))\\x$(printf %02x $((($1 >> 8) & 255)))\\x$(printf %02x $((($1 >> 16) & 255)))\\x$(printf %02x $((($1 >> 24) & 255)))"; }
be32() { printf "\\x$(printf %02x $((($1 >> 24) & 255)))\\x$(printf %02x $((($1 >> 16) & 255)))\\x$(printf %02x $((($1 >> 8) & 255)))\\x$(printf %02x $(($1 & 255)))"; }
le16() { printf "\\x$(printf %02x $(($1 & 255)))\\x$(printf %02x $((($1 >> 8) & 255)))"; }
field_string() { le32 "$1"; le32 $((${#2} + 1)); printf '%s\0' "$2"; } # type, text (with its \0)

# blk <file> <module name> <version> <date dd.mm.yyyy/hh:mm:ss> <module id>...
blk() {
	local file=$1 module=$2 version=$3 date=$4
	shift 4
	local work code header id
	work=$(mktemp -d)
	code=$work/code
	header=$work/header
	printf 'Stand-in firmware code of %s %s.\n' "$module" "$version" > "$code"
	local size crc
	size=$(wc -c < "$code")
	crc=$((16#$(gzip -c < "$code" | tail -c 8 | head -c 4 | od -An -tx4 | tr -d ' \n')))
	{
		field_string 1 "$module"
		le32 2; le32 8; le32 "$size"; le32 "$crc"
		field_string 4 "$version"
		field_string 5 "$date"
		field_string 6 "Suite stand-in"
		le32 8; le32 4; le32 0
		le32 9; le32 $((2 + 2 * $#)); le16 $#
		for id in "$@"; do le16 $((16#$id)); done
	} > "$header"
	mkdir -p "$(dirname "$file")"
	{
		printf '\x88\x88\x88\x00'
		be32 "$(wc -c < "$header")"
		cat "$header" "$code"
	} > "$file"
	rm -rf "$work"
}
blk "$target/FW/LX3/LX3M5540_1.20.04.blk" LX3.M5540 1.20.04 "14.03.2023/10:00:00" 0111
blk "$target/FW/LX1/LX1M2120_1.14.20.blk" LX1.M2120 1.14.20 "02.02.2022/08:30:00" 0203 0204

echo "$target"
