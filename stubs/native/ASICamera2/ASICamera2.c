/* Stand-in for ZWO's ASICamera2.dll (the ASI camera SDK, called through P/Invoke by
 * RenreVia.Cameras.ASI's AlvaRa.ASISDK wrapper). No device is driven: it simulates one camera,
 * "ZWO ASI Simulator", 1280x960, colour (RGGB Bayer), 12-bit ADC, bin 1 and 2, RAW8/RGB24/RAW16/Y8,
 * with ST4 port and cooler. Frames are a fixed scene (gradient and a few stars) scaled by exposure
 * and gain, plus offset and a little noise. Control values are stored and read back; ST4 pulses are
 * recorded; the sensor temperature follows the cooler. Built into bin/ as libASICamera2.so;
 * RenreVia.Cameras.ASI.dll.config maps ASICamera2.dll to it for Mono. */
#include <string.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

enum { ASI_SUCCESS = 0, ASI_ERROR_INVALID_INDEX, ASI_ERROR_INVALID_ID, ASI_ERROR_INVALID_CONTROL_TYPE,
       ASI_ERROR_CAMERA_CLOSED, ASI_ERROR_CAMERA_REMOVED, ASI_ERROR_INVALID_PATH, ASI_ERROR_INVALID_FILEFORMAT,
       ASI_ERROR_INVALID_SIZE, ASI_ERROR_INVALID_IMGTYPE, ASI_ERROR_OUTOF_BOUNDARY, ASI_ERROR_TIMEOUT,
       ASI_ERROR_INVALID_SEQUENCE, ASI_ERROR_BUFFER_TOO_SMALL, ASI_ERROR_VIDEO_MODE_ACTIVE,
       ASI_ERROR_EXPOSURE_IN_PROGRESS, ASI_ERROR_GENERAL_ERROR };
enum { ASI_IMG_RAW8 = 0, ASI_IMG_RGB24, ASI_IMG_RAW16, ASI_IMG_Y8, ASI_IMG_END = -1 };
enum { ASI_GAIN = 0, ASI_EXPOSURE, ASI_GAMMA, ASI_WB_R, ASI_WB_B, ASI_BRIGHTNESS, ASI_BANDWIDTHOVERLOAD,
       ASI_OVERCLOCK, ASI_TEMPERATURE, ASI_FLIP, ASI_AUTO_MAX_GAIN, ASI_AUTO_MAX_EXP, ASI_AUTO_TARGET_BRIGHTNESS,
       ASI_HARDWARE_BIN, ASI_HIGH_SPEED_MODE, ASI_COOLER_POWER_PERC, ASI_TARGET_TEMP, ASI_COOLER_ON,
       ASI_MONO_BIN, ASI_FAN_ON, ASI_CONTROL_COUNT };
enum { ASI_EXP_IDLE = 0, ASI_EXP_WORKING, ASI_EXP_SUCCESS, ASI_EXP_FAILED };

#define SENSOR_W 1280
#define SENSOR_H 960
#define ADC_MAX 4095

typedef struct {
    char Name[64];
    int CameraID;
    int MaxHeight;
    int MaxWidth;
    int IsColorCam;
    int BayerPattern;
    int SupportedBins[16];
    int SupportedVideoFormat[8];
    double PixelSize;
    int MechanicalShutter;
    int ST4Port;
    int IsCoolerCam;
    int IsUSB3Host;
    int IsUSB3Camera;
    float ElecPerADU;
    int BitDepth;
    int IsTriggerCam;
    char Unused[16];
} ASI_CAMERA_INFO;

typedef struct {
    char Name[64];
    char Description[128];
    int MaxValue;
    int MinValue;
    int DefaultValue;
    int IsAutoSupported;
    int IsWritable;
    int ControlType;
    char Unused[32];
} ASI_CONTROL_CAPS;

