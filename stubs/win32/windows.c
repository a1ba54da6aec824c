/* Stand-in for user32's windows, keyboard and cursor, and for the kernel32 / psapi calls that name a
   window's process. The top-level windows are read from the file named by the environment variable
   VECTIR_WINDOWS (one window a line: "process|title", e.g. "notepad.exe|Untitled - Notepad");
   other parts of the stand-in add their own windows (stub_add_window). */
#define _GNU_SOURCE
#include "stub.h"
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define MAX_WINDOWS 256
#define FIRST_PID 40000

static stub_window windows[MAX_WINDOWS];
static int window_count;
static int next_hwnd = 0x10010;
static int loaded;
static int foreground;
static int cursor_x, cursor_y;
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

void stub_log(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    fputs("[win32] ", stderr);
    vfprintf(stderr, fmt, ap);
    fputc('\n', stderr);
    fflush(stderr);
    va_end(ap);
}

int stub_to_utf16(const char *src, WCHAR *dst, int max)
{
    int n = 0;
    const unsigned char *s = (const unsigned char *)src;
    while (*s && n < max - 1) {
        unsigned c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s++; }
        dst[n++] = (WCHAR)c;
    }
    if (max > 0) dst[n] = 0;
    return n;
}

void stub_from_utf16(const WCHAR *src, char *dst, int max)
{
    int n = 0;
    for (; src && *src && n < max - 4; src++) {
        unsigned c = *src;
        if (c < 0x80) dst[n++] = (char)c;
        else if (c < 0x800) { dst[n++] = (char)(0xC0 | (c >> 6)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
        else { dst[n++] = (char)(0xE0 | (c >> 12)); dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    if (max > 0) dst[n] = 0;
}

static stub_window *add_locked(const char *cls, const char *title, const char *process, stub_wndproc proc)
{
    if (window_count == MAX_WINDOWS) return NULL;
    stub_window *w = &windows[window_count++];
    memset(w, 0, sizeof *w);
    w->hwnd = next_hwnd;
    next_hwnd += 0x10;
    snprintf(w->cls, sizeof w->cls, "%s", cls ? cls : "");
    snprintf(w->title, sizeof w->title, "%s", title ? title : "");
    snprintf(w->process, sizeof w->process, "%s", process ? process : "");
    w->pid = FIRST_PID + (w->hwnd >> 4);
    w->visible = 1;
    w->proc = proc;
    return w;
}

static void load_windows(void)
{
    if (loaded) return;
    loaded = 1;
    const char *path = getenv("VECTIR_WINDOWS");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return;
    char line[512];
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *bar = strchr(line, '|');
        if (!bar || bar == line) continue;
        *bar = 0;
        add_locked("", bar + 1, line, NULL);
    }
    fclose(f);
}

stub_window *stub_add_window(const char *cls, const char *title, const char *process, stub_wndproc proc)
{
    pthread_mutex_lock(&lock);
    load_windows();
    stub_window *w = add_locked(cls, title, process, proc);
    pthread_mutex_unlock(&lock);
    return w;
}

void stub_remove_window(int hwnd)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < window_count; i++) {
        if (windows[i].hwnd == hwnd) {
            memmove(&windows[i], &windows[i + 1], (size_t)(window_count - i - 1) * sizeof windows[0]);
            window_count--;
            break;
        }
    }
    if (foreground == hwnd) foreground = 0;
    pthread_mutex_unlock(&lock);
}

stub_window *stub_find(int hwnd)
{
    stub_window *found = NULL;
    pthread_mutex_lock(&lock);
    load_windows();
    for (int i = 0; i < window_count && !found; i++)
        if (windows[i].hwnd == hwnd) found = &windows[i];
    pthread_mutex_unlock(&lock);
    return found;
}

stub_window *stub_find_class(const char *cls, const char *title)
{
    stub_window *found = NULL;
    pthread_mutex_lock(&lock);
    load_windows();
    for (int i = 0; i < window_count && !found; i++)
        if ((!cls || !strcmp(windows[i].cls, cls)) && (!title || !strcmp(windows[i].title, title)))
            found = &windows[i];
    pthread_mutex_unlock(&lock);
    return found;
}

int stub_window_count(void)
{
    pthread_mutex_lock(&lock);
    load_windows();
    int n = window_count;
    pthread_mutex_unlock(&lock);
    return n;
}

stub_window *stub_window_at(int index)
{
    return index >= 0 && index < stub_window_count() ? &windows[index] : NULL;
}

/* ---- user32: windows ---- */

typedef BOOL (*WNDENUMPROC)(intptr_t hwnd, intptr_t lparam);

BOOL EnumWindows(WNDENUMPROC proc, intptr_t lparam)
{
    int handles[MAX_WINDOWS], n = stub_window_count();
    for (int i = 0; i < n; i++) handles[i] = windows[i].hwnd;
    for (int i = 0; i < n; i++)
        if (stub_find(handles[i]) && !proc(handles[i], lparam)) break;
    return 1;
}

BOOL IsWindow(intptr_t hwnd) { return stub_find((int)hwnd) != NULL; }
BOOL IsWindowVisible(intptr_t hwnd) { stub_window *w = stub_find((int)hwnd); return w && w->visible; }
BOOL IsIconic(intptr_t hwnd) { stub_window *w = stub_find((int)hwnd); return w && w->iconic; }
BOOL IsZoomed(intptr_t hwnd) { stub_window *w = stub_find((int)hwnd); return w && w->zoomed; }

int GetWindowTextW(intptr_t hwnd, WCHAR *buf, int max)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w || max <= 0) return 0;
    return stub_to_utf16(w->title, buf, max);
}

