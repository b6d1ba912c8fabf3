/* Stand-in for QHY's qhyccd.dll (the QHYCCD camera SDK, called through P/Invoke by
 * RenreVia.Cameras.QHY's QHYSDK). No device is driven: it simulates one camera,
 * "QHY178M-sim0001" (or, with QHYCCD_SIM_COLOR set, the RGGB colour "QHY178C-sim0002"), 1280x960,
 * 12-bit ADC read out as 8 or 16 bits, bin 1x1 and 2x2, two read modes, a cooler, an ST4 port, a GPS
 * box and a 5-slot filter wheel. Frames are a fixed scene (gradient and stars) scaled by exposure,
 * gain, white balance and filter, plus offset, amp glow (AMPV 2), calibration LED and a little noise,
 * stamped with a GPS header when GPS is on. Guide pulses move the scene, the sensor drifts toward the
 * cooler's target, USB traffic and speed set the readout time, GPS slave mode holds frames until
 * its start time. Parameters are stored and read back. Built into bin/ as
 * libqhyccd.so; RenreVia.Cameras.QHY.dll.config maps qhyccd.dll to it for Mono. */
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <stdlib.h>

#define QHYCCD_SUCCESS 0
#define QHYCCD_ERROR -1
#define QHYCCD_ERROR_NOTSUPPORT -3
#define SENSOR_W 1280
#define SENSOR_H 960
#define NPARAMS 57

enum { BRIGHTNESS, CONTRAST, WBR, WBB, WBG, GAMMA, GAIN, OFFSET, EXPOSURE, SPEED, TRANSFERBIT, CHANNELS,
       USBTRAFFIC, ROWNOISERE, CURTEMP, CURPWM, MANULPWM, CFWPORT, COOLER, ST4PORT, CAM_COLOR,
       BIN1X1, BIN2X2, BIN3X3, BIN4X4, CAM_8BITS = 34, CAM_16BITS = 35, CAM_GPS = 36, AMPV = 41,
       VCAM = 42, CFWSLOTSNUM = 44, DDR = 48 };

static const struct { int id; double min, max, step, def; } params[] = {
    { GAIN, 0, 100, 1, 10 }, { OFFSET, 0, 255, 1, 20 }, { EXPOSURE, 1, 3600e6, 1, 20000 },
    { SPEED, 0, 2, 1, 0 }, { TRANSFERBIT, 8, 16, 8, 8 }, { USBTRAFFIC, 0, 255, 1, 30 },
    { CURTEMP, -50, 50, 0.1, 20 }, { CURPWM, 0, 255, 1, 0 }, { MANULPWM, 0, 255, 1, 0 },
    { COOLER, -50, 50, 0.1, 20 }, { ST4PORT, 0, 1, 1, 1 }, { BIN1X1, 0, 1, 1, 1 }, { BIN2X2, 0, 1, 1, 1 },
    { CAM_8BITS, 0, 1, 1, 1 }, { CAM_16BITS, 0, 1, 1, 1 }, { CAM_GPS, 0, 1, 1, 0 }, { CFWPORT, 0, 1, 1, 1 },
    { CFWSLOTSNUM, 5, 5, 1, 5 }, { AMPV, 0, 2, 1, 0 }, { DDR, 0, 1, 1, 1 }, { ROWNOISERE, 0, 1, 1, 0 },
    { WBR, 0, 255, 1, 64 }, { WBG, 0, 255, 1, 64 }, { WBB, 0, 255, 1, 64 },
};
#define NDEF ((int)(sizeof(params) / sizeof(params[0])))

static struct {
    int open, inited, live, exposing;
    double values[NPARAMS];
    unsigned int x, y, w, h, bin, bits, readMode;
    double nextFrame, expEnd;
    char cfw;
    int guideCount[4];
    int gpsSlave, gpsLed, color;
    unsigned int noise, gpsStart, seq;
    double guideX, guideY, temp, tempTime;
} cam;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static int find_param(int id)
{
    int i;
    for (i = 0; i < NDEF; i++) if (params[i].id == id) return i;
    return -1;
}

