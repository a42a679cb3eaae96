# `make test` builds the winmm stand-in and runs the tests; `make run` builds and starts G79Upd.
STUB = stubs/winmm/libwinmm.so
export LD_LIBRARY_PATH := $(CURDIR)/stubs/winmm
# The stand-in's MIDI devices read midi-in-N and write midi-out-N in this folder
export WINMM_STUB_DIR ?= $(CURDIR)/stubs/winmm

test: $(STUB)
	dotnet test tests/G79Upd.Tests

run: $(STUB)
	dotnet build src/G79Upd
	mono src/G79Upd/bin/Debug/net48/G79Upd.exe

$(STUB): stubs/winmm/winmm.c
	gcc -shared -fPIC -o $@ $< -lpthread

.PHONY: test run
