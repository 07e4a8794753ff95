# The README's commands: `make test` builds and runs all the tests, `make start` starts the game.
# Windows Forms needs a display: without one they run under Xvfb.
XVFB = $(if $(DISPLAY),,xvfb-run -a)

test:
	$(XVFB) dotnet test tests/touch15.Tests.csproj

start:
	dotnet build 001_touch15/touch15.csproj
	$(XVFB) mono 001_touch15/bin/Debug/net48/touch15.exe

.PHONY: test start
