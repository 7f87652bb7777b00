#!/usr/bin/env bash
# Builds PrilaTro here (Linux: the dotnet SDK builds it, Mono runs it) with the stand-ins of stubs/.
#   bash build.sh deps    installs Debian's packages that are missing
#   bash build.sh         deps, then builds the program, the tests and the printer stand-in
#   bash build.sh test    the build, then all tests under Xvfb (cupsd and its WinPrinter queue started when missing)
#   bash build.sh start   the build, then starts the program (on $DISPLAY, else under Xvfb)
set -euo pipefail
cd "$(dirname "$0")"

deps() {
    local missing="" package
    for package in mono-complete xvfb xauth cups printer-driver-cups-pdf gcc; do
        dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
    fi
}

build() {
    deps
    dotnet build tests/PrilaTro.Tests.csproj -c Release
    # the printer stand-in, beside the program and beside the test assembly
    local out
    for out in src/PrilaTro/bin/Release/net48 tests/bin/Release/net48; do
        gcc -shared -fPIC -o "$out/libwinspool.drv.so" stubs/winspool/winspool.c
    done
}

case "${1:-build}" in
deps)
    deps
    ;;
build)
    build
    ;;
test)
    build
    lpstat -r | grep -q "is running" || cupsd
    until lpstat -r | grep -q "is running"; do sleep 1; done
    lpstat -p WinPrinter >/dev/null 2>&1 || lpadmin -p WinPrinter -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
    # the tests' spool folder and home (tests/test.runsettings), new for each run
    rm -rf /tmp/prilatro-tests
    mkdir -p /tmp/prilatro-tests/spool /tmp/prilatro-tests/home
    xvfb-run -a dotnet test tests/PrilaTro.Tests.csproj -c Release --no-build
    ;;
start)
    build
    export WINSPOOL_DIR="${WINSPOOL_DIR:-$HOME/winspool}" MONO_IOMAP=all
    mkdir -p "$WINSPOOL_DIR"
    cd src/PrilaTro/bin/Release/net48
    if [ -n "${DISPLAY:-}" ]; then exec mono PrilaTro.exe; else exec xvfb-run -a mono PrilaTro.exe; fi
    ;;
*)
    echo "usage: bash build.sh [deps|build|test|start]" >&2
    exit 2
    ;;
esac
