#!/bin/sh
# Stand-in for an FL Studio install: FL Studio, the host program, is not rebuilt here.
# Usage: fl-studio.sh [-x] ROOT [VERSION...]
# Makes ROOT/FL Studio N/Plugins/Fruity/Generators for each VERSION and records, under
# HKLM\SOFTWARE\Image-Line\Shared\Paths in Mono's registry (kept in $MONO_REGISTRY_PATH when set),
# "Image-Line" = ROOT (left out with -x) and "FL Studio" = an exe in the last VERSION's folder.
set -e
[ "$1" = -x ] && { x=1; shift; }
mkdir -p "$1"; root=$(cd "$1" && pwd); shift
code='var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Image-Line\Shared\Paths");'
[ -z "$x" ] && code="$code k.SetValue(\"Image-Line\", @\"$root\");"
for n; do mkdir -p "$root/FL Studio $n/Plugins/Fruity/Generators"; exe="$root/FL Studio $n/FL64.exe"; done
[ -n "$exe" ] && code="$code k.SetValue(\"FL Studio\", @\"$exe\");"
csharp -e "$code k.Close();"
