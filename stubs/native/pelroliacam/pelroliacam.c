/* Stand-in for the Pelrolia camera SDK (pelroliacam.dll), for RenreVia.Cameras.Pelrolia under
 * Mono: the calls that its P/Invoke wrapper (011 src/PInvoke/Pelrolia/PelroliaCam.cs) makes.
 * It simulates one cooled 12-bit mono camera, "PELROLIA290M", 1920x1080 with 2x2 and 3x3
 * binned resolutions. Once started, a thread makes a frame every exposure (or per software
 * trigger in trigger mode) from the exposure time, analogue gain (x2 more with conversion gain
 * on), black level, resolution, ROI and flip, and calls the event callback with EVENT_IMAGE.
 * Every setting is stored and read back; the cooler pulls the sensor temperature towards its
 * target; ST4 pulses are recorded. No USB, no real hardware. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define S_OK 0
#define E_FAIL ((int) 0x80004005)
#define E_INVALIDARG ((int) 0x80070057)

#define SENSOR_W 1920
#define SENSOR_H 1080
#define MAX_BITS 12
#define NRES 3

#define FLAG_USB30 0x00000040ull
#define FLAG_TEC 0x00000080ull
#define FLAG_ST4 0x00000200ull
#define FLAG_GETTEMPERATURE 0x00000400ull
#define FLAG_ROI_HARDWARE 0x00000800ull
#define FLAG_TRIGGER_SOFTWARE 0x00080000ull
#define FLAG_FAN 0x00200000ull
#define FLAG_TECONOFF 0x00400000ull
#define FLAG_BINSKIP_SUPPORTED 0x01000000ull
#define FLAG_BLACKLEVEL 0x08000000ull
#define FLAG_CG 0x100000000ull

#define EVENT_IMAGE 4

enum { OPT_FAN = 0x02, OPT_TEC = 0x03, OPT_TECTARGET = 0x04, OPT_RAW = 0x05, OPT_TRIGGER = 0x07,
       OPT_RGB48 = 0x08, OPT_BITDEPTH = 0x0a, OPT_BLACKLEVEL = 0x15, OPT_CG = 0x19,
       OPT_TEC_VOLTAGE = 0x1a, OPT_TEC_VOLTAGE_MAX = 0x1b, OPT_AGAIN = 0x1c, OPT_MAX = 0x20 };

/* Same order as PelroliaCam.Prop. */
enum { P_EXPOTIME, P_EXPOAGAIN, P_AUTOEXPO, P_AUTOEXPOTARGET, P_REALTIME, P_ESIZE, P_SPEED,
       P_MAXSPEED, P_MAXBITDEPTH, P_MONOMODE, P_HFLIP, P_VFLIP, P_PROCESSMODE, P_SKIPMODE,
       P_CHROME, P_NEGATIVE, P_HUE, P_SATURATION, P_CONTRAST, P_BRIGHTNESS, P_GAMMA, P_TEMP,
       P_TINT, P_TEMPERATURE, P_RESOLUTIONNUMBER, P_COUNT };

typedef struct {
    char displayname[64];
    char id[64];
    char modelname[64];
    uint64_t flag;
    uint32_t maxspeed;
    uint32_t maxfanspeed;
} PelroliaInstance;

typedef void (*EventCallback)(unsigned event, void *ctx);

static const int res_w[NRES] = { SENSOR_W, SENSOR_W / 2, SENSOR_W / 3 };
static const int res_h[NRES] = { SENSOR_H, SENSOR_H / 2, SENSOR_H / 3 };