static const ASI_CONTROL_CAPS caps[] = {
    { "Gain", "Gain (0.1 dB)", 300, 0, 50, 1, 1, ASI_GAIN },
    { "Exposure", "Exposure Time (us)", 2000000000, 32, 10000, 1, 1, ASI_EXPOSURE },
    { "Gamma", "Gamma", 100, 1, 50, 0, 1, ASI_GAMMA },
    { "WB_R", "White balance: red", 99, 1, 52, 1, 1, ASI_WB_R },
    { "WB_B", "White balance: blue", 99, 1, 95, 1, 1, ASI_WB_B },
    { "Offset", "Offset", 100, 0, 10, 0, 1, ASI_BRIGHTNESS },
    { "BandWidth", "USB bandwidth (%)", 100, 40, 50, 1, 1, ASI_BANDWIDTHOVERLOAD },
    { "Temperature", "Sensor temperature (x10 C)", 1000, -500, 200, 0, 0, ASI_TEMPERATURE },
    { "Flip", "Flip: 0 none, 1 horizontal, 2 vertical, 3 both", 3, 0, 0, 0, 1, ASI_FLIP },
    { "AutoExpMaxGain", "Auto exposure maximum gain", 300, 0, 150, 0, 1, ASI_AUTO_MAX_GAIN },
    { "AutoExpMaxExpMS", "Auto exposure maximum exposure (ms)", 60000, 1, 100, 0, 1, ASI_AUTO_MAX_EXP },
    { "AutoExpTargetBrightness", "Auto exposure target brightness", 160, 50, 100, 0, 1, ASI_AUTO_TARGET_BRIGHTNESS },
    { "HardwareBin", "Bin in the sensor", 1, 0, 0, 0, 1, ASI_HARDWARE_BIN },
    { "HighSpeedMode", "High speed mode", 1, 0, 0, 0, 1, ASI_HIGH_SPEED_MODE },
    { "CoolPowerPerc", "Cooler power (%)", 100, 0, 0, 0, 0, ASI_COOLER_POWER_PERC },
    { "TargetTemp", "Target temperature (C)", 30, -40, 0, 0, 1, ASI_TARGET_TEMP },
    { "CoolerOn", "Cooler on", 1, 0, 0, 0, 1, ASI_COOLER_ON },
    { "FanOn", "Fan on", 1, 0, 1, 0, 1, ASI_FAN_ON },
};
#define NCAPS ((int)(sizeof(caps) / sizeof(caps[0])))

static struct {
    int open;
    int values[ASI_CONTROL_COUNT];
    int autos[ASI_CONTROL_COUNT];
    int width, height, bin, imgType;
    int startX, startY;
    int video;
    double nextFrame;      /* seconds, monotonic clock */
    int expStatus;
    double expEnd;
    double temperature;    /* C */
    double tempTime;
    int pulseOn[4];
    double pulseStart[4], pulseMs[4]; /* start of the pulse on, total ms of pulses ended */
    unsigned int noise;
} cam;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static const ASI_CONTROL_CAPS *find_caps(int type)
{
    int i;
    for (i = 0; i < NCAPS; i++)
        if (caps[i].ControlType == type) return &caps[i];
    return 0;
}

/* The sensor moves toward the target temperature at 1 C/s while the cooler is on, else toward 20 C. */
static void update_temperature(void)
{
    double t = now(), dt = t - cam.tempTime;
    double goal = cam.values[ASI_COOLER_ON] ? cam.values[ASI_TARGET_TEMP] : 20.0;
    double step = dt * 1.0;
    cam.tempTime = t;
    if (cam.temperature > goal) cam.temperature = cam.temperature - step < goal ? goal : cam.temperature - step;
    else cam.temperature = cam.temperature + step > goal ? goal : cam.temperature + step;
    cam.values[ASI_TEMPERATURE] = (int)(cam.temperature * 10);
    cam.values[ASI_COOLER_POWER_PERC] = cam.values[ASI_COOLER_ON]
        ? (int)(20 - cam.values[ASI_TARGET_TEMP]) * 100 / 60 : 0;
    if (cam.values[ASI_COOLER_POWER_PERC] < 0) cam.values[ASI_COOLER_POWER_PERC] = 0;
    if (cam.values[ASI_COOLER_POWER_PERC] > 100) cam.values[ASI_COOLER_POWER_PERC] = 100;
}

int ASIGetNumOfConnectedCameras(void) { return 1; }

