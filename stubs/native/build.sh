#!/bin/bash
# Builds the native stand-ins for the Windows DLL calls that Mono lacks (see README):
# every stubs/native/<name>.c becomes stubs/native/bin/lib<name>.so, mapped by a Mono dllmap.
set -e
cd "$(dirname "$0")"
mkdir -p bin
for c in *.c; do
  [ -e "$c" ] || continue
  cc -shared -fPIC -O2 -o "bin/lib${c%.c}.so" "$c"
done