static struct {
    int open;
    pthread_mutex_t lock;
    pthread_t thread;
    int running;
    EventCallback callback;
    void *ctx;
    int props[P_COUNT];
    int options[OPT_MAX];
    unsigned roi_x, roi_y, roi_w, roi_h;   /* 0 width = whole resolution */
    unsigned max_auto_time, max_auto_gain;
    int triggers;                           /* frames asked for in trigger mode */
    uint16_t *frame;                        /* last frame, 16-bit samples, 0..4095 */
    unsigned frame_w, frame_h;
    int frame_ready;
    double temp_c, temp_time;
    unsigned st4_count, st4_last_dir, st4_last_ms;
} cam = { .lock = PTHREAD_MUTEX_INITIALIZER };

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static void defaults(void)
{
    memset(cam.props, 0, sizeof cam.props);
    memset(cam.options, 0, sizeof cam.options);
    cam.props[P_EXPOTIME] = 100000;
    cam.props[P_EXPOAGAIN] = 100;
    cam.props[P_AUTOEXPOTARGET] = 120;
    cam.props[P_MAXSPEED] = 3;
    cam.props[P_SPEED] = 3;
    cam.props[P_MAXBITDEPTH] = MAX_BITS;
    cam.props[P_MONOMODE] = 1;
    cam.props[P_SATURATION] = 128;
    cam.props[P_GAMMA] = 100;
    cam.props[P_TEMP] = 6503;
    cam.props[P_TINT] = 1000;
    cam.props[P_RESOLUTIONNUMBER] = NRES;
    cam.options[OPT_TECTARGET] = -100;
    cam.options[OPT_TEC_VOLTAGE_MAX] = 1200;
    cam.roi_x = cam.roi_y = cam.roi_w = cam.roi_h = 0;
    cam.max_auto_time = 350000;
    cam.max_auto_gain = 500;
    cam.temp_c = 20.0;
    cam.temp_time = now_s();
}

/* Cooler: 1 degree per second towards the target when on, back to 20 C when off. */
static void update_temp(void)
{
    double t = now_s(), step = t - cam.temp_time;
    double goal = cam.options[OPT_TEC] ? cam.options[OPT_TECTARGET] / 10.0 : 20.0;
    cam.temp_time = t;
    if (cam.temp_c < goal) cam.temp_c = cam.temp_c + step > goal ? goal : cam.temp_c + step;
    else cam.temp_c = cam.temp_c - step < goal ? goal : cam.temp_c - step;
    cam.props[P_TEMPERATURE] = (int) (cam.temp_c * 10.0);
    cam.options[OPT_TEC_VOLTAGE] = cam.options[OPT_TEC] ? (int) ((cam.temp_c - goal + 1.0) * 100.0) : 0;
    if (cam.options[OPT_TEC_VOLTAGE] > cam.options[OPT_TEC_VOLTAGE_MAX]) cam.options[OPT_TEC_VOLTAGE] = cam.options[OPT_TEC_VOLTAGE_MAX];
    if (cam.options[OPT_TEC_VOLTAGE] < 0) cam.options[OPT_TEC_VOLTAGE] = 0;
}

/* Electrons per microsecond at sensor pixel (x, y): a gentle gradient (brighter to the right
 * and down, so that flips and the ROI's place show) and a grid of stars. */
static double flux(int x, int y)
{
    double v = 0.005 + 0.005 * x / SENSOR_W + 0.0025 * y / SENSOR_H;
    int dx = x % 80 - 40, dy = y % 80 - 40;
    if (dx * dx + dy * dy < 6) v += 0.05;
    return v;
}

static void current_size(unsigned *w, unsigned *h)
{
    int e = cam.props[P_ESIZE];
    *w = cam.roi_w ? cam.roi_w : (unsigned) res_w[e];
    *h = cam.roi_h ? cam.roi_h : (unsigned) res_h[e];
}

