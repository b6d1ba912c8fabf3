/* Stand-in for Starlight Xpress's SxUsb.dll (the USB camera driver), for
 * RenreVia.Cameras.StarlightXpress under Mono. It simulates one cooled mono SX camera
 * (model H694, 2750x2200, 16 bit, 4.54 um pixels): sxOpen hands out one handle; an exposure
 * is timed by sxSetTimer/sxGetTimer; sxLatchPixels/sxExposePixels take the area, binning and
 * field; sxReadPixels returns a fixed star-field-like pattern scaled by the exposure time.
 * The cooler moves the sensor temperature to the set point. Serial ports echo what is written.
 * No USB, no real hardware. */
#include <stdint.h>
#include <string.h>
#include <stdlib.h>
#include <time.h>

#define CAM_W 2750
#define CAM_H 2200
#define CAM_MODEL 87   /* H694 */

typedef struct {
    uint16_t hfront_porch, hback_porch, width;
    uint16_t vfront_porch, vback_porch, height;
    float pix_width, pix_height;
    uint16_t color_matrix;
    uint8_t bits_per_pixel, num_serial_ports, extra_caps, vclk_delay;
} t_sxccd_params;

static struct {
    int open;               /* sxOpen calls not yet closed: each caller holds the camera */
    uint16_t x, y, w, h, xbin, ybin, flags;
    uint32_t exposure_ms;
    double timer_end;
    uint8_t cooler_on;
    uint16_t set_temp;      /* tenths of a kelvin */
    double temp_c;
    double temp_time;
    uint8_t guide;
    uint8_t shutter;
    uint8_t serial[256];
    uint16_t serial_len;
} cam = { 0, 0, 0, CAM_W, CAM_H, 1, 1, 3, 0, 0, 0, 2730, 20.0, 0, 0, 0 };

#define HANDLE ((void *) &cam)

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

static int valid(void *h) { return h == HANDLE && cam.open; }

/* The sensor temperature drifts 1 degree per second towards the set point (cooler on) or
 * towards 20 C (cooler off). */
static void update_temp(void)
{
    double t = now_ms();
    if (cam.temp_time == 0) cam.temp_time = t;
    double goal = cam.cooler_on ? (cam.set_temp - 2730) / 10.0 : 20.0;
    double step = (t - cam.temp_time) / 1000.0;
    cam.temp_time = t;
    if (cam.temp_c < goal) cam.temp_c = cam.temp_c + step > goal ? goal : cam.temp_c + step;
    else cam.temp_c = cam.temp_c - step < goal ? goal : cam.temp_c - step;
}

int sxOpen(void **handles)
{
    __sync_fetch_and_add(&cam.open, 1);
    handles[0] = HANDLE;
    return 1;
}

int sxClose(void *h) { if (h == HANDLE && cam.open > 0) __sync_fetch_and_sub(&cam.open, 1); return 1; }
uint32_t sxGetFirmwareVersion(void *h) { return valid(h) ? 0x00010010u : 0; }
uint16_t sxGetBuildNumber(void *h) { return valid(h) ? 1 : 0; }
int sxReset(void *h) { return valid(h); }
uint16_t sxGetCameraModel(void *h) { return valid(h) ? CAM_MODEL : 0; }
uint32_t sxGetDLLVersion(void) { return 0x00010000u; }

uint32_t sxGetCameraParams(void *h, uint16_t idx, t_sxccd_params *p)
{
    if (!valid(h) || idx != 0) return 0;
    memset(p, 0, sizeof *p);
    p->width = CAM_W; p->height = CAM_H;
    p->pix_width = 4.54f; p->pix_height = 4.54f;
    p->color_matrix = 0;
    p->bits_per_pixel = 16;
    p->num_serial_ports = 1;
    p->extra_caps = 1 | 4 | 16 | 32;   /* STAR2000, EEPROM, cooler, shutter */
    return 1;
}

int sxClearPixels(void *h, uint16_t flags, uint16_t idx)
{
    (void) flags; (void) idx;
    return valid(h);
}

static int set_area(uint16_t flags, uint16_t x, uint16_t y, uint16_t w, uint16_t hgt, uint16_t xbin, uint16_t ybin)
{
    if (xbin == 0 || ybin == 0 || x + w > CAM_W || y + hgt > CAM_H) return 0;
    cam.flags = flags; cam.x = x; cam.y = y; cam.w = w; cam.h = hgt; cam.xbin = xbin; cam.ybin = ybin;
    return 1;
}

int sxLatchPixels(void *h, uint16_t flags, uint16_t idx, uint16_t x, uint16_t y, uint16_t w, uint16_t hgt, uint16_t xbin, uint16_t ybin)
{
    (void) idx;
    return valid(h) && set_area(flags, x, y, w, hgt, xbin, ybin);
}

static int expose(void *h, uint16_t flags, uint16_t x, uint16_t y, uint16_t w, uint16_t hgt, uint16_t xbin, uint16_t ybin, uint32_t ms)
{
    if (!valid(h) || !set_area(flags, x, y, w, hgt, xbin, ybin)) return 0;
    cam.exposure_ms = ms;
    return 1;
}

