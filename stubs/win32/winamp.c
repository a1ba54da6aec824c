/* Stand-in for the Winamp player's main window (class "Winamp v1.x"), driven from outside with
   WM_COMMAND ids, WM_USER IPC calls and WM_COPYDATA (IPC_PLAYFILEW) as the Winamp plugin does.
   Opening: the window exists while a child process of this program named "winamp.exe" (or "winamp")
   runs, i.e. once the plugin has started the configured Winamp program (any long-running program
   of that name, e.g. a shell script); a watcher thread looks at this process's children every
   100 ms. Closing (WM_CLOSE or WM_COMMAND 40001) ends that process and removes the window; the
   window also goes when the process ends by itself. It keeps a plain player's state: a playlist
   built from the files, folders and .m3u playlists it is given (backslashes read as "/"; a
   file's length is its .m3u length, else its size at 128 kbps), position, play / pause / stop,
   shuffle, repeat, volume 0-255, balance -127..127; its title is "N. title - Winamp" like the
   real window's.
   IPC_WRITEPLAYLIST writes the playlist to Winamp.m3u in the program's folder. Each request is
   printed to standard error. */
#define _GNU_SOURCE
#include "stub.h"
#include <ctype.h>
#include <dirent.h>
#include <libgen.h>
#include <pthread.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define WM_CLOSE 0x0010
#define WM_COPYDATA 0x004A
#define WM_COMMAND 0x0111
#define WM_USER 0x0400

#define WINAMP_FILE_QUIT 40001
#define WINAMP_BUTTON1 40044      /* previous */
#define WINAMP_BUTTON2 40045      /* play */
#define WINAMP_BUTTON3 40046      /* pause / unpause */
#define WINAMP_BUTTON4 40047      /* stop */
#define WINAMP_BUTTON5 40048      /* next */
#define WINAMP_VISPLUGIN 40192    /* start / stop the visualisation */
#define WINAMP_VIS_FULLSCREEN 40331

#define IPC_PLAYFILEW 1100
#define IPC_DELETE 101
#define IPC_STARTPLAY 102
#define IPC_ISPLAYING 104
#define IPC_GETOUTPUTTIME 105
#define IPC_JUMPTOTIME 106
#define IPC_WRITEPLAYLIST 120
#define IPC_SETPLAYLISTPOS 121
#define IPC_SETVOLUME 122
#define IPC_SETPANNING 123
#define IPC_GETLISTLENGTH 124
#define IPC_GETLISTPOS 125
#define IPC_GETINFO 126
#define IPC_RESTARTWINAMP 135
#define IPC_GET_SHUFFLE 250
#define IPC_GET_REPEAT 251
#define IPC_SET_SHUFFLE 252
#define IPC_SET_REPEAT 253

typedef struct { uintptr_t dwData; uint32_t cbData; void *lpData; } COPYDATASTRUCT;

typedef struct { char path[1024]; char title[256]; int length; int bitrate; } entry;

static struct {
    pthread_mutex_t lock;
    int pid, closed_pid, hwnd;
    char dir[1024], comm[64];
    entry *list;
    int count, cap, pos;
    int state;                 /* 0 stopped, 1 playing, 3 paused */
    long long offset, started; /* ms into the track when last started or paused; clock then */
    int shuffle, repeat, volume, pan, vis, fullscreen;
    unsigned seed;
} wa = { PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, .volume = 255 };

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (long long)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

static long long position(void) { return wa.state == 1 ? wa.offset + now_ms() - wa.started : wa.offset; }
static entry *current(void) { return wa.pos < wa.count ? &wa.list[wa.pos] : NULL; }

static void start_track(int index)
{
    wa.pos = index;
    wa.offset = 0;
    wa.started = now_ms();
    wa.state = wa.count ? 1 : 0;
}

static int next_index(void)
{
    if (wa.shuffle && wa.count > 1) {
        int n = (int)(rand_r(&wa.seed) % (unsigned)(wa.count - 1));
        return n >= wa.pos ? n + 1 : n;
    }
    return wa.pos + 1 < wa.count ? wa.pos + 1 : 0;
}

/* Plays the time that has passed: the track ends, the next starts; the list's end stops playback. */
static void advance(void)
{
    while (wa.state == 1 && current() && position() >= current()->length * 1000LL) {
        long long over = position() - current()->length * 1000LL;
        if (!wa.shuffle && !wa.repeat && wa.pos + 1 >= wa.count) {
            stub_log("winamp: end of playlist");
            wa.state = 0;
            wa.offset = 0;
            break;
        }
        start_track(next_index());
        wa.started -= over;
    }
    stub_window *w = stub_find(wa.hwnd);
    if (!w) return;
    if (!current())
        snprintf(w->title, sizeof w->title, "Winamp");
    else
        snprintf(w->title, sizeof w->title, "%d. %.200s - Winamp%s", wa.pos + 1, current()->title,
                 wa.state == 1 ? "" : wa.state == 3 ? " [Paused]" : " [Stopped]");
}

