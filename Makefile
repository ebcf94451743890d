# Builds the native stand-ins in stubs/, both parts and the example, then runs the tests.
STUBS = stubs/bin/libkernel32.so stubs/bin/cbwin.dll stubs/bin/libmsi.so

all: $(STUBS)
	dotnet build example
	dotnet test tests

stubs/bin/libkernel32.so: stubs/kernel32.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -o $@ $< -ldl -Wl,-rpath,'$$ORIGIN'

stubs/bin/cbwin.dll: stubs/cbwin.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -o $@ $<

stubs/bin/libmsi.so: stubs/msi.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -o $@ $<
