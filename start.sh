#!/bin/sh
# Builds SenseTimeTracker and starts it under Mono with the stand-ins from stubs/: the device
# libraries beside the program (and on LD_LIBRARY_PATH, where Mono looks for ole32), and the
# release page server on loopback as the program's HTTP proxy.
set -e
cd "$(dirname "$0")"
dotnet build SenseTimeTracker/SenseTimeTracker.csproj -nologo -v quiet
out="$PWD/SenseTimeTracker/bin/Debug/net48"
port="${RELEASE_PORT:-8765}"
python3 stubs/releases/release_server.py "$port" &
server=$!
trap 'kill $server' EXIT INT TERM
export LD_LIBRARY_PATH="$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export http_proxy="http://127.0.0.1:$port"
cd "$out"
mono SenseTimeTracker.exe "$@"