int ASIGetCameraProperty(ASI_CAMERA_INFO *info, int index)
{
    if (index != 0) return ASI_ERROR_INVALID_INDEX;
    memset(info, 0, sizeof(*info));
    strcpy(info->Name, "ZWO ASI Simulator");
    info->CameraID = 0;
    info->MaxWidth = SENSOR_W;
    info->MaxHeight = SENSOR_H;
    info->IsColorCam = 1;
    info->BayerPattern = 0; /* RG */
    info->SupportedBins[0] = 1;
    info->SupportedBins[1] = 2;
    info->SupportedVideoFormat[0] = ASI_IMG_RAW8;
    info->SupportedVideoFormat[1] = ASI_IMG_RGB24;
    info->SupportedVideoFormat[2] = ASI_IMG_RAW16;
    info->SupportedVideoFormat[3] = ASI_IMG_Y8;
    info->SupportedVideoFormat[4] = ASI_IMG_END;
    info->PixelSize = 3.75;
    info->ST4Port = 1;
    info->IsCoolerCam = 1;
    info->IsUSB3Host = 1;
    info->IsUSB3Camera = 1;
    info->ElecPerADU = 1.0f;
    info->BitDepth = 12;
    return ASI_SUCCESS;
}

#define CHECK_ID(id) do { if ((id) != 0) return ASI_ERROR_INVALID_ID; } while (0)
#define CHECK_OPEN(id) do { CHECK_ID(id); if (!cam.open) return ASI_ERROR_CAMERA_CLOSED; } while (0)

int ASIOpenCamera(int id)
{
    int i;
    CHECK_ID(id);
    if (cam.open) return ASI_SUCCESS;
    memset(&cam, 0, sizeof(cam));
    for (i = 0; i < NCAPS; i++) cam.values[caps[i].ControlType] = caps[i].DefaultValue;
    cam.width = SENSOR_W;
    cam.height = SENSOR_H;
    cam.bin = 1;
    cam.imgType = ASI_IMG_RAW8;
    cam.temperature = 20.0;
    cam.tempTime = now();
    cam.noise = 12345;
    cam.open = 1;
    return ASI_SUCCESS;
}

int ASIInitCamera(int id) { CHECK_OPEN(id); return ASI_SUCCESS; }

int ASICloseCamera(int id)
{
    CHECK_ID(id);
    cam.open = 0;
    cam.video = 0;
    return ASI_SUCCESS;
}

int ASIGetNumOfControls(int id, int *count) { CHECK_OPEN(id); *count = NCAPS; return ASI_SUCCESS; }

int ASIGetControlCaps(int id, int index, ASI_CONTROL_CAPS *out)
{
    CHECK_OPEN(id);
    if (index < 0 || index >= NCAPS) return ASI_ERROR_INVALID_INDEX;
    *out = caps[index];
    return ASI_SUCCESS;
}

int ASIGetControlValue(int id, int type, int *value, int *isAuto)
{
    CHECK_OPEN(id);
    if (!find_caps(type)) return ASI_ERROR_INVALID_CONTROL_TYPE;
    update_temperature();
    *value = cam.values[type];
    *isAuto = cam.autos[type];
    return ASI_SUCCESS;
}

int ASISetControlValue(int id, int type, int value, int isAuto)
{
    const ASI_CONTROL_CAPS *c;
    CHECK_OPEN(id);
    c = find_caps(type);
    if (!c) return ASI_ERROR_INVALID_CONTROL_TYPE;
    if (!c->IsWritable) return ASI_SUCCESS;
    update_temperature();
    if (value < c->MinValue) value = c->MinValue;
    if (value > c->MaxValue) value = c->MaxValue;
    cam.values[type] = value;
    cam.autos[type] = c->IsAutoSupported && isAuto;
    return ASI_SUCCESS;
}

int ASISetROIFormat(int id, int width, int height, int bin, int imgType)
{
    CHECK_OPEN(id);
    if (cam.video) return ASI_ERROR_VIDEO_MODE_ACTIVE;
    if (bin != 1 && bin != 2) return ASI_ERROR_INVALID_SIZE;
    if (imgType < ASI_IMG_RAW8 || imgType > ASI_IMG_Y8) return ASI_ERROR_INVALID_IMGTYPE;
    if (width <= 0 || height <= 0 || width % 8 || height % 2 ||
        width * bin > SENSOR_W || height * bin > SENSOR_H) return ASI_ERROR_INVALID_SIZE;
    cam.width = width;
    cam.height = height;
    cam.bin = bin;
    cam.imgType = imgType;
    /* A new size centres the area, as the SDK does. */
    cam.startX = (SENSOR_W / bin - width) / 2;
    cam.startY = (SENSOR_H / bin - height) / 2;
    return ASI_SUCCESS;
}

