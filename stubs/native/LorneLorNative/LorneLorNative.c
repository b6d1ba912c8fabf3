/*
 * Stand-in for the native side of the i-Nova camera SDK (the LORNELOR_* functions that the
 * C++/CLI device assembly 007_LorneLor, I-Nova_x64.dll, calls). No hardware: it simulates one
 * monochrome 1280x960 camera (sensor MT9M034M, 12-bit) with ST4 port and UART.
 * Frames come at the pace set by pixel clock, horizontal/vertical blanking, exposure lines and
 * frame speed; pixel values follow exposure, analogue gain and black level; the picture is a
 * fixed scene seen through the ROI window (so pan/tilt move it) or 2x2 binned.
 * Built into bin/ as libLorneLorNative.so (stubs/native/native.targets); I-Nova_x64.dll.config
 * maps LorneLorNative.dll to it.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>

#define SENSOR_W 1280
#define SENSOR_H 960
#define SENSOR_MT9M034M 13

enum { RES_FULL = 0, RES_ROI = 1, RES_BIN = 2 };
enum { SPEED_LOW = 0, SPEED_NORMAL = 1, SPEED_HIGH = 2 };
enum { WIDTH_8 = 0, WIDTH_12 = 1 };

typedef struct LORNELOR {
    pthread_mutex_t lock;
    int open, video, initialised;
    int resolution, width, height, bin;
    int roi_x, roi_y, roi_w, roi_h, off_x, off_y;
    uint32_t lines;
    uint16_t hb, vb, pixclock;
    int speed, data_width;
    uint32_t gain;
    uint8_t black;
    double next_frame;          /* monotonic seconds when the next frame is due */
    uint32_t frame_no;
    int uart_baud, uart_open, st4_open;
    uint8_t st4;
    char uart_rx[512];
    char text[512];             /* returned strings; valid until the next call that returns one */
} LORNELOR;

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static const char *ret_text(LORNELOR *s, const char *t)
{
    snprintf(s->text, sizeof s->text, "%s", t);
    return s->text;
}

/* Row time in microseconds: (width + HB) pixel clocks at pixclock MHz. */
static double row_time_us(LORNELOR *s)
{
    return (s->width + s->hb) / (double)(s->pixclock ? s->pixclock : 1);
}

static int speed_factor(LORNELOR *s)
{
    return s->speed == SPEED_LOW ? 10 : s->speed == SPEED_NORMAL ? 2 : 1;
}

static double exposure_ms(LORNELOR *s)
{
    return s->lines * row_time_us(s) * speed_factor(s) / 1000.0;
}

static double frame_period_s(LORNELOR *s)
{
    double rows = s->lines > (uint32_t)(s->height + s->vb) ? s->lines : (uint32_t)(s->height + s->vb);
    return rows * row_time_us(s) * speed_factor(s) / 1e6;
}

LORNELOR *LORNELOR_Create(void)
{
    LORNELOR *s = calloc(1, sizeof *s);
    pthread_mutex_init(&s->lock, NULL);
    s->width = SENSOR_W; s->height = SENSOR_H; s->bin = 1;
    s->roi_w = SENSOR_W; s->roi_h = SENSOR_H;
    s->hb = 370; s->vb = 25; s->pixclock = 24; s->lines = 1000;
    s->speed = SPEED_HIGH; s->data_width = WIDTH_8; s->gain = 512; s->black = 0;
    return s;
}

void LORNELOR_Destroy(LORNELOR *s)
{
    if (!s) return;
    pthread_mutex_destroy(&s->lock);
    free(s);
}

int LORNELOR_MaxCamera(LORNELOR *s) { (void)s; return 1; }

const char *LORNELOR_OpenCamera(LORNELOR *s, int n)
{
    if (n != 1) return ret_text(s, "DETECTERROR");
    s->open = 1;
    return ret_text(s, "i-Nova Simulated Camera");
}

void LORNELOR_CloseCamera(LORNELOR *s) { s->open = 0; s->video = 0; }

int LORNELOR_SensorID(LORNELOR *s) { (void)s; return SENSOR_MT9M034M; }