/* Called with the lock held. */
static void make_frame(void)
{
    unsigned w, h;
    current_size(&w, &h);
    int e = cam.props[P_ESIZE];
    int bin = SENSOR_W / res_w[e];
    double gain = cam.props[P_EXPOAGAIN] / 100.0 * (cam.options[OPT_CG] ? 2.0 : 1.0);
    double exposure = cam.props[P_EXPOTIME];
    /* Black level is given in 8-bit units for a 12-bit sensor. */
    double black = cam.options[OPT_BLACKLEVEL] * 16.0;
    uint16_t *f = realloc(cam.frame, (size_t) w * h * sizeof *f);
    if (!f) return;
    cam.frame = f;
    for (unsigned r = 0; r < h; r++) {
        unsigned sy = cam.props[P_VFLIP] ? h - 1 - r : r;
        for (unsigned c = 0; c < w; c++) {
            unsigned sx = cam.props[P_HFLIP] ? w - 1 - c : c;
            double sum = 0;
            for (int by = 0; by < bin; by++)
                for (int bx = 0; bx < bin; bx++)
                    sum += flux((cam.roi_x + sx) * bin + bx, (cam.roi_y + sy) * bin + by);
            double v = black + sum * exposure * gain;
            if (cam.props[P_NEGATIVE]) v = 4095 - v;
            f[(size_t) r * w + c] = (uint16_t) (v < 0 ? 0 : v > 4095 ? 4095 : v);
        }
    }
    cam.frame_w = w;
    cam.frame_h = h;
    cam.frame_ready = 1;
}

static void *capture_thread(void *arg)
{
    (void) arg;
    for (;;) {
        pthread_mutex_lock(&cam.lock);
        int trigger = cam.options[OPT_TRIGGER];
        int exposure_us = cam.props[P_EXPOTIME];
        int want = !trigger || cam.triggers > 0;
        if (want && trigger) cam.triggers--;
        pthread_mutex_unlock(&cam.lock);
        if (!cam.running) break;
        if (!want) { usleep(1000); continue; }
        /* The exposure runs in 10 ms slices so that Stop is prompt. */
        double end = now_s() + exposure_us / 1e6;
        while (cam.running && now_s() < end) {
            double left = end - now_s();
            usleep(left > 0.01 ? 10000 : (useconds_t) (left * 1e6) + 1);
        }
        if (!cam.running) break;
        if (exposure_us < 5000) usleep(5000);  /* about 200 frames/s at most */
        pthread_mutex_lock(&cam.lock);
        make_frame();
        EventCallback cb = cam.callback;
        void *ctx = cam.ctx;
        pthread_mutex_unlock(&cam.lock);
        if (cb && cam.running) cb(EVENT_IMAGE, ctx);
    }
    return NULL;
}

static int valid(void *h) { return h == (void *) &cam && cam.open; }

int Pelrolia_Enum(PelroliaInstance *list, int max)
{
    if (max < 1) return 0;
    memset(list, 0, sizeof *list);
    strcpy(list->displayname, "PELROLIA290M");
    strcpy(list->id, "sim-pelrolia-0");
    strcpy(list->modelname, "PELROLIA290M");
    list->flag = FLAG_USB30 | FLAG_TEC | FLAG_ST4 | FLAG_GETTEMPERATURE | FLAG_ROI_HARDWARE
               | FLAG_TRIGGER_SOFTWARE | FLAG_FAN | FLAG_TECONOFF | FLAG_BINSKIP_SUPPORTED
               | FLAG_BLACKLEVEL | FLAG_CG;
    list->maxspeed = 3;
    list->maxfanspeed = 2;
    return 1;
}

void *Pelrolia_Open(const char *id)
{
    if (!id || strcmp(id, "sim-pelrolia-0") != 0 || cam.open) return NULL;
    pthread_mutex_lock(&cam.lock);
    defaults();
    cam.open = 1;
    pthread_mutex_unlock(&cam.lock);
    return &cam;
}

int Pelrolia_Stop(void *h);

void Pelrolia_Close(void *h)
{
    if (!valid(h)) return;
    Pelrolia_Stop(h);
    cam.open = 0;
}

