#!/usr/bin/env bash
# Starts the program here under Mono: a window with no arguments (under Xvfb when there is no
# display), a batch run with arguments. The exit code is the program's. The program talks to the
# HID stand-in (stubs/), built beside the exe when needed.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
exe="$root/src/bin/Debug/net48/GenericHid.exe"
dotnet build "$root/src/GenericHid.csproj" -nologo -v q >/dev/null
bash "$root/stubs/build.sh" "$(dirname "$exe")"
# Serial adapter stand-in (stubs/sk6100.c), for window runs: an SK6100 USB-to-I2C adapter on a
# pty with an SMBus chip (part 5295, I2C address 2C) and a HID-over-I2C chip (part 5294, address
# 2A); the port to type in Serial Settings is printed. SK6100_PORT changes that path,
# SK6100_FLASH_DIR the folder of the chips' flash files. The stand-in ends when the program does.
if [ $# -eq 0 ]; then
    sk="$root/stubs/bin"
    mkdir -p "$sk"
    [ "$sk/sk6100" -nt "$root/stubs/sk6100.c" ] || gcc -O2 -o "$sk/sk6100" "$root/stubs/sk6100.c"
    [ "$sk/libptyioctl.so" -nt "$root/stubs/ptyioctl.c" ] ||
        gcc -O2 -shared -fPIC -o "$sk/libptyioctl.so" "$root/stubs/ptyioctl.c" -ldl
    port="${SK6100_PORT:-${TMPDIR:-/tmp}/ttySK6100}"
    ( "$sk/sk6100" "$port" >/dev/null & adapter=$!
      while kill -0 $$ 2>/dev/null; do sleep 1; done; kill $adapter ) </dev/null >/dev/null 2>&1 &
    export LD_PRELOAD="$sk/libptyioctl.so${LD_PRELOAD:+:$LD_PRELOAD}"
    echo "Serial Settings port: $port (SMBus chip at 2C, HID over I2C chip at 2A)"
fi
if [ $# -eq 0 ] && [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono "$exe"
fi
exec mono "$exe" "$@"
