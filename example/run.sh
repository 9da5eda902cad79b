#!/bin/sh
# Starts the stand-in recorders (NX400 on 127.0.0.1:18080, FTP 18021; NX300 on 127.0.0.1:18081, FTP 18022)
# and runs the host example for one job:  example/run.sh [--no-recorder] <job> <args...>
# --no-recorder runs the host with the recorders stopped. The recorders' lines are prefixed with [recorder].
set -e
cd "$(dirname "$0")/.."
dotnet build example/Nx400Host/Nx400Host.csproj -nologo -v q >/dev/null
dotnet build stubs/Nx400Recorder/Nx400Recorder.csproj -nologo -v q >/dev/null
rec=stubs/Nx400Recorder/bin/Debug/net48
if [ "$1" = "--no-recorder" ]; then
    shift
else
    # the recorders' process ids (not sed's) go to a file: only they are stopped at the end
    pids=$(mktemp)
    trap 'kill $(cat "$pids" 2>/dev/null) 2>/dev/null || true; rm -f "$pids"' EXIT INT TERM
    { mono $rec/Nx400Recorder.exe 18080 18021 $rec/Recorder.xml --camera-ports 2>/dev/null & echo $! >>"$pids"; } | sed -u 's/^/[recorder NX400] /' &
    { mono $rec/Nx400Recorder.exe 18081 18022 $rec/RecorderNX300.xml 2>/dev/null & echo $! >>"$pids"; } | sed -u 's/^/[recorder NX300] /' &
    # wait until both recorders listen (at most 30 s)
    python3 -c 'import socket, time
for port in (18080, 18081):
    for _ in range(300):
        try:
            socket.create_connection(("127.0.0.1", port), 1).close(); break
        except OSError:
            time.sleep(0.1)'
fi
xvfb-run -a mono example/Nx400Host/bin/Debug/net48/Nx400Host.exe "$@"
sleep 1