#define HANDLE ((void *)&cam)
#define CHECK(h) do { if ((h) != HANDLE || !cam.open) return QHYCCD_ERROR; } while (0)

int InitQHYCCDResource(void) { return QHYCCD_SUCCESS; }
int ScanQHYCCD(void) { return 1; }

#define CAMERA_ID (getenv("QHYCCD_SIM_COLOR") ? "QHY178C-sim0002" : "QHY178M-sim0001")

int GetQHYCCDId(unsigned int index, char *id)
{
    if (index != 0) return QHYCCD_ERROR;
    strcpy(id, CAMERA_ID);
    return QHYCCD_SUCCESS;
}

void *OpenQHYCCD(const char *id)
{
    int i;
    if (strcmp(id, CAMERA_ID) != 0) return 0;
    memset(&cam, 0, sizeof(cam));
    for (i = 0; i < NDEF; i++) cam.values[params[i].id] = params[i].def;
    cam.w = SENSOR_W; cam.h = SENSOR_H; cam.bin = 1; cam.bits = 8; cam.cfw = '0'; cam.noise = 777;
    cam.color = id[6] == 'C'; cam.temp = 20; cam.tempTime = now();
    cam.open = 1;
    return HANDLE;
}

/* As the SDK, the area can be set and frames taken only after InitQHYCCD. */
int InitQHYCCD(void *h) { CHECK(h); cam.inited = 1; return QHYCCD_SUCCESS; }
int CloseQHYCCD(void *h) { CHECK(h); cam.open = 0; return QHYCCD_SUCCESS; }
int GetQHYCCDType(void *h) { (void)h; return cam.color ? 4011 : 4010; /* QHY178C, QHY178M */ }
int SetQHYCCDStreamMode(void *h, unsigned char mode) { CHECK(h); (void)mode; return QHYCCD_SUCCESS; }
int SetQHYCCDDebayerOnOff(void *h, int on) { CHECK(h); return on ? QHYCCD_ERROR_NOTSUPPORT : QHYCCD_SUCCESS; }

int IsQHYCCDControlAvailable(void *h, int id)
{
    CHECK(h);
    if (id == CAM_COLOR && cam.color) return 4; /* BAYER_RG */
    if (id == WBR || id == WBG || id == WBB) return cam.color ? QHYCCD_SUCCESS : QHYCCD_ERROR_NOTSUPPORT;
    return find_param(id) >= 0 ? QHYCCD_SUCCESS : QHYCCD_ERROR_NOTSUPPORT;
}

int GetQHYCCDParamMinMaxStep(void *h, int id, double *min, double *max, double *step)
{
    int i;
    CHECK(h);
    i = find_param(id);
    if (i < 0) return QHYCCD_ERROR_NOTSUPPORT;
    *min = params[i].min; *max = params[i].max; *step = params[i].step;
    return QHYCCD_SUCCESS;
}

/* The sensor moves 5 C a second toward the cooler's target (with manual power, toward 20 C less
 * 70 C at full power); the PWM follows the difference from 20 C. */
double GetQHYCCDParam(void *h, int id)
{
    if (h != HANDLE || !cam.open || find_param(id) < 0) return -1;
    if (id == CURTEMP) {
        double t = now(), step = (t - cam.tempTime) * 5, target = cam.values[MANULPWM] > 0
            ? 20 - cam.values[MANULPWM] * 70 / 255 : cam.values[COOLER];
        cam.tempTime = t;
        cam.temp += target > cam.temp ? (target - cam.temp < step ? target - cam.temp : step)
                                      : (cam.temp - target < step ? target - cam.temp : -step);
        return cam.temp;
    }
    if (id == CURPWM) return cam.values[MANULPWM] > 0 ? cam.values[MANULPWM]
                                : (20 - cam.values[COOLER]) > 0 ? (20 - cam.values[COOLER]) * 255 / 70 : 0;
    return cam.values[id];
}

