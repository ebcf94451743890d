/*
 * Stand-in for the three kernel32.dll library calls that CylaRix.Proxies makes, for Linux.
 * LoadLibrary, GetProcAddress and FreeLibrary do their work with dlopen, dlsym and dlclose.
 * Built as libkernel32.so; CylaRix.Proxies.dll.config maps kernel32.dll to it under Mono.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>

void *LoadLibrary(const char *name)
{
    void *module = dlopen(name, RTLD_NOW);
    if (module == NULL)
    {
        errno = ENOENT;
    }
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    void *pointer = dlsym(module, name);
    if (pointer == NULL)
    {
        errno = ENOENT;
    }
    return pointer;
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
