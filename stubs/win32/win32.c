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

/* For FunClass (WindowsApi, ProcessHeard, Volume2) */
/* user32: windows are Mono's own here, so these succeed and do nothing; no taskbar is found. */
int SetForegroundWindow(HANDLE hwnd) { return 1; }
int ShowWindow(HANDLE hwnd, int cmd) { return 1; }
HANDLE FindWindow(const void *cls, const void *name) { return 0; }
int SetWindowPos(HANDLE hwnd, HANDLE after, int x, int y, int cx, int cy, int flags) { return 1; }
/* A registered message: the same name always gives the same id in 0xC000..0xFFFF (FNV-1a hash). */
unsigned RegisterWindowMessage(const char *name) {
  uint32_t h = 2166136261u;
  while (name && *name) { h ^= (unsigned char)*name++; h *= 16777619u; }
  return 0xC000 + (h % 0x4000);
}
/* wininet: the browser cache is empty here, the search finds no first entry. */
HANDLE FindFirstUrlCacheEntry(const void *pattern, void *info, int *size) { if (size) *size = 0; return 0; }
int FindNextUrlCacheEntry(HANDLE find, void *info, int *size) { return 0; }
int DeleteUrlCacheEntry(const void *url) { return 1; }
int FindCloseUrlCache(HANDLE find) { return 1; }
/* winmm: this process's wave volume (low word left, high word right), full at start. */
static uint32_t wave_volume = 0xFFFFFFFFu;
int waveOutGetVolume(HANDLE hwo, uint32_t *volume) { if (volume) *volume = wave_volume; return 0; }
int waveOutSetVolume(HANDLE hwo, uint32_t volume) { wave_volume = volume; return 0; }
