/* Stand-in for winmm's mixer and waveOut volume calls: one sound device (mixer 0, wave-out 0) kept in
   memory, with a speaker line holding a master volume control (0-65535) and a master mute control,
   and a wave-out volume (left in the low word, right in the high word). What is set reads back.
   The levels can be changed from outside: the file named by the environment variable VECTIR_MIXER
   ("master=70", "mute=1", "wave=25" lines, volumes in percent) is read again whenever it changes. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALFLAG 10
#define MMSYSERR_INVALPARAM 11
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025

#define MIXER_OBJECTF_HMIXER 0x80000000u
#define MIXER_GETLINEINFOF_COMPONENTTYPE 3
#define MIXER_GETLINECONTROLSF_ONEBYTYPE 2
#define MIXERLINE_COMPONENTTYPE_DST_SPEAKERS 4
#define MIXERCONTROL_CONTROLTYPE_VOLUME 0x50030001u
#define MIXERCONTROL_CONTROLTYPE_MUTE 0x20010002u

#define SPEAKER_LINE 0xFFFF0000u
#define VOLUME_ID 1
#define MUTE_ID 2
#define VOLUME_MAX 65535u
#define FIRST_HMIXER 0x4D00
#define MAX_OPEN 32

#pragma pack(push, 1)   /* mmsystem.h is byte packed */
typedef struct {
    uint32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    uintptr_t dwUser;
    uint32_t dwComponentType, cChannels, cConnections, cControls;
    WCHAR szShortName[16], szName[64];
    struct { uint32_t dwType, dwDeviceID; uint16_t wMid, wPid; uint32_t vDriverVersion; WCHAR szPname[32]; } Target;
} MIXERLINEW;

typedef struct {
    uint32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    WCHAR szShortName[16], szName[64];
    uint32_t Bounds[6];     /* dwMinimum, dwMaximum */
    uint32_t Metrics[6];    /* cSteps */
} MIXERCONTROLW;

typedef struct {
    uint32_t cbStruct, dwLineID, dwControlType, cControls, cbmxctrl;
    MIXERCONTROLW *pamxctrl;
} MIXERLINECONTROLSW;

typedef struct {
    uint32_t cbStruct, dwControlID, cChannels;
    uintptr_t hwndOwner;
    uint32_t cbDetails;
    uint32_t *paDetails;
} MIXERCONTROLDETAILS;
#pragma pack(pop)

static uint32_t master_volume = VOLUME_MAX / 2;
static uint32_t master_mute;
static uint32_t wave_volume = 0x7FFF7FFF;
static int open_mixers[MAX_OPEN];
static struct timespec file_time;
static off_t file_size = -1;

static unsigned percent(uint32_t v) { return (unsigned)(((v & 0xFFFF) * 100u + VOLUME_MAX / 2) / VOLUME_MAX); }

/* Applies the VECTIR_MIXER file when it has changed since it was last read. */
static void read_levels(void)
{
    const char *path = getenv("VECTIR_MIXER");
    struct stat st;
    if (!path || stat(path, &st) != 0) return;
    if (st.st_size == file_size && st.st_mtim.tv_sec == file_time.tv_sec && st.st_mtim.tv_nsec == file_time.tv_nsec) return;
    file_time = st.st_mtim;
    file_size = st.st_size;
    FILE *f = fopen(path, "r");
    if (!f) return;
    char name[16];
    int value;
    while (fscanf(f, " %15[^= \n]=%d", name, &value) == 2) {
        uint32_t level = (uint32_t)(value < 0 ? 0 : value > 100 ? 100 : value) * VOLUME_MAX / 100;
        if (!strcmp(name, "master")) master_volume = level;
        else if (!strcmp(name, "mute")) master_mute = value != 0;
        else if (!strcmp(name, "wave")) wave_volume = level | level << 16;
        else continue;
        stub_log("%s: %s=%d", path, name, value);
    }
    fclose(f);
}

static int check_mixer(intptr_t h, uint32_t fdw)
{
    read_levels();
    if ((fdw & 0xF0000000u) == MIXER_OBJECTF_HMIXER)
        return h >= FIRST_HMIXER && h < FIRST_HMIXER + MAX_OPEN && open_mixers[h - FIRST_HMIXER] ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
    return h == 0 ? MMSYSERR_NOERROR : MMSYSERR_BADDEVICEID;   /* a mixer id */
}

int WINAPI mixerOpen(intptr_t *phmx, int id, uint32_t callback, uint32_t instance, uint32_t fdw)
{
    read_levels();
    *phmx = 0;
    if (id != 0) return MMSYSERR_BADDEVICEID;
    for (int i = 0; i < MAX_OPEN; i++) {
        if (open_mixers[i]) continue;
        open_mixers[i] = 1;
        *phmx = FIRST_HMIXER + i;
        stub_log("mixerOpen 0x%lx", (long)*phmx);
        return MMSYSERR_NOERROR;
    }
    return MMSYSERR_NOMEM;
}

int WINAPI mixerClose(intptr_t h)
{
    int r = check_mixer(h, MIXER_OBJECTF_HMIXER);
    if (r == MMSYSERR_NOERROR) {
        open_mixers[h - FIRST_HMIXER] = 0;
        stub_log("mixerClose 0x%lx", (long)h);
    }
    return r;
}

