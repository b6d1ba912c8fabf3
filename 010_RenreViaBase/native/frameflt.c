/*
 * frameflt: the product's own native frame library (frameflt.dll on Windows), written for Linux
 * and built into bin/ as libframeflt.so (RenreVia.Base.dll.config maps frameflt.dll to it).
 * The functions RenreVia.Base calls by [DllImport("frameflt.dll")]:
 *  - SupportsSSE4, ApplyFlatFrame8/16/Signed16SIMD[Offset]   (FlatFrame)
 *  - Debayer8, Debayer8ToRGB24, Debayer16, Debayer16ToRGB48, Debayer16Signed,
 *    Debayer16ToRGB48Signed                                   (NativeMethods / UnmanagedDebayer)
 *  - Flip                                                     (AviDirectShowFileWriter)
 *  - Draw                                                     (NativeGammaPictureBox)
 * Plain portable C: the compiler vectorises the loops; no SSE intrinsics are needed.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <dlfcn.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- flat frames: each element is multiplied by its adjustment (max / flat value) ---------- */

/* Always available here: the portable loops below need no particular instruction set. */
EXPORT int SupportsSSE4(void) { return 1; }

static inline float clampf(float v, float lo, float hi) { return v < lo ? lo : (v > hi ? hi : v); }

/* With an offset (a pedestal in frames that were not dark subtracted), only the signal above the
   pedestal is scaled: out = (in - offset) * adj + offset. */
#define FLAT_FUNCS(NAME, T, LO, HI)                                                           \
EXPORT void NAME(T* image, const float* adj, int pelCount)                                    \
{                                                                                             \
    for (int i = 0; i < pelCount; i++)                                                        \
        image[i] = (T)clampf(image[i] * adj[i], LO, HI);                                      \
}                                                                                             \
EXPORT void NAME##Offset(T* image, const float* adj, int pelCount, float offset)              \
{                                                                                             \
    for (int i = 0; i < pelCount; i++)                                                        \
        image[i] = (T)clampf((image[i] - offset) * adj[i] + offset, LO, HI);                  \
}

FLAT_FUNCS(ApplyFlatFrame8SIMD, uint8_t, 0.0f, 255.0f)
FLAT_FUNCS(ApplyFlatFrame16SIMD, uint16_t, 0.0f, 65535.0f)
FLAT_FUNCS(ApplyFlatFrameSigned16SIMD, int16_t, -32768.0f, 32767.0f)

/* ---- debayering (bilinear) ---------------------------------------------------------------- */

/* colourSpaceId: the ColourSpaceId Bayer values 2 RGGB, 3 GRBG, 4 GBRG, 5 BGGR (others: RGGB).
   Returns the colour (0 R, 1 G, 2 B) of the filter at (x, y). */
static inline int CfaColour(int pattern, int x, int y)
{
    static const int patterns[4][4] = {
        {0, 1, 1, 2}, /* RGGB */
        {1, 0, 2, 1}, /* GRBG */
        {1, 2, 0, 1}, /* GBRG */
        {2, 1, 1, 0}, /* BGGR */
    };
    int p = (pattern >= 2 && pattern <= 5) ? pattern - 2 : 0;
    return patterns[p][(y & 1) * 2 + (x & 1)];
}

/* For each pixel and colour: the centre sample when its filter has that colour, otherwise the
   mean of the 3x3 neighbours that have it (edges use the neighbours that exist). Targets are
   GDI layout: B, G, R (, A) per pixel; targetStride in bytes, sourceStride in samples. */
#define DEBAYER_FUNC(NAME, TS, TT, CHANNELS, ALPHA)                                           \
EXPORT void NAME(int width, int height, int colourSpaceId, void* target, int targetStride,   \
                 const void* source, int sourceStride)                                        \
{                                                                                             \
    const TS* src = (const TS*)source;                                                        \
    for (int y = 0; y < height; y++) {                                                        \
        TT* out = (TT*)((uint8_t*)target + (size_t)y * targetStride);                         \
        for (int x = 0; x < width; x++) {                                                     \
            long sum[3] = {0, 0, 0}; int n[3] = {0, 0, 0};                                    \
            int centre = CfaColour(colourSpaceId, x, y);                                      \
            sum[centre] = src[(size_t)y * sourceStride + x]; n[centre] = 1;                   \
            for (int dy = -1; dy <= 1; dy++) {                                                \
                int yy = y + dy; if (yy < 0 || yy >= height) continue;                        \
                for (int dx = -1; dx <= 1; dx++) {                                            \
                    int xx = x + dx; if (xx < 0 || xx >= width || (dx == 0 && dy == 0)) continue; \
                    int c = CfaColour(colourSpaceId, xx, yy);                                 \
                    if (c == centre) continue;                                                \
                    sum[c] += src[(size_t)yy * sourceStride + xx]; n[c]++;                    \
                }                                                                             \
            }                                                                                 \
            for (int c = 0; c < 3; c++) {                                                     \
                TT v = n[c] ? (TT)(sum[c] / n[c]) : 0;                                        \
                out[2 - c] = v; /* B G R */                                                   \
            }                                                                                 \
            if (CHANNELS == 4) out[3] = (TT)(ALPHA);                                          \
            out += CHANNELS;                                                                  \
        }                                                                                     \
    }                                                                                         \
}