int SetQHYCCDParam(void *h, int id, double value)
{
    int i;
    CHECK(h);
    i = find_param(id);
    if (i < 0) return QHYCCD_ERROR_NOTSUPPORT;
    if (id == MANULPWM && value > params[i].max) value = 0; /* beyond full power: automatic */
    if (value < params[i].min) value = params[i].min;
    if (value > params[i].max) value = params[i].max;
    cam.values[id] = value;
    if (id == TRANSFERBIT) cam.bits = value > 8 ? 16 : 8;
    return QHYCCD_SUCCESS;
}

int GetQHYCCDChipInfo(void *h, double *chipw, double *chiph, unsigned int *imagew, unsigned int *imageh,
                      double *pixelw, double *pixelh, unsigned int *bpp)
{
    CHECK(h);
    *chipw = SENSOR_W * 2.4 / 1000; *chiph = SENSOR_H * 2.4 / 1000;
    *imagew = SENSOR_W; *imageh = SENSOR_H; *pixelw = 2.4; *pixelh = 2.4; *bpp = 16;
    return QHYCCD_SUCCESS;
}

int GetQHYCCDEffectiveArea(void *h, unsigned int *x, unsigned int *y, unsigned int *w, unsigned int *hh)
{
    CHECK(h);
    *x = 0; *y = 0; *w = SENSOR_W; *hh = SENSOR_H;
    return QHYCCD_SUCCESS;
}

int GetQHYCCDOverScanArea(void *h, unsigned int *x, unsigned int *y, unsigned int *w, unsigned int *hh)
{
    CHECK(h);
    *x = 0; *y = 0; *w = 0; *hh = 0;
    return QHYCCD_SUCCESS;
}

int SetQHYCCDBinMode(void *h, unsigned int wbin, unsigned int hbin)
{
    CHECK(h);
    if (wbin != hbin || (wbin != 1 && wbin != 2)) return QHYCCD_ERROR;
    cam.bin = wbin;
    return QHYCCD_SUCCESS;
}

int SetQHYCCDBitsMode(void *h, unsigned int bits)
{
    CHECK(h);
    if (bits != 8 && bits != 16) return QHYCCD_ERROR;
    cam.bits = bits;
    cam.values[TRANSFERBIT] = bits;
    return QHYCCD_SUCCESS;
}

/* The area is given in binned pixels. */
int SetQHYCCDResolution(void *h, unsigned int x, unsigned int y, unsigned int w, unsigned int hh)
{
    CHECK(h);
    if (!cam.inited || w == 0 || hh == 0 || (x + w) * cam.bin > SENSOR_W || (y + hh) * cam.bin > SENSOR_H) return QHYCCD_ERROR;
    cam.x = x; cam.y = y; cam.w = w; cam.h = hh;
    return QHYCCD_SUCCESS;
}

int GetQHYCCDMemLength(void *h) { CHECK(h); return SENSOR_W * SENSOR_H * 2; }

int GetQHYCCDNumberOfReadModes(void *h, unsigned int *n) { CHECK(h); *n = 2; return QHYCCD_SUCCESS; }
int GetQHYCCDReadMode(void *h, unsigned int *m) { CHECK(h); *m = cam.readMode; return QHYCCD_SUCCESS; }

int SetQHYCCDReadMode(void *h, unsigned int m)
{
    CHECK(h);
    if (m > 1) return QHYCCD_ERROR;
    cam.readMode = m;
    return QHYCCD_SUCCESS;
}

int GetQHYCCDReadModeName(void *h, unsigned int m, char *name)
{
    CHECK(h);
    if (m > 1) return QHYCCD_ERROR;
    strcpy(name, m == 0 ? "STANDARD MODE" : "HIGH GAIN MODE");
    return QHYCCD_SUCCESS;
}

int GetQHYCCDReadModeResolution(void *h, unsigned int m, unsigned int *w, unsigned int *hh)
{
    CHECK(h);
    if (m > 1) return QHYCCD_ERROR;
    *w = SENSOR_W; *hh = SENSOR_H;
    return QHYCCD_SUCCESS;
}