int sxExposePixels(void *h, uint16_t flags, uint16_t idx, uint16_t x, uint16_t y, uint16_t w, uint16_t hgt, uint16_t xbin, uint16_t ybin, uint32_t ms)
{
    (void) idx;
    return expose(h, flags, x, y, w, hgt, xbin, ybin, ms);
}

int sxExposePixelsGated(void *h, uint16_t flags, uint16_t idx, uint16_t x, uint16_t y, uint16_t w, uint16_t hgt, uint16_t xbin, uint16_t ybin, uint32_t ms)
{
    (void) idx;
    return expose(h, flags, x, y, w, hgt, xbin, ybin, ms);
}

/* Photo-electrons per ms at sensor pixel (x, y): a faint gradient plus a grid of stars. */
static double flux(int x, int y)
{
    double v = 2.0 + (x + y) * 0.002;
    int dx = x % 64 - 32, dy = y % 64 - 32;
    if (dx * dx + dy * dy < 9) v += 40.0;
    return v;
}

int sxReadPixels(void *h, uint16_t *pixels, uint32_t count)
{
    if (!valid(h)) return 0;
    int ow = cam.w / cam.xbin, oh = cam.h / cam.ybin;
    uint32_t n = 0;
    for (int r = 0; r < oh && n < count; r++) {
        int skip = (cam.flags == 1 && r % 2 == 0) || (cam.flags == 2 && r % 2 == 1);
        for (int c = 0; c < ow && n < count; c++) {
            double sum = 0;
            if (!skip)
                for (int by = 0; by < cam.ybin; by++)
                    for (int bx = 0; bx < cam.xbin; bx++)
                        sum += flux(cam.x + c * cam.xbin + bx, cam.y + r * cam.ybin + by);
            double v = skip ? 0 : 2000.0 + sum * cam.exposure_ms;
            pixels[n++] = (uint16_t) (v > 65535 ? 65535 : v);
        }
    }
    return (int) n;
}

int sxSetShutter(void *h, uint16_t state) { if (!valid(h)) return 0; cam.shutter = (uint8_t) state; return 1; }

uint32_t sxSetTimer(void *h, uint32_t ms)
{
    if (!valid(h)) return 0;
    cam.exposure_ms = ms;
    cam.timer_end = now_ms() + ms;
    return 1;
}

uint32_t sxGetTimer(void *h)
{
    if (!valid(h)) return 0;
    double left = cam.timer_end - now_ms();
    return left > 0 ? (uint32_t) left : 0;
}

uint32_t sxSetSTAR2000(void *h, uint8_t star2k) { if (!valid(h)) return 0; cam.guide = star2k; return 1; }

uint32_t sxSetSerialPort(void *h, uint16_t port, uint16_t prop, uint32_t value) { (void) port; (void) prop; (void) value; return valid(h); }
uint16_t sxGetSerialPort(void *h, uint16_t port, uint16_t prop) { (void) port; (void) prop; return valid(h) ? cam.serial_len : 0; }

uint32_t sxWriteSerialPort(void *h, uint16_t port, uint16_t flush, uint16_t count, const uint8_t *data)
{
    (void) port;
    if (!valid(h)) return 0;
    if (flush) cam.serial_len = 0;
    for (uint16_t i = 0; i < count && cam.serial_len < sizeof cam.serial; i++) cam.serial[cam.serial_len++] = data[i];
    return count;
}

uint32_t sxReadSerialPort(void *h, uint16_t port, uint16_t count, uint8_t *data)
{
    (void) port;
    if (!valid(h)) return 0;
    uint16_t n = count < cam.serial_len ? count : cam.serial_len;
    memcpy(data, cam.serial, n);
    memmove(cam.serial, cam.serial + n, cam.serial_len - n);
    cam.serial_len -= n;
    return n;
}

uint16_t sxReadEEPROM(void *h, uint16_t address, uint16_t count, uint8_t *data)
{
    if (!valid(h)) return 0;
    for (uint16_t i = 0; i < count; i++) data[i] = (uint8_t) (address + i);
    return count;
}

uint16_t sxSetCooler(void *h, uint8_t status, uint16_t set_temp, uint8_t *ret_status, uint16_t *ret_temp)
{
    if (!valid(h)) return 0;
    update_temp();
    if (status != 2) cam.cooler_on = status;
    cam.set_temp = set_temp;
    *ret_status = cam.cooler_on;
    *ret_temp = (uint16_t) (cam.temp_c * 10.0 + 2730.0);
    return 1;
}

uint16_t sxGetCoolerTemp(void *h, uint8_t *ret_status, uint16_t *ret_temp)
{
    if (!valid(h)) return 0;
    update_temp();
    *ret_status = cam.cooler_on;
    *ret_temp = (uint16_t) (cam.temp_c * 10.0 + 2730.0);
    return 1;
}