const char *LORNELOR_SerialNumber(LORNELOR *s) { return ret_text(s, s->open ? "SIM0001" : ""); }

/* As on the device, the model name is only known once the camera is open. */
const char *LORNELOR_GetName(LORNELOR *s) { return ret_text(s, s->open ? "i-Nova Simulated Camera" : ""); }

int LORNELOR_InitCamera(LORNELOR *s, int resolution)
{
    if (!s->open) return 0;
    pthread_mutex_lock(&s->lock);
    s->resolution = resolution;
    s->bin = 1; s->off_x = 0; s->off_y = 0;
    if (resolution == RES_BIN) {
        s->bin = 2; s->width = SENSOR_W / 2; s->height = SENSOR_H / 2;
    } else if (resolution == RES_ROI) {
        int w = s->roi_w, h = s->roi_h;
        if (w < 16 || w > SENSOR_W) w = SENSOR_W;
        if (h < 16 || h > SENSOR_H) h = SENSOR_H;
        s->off_x = s->roi_x < 0 ? 0 : s->roi_x > SENSOR_W - w ? SENSOR_W - w : s->roi_x;
        s->off_y = s->roi_y < 0 ? 0 : s->roi_y > SENSOR_H - h ? SENSOR_H - h : s->roi_y;
        s->width = w; s->height = h;
    } else {
        s->width = SENSOR_W; s->height = SENSOR_H;
    }
    s->initialised = 1;
    s->next_frame = now_s() + frame_period_s(s);
    pthread_mutex_unlock(&s->lock);
    return 1;
}

int LORNELOR_GetArraySize(LORNELOR *s) { return s->width * s->height; }

void LORNELOR_OpenVideo(LORNELOR *s)
{
    s->video = s->open && s->initialised;
    s->next_frame = now_s() + frame_period_s(s);
}

void LORNELOR_CloseVideo(LORNELOR *s) { s->video = 0; }

float LORNELOR_GetRowTime(LORNELOR *s) { return (float)row_time_us(s); }
uint32_t LORNELOR_GetExpTime(LORNELOR *s) { return s->lines; }
void LORNELOR_SetExpTime(LORNELOR *s, uint32_t lines) { s->lines = lines ? lines : 1; }
void LORNELOR_CancelLongExpTime(LORNELOR *s) { s->next_frame = now_s(); }

void LORNELOR_SetROI(LORNELOR *s, int hoff, int voff, int width, int height)
{
    s->roi_x = hoff; s->roi_y = voff; s->roi_w = width; s->roi_h = height;
}

int LORNELOR_GetImageHeight(LORNELOR *s) { return s->height; }
int LORNELOR_GetImageWidth(LORNELOR *s) { return s->width; }
int LORNELOR_GetFrameSpeed(LORNELOR *s) { return s->speed; }
void LORNELOR_SetFrameSpeed(LORNELOR *s, int speed) { s->speed = speed; }
uint32_t LORNELOR_GetAnalogGain(LORNELOR *s) { return s->gain; }
void LORNELOR_SetAnalogGain(LORNELOR *s, uint16_t gain) { s->gain = gain; }
uint8_t LORNELOR_GetBlackLevel(LORNELOR *s) { return s->black; }
void LORNELOR_SetBlackLevel(LORNELOR *s, uint8_t level) { s->black = level; }
int LORNELOR_GetDataWide(LORNELOR *s) { return s->data_width; }
void LORNELOR_SetDataWide(LORNELOR *s, int width) { s->data_width = width; }
void LORNELOR_SetHB(LORNELOR *s, uint16_t v) { s->hb = v; }
void LORNELOR_SetVB(LORNELOR *s, uint16_t v) { s->vb = v; }
uint16_t LORNELOR_GetHB(LORNELOR *s) { return s->hb; }
uint16_t LORNELOR_GetVB(LORNELOR *s) { return s->vb; }
void LORNELOR_SetPixClock(LORNELOR *s, uint16_t v) { s->pixclock = v ? v : 1; }
uint16_t LORNELOR_GetPixClock(LORNELOR *s) { return s->pixclock; }

