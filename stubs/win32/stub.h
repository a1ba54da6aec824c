/* Stand-in for the Windows DLLs the plugins call (user32, winmm, kernel32, psapi, powrprof...):
   shared declarations of the native stand-in. Not Windows: a plain model of what the plugins ask
   of it, printing each request to standard error. */
#ifndef WIN32STUB_H
#define WIN32STUB_H
#include <stdint.h>
#include <stddef.h>

#define WINAPI
typedef uint16_t WCHAR;
typedef int BOOL;

struct stub_window;
/* A window's message handler: returns the message's result. */
typedef intptr_t (*stub_wndproc)(struct stub_window *w, unsigned msg, uintptr_t wparam, intptr_t lparam);

typedef struct stub_window {
    int hwnd;                 /* handle: never 0 */
    char cls[64];             /* window class */
    char title[256];
    char process[64];         /* process name, with ".exe" where the user wrote it */
    int pid;                  /* a made-up process id, also the "process handle" */
    int visible, iconic, zoomed;
    stub_wndproc proc;        /* NULL: only the default handling */
    void *state;
} stub_window;

/* Adds a top-level window; its handle is returned. */
stub_window *stub_add_window(const char *cls, const char *title, const char *process, stub_wndproc proc);
void stub_remove_window(int hwnd);
stub_window *stub_find(int hwnd);
stub_window *stub_find_class(const char *cls, const char *title);
int stub_window_count(void);
stub_window *stub_window_at(int index);

/* Prints "[win32] ..." and a newline to standard error. */
void stub_log(const char *fmt, ...);

/* Closes a serial port opened through CreateFile (bluetooth.c); other handles are left alone. */
int stub_close_port(intptr_t handle);

/* UTF-16 helpers; stub_to_utf16 returns the characters written */
int stub_to_utf16(const char *src, WCHAR *dst, int max);
void stub_from_utf16(const WCHAR *src, char *dst, int max);
#endif