int WINAPI mixerGetLineInfoW(intptr_t h, MIXERLINEW *line, uint32_t fdw)
{
    int r = check_mixer(h, fdw);
    if (r != MMSYSERR_NOERROR) return r;
    if (!line || line->cbStruct < sizeof *line) return MMSYSERR_INVALPARAM;
    if ((fdw & 0xF) != MIXER_GETLINEINFOF_COMPONENTTYPE) return MMSYSERR_INVALFLAG;
    if (line->dwComponentType != MIXERLINE_COMPONENTTYPE_DST_SPEAKERS) return MIXERR_INVALLINE;
    memset((char *)line + 4, 0, sizeof *line - 4);
    line->dwLineID = SPEAKER_LINE;
    line->fdwLine = 1;                      /* active */
    line->dwComponentType = MIXERLINE_COMPONENTTYPE_DST_SPEAKERS;
    line->cChannels = 2;
    line->cControls = 2;
    stub_to_utf16("Speakers", line->szShortName, 16);
    stub_to_utf16("Speakers", line->szName, 64);
    line->Target.dwType = 1;                /* wave out */
    stub_to_utf16("Stand-in sound device", line->Target.szPname, 32);
    return MMSYSERR_NOERROR;
}

int WINAPI mixerGetLineControlsW(intptr_t h, MIXERLINECONTROLSW *lc, uint32_t fdw)
{
    int r = check_mixer(h, fdw);
    if (r != MMSYSERR_NOERROR) return r;
    if (!lc || !lc->pamxctrl || lc->cbmxctrl < sizeof(MIXERCONTROLW)) return MMSYSERR_INVALPARAM;
    if ((fdw & 0xF) != MIXER_GETLINECONTROLSF_ONEBYTYPE) return MMSYSERR_INVALFLAG;
    if (lc->dwLineID != SPEAKER_LINE) return MIXERR_INVALLINE;
    int volume = lc->dwControlType == MIXERCONTROL_CONTROLTYPE_VOLUME;
    if (!volume && lc->dwControlType != MIXERCONTROL_CONTROLTYPE_MUTE) return MIXERR_INVALCONTROL;
    MIXERCONTROLW *c = lc->pamxctrl;
    memset(c, 0, sizeof *c);
    c->cbStruct = sizeof *c;
    c->dwControlID = volume ? VOLUME_ID : MUTE_ID;
    c->dwControlType = lc->dwControlType;
    c->fdwControl = 1;                      /* uniform */
    stub_to_utf16(volume ? "Volume" : "Mute", c->szShortName, 16);
    stub_to_utf16(volume ? "Master Volume" : "Master Mute", c->szName, 64);
    c->Bounds[1] = volume ? VOLUME_MAX : 1;
    c->Metrics[0] = volume ? VOLUME_MAX + 1 : 2;
    return MMSYSERR_NOERROR;
}

static uint32_t *control_value(MIXERCONTROLDETAILS *d)
{
    return d->dwControlID == VOLUME_ID ? &master_volume : d->dwControlID == MUTE_ID ? &master_mute : NULL;
}

int WINAPI mixerGetControlDetailsW(intptr_t h, MIXERCONTROLDETAILS *d, uint32_t fdw)
{
    int r = check_mixer(h, fdw);
    if (r != MMSYSERR_NOERROR) return r;
    if (!d || !d->paDetails || d->cChannels == 0 || d->cbDetails < 4) return MMSYSERR_INVALPARAM;
    if (!control_value(d)) return MIXERR_INVALCONTROL;
    for (uint32_t i = 0; i < d->cChannels && i < 2; i++)
        d->paDetails[i] = *control_value(d);
    return MMSYSERR_NOERROR;
}

int WINAPI mixerSetControlDetails(intptr_t h, MIXERCONTROLDETAILS *d, uint32_t fdw)
{
    int r = check_mixer(h, fdw);
    if (r != MMSYSERR_NOERROR) return r;
    if (!d || !d->paDetails || d->cChannels == 0 || d->cbDetails < 4) return MMSYSERR_INVALPARAM;
    uint32_t *value = control_value(d);
    if (!value) return MIXERR_INVALCONTROL;
    if (value == &master_mute) {
        master_mute = d->paDetails[0] != 0;
        stub_log("mixerSetControlDetails master mute %u", master_mute);
    } else {
        master_volume = d->paDetails[0] > VOLUME_MAX ? VOLUME_MAX : d->paDetails[0];
        stub_log("mixerSetControlDetails master volume %u (%u%%)", master_volume, percent(master_volume));
    }
    return MMSYSERR_NOERROR;
}

/* Only the default device (a null handle, or device 0) */
uint32_t WINAPI waveOutGetVolume(intptr_t hwo, uint32_t *volume)
{
    read_levels();
    if (hwo != 0) return MMSYSERR_INVALHANDLE;
    if (!volume) return MMSYSERR_INVALPARAM;
    *volume = wave_volume;
    return MMSYSERR_NOERROR;
}

uint32_t WINAPI waveOutSetVolume(intptr_t hwo, uint32_t volume)
{
    read_levels();
    if (hwo != 0) return MMSYSERR_INVALHANDLE;
    wave_volume = volume;
    stub_log("waveOutSetVolume 0x%08x", volume);
    return MMSYSERR_NOERROR;
}
