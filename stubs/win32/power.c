/* Stand-in for the Windows power and session calls (user32 ExitWindowsEx and SystemParametersInfoW's
   screensaver setting, powrprof SetSuspendState, advapi32's shutdown privilege): prints each request
   to standard error and keeps the screensaver setting. */
#include "stub.h"
#include <string.h>

#define EWX_LOGOFF 0x0
#define EWX_SHUTDOWN 0x1
#define EWX_REBOOT 0x2
#define EWX_POWEROFF 0x8
#define SPI_GETSCREENSAVEACTIVE 0x0010
#define SPI_SETSCREENSAVEACTIVE 0x0011
#define SE_PRIVILEGE_ENABLED 0x2
#define SHUTDOWN_LUID 19
#define TOKEN 0x7000

static int screensaver_active = 1;

typedef struct { unsigned luid_low; int luid_high; unsigned attributes; } LUID_AND_ATTRIBUTES;
typedef struct { unsigned count; LUID_AND_ATTRIBUTES privileges[1]; } TOKEN_PRIVILEGES;

BOOL OpenProcessToken(intptr_t process, unsigned access, intptr_t *token)
{
    if (!token) return 0;
    *token = TOKEN;
    return 1;
}

BOOL LookupPrivilegeValueW(const WCHAR *system, const WCHAR *name, unsigned *luid)
{
    char n[64];
    stub_from_utf16(name, n, sizeof n);
    if (strcmp(n, "SeShutdownPrivilege") || !luid) return 0;
    luid[0] = SHUTDOWN_LUID;
    luid[1] = 0;
    return 1;
}

BOOL AdjustTokenPrivileges(intptr_t token, BOOL disable_all, TOKEN_PRIVILEGES *state, unsigned length, void *previous, unsigned *return_length)
{
    if (token != TOKEN) return 0;
    for (unsigned i = 0; !disable_all && state && i < state->count; i++) {
        LUID_AND_ATTRIBUTES *p = &state->privileges[i];
        stub_log("AdjustTokenPrivileges %s %s", p->luid_low == SHUTDOWN_LUID ? "SeShutdownPrivilege" : "unknown privilege",
                 (p->attributes & SE_PRIVILEGE_ENABLED) ? "enabled" : "disabled");
    }
    return 1;
}

BOOL ExitWindowsEx(unsigned flags, unsigned reason)
{
    stub_log("ExitWindowsEx %s", (flags & EWX_REBOOT) ? "restart" : (flags & (EWX_SHUTDOWN | EWX_POWEROFF)) ? "shutdown" : "log off");
    return 1;
}

unsigned char SetSuspendState(unsigned char hibernate, unsigned char force, unsigned char wake_events_disabled)
{
    stub_log("SetSuspendState %s", hibernate ? "hibernate" : "standby");
    return 1;
}

BOOL SystemParametersInfoW(unsigned action, unsigned param, void *value, unsigned win_ini)
{
    if (action == SPI_GETSCREENSAVEACTIVE && value) {
        *(BOOL *)value = screensaver_active;
        return 1;
    }
    if (action == SPI_SETSCREENSAVEACTIVE) {
        screensaver_active = param != 0;
        stub_log("SystemParametersInfo screensaver %s", screensaver_active ? "on" : "off");
        return 1;
    }
    return 0;
}
