#!/bin/bash
# Builds both parts and the stand-ins into bin/ with Mono's mcs and gcc.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -o bin/libkernel32stub.so stubs/kernel32.c
mcs -nologo -sdk:4.8 -out:bin/FileDispatcher.exe File_Dispatcher/FileDispatcher_2010.cs
cp File_Dispatcher/FileDispatcher.exe.config File_Dispatcher/FileDispatcher.ini bin/
mcs -nologo -target:library -out:bin/cttrktch.dll stubs/cttrktch.cs
mcs -nologo -unsafe -sdk:4.8 -r:System.Windows.Forms -r:System.Drawing -r:bin/cttrktch.dll -out:bin/DrawBarRunner.exe testprogram.testitem/*.cs
