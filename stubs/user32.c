/* Stand-in for the Windows user32.dll, built as libuser32.so for Mono.
   Only what CommonAPI calls. This host has no taskbar window. */
#include <stddef.h>

void *FindWindowEx(int hwndParent, int hwndChildAfter, const char *lpszClass, const char *lpszWindow)
{
    return NULL;
}

int SetWindowPos(void *hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags)
{
    return hwnd != NULL;
}
