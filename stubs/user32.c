/*
 * Stand-in for Windows' user32.dll under Mono, built as libuser32.so: only SetParent, which
 * HiddenForm calls. There is no message-only window here to move a window under, so it changes
 * nothing and answers that the window had no previous parent.
 */
#include <stdint.h>

intptr_t SetParent(intptr_t hWndChild, intptr_t hWndNewParent)
{
    (void)hWndChild;
    (void)hWndNewParent;
    return 0;
}
