/*
 * Stand-in for the Windows Installer engine's msi.dll, built as libmsi.so: only the calls that
 * WiX's DTF makes to open a package session, read and write its properties, and close it.
 * Each session has its own property table; unset properties read as empty; no run mode is on.
 * Strings are UTF-16, as DTF passes them.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define MAX_SESSIONS 256

typedef uint16_t wchar16;

struct property
{
    wchar16 *name;
    wchar16 *value;
    struct property *next;
};

static struct
{
    int open;
    struct property *properties;
} sessions[MAX_SESSIONS];

static const wchar16 empty[1] = { 0 };

static size_t length16(const wchar16 *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
    {
        length++;
    }
    return length;
}

static wchar16 *copy16(const wchar16 *text)
{
    size_t size = (length16(text) + 1) * sizeof(wchar16);
    wchar16 *copy = malloc(size);
    memcpy(copy, text != NULL ? text : empty, size);
    return copy;
}

static struct property **find(int handle, const wchar16 *name)
{
    struct property **entry = &sessions[handle - 1].properties;
    size_t length = length16(name);
    while (*entry != NULL
        && !(length16((*entry)->name) == length && memcmp((*entry)->name, name, length * sizeof(wchar16)) == 0))
    {
        entry = &(*entry)->next;
    }
    return entry;
}

static int valid(int handle)
{
    return handle > 0 && handle <= MAX_SESSIONS && sessions[handle - 1].open;
}

unsigned int MsiOpenPackageExW(const wchar16 *path, unsigned int options, int *handle)
{
    int i;
    (void)path;
    (void)options;
    for (i = 0; i < MAX_SESSIONS; i++)
    {
        if (!sessions[i].open)
        {
            sessions[i].open = 1;
            *handle = i + 1;
            return ERROR_SUCCESS;
        }
    }
    return ERROR_INVALID_HANDLE;
}

unsigned int MsiGetPropertyW(int handle, const wchar16 *name, wchar16 *buffer, unsigned int *size)
{
    struct property *entry;
    const wchar16 *value;
    size_t length;
    if (!valid(handle))
    {
        return ERROR_INVALID_HANDLE;
    }
    entry = *find(handle, name);
    value = entry != NULL ? entry->value : NULL;
    length = length16(value);
    if (buffer == NULL || *size <= length)
    {
        *size = (unsigned int)length;
        return ERROR_MORE_DATA;
    }
    memcpy(buffer, value != NULL ? value : empty, length * sizeof(wchar16));
    buffer[length] = 0;
    *size = (unsigned int)length;
    return ERROR_SUCCESS;
}

unsigned int MsiSetPropertyW(int handle, const wchar16 *name, const wchar16 *value)
{
    struct property **entry;
    if (!valid(handle))
    {
        return ERROR_INVALID_HANDLE;
    }
    entry = find(handle, name);
    if (*entry == NULL)
    {
        *entry = calloc(1, sizeof(struct property));
        (*entry)->name = copy16(name);
    }
    free((*entry)->value);
    (*entry)->value = copy16(value);
    return ERROR_SUCCESS;
}

int MsiGetMode(int handle, int mode)
{
    (void)handle;
    (void)mode;
    return 0;
}

unsigned int MsiCloseHandle(int handle)
{
    struct property *entry;
    if (!valid(handle))
    {
        return ERROR_INVALID_HANDLE;
    }
    while ((entry = sessions[handle - 1].properties) != NULL)
    {
        sessions[handle - 1].properties = entry->next;
        free(entry->name);
        free(entry->value);
        free(entry);
    }
    sessions[handle - 1].open = 0;
    return ERROR_SUCCESS;
}
