/*
 * Stand-in for the user32 functions the PowerShellPlus editor launcher (001)
 * imports, for running under Mono on Linux (mapped by <dllmap> in
 * PowerShellPlusEditor.exe.config). There are no windows here: SetProp, GetProp
 * and RemoveProp keep window properties within this process; EnumWindows lists
 * the windows that hold one; SendMessage (WM_COPYDATA to another process)
 * cannot be delivered and returns 0.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

struct prop { void *hwnd; char *name; void *data; struct prop *next; };
static struct prop *props;

static struct prop **find(void *hwnd, const char *name)
{
    struct prop **p;
    for (p = &props; *p; p = &(*p)->next)
        if ((*p)->hwnd == hwnd && strcmp((*p)->name, name) == 0)
            break;
    return p;
}

int SetProp(void *hwnd, const char *name, void *data)
{
    struct prop **p = find(hwnd, name);
    if (*p == NULL) {
        *p = calloc(1, sizeof(struct prop));
        (*p)->hwnd = hwnd;
        (*p)->name = strdup(name);
    }
    (*p)->data = data;
    return 1;
}

void *GetProp(void *hwnd, const char *name)
{
    struct prop *p = *find(hwnd, name);
    return p ? p->data : NULL;
}

void *RemoveProp(void *hwnd, const char *name)
{
    struct prop **p = find(hwnd, name), *q = *p;
    void *data;
    if (q == NULL)
        return NULL;
    data = q->data;
    *p = q->next;
    free(q->name);
    free(q);
    return data;
}

int EnumWindows(int (*proc)(void *, intptr_t), intptr_t lparam)
{
    struct prop *p, *q;
    for (p = props; p; p = p->next) {
        for (q = props; q != p && q->hwnd != p->hwnd; q = q->next)
            ;
        if (q == p && !proc(p->hwnd, lparam))
            break;
    }
    return 1;
}

intptr_t SendMessage(void *hwnd, unsigned int msg, intptr_t wparam, void *lparam)
{
    return 0;
}