static double scene(int x, int y)
{
    static const int stars[3][2] = { { 300, 250 }, { 800, 400 }, { 1000, 800 } };
    x -= (int)cam.guideX; y -= (int)cam.guideY;
    double v = 0.05 + 0.35 * x / SENSOR_W + 0.15 * y / SENSOR_H;
    int i;
    for (i = 0; i < 3; i++) {
        int dx = x - stars[i][0], dy = y - stars[i][1], d2 = dx * dx + dy * dy;
        if (d2 < 64) v += 0.5 * (64 - d2) / 64.0;
    }
    return v;
}

static unsigned int gps_now(void) { return (unsigned int)(time(0) - 813283200); } /* s from JD 2450000.5 */

static void put_be(unsigned char *p, unsigned int v, int n) { while (n--) { p[n] = v & 0xff; v >>= 8; } }

/* Gain 0..100 multiplies by 1..11 (x2 in the high gain read mode), filter slot n by 1 - 0.15 n, white
 * balance by WB/64 on its pixels of the RGGB mosaic; offset adds 4 ADU a step, the LED 1000 ADU, amp
 * glow up to 600 ADU over the 200 columns at the right edge. */
static void fill(unsigned int *w, unsigned int *hh, unsigned int *bpp, unsigned int *channels, unsigned char *buf)
{
    unsigned int x, y;
    double gain = (1 + cam.values[GAIN] / 10.0) * (cam.readMode ? 2 : 1) * (1 - 0.15 * (cam.cfw - '0'));
    double scale = 4095 * (cam.values[EXPOSURE] / 100000.0) * gain;
    for (y = 0; y < cam.h; y++)
        for (x = 0; x < cam.w; x++) {
            int v, sx = (cam.x + x) * cam.bin, sy = (cam.y + y) * cam.bin;
            double wb = !cam.color ? 1 : cam.values[(y & 1) ? ((x & 1) ? WBB : WBG) : ((x & 1) ? WBG : WBR)] / 64;
            cam.noise = cam.noise * 1103515245u + 12345u;
            v = (int)(scene(sx, sy) * scale * wb) + (cam.gpsLed ? 1000 : 0)
                + (cam.values[AMPV] == 2 && sx > SENSOR_W - 200 ? (sx - SENSOR_W + 200) * 3 : 0)
                + (int)cam.values[OFFSET] * 4 + (int)((cam.noise >> 16) % 5) - 2;
            if (v < 0) v = 0;
            if (v > 4095) v = 4095;
            if (cam.bits == 16) { v <<= 4; buf[2 * (y * cam.w + x)] = v & 0xff; buf[2 * (y * cam.w + x) + 1] = v >> 8; }
            else buf[y * cam.w + x] = (unsigned char)(v >> 4);
        }
    if (cam.values[CAM_GPS] == 1) { /* header: sequence, size, position, start/end/now times, locked */
        unsigned int t = gps_now();
        memset(buf, 0, 44);
        put_be(buf, ++cam.seq, 4); put_be(buf + 5, cam.w, 2); put_be(buf + 7, cam.h, 2);
        put_be(buf + 9, 512345000, 4); put_be(buf + 13, 12030500, 4);
        put_be(buf + 18, t, 4); put_be(buf + 26, t, 4); buf[33] = 0x30; put_be(buf + 34, t, 4);
    }
    *w = cam.w; *hh = cam.h; *bpp = cam.bits; *channels = 1;
}

/* Readout takes 20 ms plus 1 ms a step of USB traffic, divided by 1 + speed. */
static double frame_period(void)
{
    double p = cam.values[EXPOSURE] / 1e6, r = (0.02 + cam.values[USBTRAFFIC] * 0.001) / (1 + cam.values[SPEED]);
    return p < r ? r : p;
}

int BeginQHYCCDLive(void *h) { CHECK(h); if (!cam.inited) return QHYCCD_ERROR; cam.live = 1; cam.nextFrame = now() + frame_period(); return QHYCCD_SUCCESS; }
int StopQHYCCDLive(void *h) { CHECK(h); cam.live = 0; return QHYCCD_SUCCESS; }

