/* Stand-in for the Windows DLLs (user32, kernel32, wininet, urlmon, ieframe) that the project's
 * DllImports call. These machines run the programs under Mono on Linux, where no such DLL exists.
 * Each entry point answers plainly so that the code runs: window calls succeed and do nothing,
 * the connection check answers connected, process calls answer for this process.
 * build.sh compiles this file once and lays it down under each DLL's name. */
#include <stdint.h>
#include <unistd.h>

typedef intptr_t HANDLE;

/* user32 */
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 1; }
int PostMessage(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 1; }
int ShowScrollBar(HANDLE hwnd, int bar, int show) { return 1; }

/* kernel32 */
int GetCurrentProcessId(void) { return (int)getpid(); }
HANDLE GetCurrentProcess(void) { return (HANDLE)-1; }
int SetProcessWorkingSetSize(HANDLE process, intptr_t minimum, intptr_t maximum) { return 1; }

/* wininet */
int InternetGetConnectedState(int *description, int reserved) { if (description) *description = 0; return 1; }
int InternetSetCookie(const void *url, const void *name, const void *data) { return 1; }

/* urlmon */
int UrlMkSetSessionOption(int option, const void *buffer, int length, int reserved) { return 0; }

/* ieframe */
int IESetProtectedModeCookie(const void *url, const void *name, const void *data, int flags) { return 0; }

/* user32, for the ApplicationHost stand-in: embedding another program's window */
HANDLE SetParent(HANDLE child, HANDLE parent) { return 0; }
int GetWindowLong(HANDLE hwnd, int index) { return 0; }
int SetWindowLong(HANDLE hwnd, int index, int value) { return 0; }
int MoveWindow(HANDLE hwnd, int x, int y, int width, int height, int repaint) { return 1; }
