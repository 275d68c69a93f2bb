/*
 * Stand-in for coredll.dll, the Windows Mobile device's own GDI and notification LED library.
 * The device's drawing and its vibration motor are not rebuilt here: every function that
 * DaldaLix's Win32Helper and the program's UpdateForm import succeeds and draws nothing, so the
 * program's own code runs unchanged. Handles are small non-zero tokens.
 */
#include <stdint.h>

typedef int32_t BOOL;
typedef void *HANDLE;

#define TOKEN ((HANDLE)(intptr_t)1)

BOOL GradientFill(HANDLE hdc, void *vertices, uint32_t vertexCount, void *mesh, uint32_t meshCount, uint32_t mode) { return 1; }
HANDLE CreatePen(int32_t style, int32_t width, uint32_t color) { return TOKEN; }
int32_t SetBrushOrgEx(HANDLE hdc, int32_t x, int32_t y, int32_t *previous) { if (previous) { previous[0] = 0; previous[1] = 0; } return 1; }
HANDLE CreateSolidBrush(uint32_t color) { return TOKEN; }
HANDLE SelectObject(HANDLE hdc, HANDLE object) { return TOKEN; }
BOOL DeleteObject(HANDLE object) { return 1; }
HANDLE GetStockObject(int32_t object) { return TOKEN; }
BOOL RoundRect(HANDLE hdc, int32_t left, int32_t top, int32_t right, int32_t bottom, int32_t width, int32_t height) { return 1; }
int32_t AlphaBlend(HANDLE hdcDest, int32_t xDest, int32_t yDest, int32_t cxDest, int32_t cyDest, HANDLE hdcSrc, int32_t xSrc, int32_t ySrc, int32_t cxSrc, int32_t cySrc, uint32_t blendFunction) { return 1; }
int32_t BitBlt(HANDLE hdcDest, int32_t x, int32_t y, int32_t width, int32_t height, HANDLE hdcSrc, int32_t xSrc, int32_t ySrc, uint32_t rop) { return 1; }
BOOL NLedSetDevice(int32_t deviceId, void *info) { return 1; }
HANDLE GetDC(HANDLE window) { return TOKEN; }
int32_t ReleaseDC(HANDLE window, HANDLE hdc) { return 1; }
