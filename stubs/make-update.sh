#!/usr/bin/env bash
# Makes a stand-in program update: <folder>/download/mmp20991231.zip holding the stand-in installer
# (stubs/setup, built by the README's build command) as mmp20991231.exe and one program file.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mkdir -p "$1" && cd "$1" && pwd)
rm -rf "$dir/content" "$dir/download" && mkdir -p "$dir/content" "$dir/download"
cp "$here/setup/bin/Debug/setup.exe" "$dir/content/mmp20991231.exe"
echo "program file of update 20991231" > "$dir/content/program.txt"
(cd "$dir/content" && python3 -c "import shutil; shutil.make_archive('../download/mmp20991231', 'zip', '.')")
echo "$dir/download/mmp20991231.zip"
