# make build   builds every part, the stand-ins and the tests
# make test    builds, provisions a fresh directory server, and runs all tests under Mono
# make run     builds and starts the program (the directory server is reused when running)
RUNNER = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
TESTS = $(wildcard tests/*.Tests/bin/Debug/net48/*.Tests.dll)

.PHONY: build test run

build:
	dotnet build TelraLin.slnx -nologo -v q

test: build
	scripts/dc.sh fresh
	scripts/with-env.sh mono $(RUNNER) $(wildcard tests/*.Tests/bin/Debug/net48/*.Tests.dll) -noshadow -parallel none

run: build
	scripts/dc.sh start
	scripts/with-env.sh mono TelraLin/bin/Debug/net48/TelraLin.exe