int ASIGetROIFormat(int id, int *width, int *height, int *bin, int *imgType)
{
    CHECK_OPEN(id);
    *width = cam.width;
    *height = cam.height;
    *bin = cam.bin;
    *imgType = cam.imgType;
    return ASI_SUCCESS;
}

int ASISetStartPos(int id, int x, int y)
{
    CHECK_OPEN(id);
    if (x < 0 || y < 0 || x + cam.width > SENSOR_W / cam.bin || y + cam.height > SENSOR_H / cam.bin)
        return ASI_ERROR_OUTOF_BOUNDARY;
    cam.startX = x & ~1;
    cam.startY = y & ~1;
    return ASI_SUCCESS;
}

int ASIGetStartPos(int id, int *x, int *y) { CHECK_OPEN(id); *x = cam.startX; *y = cam.startY; return ASI_SUCCESS; }

int ASIGetDroppedFrames(int id, int *dropped) { CHECK_OPEN(id); *dropped = 0; return ASI_SUCCESS; }

/* Scene brightness 0..1 at a full-resolution sensor position: a diagonal gradient and four stars. */
static double scene(int x, int y)
{
    static const int stars[4][2] = { { 320, 240 }, { 900, 300 }, { 640, 700 }, { 1100, 820 } };
    double v = 0.05 + 0.35 * x / SENSOR_W + 0.15 * y / SENSOR_H;
    int i;
    for (i = 0; i < 4; i++) {
        int dx = x - stars[i][0], dy = y - stars[i][1];
        int d2 = dx * dx + dy * dy;
        if (d2 < 64) v += 0.5 * (64 - d2) / 64.0;
    }
    return v;
}

static int bytes_per_pixel(int type)
{
    return type == ASI_IMG_RGB24 ? 3 : type == ASI_IMG_RAW16 ? 2 : 1;
}

static unsigned int next_noise(void)
{
    cam.noise = cam.noise * 1103515245u + 12345u;
    return (cam.noise >> 16) & 0x7fff;
}

/* One ADC value (0..4095) for the output pixel (px, py) in colour channel ch (0 R, 1 G, 2 B). */
static int adc_value(int px, int py, int ch)
{
    double gain = 1.0, signal;
    int sx, sy, flip = cam.values[ASI_FLIP], v, g;
    for (g = 0; g < cam.values[ASI_GAIN]; g += 20) gain *= g + 20 <= cam.values[ASI_GAIN] ? 1.122 : 1.0;
    if (flip & 1) px = cam.width - 1 - px;
    if (flip & 2) py = cam.height - 1 - py;
    sx = (cam.startX + px) * cam.bin;
    sy = (cam.startY + py) * cam.bin;
    signal = scene(sx, sy) * ADC_MAX * (cam.values[ASI_EXPOSURE] / 100000.0) * gain;
    if (ch == 0) signal = signal * cam.values[ASI_WB_R] / 50.0;
    if (ch == 2) signal = signal * cam.values[ASI_WB_B] / 50.0;
    v = (int)signal + cam.values[ASI_BRIGHTNESS] * 4 + (int)(next_noise() % 5) - 2;
    if (v < 0) v = 0;
    if (v > ADC_MAX) v = ADC_MAX;
    return v;
}

static int fill_frame(unsigned char *buf, int size)
{
    int x, y, bpp = bytes_per_pixel(cam.imgType);
    if (size < cam.width * cam.height * bpp) return ASI_ERROR_BUFFER_TOO_SMALL;
    update_temperature();
    for (y = 0; y < cam.height; y++) {
        for (x = 0; x < cam.width; x++) {
            int i = y * cam.width + x;
            /* RGGB mosaic: red on even rows and columns, blue on odd rows and columns */
            int ch = (y & 1) == 0 ? ((x & 1) == 0 ? 0 : 1) : ((x & 1) == 0 ? 1 : 2);
            switch (cam.imgType) {
            case ASI_IMG_RAW8: buf[i] = (unsigned char)(adc_value(x, y, ch) >> 4); break;
            case ASI_IMG_Y8: buf[i] = (unsigned char)(adc_value(x, y, 1) >> 4); break;
            case ASI_IMG_RAW16: {
                int v = adc_value(x, y, ch) << 4;
                buf[2 * i] = (unsigned char)(v & 0xff);
                buf[2 * i + 1] = (unsigned char)(v >> 8);
                break;
            }
            case ASI_IMG_RGB24: /* B, G, R */
                buf[3 * i] = (unsigned char)(adc_value(x, y, 2) >> 4);
                buf[3 * i + 1] = (unsigned char)(adc_value(x, y, 1) >> 4);
                buf[3 * i + 2] = (unsigned char)(adc_value(x, y, 0) >> 4);
                break;
            }
        }
    }
    return ASI_SUCCESS;
}

