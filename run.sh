#!/usr/bin/env bash
# Starts the program here under Mono: a window with no arguments (under Xvfb when there is no
# display), a batch run with arguments. The exit code is the program's. The program talks to the
# HID stand-in (stubs/), built beside the exe when needed.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
exe="$root/src/bin/Debug/net48/GenericHid.exe"
dotnet build "$root/src/GenericHid.csproj" -nologo -v q >/dev/null
bash "$root/stubs/build.sh" "$(dirname "$exe")"
if [ $# -eq 0 ] && [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono "$exe"
fi
exec mono "$exe" "$@"
