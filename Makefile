# The README's commands: `make test` builds and runs all the tests, `make start` starts the game.
# Windows Forms needs a display: without one they run under Xvfb. The stand-ins in stubs/ take
# the place of the device's coredll.dll and of the sound card.
XVFB = $(if $(DISPLAY),,xvfb-run -a)
export LD_LIBRARY_PATH := $(CURDIR)/stubs
export ALSA_CONFIG_PATH := $(CURDIR)/stubs/asound.conf

stubs/libcoredll.so: stubs/coredll.c
	gcc -shared -fPIC -O2 -o $@ $< -lgdiplus -lm

test: stubs/libcoredll.so
	$(XVFB) dotnet test tests/touch15.Tests.csproj

start: stubs/libcoredll.so
	dotnet build 001_touch15/touch15.csproj
	$(XVFB) mono 001_touch15/bin/Debug/net48/touch15.exe

.PHONY: test start