DEBAYER_FUNC(Debayer8, uint8_t, uint8_t, 4, 255)
DEBAYER_FUNC(Debayer8ToRGB24, uint8_t, uint8_t, 3, 0)
DEBAYER_FUNC(Debayer16, uint16_t, uint16_t, 4, 65535)
DEBAYER_FUNC(Debayer16ToRGB48, uint16_t, uint16_t, 3, 0)
DEBAYER_FUNC(Debayer16Signed, int16_t, int16_t, 4, 32767)
DEBAYER_FUNC(Debayer16ToRGB48Signed, int16_t, int16_t, 3, 0)

/* ---- Flip: turns an image buffer upside down in place (rows of stride bytes) -------------- */

EXPORT void Flip(void* buffer, int stride, int height)
{
    uint8_t* p = (uint8_t*)buffer;
    uint8_t* row = (uint8_t*)malloc((size_t)stride);
    if (!row) return;
    for (int top = 0, bottom = height - 1; top < bottom; top++, bottom--) {
        memcpy(row, p + (size_t)top * stride, stride);
        memcpy(p + (size_t)top * stride, p + (size_t)bottom * stride, stride);
        memcpy(p + (size_t)bottom * stride, row, stride);
    }
    free(row);
}

/* ---- Draw: paints a frame buffer, scaled, into a device context -------------------------- */
/* Under Mono, Graphics.GetHdc() hands out libgdiplus's GpGraphics, so the frame is converted to
   32bpp and drawn with libgdiplus (loaded at first use). pixelFormat is a GDI+ PixelFormat:
   8bpp (grey), 16bpp grey, 24/32bpp colour, 48/64bpp colour (16 bits per channel). */

typedef int (*CreateBitmapFn)(int, int, int, int, void*, void**);
typedef int (*DrawImageRectIFn)(void*, void*, int, int, int, int);
typedef int (*DisposeImageFn)(void*);
typedef int (*DcFn)(void*, void*); /* GdipReleaseDC, GdipGetDC */

#define PixelFormat32bppRGB 0x00022009

EXPORT void Draw(void* hdc, const void* pData, int width, int height, int stride, int pixelFormat,
                 int dx, int dy, int dw, int dh)
{
    static void* gdiplus;
    static CreateBitmapFn createBitmap;
    static DrawImageRectIFn drawImage;
    static DisposeImageFn disposeImage;
    static DcFn releaseDC, getDC;
    if (!gdiplus) {
        gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
        if (!gdiplus) gdiplus = dlopen("libgdiplus.so", RTLD_LAZY);
        if (!gdiplus) return;
        createBitmap = (CreateBitmapFn)dlsym(gdiplus, "GdipCreateBitmapFromScan0");
        drawImage = (DrawImageRectIFn)dlsym(gdiplus, "GdipDrawImageRectI");
        disposeImage = (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage");
        releaseDC = (DcFn)dlsym(gdiplus, "GdipReleaseDC"); getDC = (DcFn)dlsym(gdiplus, "GdipGetDC");
    }
    if (!createBitmap || !drawImage || !disposeImage || !releaseDC || !getDC || !hdc || !pData || width <= 0 || height <= 0)
        return;

    int bpp = (pixelFormat >> 8) & 0xff;
    uint32_t* bgra = (uint32_t*)malloc((size_t)width * height * 4);
    if (!bgra) return;
    for (int y = 0; y < height; y++) {
        const uint8_t* s8 = (const uint8_t*)pData + (size_t)y * stride;
        const uint16_t* s16 = (const uint16_t*)s8;
        uint32_t* d = bgra + (size_t)y * width;
        for (int x = 0; x < width; x++) {
            uint32_t b, g, r;
            switch (bpp) {
            case 8:  b = g = r = s8[x]; break;
            case 16: b = g = r = s16[x] >> 8; break;
            case 24: b = s8[3 * x]; g = s8[3 * x + 1]; r = s8[3 * x + 2]; break;
            case 48: b = s16[3 * x] >> 8; g = s16[3 * x + 1] >> 8; r = s16[3 * x + 2] >> 8; break;
            case 64: b = s16[4 * x] >> 8; g = s16[4 * x + 1] >> 8; r = s16[4 * x + 2] >> 8; break;
            default: b = s8[4 * x]; g = s8[4 * x + 1]; r = s8[4 * x + 2]; break; /* 32 */
            }
            d[x] = 0xff000000u | (r << 16) | (g << 8) | b;
        }
    }
    void* bitmap = NULL;
    if (createBitmap(width, height, width * 4, PixelFormat32bppRGB, bgra, &bitmap) == 0 && bitmap) {
        /* libgdiplus refuses to draw (ObjectBusy) while GetHdc has the graphics: hand it back for the draw, then take it again for the caller's ReleaseHdc */
        void* dc = NULL;
        releaseDC(hdc, hdc);
        drawImage(hdc, bitmap, dx, dy, dw, dh);
        getDC(hdc, &dc);
        disposeImage(bitmap);
    }
    free(bgra);
}
