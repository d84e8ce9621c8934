/* Stand-in for the Windows window manager's user32.dll calls FindWindow and SetParent,
 * which SharpContainer (006) P/Invokes: FindToolkit looks for the Toolkit's main window by
 * its caption, and a loaded unit form is reparented into the host's window. Under Mono the
 * forms are X11 windows that no Win32 window manager knows, so no window is ever found by
 * caption, and reparenting leaves the form where it is and reports no previous parent. */
#include <stddef.h>

void *FindWindow(const void *className, const void *windowName)
{
    (void)className;
    (void)windowName;
    return NULL;
}

void *SetParent(void *child, void *newParent)
{
    (void)child;
    (void)newParent;
    return NULL;
}
