#!/bin/sh
# Starts the program as an installed copy runs: builds it, runs the installer stand-in (which
# leaves an existing install alone), starts Xvfb where no display is set, then runs it under Mono
# with xchm as the help viewer where MONO_HELP_VIEWER names none.
set -e
cd "$(dirname "$0")"
dotnet build Evbedex.csproj -c Release -o out -nologo -v q -clp:ErrorsOnly
mcs -nologo -out:out/Installer.exe stubs/Installer/Installer.cs
mcs -nologo -out:out/notepad.exe stubs/Notepad/Notepad.cs
mono out/Installer.exe out
if [ -z "$DISPLAY" ]; then
	n=99
	while [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
	Xvfb :$n -screen 0 1280x1024x24 >/dev/null 2>&1 &
	trap "kill $! 2>/dev/null" EXIT
	export DISPLAY=:$n
	sleep 1
fi
export MONO_HELP_VIEWER="${MONO_HELP_VIEWER:-xchm}"
MONO_IOMAP=all mono out/Evbedex.exe "$@"
