/* Stands in for the Windows library Gdi32.dll, for the call of ScreenController.cs.
   Headless, no device context is ever valid (User32's GetDC gives 0), and GetDeviceCaps
   answers 0 for an invalid one, as on Windows. Win32.targets builds it as Gdi32.dll.so. */
#include <stdint.h>

int32_t GetDeviceCaps(uint32_t hdc, int32_t index)
{
	(void)hdc;
	(void)index;
	return 0;
}
