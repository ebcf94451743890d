# Builds the native stand-ins in stubs/, both parts and the example, then runs the tests.
STUBS = stubs/bin/libkernel32.so stubs/bin/cbwin.dll stubs/bin/libmsi.so

all: $(STUBS)
	dotnet build example
	dotnet test tests

stubs/bin/libkernel32.so: stubs/kernel32.c
stubs/bin/libkernel32.so: LDFLAGS = -ldl -Wl,-rpath,'$$ORIGIN'
stubs/bin/cbwin.dll: stubs/cbwin.c
stubs/bin/libmsi.so: stubs/msi.c

$(STUBS):
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -o $@ $< $(LDFLAGS)
