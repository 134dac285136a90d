/* Stands in for the Windows library User32.dll, for the calls of ScreenController.cs.
   Headless, there is no desktop window: GetDesktopWindow gives 0, so the game takes the
   screen size from Screen.currentResolution instead. Win32.targets builds it as User32.dll.so,
   which .NET finds for [DllImport("User32.dll")]. */
#include <stdint.h>

uint32_t GetDesktopWindow(void)
{
	return 0;
}

/* the device context of a window; there is no window to have one */
uint32_t GetDC(uint32_t hwnd)
{
	(void)hwnd;
	return 0;
}

/* gives back a device context; there is none to give back */
int32_t ReleaseDC(uint32_t hwnd, uint32_t hdc)
{
	(void)hwnd;
	(void)hdc;
	return 0;
}