int Pelrolia_get(void *h, int prop, int *value)
{
    if (!valid(h) || prop < 0 || prop >= P_COUNT) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    if (prop == P_TEMPERATURE) update_temp();
    *value = cam.props[prop];
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_put(void *h, int prop, int value)
{
    if (!valid(h) || prop < 0 || prop >= P_COUNT) return E_INVALIDARG;
    switch (prop) {
    case P_MAXSPEED: case P_MAXBITDEPTH: case P_MONOMODE: case P_TEMPERATURE: case P_RESOLUTIONNUMBER:
        return E_INVALIDARG;   /* read only */
    case P_ESIZE:
        if (value < 0 || value >= NRES) return E_INVALIDARG;
        break;
    case P_EXPOTIME:
        if (value < 10 || value > 900000000) return E_INVALIDARG;
        break;
    case P_EXPOAGAIN:
        if (value < 100 || value > 5000) return E_INVALIDARG;
        break;
    case P_SPEED:
        if (value < 0 || value > 3) return E_INVALIDARG;
        break;
    }
    pthread_mutex_lock(&cam.lock);
    cam.props[prop] = value;
    if (prop == P_ESIZE) cam.roi_x = cam.roi_y = cam.roi_w = cam.roi_h = 0;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_get_Option(void *h, unsigned option, int *value)
{
    if (!valid(h) || option >= OPT_MAX) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    if (option == OPT_TEC_VOLTAGE) update_temp();
    *value = cam.options[option];
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_put_Option(void *h, unsigned option, int value)
{
    if (!valid(h) || option >= OPT_MAX || option == OPT_TEC_VOLTAGE || option == OPT_TEC_VOLTAGE_MAX) return E_INVALIDARG;
    if (option == OPT_BLACKLEVEL && (value < 0 || value > 255)) return E_INVALIDARG;
    if (option == OPT_FAN && (value < 0 || value > 2)) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    update_temp();
    cam.options[option] = value;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_get_Resolution(void *h, unsigned index, int *w, int *hgt)
{
    if (!valid(h) || index >= NRES) return E_INVALIDARG;
    *w = res_w[index];
    *hgt = res_h[index];
    return S_OK;
}

/* The ROI is in the current resolution's pixels; offsets and sizes are made even. */
int Pelrolia_put_Roi(void *h, unsigned x, unsigned y, unsigned w, unsigned hgt)
{
    if (!valid(h)) return E_INVALIDARG;
    int e = cam.props[P_ESIZE];
    x &= ~1u; y &= ~1u; w &= ~1u; hgt &= ~1u;
    if (w == 0 || hgt == 0) { x = y = w = hgt = 0; }
    else if (w < 16 || hgt < 16 || x + w > (unsigned) res_w[e] || y + hgt > (unsigned) res_h[e]) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    cam.roi_x = x; cam.roi_y = y; cam.roi_w = w; cam.roi_h = hgt;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_get_Roi(void *h, unsigned *x, unsigned *y, unsigned *w, unsigned *hgt)
{
    if (!valid(h)) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    *x = cam.roi_x; *y = cam.roi_y;
    current_size(w, hgt);
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_get_ExpTimeRange(void *h, unsigned *min, unsigned *max, unsigned *def)
{
    if (!valid(h)) return E_INVALIDARG;
    *min = 10; *max = 2000000; *def = 100000;
    return S_OK;
}

int Pelrolia_get_ExpoAGainRange(void *h, uint16_t *min, uint16_t *max, uint16_t *def)
{
    if (!valid(h)) return E_INVALIDARG;
    *min = 100; *max = 5000; *def = 100;
    return S_OK;
}

int Pelrolia_put_MaxAutoExpoTimeAGain(void *h, unsigned max_time, uint16_t max_gain)
{
    if (!valid(h)) return E_INVALIDARG;
    cam.max_auto_time = max_time;
    cam.max_auto_gain = max_gain;
    return S_OK;
}

int Pelrolia_get_PixelSize(void *h, unsigned index, float *x, float *y)
{
    if (!valid(h) || index >= NRES) return E_INVALIDARG;
    *x = *y = 2.9f * (SENSOR_W / res_w[index]);
    return S_OK;
}

int Pelrolia_get_RawFormat(void *h, unsigned *fourcc, unsigned *bits)
{
    if (!valid(h)) return E_INVALIDARG;
    *fourcc = 'G' | ('R' << 8) | ('E' << 16) | ('Y' << 24);
    *bits = MAX_BITS;
    return S_OK;
}

int Pelrolia_get_SerialNumber(void *h, char *sn)
{
    if (!valid(h)) return E_INVALIDARG;
    strcpy(sn, "SIM0290M00000001");
    return S_OK;
}

int Pelrolia_get_ProductionDate(void *h, char *date)
{
    if (!valid(h)) return E_INVALIDARG;
    strcpy(date, "20200115");
    return S_OK;
}

int Pelrolia_AwbOnePush(void *h)
{
    if (!valid(h)) return E_INVALIDARG;
    return cam.props[P_MONOMODE] ? E_FAIL : S_OK;   /* no white balance on a mono camera */
}

int Pelrolia_StartPullModeWithCallback(void *h, EventCallback callback, void *ctx)
{
    if (!valid(h) || cam.running) return E_FAIL;
    pthread_mutex_lock(&cam.lock);
    cam.callback = callback;
    cam.ctx = ctx;
    cam.frame_ready = 0;
    cam.triggers = 0;
    cam.running = 1;
    pthread_mutex_unlock(&cam.lock);
    if (pthread_create(&cam.thread, NULL, capture_thread, NULL) != 0) { cam.running = 0; return E_FAIL; }
    return S_OK;
}

int Pelrolia_Stop(void *h)
{
    if (!valid(h)) return E_INVALIDARG;
    if (cam.running) {
        cam.running = 0;
        if (!pthread_equal(pthread_self(), cam.thread)) pthread_join(cam.thread, NULL);
        else pthread_detach(cam.thread);
    }
    pthread_mutex_lock(&cam.lock);
    cam.frame_ready = 0;
    cam.triggers = 0;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_Trigger(void *h, uint16_t number)
{
    if (!valid(h) || !cam.options[OPT_TRIGGER]) return E_FAIL;
    pthread_mutex_lock(&cam.lock);
    if (number == 0xffff) cam.triggers = 1 << 30;
    else cam.triggers = number;   /* 0 cancels */
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_Flush(void *h)
{
    if (!valid(h)) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    cam.frame_ready = 0;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

/* bits: 8 = 8-bit mono, 16 = 16-bit mono (12 significant bits, low-aligned), 24 = 8-bit RGB,
 * 48 = 16-bit RGB. Fails when no frame is waiting. */
int Pelrolia_PullImage(void *h, void *data, int bits, unsigned *w, unsigned *hgt)
{
    if (!valid(h)) return E_INVALIDARG;
    if (bits != 8 && bits != 16 && bits != 24 && bits != 48) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    if (!cam.frame_ready) { pthread_mutex_unlock(&cam.lock); return E_FAIL; }
    size_t n = (size_t) cam.frame_w * cam.frame_h;
    int planes = bits == 24 || bits == 48 ? 3 : 1;
    for (size_t i = 0; i < n; i++) {
        uint16_t v = cam.frame[i];
        for (int p = 0; p < planes; p++) {
            if (bits == 8 || bits == 24) ((uint8_t *) data)[i * planes + p] = (uint8_t) (v >> (MAX_BITS - 8));
            else ((uint16_t *) data)[i * planes + p] = v;
        }
    }
    *w = cam.frame_w;
    *hgt = cam.frame_h;
    cam.frame_ready = 0;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

int Pelrolia_ST4PlusGuide(void *h, unsigned direction, unsigned duration)
{
    if (!valid(h) || direction > 4) return E_INVALIDARG;
    pthread_mutex_lock(&cam.lock);
    cam.st4_count++;
    cam.st4_last_dir = direction;
    cam.st4_last_ms = duration;
    pthread_mutex_unlock(&cam.lock);
    return S_OK;
}

/* For tests: the fan level the camera was set to, and the ST4 pulses given (count; the last
 * one's direction and length in ms). */
int PelroliaStubFan(void) { return cam.options[OPT_FAN]; }

unsigned PelroliaStubST4(unsigned *direction, unsigned *ms)
{
    *direction = cam.st4_last_dir;
    *ms = cam.st4_last_ms;
    return cam.st4_count;
}
