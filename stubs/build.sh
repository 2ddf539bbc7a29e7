#!/usr/bin/env bash
# Builds the HID stand-in libhidstub.so into the folder given (where GenericHid.exe is) and adds
# (again) the dllmap of dllmap.xml to that folder's GenericHid.exe.config, keeping the build's part.
# The map names the library by its absolute path: test runners may load a shadow copy of the exe.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="$(cd "$1" && pwd)"
[ "$out/libhidstub.so" -nt "$here/hidstub.c" ] ||
    gcc -shared -fPIC -O2 -Wall -pthread -o "$out/libhidstub.so" "$here/hidstub.c"
cfg="$out/GenericHid.exe.config"
[ -f "$cfg" ] || printf '<configuration>\n</configuration>\n' > "$cfg"
{ sed -e '/<!-- HID stand-in/,/<!-- end of HID stand-in/d' -e '/<\/configuration>/,$d' "$cfg"
  sed "s|libhidstub.so|$out/libhidstub.so|" "$here/dllmap.xml"; echo '</configuration>'; } > "$cfg.new"
mv "$cfg.new" "$cfg"
