#!/bin/bash
# Builds the tests against bin/ (run build.sh first) and runs them under Xvfb.
set -e
cd "$(dirname "$0")/.."
mcs -nologo -unsafe -sdk:4.8 -r:System.Windows.Forms -r:System.Drawing -r:bin/cttrktch.dll -r:bin/DrawBarRunner.exe -out:bin/Tests.exe tests/*.cs
xvfb-run -a -s "-screen 0 1024x768x24" mono bin/Tests.exe
