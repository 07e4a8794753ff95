# The README's commands: `make test` builds and runs all the tests, `make start` starts the game.
# Windows Forms needs a display: without one they run under Xvfb. stubs/run puts the stand-ins of
# stubs/ in place of the device's coredll.dll, the sound card and the outside servers.
XVFB = $(if $(DISPLAY),,xvfb-run -a)

stubs/libcoredll.so: stubs/coredll.c
	gcc -shared -fPIC -O2 -o $@ $< -lgdiplus -lm

test: stubs/libcoredll.so
	dotnet build tests/touch15.Tests.csproj
	stubs/run $(XVFB) dotnet test --no-build tests/touch15.Tests.csproj

start: stubs/libcoredll.so
	dotnet build touch15/touch15.csproj
	stubs/run $(XVFB) mono touch15/bin/Debug/net48/touch15.exe

.PHONY: test start