static void add_entry(const char *path, const char *title, int length)
{
    if (wa.count == wa.cap) {
        wa.cap = wa.cap ? wa.cap * 2 : 16;
        wa.list = realloc(wa.list, (size_t)wa.cap * sizeof *wa.list);
    }
    entry *e = &wa.list[wa.count++];
    snprintf(e->path, sizeof e->path, "%s", path);
    if (title && *title)
        snprintf(e->title, sizeof e->title, "%s", title);
    else {
        const char *base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
        snprintf(e->title, sizeof e->title, "%s", base);
        char *dot = strrchr(e->title, '.');
        if (dot && dot != e->title) *dot = 0;
    }
    struct stat st;
    long long size = stat(path, &st) == 0 ? (long long)st.st_size : 0;
    e->length = length > 0 ? length : (int)(size * 8 / 128000);
    if (e->length < 1) e->length = 1;
    e->bitrate = size > 0 ? (int)(size * 8 / 1000 / e->length) : 0;
}

static int has_ext(const char *path, const char *const *exts)
{
    const char *dot = strrchr(path, '.');
    for (; dot && *exts; exts++)
        if (!strcasecmp(dot + 1, *exts)) return 1;
    return 0;
}

static const char *const media_exts[] = { "mp3", "ogg", "flac", "wav", "m4a", "aac", "wma", "mp4", "avi", NULL };
static const char *const list_exts[] = { "m3u", "m3u8", NULL };

static void add_m3u(const char *file)
{
    FILE *f = fopen(file, "r");
    if (!f) { stub_log("winamp: cannot read playlist %s", file); return; }
    char dir[1024], line[2048], title[256] = "";
    snprintf(dir, sizeof dir, "%s", file);
    snprintf(dir, sizeof dir, "%s", dirname(dir));
    int length = 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *s = line;
        if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
        if (!strncmp(s, "#EXTINF:", 8)) {
            length = atoi(s + 8);
            char *comma = strchr(s, ',');
            snprintf(title, sizeof title, "%s", comma ? comma + 1 : "");
        } else if (*s && *s != '#') {
            char path[1024];
            int drive = isalpha((unsigned char)s[0]) && s[1] == ':';
            for (char *c = s; *c && !drive; c++) if (*c == '\\') *c = '/';
            if (*s == '/' || drive)
                snprintf(path, sizeof path, "%.1000s", s);
            else
                snprintf(path, sizeof path, "%.500s/%.500s", dir, s);
            add_entry(path, title, length);
            title[0] = 0;
            length = 0;
        }
    }
    fclose(f);
}

static void add_path(const char *path)
{
    struct stat st;
    if (stat(path, &st) == 0 && S_ISDIR(st.st_mode)) {
        struct dirent **names;
        int n = scandir(path, &names, NULL, alphasort);
        for (int i = 0; i < n; i++) {
            char child[1024];
            snprintf(child, sizeof child, "%s/%s", path, names[i]->d_name);
            if (names[i]->d_name[0] != '.' && (has_ext(child, media_exts) || (stat(child, &st) == 0 && S_ISDIR(st.st_mode))))
                add_path(child);
            free(names[i]);
        }
        free(n >= 0 ? names : NULL);
    } else if (has_ext(path, list_exts))
        add_m3u(path);
    else
        add_entry(path, NULL, 0);
}

static void write_playlist(void)
{
    char file[1100];
    snprintf(file, sizeof file, "%s/Winamp.m3u", wa.dir);
    FILE *f = fopen(file, "w");
    if (!f) { stub_log("winamp: cannot write %s", file); return; }
    fprintf(f, "#EXTM3U\n");
    for (int i = 0; i < wa.count; i++)
        fprintf(f, "#EXTINF:%d,%s\n%s\n", wa.list[i].length, wa.list[i].title, wa.list[i].path);
    fclose(f);
}

static const char *state_name(void) { return wa.state == 1 ? "playing" : wa.state == 3 ? "paused" : "stopped"; }

