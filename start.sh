#!/usr/bin/env bash
# Starts the update manager with its stand-ins (see README): builds the solution and the Windows
# API stand-in, lays out the suite stand-in, starts the update-service stand-in on a free localhost
# port (it points the program's FileLocation database at itself), then starts the program on the
# suite folder under $DISPLAY, or under Xvfb when there is none. Stopping the program stops the
# stand-in. Extra arguments go to the program (e.g. /background).
set -euo pipefail
cd "$(dirname "$0")"
state=${UPDATE_MANAGER_STANDINS:-$HOME/.cache/update-manager-stand-ins}
dotnet build UpdateManager.slnx -nologo -v quiet
make -s -C stubs/WinApi
stubs/Suite/layout.sh "$state/suite" > /dev/null
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
stubs/UpdateService/start.sh "$port" "$state/site" &
service=$!
trap 'kill $service 2> /dev/null || true' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do
	kill -0 $service 2> /dev/null || { echo "the update service stand-in did not start" >&2; exit 1; }
	sleep 0.5
done
# The translation database (English, German) goes where the program looks for it, unless one is
# there; the stand-in has made the update manager's common folder and its Database folder.
common="$HOME/ZALRIVO/PG5 Update Manager"
[ -e "$common/Database/TextTranslate.xml" ] || cp 006_UpdateManagerViewForms/Database/TextTranslate.xml "$common/Database/"
export MONO_IOMAP=all
# Under the C locale Mono runs in the invariant culture, for which the program has no texts.
case "${LANG:-C}" in C | C.* | POSIX) export LANG=en_US.UTF-8 ;; esac
export LD_LIBRARY_PATH="$PWD/stubs/WinApi/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# The user32 stand-in stands in for the suite's window too: the messages posted to it go here.
export SPM_WINDOW_MESSAGES="$state/suite/spm-window-messages.txt"
echo "Messages to the suite's window: $SPM_WINDOW_MESSAGES"
# The help (README): compiled beside the program, copied into the update manager's common folder.
(cd 006_UpdateManagerViewForms/Help && chmcmd UpdateManagerHelp.hhp > /dev/null)
cp 006_UpdateManagerViewForms/bin/Debug/UpdateManagerHelp_en.chm "$common/"
export MONO_HELP_VIEWER="$PWD/help-viewer.sh"
program=(mono 006_UpdateManagerViewForms/bin/Debug/UpdateManagerView_Forms.exe "/InstallDir=$state/suite" "$@")
if [ -n "${DISPLAY:-}" ]; then
	"${program[@]}"
else
	xvfb-run -a -s "-screen 0 1280x1024x24" "${program[@]}"
fi
