/* Stand-in for user32.dll on Linux: CloudBrowserForm calls SendMessage to hide a tree
 * checkbox (TVM_SETITEM). Mono has no native tree view here, so there is nothing to send. */
#include <stdint.h>

intptr_t SendMessage(void *hWnd, uint32_t msg, intptr_t wParam, void *lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

intptr_t SendMessageA(void *hWnd, uint32_t msg, intptr_t wParam, void *lParam) { return SendMessage(hWnd, msg, wParam, lParam); }
intptr_t SendMessageW(void *hWnd, uint32_t msg, intptr_t wParam, void *lParam) { return SendMessage(hWnd, msg, wParam, lParam); }