static intptr_t on_command(unsigned id)
{
    switch (id) {
    case WINAMP_BUTTON1: if (wa.count) { int p = wa.pos > 0 ? wa.pos - 1 : wa.count - 1; int s = wa.state; start_track(p); if (!s) wa.state = 0; } break;
    case WINAMP_BUTTON5: if (wa.count) { int s = wa.state; start_track(next_index()); if (!s) wa.state = 0; } break;
    case WINAMP_BUTTON2: if (wa.count) start_track(wa.pos); break;
    case WINAMP_BUTTON3:
        if (wa.state == 1) { wa.offset = position(); wa.state = 3; }
        else if (wa.state == 3) { wa.started = now_ms(); wa.state = 1; }
        break;
    case WINAMP_BUTTON4: wa.state = 0; wa.offset = 0; break;
    case WINAMP_VISPLUGIN: wa.vis = !wa.vis; stub_log("winamp: visualisation %s", wa.vis ? "on" : "off"); return 0;
    case WINAMP_VIS_FULLSCREEN: wa.fullscreen = !wa.fullscreen; stub_log("winamp: full screen %s", wa.fullscreen ? "on" : "off"); return 0;
    default: stub_log("winamp: WM_COMMAND %u (not handled)", id); return 0;
    }
    advance();
    stub_log("winamp: WM_COMMAND %u: %s %d/%d %s", id, state_name(), wa.pos + 1, wa.count, current() ? current()->title : "");
    return 0;
}

static intptr_t winamp_proc(stub_window *w, unsigned msg, uintptr_t wparam, intptr_t lparam);

static intptr_t on_ipc(int data, int ipc)
{
    intptr_t r = 0;
    switch (ipc) {
    case IPC_DELETE: wa.count = wa.pos = wa.state = 0; wa.offset = 0; stub_log("winamp: playlist cleared"); break;
    case IPC_STARTPLAY: start_track(wa.pos < wa.count ? wa.pos : 0); stub_log("winamp: start play, %s", state_name()); break;
    case IPC_ISPLAYING: return wa.state;
    case IPC_GETOUTPUTTIME: return data == 0 ? (wa.state ? position() : 0) : current() ? current()->length * (data == 2 ? 1000 : 1) : -1;
    case IPC_JUMPTOTIME:
        if (!wa.state) return -1;
        wa.offset = data < 0 ? 0 : data;
        wa.started = now_ms();
        r = current() && wa.offset >= current()->length * 1000LL;
        stub_log("winamp: jump to %d ms", data);
        break;
    case IPC_WRITEPLAYLIST: write_playlist(); return wa.pos;
    case IPC_SETPLAYLISTPOS: if (data >= 0 && data < wa.count) { wa.pos = data; wa.offset = 0; wa.started = now_ms(); } stub_log("winamp: playlist position %d", data); break;
    case IPC_SETVOLUME:
        if (data == -666) return wa.volume;
        wa.volume = data < 0 ? 0 : data > 255 ? 255 : data;
        stub_log("winamp: volume %d", wa.volume);
        break;
    case IPC_SETPANNING:
        if (data == -666) return wa.pan;
        wa.pan = data < -127 ? -127 : data > 127 ? 127 : data;
        stub_log("winamp: panning %d", wa.pan);
        break;
    case IPC_GETLISTLENGTH: return wa.count;
    case IPC_GETLISTPOS: return wa.pos;
    case IPC_GETINFO: return data == 1 && current() ? current()->bitrate : data == 0 ? 44 : data == 2 ? 2 : 0;
    case IPC_GET_SHUFFLE: return wa.shuffle;
    case IPC_GET_REPEAT: return wa.repeat;
    case IPC_SET_SHUFFLE: wa.shuffle = data != 0; stub_log("winamp: shuffle %s", wa.shuffle ? "on" : "off"); break;
    case IPC_SET_REPEAT: wa.repeat = data != 0; stub_log("winamp: repeat %s", wa.repeat ? "on" : "off"); break;
    case IPC_RESTARTWINAMP: {
        wa.state = 0;
        wa.offset = 0;
        stub_remove_window(wa.hwnd);
        stub_window *w = stub_add_window("Winamp v1.x", "Winamp", wa.comm, winamp_proc);
        wa.hwnd = w ? w->hwnd : 0;
        stub_log("winamp: restarted, window 0x%x", wa.hwnd);
        break;
    }
    default: stub_log("winamp: IPC %d (not handled)", ipc); break;
    }
    advance();
    return r;
}

static void close_winamp(void)
{
    stub_log("winamp: closing, ending process %d", wa.pid);
    kill(wa.pid, SIGTERM);
    wa.closed_pid = wa.pid;
    wa.pid = 0;
    wa.state = 0;
    wa.offset = 0;
    stub_remove_window(wa.hwnd);
    wa.hwnd = 0;
}

