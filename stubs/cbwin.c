/*
 * Stand-in for the native proxy library cbwin.dll, which can't be had here: the exports that
 * CylaRix.Proxies.Proxy calls, cdecl, returning the codes of ErrorType. It keeps the proxy's
 * running state, its latest event and latest error text; it moves no traffic.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

enum
{
    SystemError = -3,
    StandardError = -2,
    Success = 0
};

static int running;
static char event[512];
static char error[512];

static int fail(int code, const char *text)
{
    snprintf(error, sizeof error, "%s", text);
    return code;
}

/* A null buffer asks for the size: the length plus one, or 0 with no text. */
static int copy_text(const char *text, char *buffer, int *size)
{
    int length = (int)strlen(text);
    if (buffer == NULL)
    {
        *size = length > 0 ? length + 1 : 0;
        return Success;
    }
    if (*size <= length)
    {
        return fail(StandardError, "buffer too small");
    }
    memcpy(buffer, text, length + 1);
    *size = length;
    return Success;
}

/* The device id: this machine's id, else its host name. */
int get_proxy_id(char *buffer, int *size)
{
    char id[256] = "";
    FILE *file = fopen("/etc/machine-id", "r");
    if (file != NULL)
    {
        if (fgets(id, sizeof id, file) == NULL)
        {
            id[0] = '\0';
        }
        fclose(file);
        id[strcspn(id, "\r\n")] = '\0';
    }
    if (id[0] == '\0' && gethostname(id, sizeof id - 1) != 0)
    {
        return fail(SystemError, "cannot read the machine id or host name");
    }
    return copy_text(id, buffer, size);
}

int get_proxy_error(char *buffer, int *size)
{
    return copy_text(error, buffer, size);
}

int get_proxy_event(char *buffer, int *size)
{
    return copy_text(event, buffer, size);
}

/* Arguments come as name/value pairs; count is the number of strings. */
int start_proxy_optional(int count, char **args)
{
    const char *vid = NULL;
    int i;
    if (count % 2 != 0)
    {
        return fail(StandardError, "start_proxy_optional takes name/value pairs, got an odd count");
    }
    for (i = 0; i < count; i += 2)
    {
        if (strcmp(args[i], "vid") == 0 && args[i + 1][0] != '\0')
        {
            vid = args[i + 1];
        }
    }
    if (vid == NULL)
    {
        return fail(StandardError, "start_proxy_optional needs a non-empty vid");
    }
    if (running)
    {
        return fail(StandardError, "proxy is already running");
    }
    running = 1;
    snprintf(event, sizeof event, "proxy started with vid %s", vid);
    return Success;
}

int stop_proxy(void)
{
    if (!running)
    {
        return fail(StandardError, "proxy is not running");
    }
    running = 0;
    snprintf(event, sizeof event, "proxy stopped");
    return Success;
}

int quit_proxy(void)
{
    if (running)
    {
        stop_proxy();
    }
    return Success;
}