int GetWindowTextA(intptr_t hwnd, char *buf, int max)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w || max <= 0) return 0;
    snprintf(buf, (size_t)max, "%s", w->title);
    return (int)strlen(buf);
}

int GetWindowTextLengthW(intptr_t hwnd)
{
    WCHAR buf[256];
    return GetWindowTextW(hwnd, buf, 256);
}

int GetClassNameW(intptr_t hwnd, WCHAR *buf, int max)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w || max <= 0) return 0;
    return stub_to_utf16(w->cls, buf, max);
}

intptr_t FindWindowA(const char *cls, const char *title)
{
    stub_window *w = stub_find_class(cls, title);
    return w ? w->hwnd : 0;
}

intptr_t FindWindowW(const WCHAR *cls, const WCHAR *title)
{
    char c[64], t[256];
    if (cls) stub_from_utf16(cls, c, sizeof c);
    if (title) stub_from_utf16(title, t, sizeof t);
    return FindWindowA(cls ? c : NULL, title ? t : NULL);
}

intptr_t FindWindow(const char *cls, const char *title) { return FindWindowA(cls, title); }

unsigned GetWindowThreadProcessId(intptr_t hwnd, unsigned *pid)
{
    stub_window *w = stub_find((int)hwnd);
    if (pid) *pid = w ? (unsigned)w->pid : 0;
    return w ? (unsigned)w->pid : 0;
}

BOOL SetForegroundWindow(intptr_t hwnd)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w) return 0;
    foreground = w->hwnd;
    w->iconic = 0;
    stub_log("SetForegroundWindow %s \"%s\"", w->process, w->title);
    return 1;
}

intptr_t GetForegroundWindow(void) { return foreground; }

#define SW_HIDE 0
#define SW_SHOWNORMAL 1
#define SW_SHOWMINIMIZED 2
#define SW_SHOWMAXIMIZED 3
#define SW_MINIMIZE 6
#define SW_RESTORE 9

BOOL ShowWindow(intptr_t hwnd, int cmd)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w) return 0;
    int was = w->visible;
    w->visible = cmd != SW_HIDE;
    if (cmd == SW_SHOWMINIMIZED || cmd == SW_MINIMIZE) { w->iconic = 1; }
    else if (cmd == SW_SHOWMAXIMIZED) { w->zoomed = 1; w->iconic = 0; }
    else if (cmd == SW_RESTORE || cmd == SW_SHOWNORMAL) { w->zoomed = w->iconic = 0; }
    stub_log("ShowWindow %s %d", w->title, cmd);
    return was;
}

typedef struct { int left, top, right, bottom; } RECT;