static intptr_t winamp_proc(stub_window *w, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    intptr_t r = 0;
    pthread_mutex_lock(&wa.lock);
    if (!wa.hwnd) { pthread_mutex_unlock(&wa.lock); return 0; }
    advance();
    if (msg == WM_CLOSE || (msg == WM_COMMAND && (wparam & 0xFFFF) == WINAMP_FILE_QUIT))
        close_winamp();
    else if (msg == WM_COMMAND)
        r = on_command((unsigned)(wparam & 0xFFFF));
    else if (msg == WM_USER)
        r = on_ipc((int)wparam, (int)lparam);
    else if (msg == WM_COPYDATA) {
        COPYDATASTRUCT *cds = (COPYDATASTRUCT *)lparam;
        if (cds && cds->dwData == IPC_PLAYFILEW && cds->lpData) {
            char path[1024];
            stub_from_utf16((const WCHAR *)cds->lpData, path, sizeof path);
            for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
            int before = wa.count;
            add_path(path);
            advance();
            stub_log("winamp: added %s (%d item(s), %d in the playlist)", path, wa.count - before, wa.count);
            r = 1;
        }
    }
    pthread_mutex_unlock(&wa.lock);
    return r;
}

/* ---- the Winamp process: a child of this program named winamp.exe ---- */

static int alive(int pid)
{
    char file[64], buf[256];
    snprintf(file, sizeof file, "/proc/%d/stat", pid);
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    size_t n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = 0;
    char *paren = strrchr(buf, ')');
    return paren && paren[1] && paren[2] != 'Z' && paren[2] != 'X';
}

static int read_file(const char *file, char *buf, size_t max)
{
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    size_t n = fread(buf, 1, max - 1, f);
    fclose(f);
    buf[n] = 0;
    return (int)n;
}

/* The folder of the program a Winamp process runs: the argument named like the process. */
static void program_dir(int pid, const char *comm, char *dir, size_t max)
{
    char file[64], args[4096];
    snprintf(file, sizeof file, "/proc/%d/cmdline", pid);
    int n = read_file(file, args, sizeof args);
    snprintf(dir, max, ".");
    for (char *a = args; a < args + n; a += strlen(a) + 1) {
        const char *base = strrchr(a, '/') ? strrchr(a, '/') + 1 : a;
        if (!strcasecmp(base, comm)) {
            char copy[1024];
            snprintf(copy, sizeof copy, "%.1000s", a);
            snprintf(dir, max, "%s", dirname(copy));
            return;
        }
    }
}

static int find_winamp(char *comm, size_t max)
{
    DIR *tasks = opendir("/proc/self/task");
    struct dirent *t;
    int found = 0;
    while (tasks && !found && (t = readdir(tasks))) {
        char file[300], pids[4096];
        if (t->d_name[0] == '.') continue;
        snprintf(file, sizeof file, "/proc/self/task/%s/children", t->d_name);
        if (!read_file(file, pids, sizeof pids)) continue;
        for (char *p = strtok(pids, " \n"); p && !found; p = strtok(NULL, " \n")) {
            int pid = atoi(p);
            snprintf(file, sizeof file, "/proc/%d/comm", pid);
            if (pid != wa.closed_pid && read_file(file, comm, max) && (comm[strcspn(comm, "\n")] = 0, 1)
                && (!strcasecmp(comm, "winamp.exe") || !strcasecmp(comm, "winamp")) && alive(pid))
                found = pid;
        }
    }
    if (tasks) closedir(tasks);
    return found;
}

static void *watch(void *unused)
{
    for (;;) {
        usleep(100000);
        pthread_mutex_lock(&wa.lock);
        if (wa.pid && !alive(wa.pid)) {
            stub_log("winamp: process %d ended, window gone", wa.pid);
            stub_remove_window(wa.hwnd);
            wa.pid = wa.hwnd = wa.state = 0;
        }
        if (wa.closed_pid && !alive(wa.closed_pid))
            wa.closed_pid = 0;
        char comm[64];
        int pid = wa.pid ? 0 : find_winamp(comm, sizeof comm);
        if (pid) {
            stub_window *w = stub_add_window("Winamp v1.x", "Winamp", comm, winamp_proc);
            if (w) {
                wa.pid = pid;
                wa.hwnd = w->hwnd;
                wa.seed = (unsigned)pid;
                snprintf(wa.comm, sizeof wa.comm, "%s", comm);
                program_dir(pid, comm, wa.dir, sizeof wa.dir);
                advance();
                stub_log("winamp: process %d started, window \"Winamp v1.x\" 0x%x, folder %s", pid, wa.hwnd, wa.dir);
            }
        }
        pthread_mutex_unlock(&wa.lock);
    }
    return NULL;
}

__attribute__((constructor)) static void start_watch(void)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, watch, NULL) == 0)
        pthread_detach(thread);
}
