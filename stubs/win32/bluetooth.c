/* Stand-in for the Bluetooth plugin's radio: the Microsoft and Widcomm Bluetooth stacks it drives
   (MicrosoftStack_*, WidcommStackRf*), Winsock's WSACleanup, and the kernel32 serial-port calls of its
   COM-port link (CreateFileW, SetCommState, SetCommTimeouts, ReadFile, WriteFile, GetLastError).
   The radio serves one phone over the pseudo-terminal named by the environment variable VECTIR_BT_RADIO;
   VECTIR_BT_STACK names the stack installed: "microsoft" (the default) or "widcomm". A COM port is
   any terminal path CreateFileW can open ("\\.\" is dropped), e.g. a pseudo-terminal. */
#define _GNU_SOURCE
#include "stub.h"
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdarg.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <termios.h>
#include <unistd.h>

/* ---- kernel32: serial ports ---- */

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define MAXDWORD 0xFFFFFFFFu
#define MAX_PORTS 32
#define PORT_HANDLE_BASE 0x7100

typedef struct {
    uint32_t DCBlength, BaudRate, Flags;
    uint16_t wReserved, XonLim, XoffLim;
    uint8_t ByteSize, Parity, StopBits;
    char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
    uint16_t wReserved1;
} DCB;

typedef struct {
    uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant;
    uint32_t WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

static struct { int used, fd, read_wait; } ports[MAX_PORTS];
static pthread_mutex_t ports_lock = PTHREAD_MUTEX_INITIALIZER;
static __thread unsigned last_error;

unsigned GetLastError(void) { return last_error; }

static unsigned error_of(int err)
{
    switch (err) {
    case ENOENT: case ENXIO: return ERROR_FILE_NOT_FOUND;
    case EACCES: case EBUSY: return ERROR_ACCESS_DENIED;
    case EIO: return ERROR_DEVICE_NOT_CONNECTED;
    default: return ERROR_GEN_FAILURE;
    }
}

static void make_raw(int fd)
{
    struct termios t;
    if (tcgetattr(fd, &t) == 0) {
        cfmakeraw(&t);
        tcsetattr(fd, TCSANOW, &t);
    }
}

/* The port's index, or -1 (handles are passed as 32-bit values by some callers). */
static int port_index(uintptr_t handle)
{
    int i = (int)((uint32_t)handle - PORT_HANDLE_BASE);
    if (i < 0 || i >= MAX_PORTS || !ports[i].used) {
        last_error = ERROR_INVALID_HANDLE;
        return -1;
    }
    return i;
}

intptr_t CreateFileW(const WCHAR *name, unsigned access, unsigned share, void *security, unsigned creation,
                     unsigned flags, intptr_t template_file)
{
    char path[512];
    const char *p = path;
    int fd, i;

    stub_from_utf16(name, path, sizeof path);
    if (strncmp(path, "\\\\.\\", 4) == 0)
        p += 4;
    fd = open(p, O_RDWR | O_NOCTTY);
    if (fd < 0) {
        last_error = error_of(errno);
        stub_log("CreateFileW %s: error %u", p, last_error);
        return -1;
    }
    if (isatty(fd))
        make_raw(fd);
    pthread_mutex_lock(&ports_lock);
    for (i = 0; i < MAX_PORTS && ports[i].used; i++)
        ;
    if (i == MAX_PORTS) {
        pthread_mutex_unlock(&ports_lock);
        close(fd);
        last_error = ERROR_GEN_FAILURE;
        return -1;
    }
    ports[i].used = 1;
    ports[i].fd = fd;
    ports[i].read_wait = -1;
    pthread_mutex_unlock(&ports_lock);
    stub_log("CreateFileW %s: port open", p);
    return PORT_HANDLE_BASE + i;
}

static speed_t speed_of(uint32_t baud)
{
    static const struct { uint32_t baud; speed_t speed; } speeds[] = {
        {9600, B9600}, {19200, B19200}, {38400, B38400}, {57600, B57600}, {115200, B115200},
        {230400, B230400}, {460800, B460800}, {921600, B921600}};
    for (size_t i = 0; i < sizeof speeds / sizeof speeds[0]; i++)
        if (speeds[i].baud == baud)
            return speeds[i].speed;
    return B0;
}

BOOL SetCommState(intptr_t handle, const DCB *dcb)
{
    struct termios t;
    int i = port_index(handle);
    if (i < 0)
        return 0;
    if (tcgetattr(ports[i].fd, &t) != 0) {
        last_error = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (speed_of(dcb->BaudRate) == B0 || dcb->ByteSize != 8) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    cfmakeraw(&t);
    cfsetspeed(&t, speed_of(dcb->BaudRate));
    if (dcb->StopBits == 2)
        t.c_cflag |= CSTOPB;
    if (dcb->Parity != 0)
        t.c_cflag |= PARENB | (dcb->Parity == 1 ? PARODD : 0);
    if (tcsetattr(ports[i].fd, TCSANOW, &t) != 0) {
        last_error = error_of(errno);
        return 0;
    }
    return 1;
}

/* Kept: a read waits ReadTotalTimeoutConstant ms for the first byte (MAXDWORD interval and multiplier)
   and then returns what has arrived; no timeouts set means it waits for a byte. */
BOOL SetCommTimeouts(intptr_t handle, const COMMTIMEOUTS *timeouts)
{
    int i = port_index(handle);
    if (i < 0)
        return 0;
    if (timeouts->ReadIntervalTimeout == MAXDWORD && timeouts->ReadTotalTimeoutMultiplier == MAXDWORD)
        ports[i].read_wait = (int)timeouts->ReadTotalTimeoutConstant;
    else
        ports[i].read_wait = -1;
    return 1;
}

BOOL ReadFile(uintptr_t handle, void *buffer, unsigned count, unsigned *read_count, void *overlapped)
{
    struct pollfd p;
    ssize_t n;
    int i = port_index(handle);

    if (read_count)
        *read_count = 0;
    if (i < 0)
        return 0;
    p.fd = ports[i].fd;
    p.events = POLLIN;
    if (poll(&p, 1, ports[i].read_wait) <= 0)
        return 1;   /* nothing within the wait (or interrupted) */
    n = read(ports[i].fd, buffer, count);
    if (n < 0 && (errno == EAGAIN || errno == EINTR))
        return 1;
    if (n <= 0) {
        last_error = n < 0 ? error_of(errno) : ERROR_DEVICE_NOT_CONNECTED;
        return 0;
    }
    *read_count = (unsigned)n;
    return 1;
}

BOOL WriteFile(uintptr_t handle, const void *buffer, unsigned count, unsigned *written, void *overlapped)
{
    size_t done = 0;
    int i = port_index(handle);

    if (written)
        *written = 0;
    if (i < 0)
        return 0;
    while (done < count) {
        ssize_t n = write(ports[i].fd, (const char *)buffer + done, count - done);
        if (n < 0) {
            if (errno == EINTR)
                continue;
            last_error = error_of(errno);
            return 0;
        }
        done += (size_t)n;
    }
    if (written)
        *written = (unsigned)done;
    return 1;
}

/* The handle's port is closed (called by CloseHandle when it is a port handle). */
int stub_close_port(intptr_t handle)
{
    int i = (int)((uint32_t)handle - PORT_HANDLE_BASE);
    if (i < 0 || i >= MAX_PORTS || !ports[i].used)
        return 0;
    pthread_mutex_lock(&ports_lock);
    close(ports[i].fd);
    ports[i].used = 0;
    pthread_mutex_unlock(&ports_lock);
    return 1;
}

int WSACleanup(void) { return 0; }

/* ---- the radio ---- */

typedef void (*log_cb)(const char *text);
typedef void (*packet_cb)(unsigned char *data, int length);
typedef void (*offline_cb)(void);
typedef void (*complete_cb)(unsigned char result);

typedef struct {
    log_cb log;
    packet_cb packet;
    offline_cb offline;
    complete_cb complete;
} callbacks;

static void say(log_cb log, const char *fmt, ...)
{
    char text[256];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    stub_log("bluetooth: %s", text);
    if (log)
        log(text);
}

/* The radio's link to the phone when `stack` is the one installed, else -1. */
static int radio_open(const char *stack, log_cb log)
{
    const char *installed = getenv("VECTIR_BT_STACK");
    const char *path = getenv("VECTIR_BT_RADIO");
    int fd;

    if (installed == NULL || *installed == 0)
        installed = "microsoft";
    if (strcasecmp(installed, stack) != 0)
        return -1;
    if (path == NULL || *path == 0) {
        say(log, "No Bluetooth radio (VECTIR_BT_RADIO is not set)");
        return -1;
    }
    fd = open(path, O_RDWR | O_NOCTTY);
    if (fd < 0) {
        say(log, "Bluetooth radio %s: %s", path, strerror(errno));
        return -1;
    }
    make_raw(fd);
    return fd;
}

/* Writes the message in packets of at most `packet` bytes (0: one write). */
static int radio_send(int fd, const unsigned char *data, int length, int packet)
{
    int done = 0;
    if (fd < 0)
        return 0;
    while (done < length) {
        int chunk = packet > 0 && length - done > packet ? packet : length - done;
        ssize_t n = write(fd, data + done, chunk);
        if (n < 0) {
            if (errno == EINTR)
                continue;
            return 0;
        }
        done += (int)n;
    }
    return 1;
}

/* The Microsoft stack: the plugin's threads wait in it. The leading fields are the managed view. */
typedef struct {
    int shutDown, stackInitialised, clientPresent, bTPacketSize;
    unsigned char flowControl;
    int fd, busy, deleted;
    callbacks cb;
    pthread_mutex_t lock;
} MicrosoftStack;

MicrosoftStack *MicrosoftStack_Create(log_cb log, packet_cb packet, offline_cb offline, complete_cb complete)
{
    MicrosoftStack *s = calloc(1, sizeof *s);
    s->fd = -1;
    s->bTPacketSize = 2048;
    s->cb.log = log;
    s->cb.packet = packet;
    s->cb.offline = offline;
    s->cb.complete = complete;
    pthread_mutex_init(&s->lock, NULL);
    return s;
}

static void ms_enter(MicrosoftStack *s)
{
    pthread_mutex_lock(&s->lock);
    s->busy++;
    pthread_mutex_unlock(&s->lock);
}

static void ms_leave(MicrosoftStack *s)
{
    int gone;
    pthread_mutex_lock(&s->lock);
    gone = --s->busy == 0 && s->deleted;
    pthread_mutex_unlock(&s->lock);
    if (gone)
        free(s);
}

unsigned char MicrosoftStack_Init(MicrosoftStack *s, unsigned flags)
{
    if (s == NULL)
        return 0;
    if (s->fd >= 0)
        close(s->fd);
    s->fd = radio_open("microsoft", s->cb.log);
    s->clientPresent = s->fd >= 0;
    s->stackInitialised = s->fd >= 0;
    s->shutDown = 0;
    if (s->fd >= 0)
        say(s->cb.log, "MS stack: radio ready");
    return s->fd >= 0;
}

/* Returns when the phone first speaks (true), or on shutdown or a dropped link (false). */
unsigned char MicrosoftStack_WaitForConnection(MicrosoftStack *s)
{
    unsigned char connected = 0;
    if (s == NULL)
        return 0;
    ms_enter(s);
    while (!s->shutDown && s->fd >= 0) {
        struct pollfd p = {s->fd, POLLIN, 0};
        if (poll(&p, 1, 100) <= 0)
            continue;
        if (!s->shutDown && (p.revents & POLLIN))
            connected = 1;
        break;
    }
    if (connected)
        say(s->cb.log, "MS stack: client connected");
    ms_leave(s);
    return connected;
}

/* Hands what the phone sent to the packet callback; a dropped link goes to the offline callback. */
unsigned char MicrosoftStack_WaitForMessage(MicrosoftStack *s)
{
    unsigned char buffer[4096];
    unsigned char ok = 1;
    int fd;
    struct pollfd p;

    if (s == NULL)
        return 0;
    fd = s->fd;
    p = (struct pollfd){fd, POLLIN, 0};
    ms_enter(s);
    if (fd >= 0 && !s->shutDown && poll(&p, 1, 100) > 0 && !s->shutDown) {
        ssize_t n = (p.revents & (POLLIN | POLLHUP | POLLERR)) ? read(fd, buffer, sizeof buffer) : 0;
        if (n > 0)
            s->cb.packet(buffer, (int)n);
        else if (!(n < 0 && (errno == EAGAIN || errno == EINTR))) {
            say(s->cb.log, "MS stack: client connection lost");
            s->stackInitialised = 0;
            ok = 0;
            s->cb.offline();
        }
    }
    ms_leave(s);
    return ok;
}

unsigned char MicrosoftStack_SendMessage(MicrosoftStack *s, const unsigned char *data, int length)
{
    unsigned char ok;
    if (s == NULL)
        return 0;
    ok = radio_send(s->fd, data, length, s->bTPacketSize);
    s->cb.complete(ok);
    return ok;
}

unsigned char MicrosoftStack_ConfirmReply(MicrosoftStack *s)
{
    static const unsigned char ok_frame[] = {0xA0, 0x00, 0x03};
    return MicrosoftStack_SendMessage(s, ok_frame, sizeof ok_frame);
}

void MicrosoftStack_Close(MicrosoftStack *s)
{
    int fd;
    if (s == NULL)
        return;
    fd = s->fd;
    s->shutDown = 1;
    s->stackInitialised = 0;
    s->fd = -1;
    if (fd >= 0)
        close(fd);
    say(s->cb.log, "MS stack: closed");
}

void MicrosoftStack_Delete(MicrosoftStack *s)
{
    int gone;
    if (s == NULL)
        return;
    pthread_mutex_lock(&s->lock);
    s->deleted = 1;
    gone = s->busy == 0;
    pthread_mutex_unlock(&s->lock);
    if (gone)
        free(s);
}

/* The Widcomm stack: a reader thread per link reports the phone's bytes as they arrive. A link is
   held by the stack until closed and by its reader until it ends; the last to let go closes it. */
typedef struct {
    int fd, refs;
    volatile int running;
    callbacks cb;
} widcomm_link;

typedef struct {
    int transmitMTU;
    widcomm_link *link;
    callbacks cb;
    pthread_mutex_t lock;
} WidcommStackRfcomm;

static pthread_mutex_t links_lock = PTHREAD_MUTEX_INITIALIZER;

static void link_release(widcomm_link *link)
{
    int last;
    pthread_mutex_lock(&links_lock);
    last = --link->refs == 0;
    pthread_mutex_unlock(&links_lock);
    if (last) {
        close(link->fd);
        free(link);
    }
}

WidcommStackRfcomm *WidcommStackRfcomm_Create(log_cb log, packet_cb packet, offline_cb offline, complete_cb complete)
{
    WidcommStackRfcomm *s = calloc(1, sizeof *s);
    s->cb.log = log;
    s->cb.packet = packet;
    s->cb.offline = offline;
    s->cb.complete = complete;
    pthread_mutex_init(&s->lock, NULL);
    return s;
}

static void *widcomm_reader(void *arg)
{
    widcomm_link *link = arg;
    unsigned char buffer[4096];

    while (link->running) {
        struct pollfd p = {link->fd, POLLIN, 0};
        ssize_t n;
        if (poll(&p, 1, 100) <= 0 || !link->running)
            continue;
        n = read(link->fd, buffer, sizeof buffer);
        if (n > 0 && link->running)
            link->cb.packet(buffer, (int)n);
        else if (n <= 0 && !(n < 0 && (errno == EAGAIN || errno == EINTR)) && link->running) {
            say(link->cb.log, "Widcomm stack: client connection lost");
            link->running = 0;
            link->cb.offline();
        }
    }
    link_release(link);
    return NULL;
}

void WidcommStackRfconn_Close(WidcommStackRfcomm *s)
{
    widcomm_link *link;
    if (s == NULL)
        return;
    pthread_mutex_lock(&s->lock);
    link = s->link;
    s->link = NULL;
    pthread_mutex_unlock(&s->lock);
    if (link) {
        link->running = 0;
        link_release(link);
    }
}

unsigned char WidcommStackRfconn_Init(WidcommStackRfcomm *s, int channel)
{
    pthread_t thread;
    widcomm_link *link;
    int fd;

    if (s == NULL)
        return 0;
    WidcommStackRfconn_Close(s);
    fd = radio_open("widcomm", s->cb.log);
    if (fd < 0)
        return 0;
    link = calloc(1, sizeof *link);
    link->fd = fd;
    link->refs = 2;
    link->running = 1;
    link->cb = s->cb;
    pthread_mutex_lock(&s->lock);
    s->link = link;
    pthread_mutex_unlock(&s->lock);
    pthread_create(&thread, NULL, widcomm_reader, link);
    pthread_detach(thread);
    say(s->cb.log, "Widcomm stack: RFCOMM server ready");
    return 1;
}

unsigned char WidcommStackRfcomm_SendMessage(WidcommStackRfcomm *s, const unsigned char *data, int length)
{
    unsigned char ok;
    if (s == NULL)
        return 0;
    pthread_mutex_lock(&s->lock);
    ok = s->link ? radio_send(s->link->fd, data, length, s->transmitMTU) : 0;
    pthread_mutex_unlock(&s->lock);
    s->cb.complete(ok);
    return ok;
}

void WidcommStackRfcomm_Delete(WidcommStackRfcomm *s)
{
    if (s == NULL)
        return;
    WidcommStackRfconn_Close(s);
    free(s);
}
