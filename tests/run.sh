#!/usr/bin/env bash
# Builds the program and the tests, and runs the tests under Mono and Xvfb (three screens, the
# first primary), with the registry and home in a fresh folder.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export SPACEWALL_STATE=/tmp/spacewall-tests-$$
export MONO_REGISTRY_PATH="$SPACEWALL_STATE/registry" HOME="$SPACEWALL_STATE/home"
mkdir -p "$MONO_REGISTRY_PATH" "$HOME"
trap 'rm -rf "$SPACEWALL_STATE"' EXIT
timeout 600 xvfb-run -a -s "-screen 0 800x600x24 -screen 1 640x480x24 -screen 2 640x480x24 +xinerama" \
    mono "$runner" bin/Debug/net48/ChromiumConcept.Tests.dll -noshadow "$@" < /dev/null