/* Warms from 20 C towards 30 C while video runs. */
double LORNELOR_GetSensorTemperature(LORNELOR *s) { return 20.0 + 10.0 * (1.0 - 1.0 / (1.0 + s->frame_no / 200.0)); }

int LORNELOR_HasColorSensor(LORNELOR *s) { (void)s; return 0; }
int LORNELOR_HasST4(LORNELOR *s) { (void)s; return 1; }
int LORNELOR_HasUART(LORNELOR *s) { (void)s; return 1; }

void LORNELOR_InitST4(LORNELOR *s) { s->st4_open = 1; s->st4 = 15; }
void LORNELOR_SendST4(LORNELOR *s, uint8_t value) { if (s->st4_open) s->st4 = value; }

void LORNELOR_InitUart(LORNELOR *s, int baud) { s->uart_baud = baud; s->uart_open = 1; s->uart_rx[0] = 0; }

/* The simulated device on the serial line answers each message with "ACK:" and the message. */
int LORNELOR_SendUartData(LORNELOR *s, const uint8_t *buf, int len)
{
    if (!s->uart_open || len < 0) return 0;
    size_t used = strlen(s->uart_rx);
    size_t room = sizeof s->uart_rx - 1 - used;
    int n = snprintf(s->uart_rx + used, room + 1, "ACK:%.*s", len, (const char *)buf);
    return n >= 0 && (size_t)n <= room ? 1 : 0;
}

const char *LORNELOR_RecvUartData(LORNELOR *s)
{
    ret_text(s, s->uart_rx);
    s->uart_rx[0] = 0;
    return s->text;
}

/* Light from the simulated scene at a sensor pixel, 0..1: a slow gradient with a few stars. */
static double scene(int x, int y)
{
    static const int stars[][2] = { {200, 150}, {640, 480}, {1000, 300}, {400, 800}, {1100, 850} };
    double v = 0.2 + 0.6 * (x + y) / (double)(SENSOR_W + SENSOR_H);
    for (unsigned i = 0; i < sizeof stars / sizeof stars[0]; i++) {
        int dx = x - stars[i][0], dy = y - stars[i][1];
        if (dx * dx + dy * dy < 9) v += 2.0;
    }
    return v;
}

/*
 * Returns 1 and fills the buffer of the current data width (8-bit values in data8, or 12-bit
 * values scaled to 16 bits and sent high byte first in data16) when a frame is due; otherwise
 * waits a little and returns 0.
 */
int LORNELOR_GrabFrame(LORNELOR *s, uint8_t *data8, uint16_t *data16, int count)
{
    if (!s->video) { usleep(2000); return 0; }
    double wait = s->next_frame - now_s();
    if (wait > 0) { usleep(wait > 0.02 ? 20000 : (useconds_t)(wait * 1e6)); return 0; }

    pthread_mutex_lock(&s->lock);
    int w = s->width, h = s->height, n = w * h < count ? w * h : count;
    double scale = exposure_ms(s) * s->gain / 8.0;
    double black = s->black * 8.0;
    uint32_t seed = s->frame_no * 2654435761u + 1;
    for (int i = 0; i < n; i++) {
        int x = s->off_x + (i % w) * s->bin, y = s->off_y + (i / w) * s->bin;
        seed = seed * 1103515245u + 12345u;
        double noise = ((seed >> 16) & 15) - 7.5;
        double v = scene(x, y) * scale + black + noise;
        int v12 = v < 0 ? 0 : v > 4095 ? 4095 : (int)v;
        if (s->data_width == WIDTH_8 || !data16) {
            if (data8) data8[i] = (uint8_t)(v12 >> 4);
        } else {
            uint16_t v16 = (uint16_t)(v12 << 4);
            data16[i] = (uint16_t)((v16 >> 8) | (v16 << 8));
        }
    }
    s->frame_no++;
    /* The sensor keeps its own pace: the next frame is due one period after this one was, not
     * after the host has finished filling the buffer (a host that falls behind just gets the next). */
    double due = s->next_frame + frame_period_s(s), t = now_s();
    s->next_frame = due > t ? due : t;
    pthread_mutex_unlock(&s->lock);
    return 1;
}
