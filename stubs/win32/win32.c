/*
 * Stand-in for the Windows API (user32.dll, kernel32.dll, advapi32.dll) that PowerShell
 * Server imports, for running under Mono on Linux. Mapped by <dllmap> in the
 * program's .exe.config. There is no Windows message queue or console here:
 * RegisterWindowMessage gives each message name a stable id in the range Windows
 * uses (0xC000-0xFFFF); PostMessage cannot reach another process and says so by
 * returning 0; the console calls succeed without effect.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int RegisterWindowMessage(const char *name)
{
    uint32_t h = 2166136261u;
    if (name == NULL || *name == 0)
        return 0;
    for (; *name; name++)
        h = (h ^ (unsigned char)*name) * 16777619u;
    return 0xC000 + (int)(h % 0x4000);
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 0;
}

void ShowWindow(void *hwnd, int cmdShow)
{
}

int AllocConsole(void)
{
    return 1;
}

int FreeConsole(void)
{
    return 1;
}

void *GetConsoleWindow(void)
{
    return NULL;
}

/*
 * advapi32 LogonUser: Windows account logon. The stand-in answers from a users file
 * named by the environment variable POWERSHELLSERVER_USERS, one "user:password" line
 * an account. A wrong password, an unknown user or no file is refused (returns 0).
 * The token is the account's line number in the file.
 */
int LogonUser(const char *user, const char *domain, const char *password, int logonType, int provider, void **token)
{
    const char *path = getenv("POWERSHELLSERVER_USERS");
    char line[512];
    size_t n = user ? strlen(user) : 0;
    int lineNo = 0, ok = 0;
    FILE *f;

    *token = NULL;
    if (path == NULL || n == 0 || password == NULL || (f = fopen(path, "r")) == NULL)
        return 0;
    while (!ok && fgets(line, sizeof line, f) != NULL)
    {
        lineNo++;
        line[strcspn(line, "\r\n")] = 0;
        ok = strncmp(line, user, n) == 0 && line[n] == ':' && strcmp(line + n + 1, password) == 0;
    }
    fclose(f);
    if (ok)
        *token = (void *)(intptr_t)lineNo;
    return ok;
}

int CloseHandle(void *handle)
{
    return 1;
}
