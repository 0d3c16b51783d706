/*
 * Stand-in for the Windows API (user32.dll, kernel32.dll) that PowerShell Server's
 * Program imports, for running under Mono on Linux. Mapped by <dllmap> in the
 * program's .exe.config. There is no Windows message queue or console here:
 * RegisterWindowMessage gives each message name a stable id in the range Windows
 * uses (0xC000-0xFFFF); PostMessage cannot reach another process and says so by
 * returning 0; the console calls succeed without effect.
 */
#include <stddef.h>
#include <stdint.h>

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