intptr_t GetWindowRect(intptr_t hwnd, RECT *r)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w || !r) return 0;
    r->left = r->top = 0;
    r->right = w->zoomed ? 1920 : 800;
    r->bottom = w->zoomed ? 1080 : 600;
    return 1;
}

#define WM_CLOSE 0x0010
#define WM_SYSCOMMAND 0x0112
#define SC_MINIMIZE 0xF020
#define SC_MAXIMIZE 0xF030
#define SC_CLOSE 0xF060
#define SC_RESTORE 0xF120

/* The default handling: the window's own handler first, then closing, minimising, maximising. */
static intptr_t dispatch(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    stub_window *w = stub_find((int)hwnd);
    if (!w) return 0;
    if (w->proc) {
        intptr_t r = w->proc(w, msg, wparam, lparam);
        if (msg != WM_SYSCOMMAND && msg != WM_CLOSE) return r;
        if (!stub_find((int)hwnd)) return r;
    }
    if (msg == WM_CLOSE || (msg == WM_SYSCOMMAND && (wparam & 0xFFF0) == SC_CLOSE)) {
        stub_log("close %s \"%s\"", w->process, w->title);
        stub_remove_window((int)hwnd);
    } else if (msg == WM_SYSCOMMAND) {
        switch (wparam & 0xFFF0) {
        case SC_MINIMIZE: w->iconic = 1; break;
        case SC_MAXIMIZE: w->zoomed = 1; w->iconic = 0; break;
        case SC_RESTORE: if (w->iconic) w->iconic = 0; else w->zoomed = 0; break;
        }
        stub_log("WM_SYSCOMMAND 0x%04lx %s: %s", (unsigned long)wparam, w->title,
                 w->iconic ? "minimised" : w->zoomed ? "maximised" : "normal");
    }
    return 0;
}

intptr_t SendMessageW(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return dispatch(hwnd, msg, wparam, lparam); }
intptr_t SendMessageA(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return dispatch(hwnd, msg, wparam, lparam); }
intptr_t SendMessage(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return dispatch(hwnd, msg, wparam, lparam); }
BOOL PostMessageW(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { dispatch(hwnd, msg, wparam, lparam); return IsWindow(hwnd) || msg == WM_CLOSE; }
BOOL PostMessageA(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return PostMessageW(hwnd, msg, wparam, lparam); }
BOOL PostMessage(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return PostMessageW(hwnd, msg, wparam, lparam); }

/* ---- user32: keyboard and cursor ---- */

void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, uintptr_t extra)
{
    stub_log("keybd_event vk=0x%02X %s", vk, (flags & 2) ? "up" : "down");
}

BOOL SetCursorPos(int x, int y)
{
    cursor_x = x;
    cursor_y = y;
    stub_log("SetCursorPos %d,%d", x, y);
    return 1;
}

typedef struct { int x, y; } POINT;
BOOL GetCursorPos(POINT *p)
{
    if (!p) return 0;
    p->x = cursor_x;
    p->y = cursor_y;
    return 1;
}

/* ---- kernel32 / psapi: the process behind a window ---- */

static stub_window *by_pid(intptr_t pid)
{
    int n = stub_window_count();
    for (int i = 0; i < n; i++)
        if (windows[i].pid == pid) return &windows[i];
    return NULL;
}

intptr_t OpenProcess(unsigned access, BOOL inherit, unsigned pid) { return by_pid(pid) ? (intptr_t)pid : 0; }
BOOL CloseHandle(intptr_t handle) { stub_close_port(handle); return 1; }

unsigned GetModuleBaseNameW(intptr_t process, intptr_t module, WCHAR *buf, unsigned max)
{
    stub_window *w = by_pid(process);
    if (!w || !max) return 0;
    return (unsigned)stub_to_utf16(w->process, buf, (int)max);
}

BOOL QueryFullProcessImageNameW(intptr_t process, unsigned flags, WCHAR *buf, unsigned *size)
{
    stub_window *w = by_pid(process);
    if (!w || !size) return 0;
    char path[128];
    snprintf(path, sizeof path, "C:\\Program Files\\%s", w->process);
    *size = (unsigned)stub_to_utf16(path, buf, (int)*size);
    return 1;
}
