#!/bin/sh
# Builds the Windows stand-in (win32.c) into the folder $1 under each name that Mono looks for.
set -e
out="$1"; here=$(dirname "$0")
mkdir -p "$out"
tmp="$out/.win32.$$.so"
gcc -shared -fPIC -O2 -o "$tmp" "$here/win32.c" -lX11 -lXRes
for name in user32 kernel32 wininet urlmon ieframe winmm; do
  cp "$tmp" "$out/.lib$name.$$.so" && mv -f "$out/.lib$name.$$.so" "$out/lib$name.so"
done
rm -f "$tmp"