/* No frame yet answers an error, and the caller polls again. */
int GetQHYCCDLiveFrame(void *h, unsigned int *w, unsigned int *hh, unsigned int *bpp, unsigned int *ch, unsigned char *buf)
{
    CHECK(h);
    if (!cam.live) return QHYCCD_ERROR;
    if (now() < cam.nextFrame || (cam.gpsSlave && gps_now() < cam.gpsStart)) { usleep(1000); return QHYCCD_ERROR; }
    cam.nextFrame = now() + frame_period();
    fill(w, hh, bpp, ch, buf);
    return QHYCCD_SUCCESS;
}

int ExpQHYCCDSingleFrame(void *h)
{
    CHECK(h);
    cam.exposing = 1;
    cam.expEnd = now() + cam.values[EXPOSURE] / 1e6;
    return QHYCCD_SUCCESS;
}

unsigned int GetQHYCCDExposureRemaining(void *h)
{
    double left;
    if (h != HANDLE || !cam.exposing) return 0;
    left = cam.expEnd - now();
    return left > 0 ? (unsigned int)(left * 1000) : 0;
}

/* Waits for the exposure to end, as the SDK does. */
int GetQHYCCDSingleFrame(void *h, unsigned int *w, unsigned int *hh, unsigned int *bpp, unsigned int *ch, unsigned char *buf)
{
    double left;
    CHECK(h);
    if (!cam.exposing) return QHYCCD_ERROR;
    left = cam.expEnd - now();
    if (left > 0) usleep((useconds_t)(left * 1e6));
    cam.exposing = 0;
    fill(w, hh, bpp, ch, buf);
    return QHYCCD_SUCCESS;
}

int CancelQHYCCDExposing(void *h) { CHECK(h); cam.exposing = 0; return QHYCCD_SUCCESS; }

int ControlQHYCCDGuide(void *h, unsigned int direction, unsigned short duration)
{
    CHECK(h);
    if (direction > 3) return QHYCCD_ERROR;
    cam.guideCount[direction]++;
    /* The mount moves the scene 1 pixel every 10 ms: east (0) and west (3) in x, north (1) and south (2) in y. */
    if (direction == 0 || direction == 3) cam.guideX += (direction ? duration : -duration) / 10.0;
    else cam.guideY += (direction == 2 ? duration : -duration) / 10.0;
    return QHYCCD_SUCCESS;
}

int IsQHYCCDCFWPlugged(void *h) { CHECK(h); return QHYCCD_SUCCESS; }

int GetQHYCCDCFWStatus(void *h, char *status)
{
    CHECK(h);
    status[0] = cam.cfw;
    status[1] = 0;
    return QHYCCD_SUCCESS;
}

int SendOrder2QHYCCDCFW(void *h, const char *order, unsigned int length)
{
    CHECK(h);
    if (length < 1 || order[0] < '0' || order[0] > '4') return QHYCCD_ERROR;
    cam.cfw = order[0];
    return QHYCCD_SUCCESS;
}

int SetQHYCCDGPSMasterSlave(void *h, unsigned char i) { CHECK(h); cam.gpsSlave = i; return QHYCCD_SUCCESS; }
int SetQHYCCDGPSLedCalMode(void *h, unsigned char i) { CHECK(h); cam.gpsLed = i; return QHYCCD_SUCCESS; }
void SetQHYCCDGPSPOSA(void *h, unsigned char s, unsigned int pos, unsigned char width) { (void)h; (void)s; (void)pos; (void)width; }
void SetQHYCCDGPSPOSB(void *h, unsigned char s, unsigned int pos, unsigned char width) { (void)h; (void)s; (void)pos; (void)width; }
void SetQHYCCDGPSSlaveModeParameter(void *h, unsigned int ts, unsigned int tus, unsigned int ds, unsigned int dus, unsigned int e)
{ (void)h; (void)tus; (void)ds; (void)dus; (void)e; cam.gpsStart = ts; }
