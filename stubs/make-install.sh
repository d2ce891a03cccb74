#!/usr/bin/env bash
# Stand-in for a Materials Manager install (the host program, which is not rebuilt): the folder that the
# processor reads. bash stubs/make-install.sh <folder>  makes <folder> with "Materials Manager.ini",
# the database (SQLite, from schema.sql), version.ini, and the folders CCC, Backups and ROImport.
set -euo pipefail
dir=$(mkdir -p "$1" && cd "$1" && pwd)
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$dir/CCC" "$dir/Backups" "$dir/ROImport"
rm -f "$dir/MMData.mdb"
sqlite3 "$dir/MMData.mdb" < "$here/schema.sql"
cat > "$dir/Materials Manager.ini" <<INI
[Settings]
DATABASEFILE=$dir/MMData.mdb
PROCESS=8F3A61D0C2B47E95
ROFilePath=$dir/ROImport
INI
cat > "$dir/version.ini" <<INI
[Version]
InstalledLevel=20260101
Product=Materials Manager
UpdateRequired=0
INI
echo "$dir"
