/* Stand-in for the Windows DLLs (user32, kernel32, wininet, urlmon, ieframe) that the project's
 * DllImports call. These machines run the programs under Mono on Linux, where no such DLL exists.
 * Each entry point answers plainly so that the code runs: window calls succeed and do nothing,
 * the connection check answers connected, process calls answer for this process.
 * PostMessage and SendMessage deliver a message to a window of another process on the same X display
 * (HWND_BROADCAST: to every window of the display): Mono's X11 driver takes a ClientMessage of type
 * _SWF_PostMessageAtom as a posted message (l[0] the window, l[1] the message, l[2] wParam, l[3] lParam).
 * WM_COPYDATA's block and text are first copied into a slot of a shared mapping that every process
 * loading this library maps at the same address, so the receiver reads them at the lParam it is given.
 * A call on a window of this process does nothing, as before; SendMessage does not wait for the answer.
 * build.sh compiles this file once and lays it down under each DLL's name. */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>

typedef intptr_t HANDLE;

/* user32 */
int ReleaseCapture(void) { return 1; }

#define HWND_BROADCAST 0xFFFF
#define WM_COPYDATA 0x4A
/* Below 2 GiB: the X event carries each value in 32 bits. */
#define SHARED_AT ((void *)0x7f000000)
#define SLOTS 64
#define SLOT_SIZE 16384
typedef struct { intptr_t dwData; int cbData; char *lpData; } CopyData;
typedef struct { unsigned next; char slots[SLOTS][SLOT_SIZE]; } Shared;
static Shared *shared;
static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void mapped_by_another_copy(void) {
  char line[512];
  FILE *maps = fopen("/proc/self/maps", "r");
  if (!maps) return;
  while (fgets(line, sizeof line, maps))
    if (strncmp(line, "7f000000-", 9) == 0 && strstr(line, "/win32-stand-in-copydata")) shared = SHARED_AT;
  fclose(maps);
}

/* Every copy of this library (one per DLL name) tries; the first in the process maps it. */
__attribute__((constructor)) static void map_shared(void) {
  int fd = shm_open("/win32-stand-in-copydata", O_RDWR | O_CREAT, 0600);
  if (fd < 0) return;
  if (ftruncate(fd, sizeof(Shared)) == 0) {
    void *at = mmap(SHARED_AT, sizeof(Shared), PROT_READ | PROT_WRITE, MAP_SHARED | MAP_FIXED_NOREPLACE, fd, 0);
    if (at == SHARED_AT) shared = at;
    else if (at != MAP_FAILED) munmap(at, sizeof(Shared));
    else mapped_by_another_copy();
  }
  close(fd);
}

static int ignore_error(Display *d, XErrorEvent *e) { return 0; }

/* The window's owner is another process (0 also when the window is gone). */
static int foreign(Window w) {
  XResClientIdSpec spec = { w, XRES_CLIENT_ID_PID_MASK };
  long count = 0;
  XResClientIdValue *ids = NULL;
  pid_t pid = -1;
  if (XResQueryClientIds(display, 1, &spec, &count, &ids) == Success && count > 0) pid = XResGetClientPid(&ids[0]);
  if (ids) XResClientIdsDestroy(count, ids);
  return pid > 0 && pid != getpid();
}

static void post(Window w, long msg, long wparam, long lparam) {
  XEvent e;
  memset(&e, 0, sizeof e);
  e.xclient.type = ClientMessage;
  e.xclient.window = w;
  e.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
  e.xclient.format = 32;
  e.xclient.data.l[0] = (long)w;
  e.xclient.data.l[1] = msg;
  e.xclient.data.l[2] = wparam;
  e.xclient.data.l[3] = lparam;
  XSendEvent(display, w, False, 0, &e);
}

static void broadcast(Window w, long msg, long wparam, long lparam) {
  Window root, parent, *children = NULL;
  unsigned count = 0;
  if (foreign(w)) post(w, msg, wparam, lparam);
  if (!XQueryTree(display, w, &root, &parent, &children, &count)) return;
  for (unsigned i = 0; i < count; i++) broadcast(children[i], msg, wparam, lparam);
  if (children) XFree(children);
}

int PostMessage(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) {
  pthread_mutex_lock(&lock);
  if (!display) display = XOpenDisplay(NULL);
  if (display) {
    int (*handler)(Display *, XErrorEvent *) = XSetErrorHandler(ignore_error);
    if (hwnd == HWND_BROADCAST) broadcast(DefaultRootWindow(display), msg, wparam, lparam);
    else if (foreign((Window)hwnd)) post((Window)hwnd, msg, wparam, lparam);
    XSync(display, False);
    XSetErrorHandler(handler);
  }
  pthread_mutex_unlock(&lock);
  return 1;
}

intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) {
  if (msg == WM_COPYDATA && lparam) {
    CopyData *from = (CopyData *)lparam, *to;
    if (!shared) return 0;
    to = (CopyData *)shared->slots[__atomic_fetch_add(&shared->next, 1, __ATOMIC_SEQ_CST) % SLOTS];
    *to = *from;
    to->lpData = (char *)(to + 1);
    if (to->cbData > SLOT_SIZE - (int)sizeof *to - 1) to->cbData = SLOT_SIZE - sizeof *to - 1;
    memcpy(to->lpData, from->lpData, to->cbData);
    to->lpData[to->cbData] = 0;
    lparam = (intptr_t)to;
  }
  PostMessage(hwnd, msg, wparam, lparam);
  return 1;
}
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

/* user32, for the ApplicationHost stand-in: embedding another program's window */
HANDLE SetParent(HANDLE child, HANDLE parent) { return 0; }
int GetWindowLong(HANDLE hwnd, int index) { return 0; }
int SetWindowLong(HANDLE hwnd, int index, int value) { return 0; }
int MoveWindow(HANDLE hwnd, int x, int y, int width, int height, int repaint) { return 1; }
