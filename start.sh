#!/usr/bin/env bash
# Starts welviZo as it runs on a shop's machine: from the Materials Manager folder (here the stand-in install
# .run/install, made once by stubs/make-install.sh), with the stand-in services running and stubs/ first on
# PATH (Notepad.exe). Without a display it opens Xvfb :99 with a window manager and a tray (trayer).
# Arguments go to the program, e.g. "bash start.sh runfullsync".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 001_welviZo/welviZo.csproj -nologo -v q
bash stubs/services.sh stop
bash stubs/services.sh
install=.run/install
[ -f "$install/Materials Manager.ini" ] || bash stubs/make-install.sh "$install"
# The build goes into the install; a welviZo.exe.config already there (what Options saved) stays.
[ -f "$install/welviZo.exe.config" ] || cp 001_welviZo/bin/Debug/welviZo.exe.config "$install/"
find 001_welviZo/bin/Debug -mindepth 1 -maxdepth 1 ! -name welviZo.exe.config -exec cp -r {} "$install/" \;
export PATH="$PWD/stubs:$PATH"
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
  export DISPLAY=:99
  sleep 1
  openbox >/dev/null 2>&1 &
  trayer --edge bottom --align right --widthtype pixel --width 120 --heighttype pixel --height 28 >/dev/null 2>&1 &
  echo "display :99 (look at it with: DISPLAY=:99 import -window root screen.png)"
fi
cd "$install"
exec mono welviZo.exe "$@"