/* Frames come one exposure apart, at most 100 per second. */
static double frame_period(void)
{
    double p = cam.values[ASI_EXPOSURE] / 1e6;
    return p < 0.01 ? 0.01 : p;
}

int ASIStartVideoCapture(int id)
{
    CHECK_OPEN(id);
    cam.video = 1;
    cam.nextFrame = now() + frame_period();
    return ASI_SUCCESS;
}

int ASIStopVideoCapture(int id) { CHECK_OPEN(id); cam.video = 0; return ASI_SUCCESS; }

int ASIGetVideoData(int id, unsigned char *buf, int size, int waitMs)
{
    double t, wait;
    CHECK_OPEN(id);
    if (!cam.video) return ASI_ERROR_INVALID_SEQUENCE;
    t = now();
    wait = cam.nextFrame - t;
    if (waitMs >= 0 && wait > waitMs / 1000.0) {
        usleep((useconds_t)(waitMs * 1000));
        return ASI_ERROR_TIMEOUT;
    }
    if (wait > 0) usleep((useconds_t)(wait * 1e6));
    cam.nextFrame = (wait > 0 ? cam.nextFrame : now()) + frame_period();
    return fill_frame(buf, size);
}

int ASIPulseGuideOn(int id, int direction)
{
    CHECK_OPEN(id);
    if (direction < 0 || direction > 3) return ASI_ERROR_GENERAL_ERROR;
    if (!cam.pulseOn[direction]) cam.pulseStart[direction] = now();
    cam.pulseOn[direction] = 1;
    return ASI_SUCCESS;
}

int ASIPulseGuideOff(int id, int direction)
{
    CHECK_OPEN(id);
    if (direction < 0 || direction > 3) return ASI_ERROR_GENERAL_ERROR;
    if (cam.pulseOn[direction]) cam.pulseMs[direction] += (now() - cam.pulseStart[direction]) * 1000;
    cam.pulseOn[direction] = 0;
    return ASI_SUCCESS;
}

/* Not in the SDK: milliseconds the mount has been guided in a direction (0 N, 1 S, 2 E, 3 W) since
 * the camera was opened, as the ST4 port drove it; -1 while a pulse is still on. */
int ASIStubGuidedMs(int direction)
{
    return cam.pulseOn[direction & 3] ? -1 : (int)cam.pulseMs[direction & 3];
}

int ASIStartExposure(int id, int isDark)
{
    (void)isDark;
    CHECK_OPEN(id);
    if (cam.video) return ASI_ERROR_VIDEO_MODE_ACTIVE;
    cam.expStatus = ASI_EXP_WORKING;
    cam.expEnd = now() + cam.values[ASI_EXPOSURE] / 1e6;
    return ASI_SUCCESS;
}

int ASIStopExposure(int id)
{
    CHECK_OPEN(id);
    if (cam.expStatus == ASI_EXP_WORKING) cam.expStatus = ASI_EXP_FAILED;
    return ASI_SUCCESS;
}

int ASIGetExpStatus(int id, int *status)
{
    CHECK_OPEN(id);
    if (cam.expStatus == ASI_EXP_WORKING && now() >= cam.expEnd) cam.expStatus = ASI_EXP_SUCCESS;
    *status = cam.expStatus;
    return ASI_SUCCESS;
}

int ASIGetDataAfterExp(int id, unsigned char *buf, int size)
{
    int r;
    CHECK_OPEN(id);
    if (cam.expStatus != ASI_EXP_SUCCESS) return ASI_ERROR_GENERAL_ERROR;
    r = fill_frame(buf, size);
    cam.expStatus = ASI_EXP_IDLE;
    return r;
}
