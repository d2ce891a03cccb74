/* Stand-in for Windows' user32 (the host's), built into libuser32.so beside welviZo.exe off Windows.
   There is no system menu under X11: GetSystemMenu gives no menu and EnableMenuItem leaves it as it is. */
#include <stdint.h>

void *GetSystemMenu(void *hWnd, int bRevert) { return 0; }

int EnableMenuItem(void *hMenu, uint32_t itemId, uint32_t uEnable) { return -1; }
