# Builds the stand-ins for the board's native libraries, runs the tests, and starts each service
# in the foreground under mono-service on a scratch copy of the stand-in board.
LIBS = stubs/lib/libreadConfig.so stubs/lib/libmxsp.so stubs/lib/libmx5Gpower.so
SCRATCH = $(CURDIR)/scratch
export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(CURDIR)/stubs/lib:$(LD_LIBRARY_PATH)

.PHONY: native test serial power

native: $(LIBS)

stubs/lib/lib%.so: stubs/board.c
	mkdir -p stubs/lib
	gcc -shared -fPIC -o $@ $<

test: native
	dotnet test tests

serial: native
	dotnet build 001_SerialInterfaceService
	rm -rf $(SCRATCH)/serial && mkdir -p $(SCRATCH)/serial
	cp -r stubs/board stubs/registry $(SCRATCH)/serial/
	BOARD_DIR=$(SCRATCH)/serial/board MONO_REGISTRY_PATH=$(SCRATCH)/serial/registry \
	mono-service --no-daemon -d:$(CURDIR)/001_SerialInterfaceService/bin/Debug/net48 \
	-l:$(SCRATCH)/serial/serial.lock SerialInterfaceService.exe

power: native
	dotnet build 002_Mx5GPowerService
	rm -rf $(SCRATCH)/power && mkdir -p $(SCRATCH)/power
	cp -r stubs/board $(SCRATCH)/power/
	BOARD_DIR=$(SCRATCH)/power/board MONO_EVENTLOG_TYPE=local:$(SCRATCH)/power/eventlog \
	mono-service --no-daemon -d:$(CURDIR)/002_Mx5GPowerService/bin/Debug/net48 \
	-l:$(SCRATCH)/power/power.lock Mx5GPowerService.exe
