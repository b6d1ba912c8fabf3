/* Stand-in for Point Grey's native FlyCapture2 library (FlyCapture2.dll), which the decompiled
 * C++/CLI wrapper FlyCapture2Managed (006) called. Plain C, flat functions, no hardware: one
 * simulated USB (IIDC) camera, "Point Grey Simulated Camera", 1288x964 sensor.
 *  - Format7 Mode0 is the full sensor (offset step 2x2, size step 8x2); Mode1 is 2x2 binned
 *    (644x482); the other modes are not supported.
 *  - Pixel formats Mono8, Mono16, Raw8, Raw16 (bit field as in FlyCapture2 PixelFormat).
 *  - Properties Brightness, Exposure, Shutter, Gain, Gamma, FrameRate, White Balance with their
 *    present/auto/on-off flags, raw and absolute ranges; values are clamped to range.
 *  - The Format7 configuration cannot change while capture runs; StopCapture fails when capture
 *    is not running (as on the device).
 *  - GigE-only calls fail with FC2_ERROR_NOT_SUPPORTED (the camera is not a GigE camera).
 * Functions return 0 (FC2_ERROR_OK) or an error code; fc2ErrorToDescription explains it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FC2_ERROR_OK 0
#define FC2_ERROR_FAILED 1
#define FC2_ERROR_NOT_IMPLEMENTED 2
#define FC2_ERROR_NOT_CONNECTED 5
#define FC2_ERROR_INVALID_PARAMETER 7
#define FC2_ERROR_INVALID_SETTINGS 8
#define FC2_ERROR_NOT_SUPPORTED 14
#define FC2_ERROR_ISOCH_ALREADY_STARTED 18
#define FC2_ERROR_ISOCH_NOT_STARTED 19

#define PF_MONO8 0x80000000u
#define PF_MONO16 0x04000000u
#define PF_RAW8 0x00400000u
#define PF_RAW16 0x00200000u

#define VIDEOMODE_FORMAT7 23
#define FRAMERATE_FORMAT7 8
#define NUM_PROPERTIES 18
#define SENSOR_W 1288
#define SENSOR_H 964

typedef struct { int type, present, absControl, onePush, onOff, autoManualMode; unsigned valueA, valueB; float absValue; } fc2Property;
typedef struct { int type, present, autoSupported, manualSupported, onOffSupported, onePushSupported, absValSupported, readOutSupported;
                 unsigned min, max; float absMin, absMax; } fc2PropertyInfo;
typedef struct { int mode; unsigned maxWidth, maxHeight, offsetHStepSize, offsetVStepSize, imageHStepSize, imageVStepSize,
                 pixelFormatBitField, vendorPixelFormatBitField, packetSize, minPacketSize, maxPacketSize; float percentage; } fc2Format7Info;
typedef struct { int mode; unsigned offsetX, offsetY, width, height; unsigned pixelFormat; } fc2Format7ImageSettings;
typedef struct { unsigned recommendedBytesPerPacket, maxBytesPerPacket, unitBytesPerPacket; } fc2Format7PacketInfo;
typedef struct { unsigned maxWidth, maxHeight, offsetHStepSize, offsetVStepSize, imageHStepSize, imageVStepSize,
                 pixelFormatBitField, vendorPixelFormatBitField; } fc2GigEImageSettingsInfo;
typedef struct { unsigned offsetX, offsetY, width, height; unsigned pixelFormat; } fc2GigEImageSettings;

typedef struct {
    int connected, capturing;
    fc2Property props[NUM_PROPERTIES];
    fc2PropertyInfo infos[NUM_PROPERTIES];
    fc2Format7ImageSettings f7;
    unsigned packetSize;
    unsigned registers[256];
    unsigned gpioDirection[4];
} fc2Camera;

static const unsigned sim_guid[4] = { 0x50475231u, 0x53494d00u, 0x00000001u, 0x12345678u };

static void define_prop(fc2Camera *c, int type, int autoOk, int onOffOk, unsigned min, unsigned max, unsigned value, float absMin, float absMax)
{
    fc2PropertyInfo *i = &c->infos[type];
    fc2Property *p = &c->props[type];
    i->type = type; i->present = 1; i->autoSupported = autoOk; i->manualSupported = 1; i->onOffSupported = onOffOk;
    i->onePushSupported = autoOk; i->absValSupported = 1; i->readOutSupported = 1; i->min = min; i->max = max;
    i->absMin = absMin; i->absMax = absMax;
    p->type = type; p->present = 1; p->absControl = 0; p->onOff = 1; p->autoManualMode = 0; p->valueA = value; p->valueB = value;
    p->absValue = absMin + (absMax - absMin) * (float)(value - min) / (float)(max - min);
}

__attribute__((visibility("default"))) int fc2CreateContext(void **context)
{
    fc2Camera *c = calloc(1, sizeof(fc2Camera));
    int t;
    if (!c) return FC2_ERROR_FAILED;
    for (t = 0; t < NUM_PROPERTIES; t++) c->props[t].type = c->infos[t].type = t;
    define_prop(c, 0, 0, 0, 0, 255, 0, 0.0f, 6.0f);        /* Brightness, % */
    define_prop(c, 1, 1, 1, 1, 1023, 300, -7.6f, 2.4f);    /* AutoExposure, EV */
    define_prop(c, 3, 1, 1, 0, 1023, 512, 0.0f, 4095.0f);  /* WhiteBalance, red in A, blue in B */
    define_prop(c, 6, 0, 1, 512, 4095, 1024, 0.5f, 4.0f);  /* Gamma */
    define_prop(c, 12, 1, 0, 1, 4095, 530, 0.01f, 66.6f);  /* Shutter, ms */
    define_prop(c, 13, 1, 0, 0, 511, 0, 0.0f, 24.0f);      /* Gain, dB */
    define_prop(c, 16, 1, 1, 1, 480, 480, 1.0f, 30.0f);    /* FrameRate, fps */
    c->f7.mode = 0; c->f7.width = SENSOR_W; c->f7.height = SENSOR_H; c->f7.pixelFormat = PF_MONO8;
    c->packetSize = 9000;
    *context = c;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2DestroyContext(void *context)
{
    free(context);
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2GetNumOfCameras(unsigned *numCameras)
{
    *numCameras = 1;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2GetCameraFromIndex(unsigned index, unsigned guid[4])
{
    if (index != 0) return FC2_ERROR_INVALID_PARAMETER;
    memcpy(guid, sim_guid, sizeof(sim_guid));
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2Connect(void *context, const unsigned guid[4])
{
    fc2Camera *c = context;
    if (memcmp(guid, sim_guid, sizeof(sim_guid)) != 0) return FC2_ERROR_NOT_CONNECTED;
    c->connected = 1;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2Disconnect(void *context)
{
    fc2Camera *c = context;
    c->connected = 0;
    c->capturing = 0;
    return FC2_ERROR_OK;
}

static int check(fc2Camera *c) { return c && c->connected ? FC2_ERROR_OK : FC2_ERROR_NOT_CONNECTED; }

__attribute__((visibility("default"))) int fc2GetPropertyInfo(void *context, fc2PropertyInfo *info)
{
    fc2Camera *c = context;
    int err = check(c), type = info->type;
    if (err) return err;
    if (type < 0 || type >= NUM_PROPERTIES) return FC2_ERROR_INVALID_PARAMETER;
    *info = c->infos[type];
    info->type = type;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2GetProperty(void *context, fc2Property *prop)
{
    fc2Camera *c = context;
    int err = check(c), type = prop->type;
    if (err) return err;
    if (type < 0 || type >= NUM_PROPERTIES) return FC2_ERROR_INVALID_PARAMETER;
    *prop = c->props[type];
    prop->type = type;
    return FC2_ERROR_OK;
}

static unsigned clampu(unsigned v, unsigned lo, unsigned hi) { return v < lo ? lo : v > hi ? hi : v; }

__attribute__((visibility("default"))) int fc2SetProperty(void *context, const fc2Property *prop)
{
    fc2Camera *c = context;
    int err = check(c), type = prop->type;
    fc2Property *p;
    fc2PropertyInfo *i;
    if (err) return err;
    if (type < 0 || type >= NUM_PROPERTIES || !c->infos[type].present) return FC2_ERROR_INVALID_PARAMETER;
    p = &c->props[type];
    i = &c->infos[type];
    if (prop->autoManualMode && !i->autoSupported) return FC2_ERROR_NOT_SUPPORTED;
    if (!prop->onOff && !i->onOffSupported) return FC2_ERROR_NOT_SUPPORTED;
    p->onOff = prop->onOff;
    p->autoManualMode = prop->autoManualMode;
    p->onePush = 0;
    p->absControl = prop->absControl;
    if (!prop->autoManualMode)
    {
        if (prop->absControl)
        {
            float a = prop->absValue < i->absMin ? i->absMin : prop->absValue > i->absMax ? i->absMax : prop->absValue;
            p->absValue = a;
            p->valueA = i->min + (unsigned)((a - i->absMin) / (i->absMax - i->absMin) * (float)(i->max - i->min) + 0.5f);
        }
        else
        {
            p->valueA = clampu(prop->valueA, i->min, i->max);
            p->valueB = clampu(prop->valueB, i->min, i->max);
            p->absValue = i->absMin + (i->absMax - i->absMin) * (float)(p->valueA - i->min) / (float)(i->max - i->min);
        }
    }
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2GetVideoModeAndFrameRate(void *context, int *videoMode, int *frameRate)
{
    int err = check(context);
    if (err) return err;
    *videoMode = VIDEOMODE_FORMAT7;
    *frameRate = FRAMERATE_FORMAT7;
    return FC2_ERROR_OK;
}

static int mode_info(int mode, fc2Format7Info *info)
{
    unsigned bin;
    if (mode != 0 && mode != 1) return 0;
    bin = mode == 1 ? 2 : 1;
    memset(info, 0, sizeof(*info));
    info->mode = mode;
    info->maxWidth = SENSOR_W / bin; info->maxHeight = SENSOR_H / bin;
    info->offsetHStepSize = 2; info->offsetVStepSize = 2;
    info->imageHStepSize = 8; info->imageVStepSize = 2;
    info->pixelFormatBitField = PF_MONO8 | PF_MONO16 | PF_RAW8 | PF_RAW16;
    info->vendorPixelFormatBitField = 0;
    info->minPacketSize = 64; info->maxPacketSize = 9000; info->packetSize = 9000;
    info->percentage = 100.0f;
    return 1;
}

__attribute__((visibility("default"))) int fc2GetFormat7Info(void *context, fc2Format7Info *info, int *supported)
{
    int err = check(context);
    if (err) return err;
    *supported = mode_info(info->mode, info);
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2GetFormat7Configuration(void *context, fc2Format7ImageSettings *settings, unsigned *packetSize, float *percentage)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    *settings = c->f7;
    *packetSize = c->packetSize;
    *percentage = 100.0f * (float)c->packetSize / 9000.0f;
    return FC2_ERROR_OK;
}

static unsigned bytes_per_pixel(unsigned pf) { return (pf == PF_MONO16 || pf == PF_RAW16) ? 2 : 1; }

static int settings_valid(const fc2Format7ImageSettings *s)
{
    fc2Format7Info info;
    if (!mode_info(s->mode, &info)) return 0;
    if (!(info.pixelFormatBitField & s->pixelFormat) || (s->pixelFormat & (s->pixelFormat - 1))) return 0;
    if (s->width == 0 || s->height == 0) return 0;
    if (s->width % info.imageHStepSize || s->height % info.imageVStepSize) return 0;
    if (s->offsetX % info.offsetHStepSize || s->offsetY % info.offsetVStepSize) return 0;
    if (s->offsetX + s->width > info.maxWidth || s->offsetY + s->height > info.maxHeight) return 0;
    return 1;
}

__attribute__((visibility("default"))) int fc2ValidateFormat7Settings(void *context, const fc2Format7ImageSettings *settings, int *valid, fc2Format7PacketInfo *packetInfo)
{
    int err = check(context);
    unsigned frameBytes;
    if (err) return err;
    *valid = settings_valid(settings);
    if (!*valid) return FC2_ERROR_INVALID_SETTINGS;
    frameBytes = settings->width * settings->height * bytes_per_pixel(settings->pixelFormat);
    packetInfo->unitBytesPerPacket = 4;
    packetInfo->maxBytesPerPacket = 9000;
    /* Enough packets for 30 frames/s at 8000 packets/s, rounded up to the unit */
    packetInfo->recommendedBytesPerPacket = (frameBytes * 30 / 8000 + 3) / 4 * 4;
    if (packetInfo->recommendedBytesPerPacket > 9000) packetInfo->recommendedBytesPerPacket = 9000;
    if (packetInfo->recommendedBytesPerPacket < 64) packetInfo->recommendedBytesPerPacket = 64;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2SetFormat7Configuration(void *context, const fc2Format7ImageSettings *settings, unsigned packetSize)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    if (c->capturing) return FC2_ERROR_ISOCH_ALREADY_STARTED;
    if (!settings_valid(settings) || packetSize == 0 || packetSize > 9000 || packetSize % 4) return FC2_ERROR_INVALID_SETTINGS;
    c->f7 = *settings;
    c->packetSize = packetSize;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2StartCapture(void *context)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    if (c->capturing) return FC2_ERROR_ISOCH_ALREADY_STARTED;
    c->capturing = 1;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2StopCapture(void *context)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    if (!c->capturing) return FC2_ERROR_ISOCH_NOT_STARTED;
    c->capturing = 0;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2WriteRegister(void *context, unsigned address, unsigned value)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    c->registers[(address / 4) & 0xff] = value;
    return FC2_ERROR_OK;
}

__attribute__((visibility("default"))) int fc2SetGPIOPinDirection(void *context, unsigned pin, unsigned direction)
{
    fc2Camera *c = context;
    int err = check(c);
    if (err) return err;
    if (pin > 3 || direction > 1) return FC2_ERROR_INVALID_PARAMETER;
    c->gpioDirection[pin] = direction;
    return FC2_ERROR_OK;
}

/* GigE-only calls: the simulated camera is a USB camera */
__attribute__((visibility("default"))) int fc2GigECameraCall(void *context)
{
    int err = check(context);
    return err ? err : FC2_ERROR_NOT_SUPPORTED;
}

__attribute__((visibility("default"))) unsigned fc2DetermineBitsPerPixel(unsigned pixelFormat)
{
    switch (pixelFormat)
    {
    case PF_MONO8: case PF_RAW8: return 8;
    case 0x00100000u: case 0x00080000u: return 12;       /* Mono12, Raw12 */
    case PF_MONO16: case PF_RAW16: case 0x01000000u: return 16;
    case 0x08000000u: return 24;                          /* Rgb8 */
    case 0x02000000u: case 0x00800000u: return 48;        /* Rgb16 */
    default: return 0;
    }
}

__attribute__((visibility("default"))) int fc2GetDefaultColorProcessing(void) { return 4; /* HQ linear */ }
__attribute__((visibility("default"))) unsigned fc2GetDefaultOutputFormat(void) { return 0x80000008u; /* BGR */ }

__attribute__((visibility("default"))) const char *fc2GetRegisterString(unsigned registerValue)
{
    static __thread char text[32];
    snprintf(text, sizeof(text), "0x%08X", registerValue);
    return text;
}

__attribute__((visibility("default"))) const char *fc2ErrorToDescription(int error)
{
    switch (error)
    {
    case FC2_ERROR_OK: return "Ok.";
    case FC2_ERROR_NOT_CONNECTED: return "Camera is not connected.";
    case FC2_ERROR_INVALID_PARAMETER: return "Invalid parameter.";
    case FC2_ERROR_INVALID_SETTINGS: return "Invalid settings.";
    case FC2_ERROR_NOT_SUPPORTED: return "Not supported by this camera.";
    case FC2_ERROR_ISOCH_ALREADY_STARTED: return "Isochronous transfer already started.";
    case FC2_ERROR_ISOCH_NOT_STARTED: return "Isochronous transfer not started.";
    default: return "Failed.";
    }
}
