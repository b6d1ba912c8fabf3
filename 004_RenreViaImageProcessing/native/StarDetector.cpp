// The product's own native image library, written for Linux with OpenCV (libopencv-dev). It
// stands in for StarDetector.dll (called by RenreVia.ImageProcessing: OpenCVStarDetector,
// OpenCVMatrixTransform) and RenreVia.StarDetector.dll (called by RenreVia.Base:
// OpenCVFrameExtensions). Both names map to libStarDetector.so through the .dll.config files.
//
// Two calling styles, both cdecl:
//  - "OpenCV*" functions (004): plain arguments, return a C string owned here (never freed by the
//    caller): null/empty = success, otherwise error text; OpenCVFindStars returns its star list.
//    No stride is passed, so rows are taken as GDI+ rows (padded to 4 bytes).
//  - the other functions (010): first argument is a ResultData block the function fills; every
//    frame comes as a FrameData block. Strings and blocks handed back are malloc'd: Mono's
//    Marshal.FreeCoTaskMem frees them with free().
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <opencv2/imgcodecs.hpp>
#include <opencv2/video/tracking.hpp>
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <locale>
#include <new>
#include <sstream>
#include <stdexcept>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

struct FrameData
{
    int width;
    int height;
    int channels;
    int bitDepth;
    void* pData;
    int isSigned;
    int isRaw;
    int stride;
};

struct ResultData
{
    void* ptrValue;
    double realValue;
    int intValue;
    int boolValue;
    int resultType; // -1 error text, 1 string, 2 double, 3 int, 4 bool, 5 pointer
};

namespace
{
// ---------- helpers ----------

int CvType(int bitDepth, int channels, bool isSigned)
{
    if (channels < 1 || channels > 4)
        throw std::runtime_error("Unsupported channel count " + std::to_string(channels));
    switch (bitDepth)
    {
    case 8: return CV_MAKETYPE(isSigned ? CV_8S : CV_8U, channels);
    case 16: return CV_MAKETYPE(isSigned ? CV_16S : CV_16U, channels);
    case 32: return CV_MAKETYPE(CV_32F, channels);
    }
    throw std::runtime_error("Unsupported bit depth " + std::to_string(bitDepth));
}

size_t GdiStride(int width, int channels, int bitDepth)
{
    size_t row = (size_t)width * channels * bitDepth / 8;
    return (row + 3) & ~(size_t)3;
}

// A Mat over the caller's pixels (no copy).
cv::Mat Wrap(const FrameData* f)
{
    if (f == nullptr || f->pData == nullptr)
        throw std::runtime_error("No frame data");
    int type = CvType(f->bitDepth, f->channels, f->isSigned != 0);
    size_t step = f->stride > 0 ? (size_t)f->stride : (size_t)f->width * CV_ELEM_SIZE(type);
    return cv::Mat(f->height, f->width, type, f->pData, step);
}

cv::Mat WrapGdi(int width, int height, void* p, int channels, int bitDepth, bool isSigned)
{
    if (p == nullptr)
        throw std::runtime_error("No image data");
    int type = CvType(bitDepth, channels, isSigned);
    return cv::Mat(height, width, type, p, GdiStride(width, channels, bitDepth));
}

// Full-scale value of a Mat's depth (used to bring 0..255 settings to the data's range).
double FullScale(const cv::Mat& m)
{
    switch (m.depth())
    {
    case CV_8U: return 255.0;
    case CV_8S: return 127.0;
    case CV_16U: return 65535.0;
    case CV_16S: return 32767.0;
    default: return 1.0;
    }
}

// Single-channel float image on a 0..255 scale (BGR/BGRA are turned to luminance).
cv::Mat GreyFloat255(const cv::Mat& src)
{
    cv::Mat f;
    src.convertTo(f, CV_32F, 255.0 / FullScale(src));
    cv::Mat g;
    if (f.channels() == 3)
        cv::cvtColor(f, g, cv::COLOR_BGR2GRAY);
    else if (f.channels() == 4)
        cv::cvtColor(f, g, cv::COLOR_BGRA2GRAY);
    else
        g = f;
    return g;
}

char* MallocString(const std::string& s)
{
    char* p = (char*)std::malloc(s.size() + 1);
    if (p == nullptr)
        throw std::bad_alloc();
    std::memcpy(p, s.c_str(), s.size() + 1);
    return p;
}

void SetError(ResultData* r, const std::string& message)
{
    if (r == nullptr) return;
    r->ptrValue = MallocString(message);
    r->resultType = -1;
}
void SetVoid(ResultData* r) { r->intValue = 0; r->resultType = 3; }
void SetString(ResultData* r, const std::string& s) { r->ptrValue = MallocString(s); r->resultType = 1; }
void SetDouble(ResultData* r, double d) { r->realValue = d; r->resultType = 2; }
void SetBool(ResultData* r, bool b) { r->boolValue = b ? 1 : 0; r->resultType = 4; }
void SetPointer(ResultData* r, void* p) { r->ptrValue = p; r->resultType = 5; }

// Runs body; any exception becomes the error result (its text keeps OpenCV's, e.g. cv::Mat::create).
template <typename F>
void Guard(ResultData* r, F body)
{
    try
    {
        body();
    }
    catch (const cv::Exception& e)
    {
        SetError(r, std::string("OpenCV: ") + e.what());
    }
    catch (const std::bad_alloc&)
    {
        SetError(r, "bad allocation");
    }
    catch (const std::exception& e)
    {
        SetError(r, e.what());
    }
    catch (...)
    {
        SetError(r, "Unknown native error");
    }
}

// For the OpenCV* functions: the text lives here until the thread's next call.
thread_local std::string g_lastText;

template <typename F>
const char* GuardText(F body)
{
    try
    {
        body();
        return nullptr;
    }
    catch (const cv::Exception& e)
    {
        g_lastText = std::string("OpenCV: ") + e.what();
    }
    catch (const std::bad_alloc&)
    {
        g_lastText = "bad allocation";
    }
    catch (const std::exception& e)
    {
        g_lastText = e.what();
    }
    catch (...)
    {
        g_lastText = "Unknown native error";
    }
    return g_lastText.c_str();
}

std::ostringstream InvariantStream()
{
    std::ostringstream os;
    os.imbue(std::locale::classic());
    return os;
}

// ---------- operations shared by both styles ----------

void DoGaussianBlur(cv::Mat& m, double sigma)
{
    if (sigma <= 0) return;
    cv::GaussianBlur(m, m, cv::Size(0, 0), sigma, sigma, cv::BORDER_REFLECT);
}

// out = full * (in / full) ^ gamma: gamma above 1 darkens the mid-tones, below 1 brightens them.
void DoGamma(cv::Mat& m, double gamma)
{
    if (gamma <= 0) throw std::runtime_error("Gamma must be positive");
    if (gamma == 1.0) return;
    if (m.depth() == CV_8U)
    {
        cv::Mat lut(1, 256, CV_8U);
        for (int i = 0; i < 256; i++)
            lut.at<uchar>(i) = cv::saturate_cast<uchar>(255.0 * std::pow(i / 255.0, gamma));
        cv::LUT(m, lut, m);
        return;
    }
    if (m.depth() == CV_16U)
    {
        std::vector<ushort> lut(65536);
        for (int i = 0; i < 65536; i++)
            lut[i] = cv::saturate_cast<ushort>(65535.0 * std::pow(i / 65535.0, gamma));
        for (int y = 0; y < m.rows; y++)
        {
            ushort* p = m.ptr<ushort>(y);
            for (int x = 0; x < m.cols * m.channels(); x++)
                p[x] = lut[p[x]];
        }
        return;
    }
    double full = FullScale(m);
    cv::Mat f;
    m.convertTo(f, CV_32F, 1.0 / full);
    f = cv::max(f, 0.0);
    cv::pow(f, gamma, f);
    f.convertTo(m, m.type(), full);
}

// elements = GDI+ Matrix.Elements {m11, m12, m21, m22, dx, dy}: x' = m11 x + m21 y + dx,
// y' = m12 x + m22 y + dy. The picture is moved by the matrix; uncovered areas become 0.
void DoTransform(cv::Mat& m, const float* e)
{
    if (e == nullptr) throw std::runtime_error("No matrix");
    if (e[0] == 1 && e[1] == 0 && e[2] == 0 && e[3] == 1 && e[4] == 0 && e[5] == 0)
        return;
    cv::Mat a = (cv::Mat_<double>(2, 3) << e[0], e[2], e[4], e[1], e[3], e[5]);
    cv::Mat src;
    if (m.depth() == CV_8S)
    {
        // warpAffine has no 8-bit signed path: go through 16-bit signed.
        m.convertTo(src, CV_MAKETYPE(CV_16S, m.channels()));
        cv::Mat dst;
        cv::warpAffine(src, dst, a, m.size(), cv::INTER_LINEAR, cv::BORDER_CONSTANT, cv::Scalar::all(0));
        dst.convertTo(m, m.type());
        return;
    }
    src = m.clone();
    cv::warpAffine(src, m, a, m.size(), cv::INTER_LINEAR, cv::BORDER_CONSTANT, cv::Scalar::all(0));
}

struct Star
{
    double x, y, flux, size;
};

// Blobs above a threshold over the median background, sizes minSize..maxSize (bounding box),
// intensity-weighted centroids. Returns "x,y,brightness\n" lines, largest flux first;
// brightness = 1.5 x the blob's larger side, so the managed StarInfo box (side = brightness/1.5)
// covers the star and a ring of background.
std::string FindStars(const cv::Mat& src, int minSize, int maxSize, double blur, double gamma,
                      double threshold, double gain)
{
    cv::Mat g = GreyFloat255(src);
    if (gain > 0 && gain != 1)
        g *= gain;
    g = cv::min(cv::max(g, 0.0), 255.0);
    if (gamma > 0 && gamma != 1)
    {
        g *= 1.0 / 255.0;
        cv::pow(g, gamma, g);
        g *= 255.0;
    }
    if (blur > 0)
        cv::GaussianBlur(g, g, cv::Size(0, 0), blur, blur, cv::BORDER_REFLECT);

    // Median background from a 256-bin histogram.
    std::vector<int> hist(256, 0);
    for (int y = 0; y < g.rows; y++)
    {
        const float* p = g.ptr<float>(y);
        for (int x = 0; x < g.cols; x++)
            hist[std::min(255, std::max(0, (int)p[x]))]++;
    }
    long half = (long)g.total() / 2, run = 0;
    int background = 0;
    for (int i = 0; i < 256; i++)
    {
        run += hist[i];
        if (run > half) { background = i; break; }
    }

    cv::Mat mask = g > (background + threshold);
    cv::Mat labels, stats, centroids;
    int n = cv::connectedComponentsWithStats(mask, labels, stats, centroids, 8, CV_32S);
    std::vector<double> sx(n, 0), sy(n, 0), sw(n, 0);
    for (int y = 0; y < labels.rows; y++)
    {
        const int* l = labels.ptr<int>(y);
        const float* p = g.ptr<float>(y);
        for (int x = 0; x < labels.cols; x++)
        {
            int id = l[x];
            if (id == 0) continue;
            double w = p[x] - background;
            if (w <= 0) w = 1e-6;
            sx[id] += w * x;
            sy[id] += w * y;
            sw[id] += w;
        }
    }
    std::vector<Star> stars;
    for (int id = 1; id < n; id++)
    {
        int w = stats.at<int>(id, cv::CC_STAT_WIDTH);
        int h = stats.at<int>(id, cv::CC_STAT_HEIGHT);
        if (w < minSize || h < minSize) continue;
        if (maxSize > 0 && (w > maxSize || h > maxSize)) continue;
        if (sw[id] <= 0) continue;
        stars.push_back({sx[id] / sw[id], sy[id] / sw[id], sw[id], 1.5 * std::max(w, h)});
    }
    std::sort(stars.begin(), stars.end(), [](const Star& a, const Star& b) { return a.flux > b.flux; });
    auto os = InvariantStream();
    os.setf(std::ios::fixed);
    os.precision(3);
    for (const auto& s : stars)
        os << s.x << ',' << s.y << ',' << s.size << '\n';
    return os.str();
}

// Converts src into dst's depth (scaling between full ranges) and channel count.
void ConvertInto(const cv::Mat& src, cv::Mat& dst, int bgrCode3, int bgrCode4)
{
    cv::Mat tmp;
    src.convertTo(tmp, CV_MAKETYPE(dst.depth(), src.channels()), FullScale(dst) / FullScale(src));
    cv::Mat out;
    int sc = tmp.channels(), dc = dst.channels();
    if (sc == dc) out = tmp;
    else if (sc == 1 && dc == 3) cv::cvtColor(tmp, out, cv::COLOR_GRAY2BGR);
    else if (sc == 1 && dc == 4) cv::cvtColor(tmp, out, cv::COLOR_GRAY2BGRA);
    else if (sc == 3 && dc == 1) cv::cvtColor(tmp, out, bgrCode3);
    else if (sc == 4 && dc == 1) cv::cvtColor(tmp, out, bgrCode4);
    else if (sc == 3 && dc == 4) cv::cvtColor(tmp, out, cv::COLOR_BGR2BGRA);
    else if (sc == 4 && dc == 3) cv::cvtColor(tmp, out, cv::COLOR_BGRA2BGR);
    else throw std::runtime_error("Cannot convert between these channel counts");
    if (out.size() != dst.size()) throw std::runtime_error("Source and destination sizes differ");
    out.copyTo(dst);
}
} // namespace

// ======================= StarDetector.dll (004) =======================

EXPORT const char* OpenCVFindStars(int width, int height, void* pData, int channels, int bitDepth, int minSize,
                                   int maxSize, float blurAmount, float gamma, float threshold, float digitalGain)
{
    const char* err = GuardText([&] {
        cv::Mat m = WrapGdi(width, height, pData, channels, bitDepth, false);
        g_lastText = FindStars(m, minSize, maxSize, blurAmount, gamma, threshold, digitalGain);
    });
    if (err != nullptr)
    {
        // The managed side parses whatever comes back as stars, so a failure reports none.
        std::fprintf(stderr, "OpenCVFindStars: %s\n", err);
        g_lastText.clear();
    }
    return g_lastText.c_str();
}

EXPORT const char* OpenCVTransform(int width, int height, void* pData, int channels, int bitdepth, int isSigned,
                                   const float* matrixElements)
{
    return GuardText([&] {
        cv::Mat m = WrapGdi(width, height, pData, channels, bitdepth, isSigned != 0);
        DoTransform(m, matrixElements);
    });
}

EXPORT const char* OpenCVGaussianBlur(int width, int height, void* pData, int channels, int bitdepth, float amount)
{
    return GuardText([&] {
        cv::Mat m = WrapGdi(width, height, pData, channels, bitdepth, false);
        DoGaussianBlur(m, amount);
    });
}

EXPORT const char* OpenCVGamma(int width, int height, void* pData, int channels, int bitdepth, float gamma)
{
    return GuardText([&] {
        cv::Mat m = WrapGdi(width, height, pData, channels, bitdepth, false);
        DoGamma(m, gamma);
    });
}

// ======================= RenreVia.StarDetector.dll (010) =======================

EXPORT void GaussianBlur(ResultData* r, FrameData* f, float amount)
{
    Guard(r, [&] { cv::Mat m = Wrap(f); DoGaussianBlur(m, amount); SetVoid(r); });
}

// threshold is on the 0..255 scale and is scaled to the frame's depth; type is cv::ThresholdTypes 0..4.
EXPORT void Threshold(ResultData* r, FrameData* f, int threshold, int type)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        if (type < 0 || type > 4) throw std::runtime_error("Bad threshold type");
        double full = FullScale(m);
        double t = threshold * full / 255.0;
        if (m.depth() == CV_8U || m.depth() == CV_16S || m.depth() == CV_32F || m.depth() == CV_16U)
            cv::threshold(m, m, t, full, type);
        else
            throw std::runtime_error("Unsupported depth for threshold");
        SetVoid(r);
    });
}

// Normalised variance of the grey image (variance / mean, 0..255 scale): higher when sharper.
EXPORT void VarianceFocusScore(ResultData* r, FrameData* f)
{
    Guard(r, [&] {
        cv::Mat g = GreyFloat255(Wrap(f));
        cv::Scalar mean, sd;
        cv::meanStdDev(g, mean, sd);
        SetDouble(r, mean[0] > 0 ? sd[0] * sd[0] / mean[0] : 0.0);
    });
}

// Mean Sobel gradient magnitude of the grey image (0..255 scale): higher when sharper.
EXPORT void ContrastFocusScore(ResultData* r, FrameData* f)
{
    Guard(r, [&] {
        cv::Mat g = GreyFloat255(Wrap(f));
        cv::Mat gx, gy, mag;
        cv::Sobel(g, gx, CV_32F, 1, 0);
        cv::Sobel(g, gy, CV_32F, 0, 1);
        cv::magnitude(gx, gy, mag);
        SetDouble(r, cv::mean(mag)[0]);
    });
}

EXPORT void DetectStars(ResultData* r, FrameData* f, int minSize, int maxSize, float blurAmount, float gamma,
                        float minThreshold, float digitalGain)
{
    Guard(r, [&] { SetString(r, FindStars(Wrap(f), minSize, maxSize, blurAmount, gamma, minThreshold, digitalGain)); });
}

EXPORT void ApplyGamma(ResultData* r, FrameData* f, float gamma)
{
    Guard(r, [&] { cv::Mat m = Wrap(f); DoGamma(m, gamma); SetVoid(r); });
}

// Adds offset (0..255 scale, may be negative) with saturation; smoothingMode > 0 then smooths
// with a (2 * smoothingMode + 1) square Gaussian kernel.
EXPORT void ApplyOffset(ResultData* r, FrameData* f, int offset, int smoothingMode)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        double o = offset * FullScale(m) / 255.0;
        cv::Scalar add = cv::Scalar::all(o);
        if (m.channels() == 4) add[3] = 0;
        cv::add(m, add, m, cv::noArray(), m.type());
        if (smoothingMode > 0)
        {
            int k = 2 * smoothingMode + 1;
            cv::GaussianBlur(m, m, cv::Size(k, k), 0);
        }
        SetVoid(r);
    });
}

// Moves each colour pixel away from (adjustment > 1) or towards (< 1) its grey value.
EXPORT void AdjustSaturation(ResultData* r, FrameData* f, float adjustment)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        if (m.channels() < 3) { SetVoid(r); return; }
        cv::Mat fl;
        m.convertTo(fl, CV_32F);
        std::vector<cv::Mat> ch;
        cv::split(fl, ch);
        cv::Mat grey = 0.114f * ch[0] + 0.587f * ch[1] + 0.299f * ch[2];
        for (int c = 0; c < 3; c++)
            ch[c] = grey + (ch[c] - grey) * adjustment;
        cv::merge(ch, fl);
        fl.convertTo(m, m.type());
        SetVoid(r);
    });
}

// "Centroids;x,y;x,y;..." for each 8-connected group of pixels above the thresholds (0..255
// scale; a pixel counts when any colour channel is above its threshold, mono uses rthreshold).
EXPORT void Centroid(ResultData* r, FrameData* f, int rthreshold, int gthreshold, int bthreshold)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        cv::Mat f255;
        m.convertTo(f255, CV_32F, 255.0 / FullScale(m));
        cv::Mat mask;
        if (f255.channels() == 1)
            mask = f255 > rthreshold;
        else
        {
            std::vector<cv::Mat> ch;
            cv::split(f255, ch);
            mask = (ch[2] > rthreshold) | (ch[1] > gthreshold) | (ch[0] > bthreshold);
        }
        cv::Mat grey = GreyFloat255(m);
        cv::Mat labels, stats, cents;
        int n = cv::connectedComponentsWithStats(mask, labels, stats, cents, 8, CV_32S);
        std::vector<double> sx(n, 0), sy(n, 0), sw(n, 0);
        for (int y = 0; y < labels.rows; y++)
        {
            const int* l = labels.ptr<int>(y);
            const float* p = grey.ptr<float>(y);
            for (int x = 0; x < labels.cols; x++)
                if (l[x] != 0)
                {
                    double w = std::max(p[x], 1e-3f);
                    sx[l[x]] += w * x; sy[l[x]] += w * y; sw[l[x]] += w;
                }
        }
        auto os = InvariantStream();
        os << "Centroids;";
        for (int id = 1; id < n; id++)
            os << sx[id] / sw[id] << ',' << sy[id] / sw[id] << ';';
        SetString(r, os.str());
    });
}

// Tracks points from the old frame into the new one (pyramidal Lucas-Kanade). With no points
// given, up to 200 strong corners of the old frame are used. *featureHWM keeps the most points
// tracked so far. Returns one "oldX,oldY,newX,newY" line per point tracked.
EXPORT void AlignTwoFrames(ResultData* r, FrameData* frameOld, FrameData* frameNew, int oldPointCount, const float* oldX,
                           const float* oldY, int* featureHWM)
{
    Guard(r, [&] {
        cv::Mat a, b;
        GreyFloat255(Wrap(frameOld)).convertTo(a, CV_8U);
        GreyFloat255(Wrap(frameNew)).convertTo(b, CV_8U);
        std::vector<cv::Point2f> p0, p1;
        if (oldPointCount > 0 && oldX != nullptr && oldY != nullptr)
            for (int i = 0; i < oldPointCount; i++) p0.emplace_back(oldX[i], oldY[i]);
        else
            cv::goodFeaturesToTrack(a, p0, 200, 0.01, 10);
        auto os = InvariantStream();
        int tracked = 0;
        if (!p0.empty())
        {
            std::vector<uchar> status;
            std::vector<float> err;
            cv::calcOpticalFlowPyrLK(a, b, p0, p1, status, err);
            for (size_t i = 0; i < p0.size(); i++)
                if (status[i])
                {
                    tracked++;
                    os << p0[i].x << ',' << p0[i].y << ',' << p1[i].x << ',' << p1[i].y << '\n';
                }
        }
        if (featureHWM != nullptr && tracked > *featureHWM) *featureHWM = tracked;
        SetString(r, os.str());
    });
}

EXPORT void Transform(ResultData* r, FrameData* f, const float* matrixElements)
{
    Guard(r, [&] { cv::Mat m = Wrap(f); DoTransform(m, matrixElements); SetVoid(r); });
}

// Row banding: each row's mean is compared with the mean of its (2*strength+1) neighbouring rows;
// rows off by more than percentThreshold % are shifted back. Returns the RMS row offset found.
EXPORT void SuppressLineNoise(ResultData* r, FrameData* f, int strength, float percentThreshold)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        cv::Mat fl;
        m.convertTo(fl, CV_32F);
        cv::Mat rowMeans;
        cv::reduce(fl.reshape(1, fl.rows), rowMeans, 1, cv::REDUCE_AVG, CV_64F);
        int n = rowMeans.rows, k = std::max(1, strength);
        double sumSq = 0;
        for (int y = 0; y < n; y++)
        {
            double s = 0;
            int c = 0;
            for (int j = std::max(0, y - k); j <= std::min(n - 1, y + k); j++)
                if (j != y) { s += rowMeans.at<double>(j); c++; }
            double local = c ? s / c : rowMeans.at<double>(y);
            double off = rowMeans.at<double>(y) - local;
            sumSq += off * off;
            if (std::fabs(off) > std::fabs(local) * percentThreshold / 100.0)
                fl.row(y) -= cv::Scalar::all(off);
        }
        fl.convertTo(m, m.type());
        SetDouble(r, n ? std::sqrt(sumSq / n) : 0.0);
    });
}

// Writes the frame with OpenCV. The format follows the file's extension; a name without a known
// one (e.g. a .tmp file) gets PNG when compressionSettings is negative, else TIFF (1 = LZW, 0 = none).
EXPORT void SaveImage(ResultData* r, FrameData* f, const char* filePath, int compressionSettings)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        std::string path = filePath ? filePath : "";
        std::string ext;
        auto dot = path.find_last_of('.');
        if (dot != std::string::npos) ext = path.substr(dot);
        for (auto& c : ext) c = (char)std::tolower(c);
        bool known = ext == ".png" || ext == ".tif" || ext == ".tiff" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp";
        if (!known) ext = compressionSettings < 0 ? ".png" : ".tif";
        std::vector<int> params;
        if (ext == ".tif" || ext == ".tiff")
            params = {cv::IMWRITE_TIFF_COMPRESSION, compressionSettings > 0 ? 5 : 1};
        std::vector<uchar> buf;
        bool ok = cv::imencode(ext, m, buf, params);
        if (ok)
        {
            FILE* fp = std::fopen(path.c_str(), "wb");
            ok = fp != nullptr && std::fwrite(buf.data(), 1, buf.size(), fp) == buf.size();
            if (fp != nullptr) ok = (std::fclose(fp) == 0) && ok;
        }
        SetBool(r, ok);
    });
}

EXPORT void BilateralFilter(ResultData* r, FrameData* f, float sigmaColor, float sigmaSpace)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        int ch = m.channels();
        cv::Mat src, out;
        m.convertTo(src, CV_MAKETYPE(CV_32F, ch), 255.0 / FullScale(m));
        if (ch == 4) cv::cvtColor(src, src, cv::COLOR_BGRA2BGR);
        cv::bilateralFilter(src, out, -1, sigmaColor, sigmaSpace);
        if (ch == 4) cv::cvtColor(out, out, cv::COLOR_BGR2BGRA);
        out.convertTo(m, m.type(), FullScale(m) / 255.0);
        SetVoid(r);
    });
}

// Wiener deconvolution by the frame's DFT: F = G H* / (|H|^2 + 1/snr), with the PSF frame
// (normalised to sum 1, centred at the origin) as H. Each colour channel is done alone.
EXPORT void WeinerDeconvolve(ResultData* r, FrameData* f, FrameData* pPSF, float snr)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        cv::Mat psf = GreyFloat255(Wrap(pPSF));
        double psum = cv::sum(psf)[0];
        if (psum <= 0) throw std::runtime_error("Empty PSF");
        psf /= psum;
        cv::Mat h = cv::Mat::zeros(m.size(), CV_32F);
        for (int y = 0; y < psf.rows; y++)
            for (int x = 0; x < psf.cols; x++)
            {
                int yy = ((y - psf.rows / 2) % m.rows + m.rows) % m.rows;
                int xx = ((x - psf.cols / 2) % m.cols + m.cols) % m.cols;
                h.at<float>(yy, xx) += psf.at<float>(y, x);
            }
        cv::Mat H;
        cv::dft(h, H, cv::DFT_COMPLEX_OUTPUT);
        double k = snr > 0 ? 1.0 / snr : 0.0;
        cv::Mat fl;
        m.convertTo(fl, CV_MAKETYPE(CV_32F, m.channels()));
        std::vector<cv::Mat> chans;
        cv::split(fl, chans);
        int colours = std::min(3, (int)chans.size());
        for (int c = 0; c < colours; c++)
        {
            cv::Mat G, F;
            cv::dft(chans[c], G, cv::DFT_COMPLEX_OUTPUT);
            F.create(G.size(), G.type());
            for (int y = 0; y < G.rows; y++)
                for (int x = 0; x < G.cols; x++)
                {
                    cv::Vec2f g = G.at<cv::Vec2f>(y, x), hh = H.at<cv::Vec2f>(y, x);
                    double den = hh[0] * hh[0] + hh[1] * hh[1] + k;
                    if (den == 0) den = 1e-12;
                    // G * conj(H) / den
                    F.at<cv::Vec2f>(y, x) = cv::Vec2f((float)((g[0] * hh[0] + g[1] * hh[1]) / den),
                                                      (float)((g[1] * hh[0] - g[0] * hh[1]) / den));
                }
            cv::dft(F, chans[c], cv::DFT_INVERSE | cv::DFT_REAL_OUTPUT | cv::DFT_SCALE);
        }
        cv::merge(chans, fl);
        fl.convertTo(m, m.type());
        SetVoid(r);
    });
}

// out = in + amount * (in - Gaussian(in, sigma)).
EXPORT void UnsharpMask(ResultData* r, FrameData* f, float sigma, float amount)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        cv::Mat fl, blurred;
        m.convertTo(fl, CV_MAKETYPE(CV_32F, m.channels()));
        cv::GaussianBlur(fl, blurred, cv::Size(0, 0), std::max(0.1f, sigma));
        cv::Mat out = fl + (fl - blurred) * amount;
        out.convertTo(m, m.type());
        SetVoid(r);
    });
}

// Reads a picture file; hands back a malloc'd FrameData whose malloc'd pData holds tight rows
// (8 or 16 bits, 1 or 3 channels, BGR).
EXPORT void LoadImageFile(ResultData* r, const char* filePath)
{
    Guard(r, [&] {
        cv::Mat img = cv::imread(filePath ? filePath : "", cv::IMREAD_ANYDEPTH | cv::IMREAD_ANYCOLOR);
        if (img.empty()) throw std::runtime_error(std::string("Cannot read image ") + (filePath ? filePath : ""));
        if (img.channels() == 4) cv::cvtColor(img, img, cv::COLOR_BGRA2BGR);
        if (img.depth() != CV_8U && img.depth() != CV_16U)
        {
            double mn, mx;
            cv::minMaxLoc(img.reshape(1), &mn, &mx);
            img.convertTo(img, CV_16U, mx > 0 ? 65535.0 / mx : 1.0);
        }
        size_t bytes = img.total() * img.elemSize();
        auto* fd = (FrameData*)std::malloc(sizeof(FrameData));
        void* data = std::malloc(bytes);
        if (fd == nullptr || data == nullptr) { std::free(fd); std::free(data); throw std::bad_alloc(); }
        cv::Mat tight(img.rows, img.cols, img.type(), data);
        img.copyTo(tight);
        fd->width = img.cols;
        fd->height = img.rows;
        fd->channels = img.channels();
        fd->bitDepth = img.depth() == CV_8U ? 8 : 16;
        fd->pData = data;
        fd->isSigned = 0;
        fd->isRaw = 0;
        fd->stride = (int)(img.cols * img.elemSize());
        SetPointer(r, fd);
    });
}

// Test hook for the error path: 0 succeeds, 1 raises an OpenCV error, 2 an allocation failure,
// anything else a plain error.
EXPORT void ErrorTest(ResultData* r, int action)
{
    Guard(r, [&] {
        switch (action)
        {
        case 0: SetVoid(r); return;
        case 1: CV_Error(cv::Error::StsError, "ErrorTest: requested OpenCV error");
        case 2: throw std::bad_alloc();
        default: throw std::runtime_error("ErrorTest: requested error " + std::to_string(action));
        }
    });
}

EXPORT void MedianBlur(ResultData* r, FrameData* f, int width)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        int k = std::max(3, width | 1);
        if (m.depth() != CV_8U && k > 5) k = 5; // OpenCV's 16-bit/float median takes 3 or 5 only
        cv::Mat src = m.clone();
        cv::medianBlur(src, m, k);
        SetVoid(r);
    });
}

// Test hook: scales every sample by f and adds i (on the frame's own scale), saturating.
EXPORT void Test(ResultData* r, FrameData* f, int i, float fl)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(f);
        m.convertTo(m, m.type(), fl, i);
        SetVoid(r);
    });
}

// Stars above median + sigmaFactor x noise (noise from the median absolute deviation), after an
// optional blur and an optional 2x downscale (positions are given at full scale). Same output
// as DetectStars.
EXPORT void NewDetectStars(ResultData* r, FrameData* f, float sigmaFactor, int downscale, float blurSigma)
{
    Guard(r, [&] {
        cv::Mat g = GreyFloat255(Wrap(f));
        double scale = 1;
        if (downscale && g.cols >= 4 && g.rows >= 4)
        {
            cv::resize(g, g, cv::Size(g.cols / 2, g.rows / 2), 0, 0, cv::INTER_AREA);
            scale = 2;
        }
        if (blurSigma > 0) cv::GaussianBlur(g, g, cv::Size(0, 0), blurSigma);
        std::vector<float> v(g.begin<float>(), g.end<float>());
        if (v.empty()) { SetString(r, ""); return; }
        std::nth_element(v.begin(), v.begin() + v.size() / 2, v.end());
        float median = v[v.size() / 2];
        for (auto& x : v) x = std::fabs(x - median);
        std::nth_element(v.begin(), v.begin() + v.size() / 2, v.end());
        double noise = std::max(1e-3, 1.4826 * v[v.size() / 2]);
        double thresholdOverBackground = std::max(1.0, sigmaFactor * noise);
        cv::Mat g8;
        g.convertTo(g8, CV_8U);
        std::string s = FindStars(g8, 2, 0, 0, 1, thresholdOverBackground, 1);
        if (scale != 1)
        {
            // Rescale the positions and sizes.
            std::istringstream in(s);
            in.imbue(std::locale::classic());
            auto os = InvariantStream();
            os.setf(std::ios::fixed);
            os.precision(3);
            double x, y, b;
            char c1, c2;
            while (in >> x >> c1 >> y >> c2 >> b)
                os << x * scale + (scale - 1) / 2 << ',' << y * scale + (scale - 1) / 2 << ',' << b * scale << '\n';
            s = os.str();
        }
        SetString(r, s);
    });
}

EXPORT void Resize(ResultData* r, FrameData* src, FrameData* dst)
{
    Guard(r, [&] {
        cv::Mat s = Wrap(src), d = Wrap(dst);
        if (s.type() != d.type()) throw std::runtime_error("Resize: source and destination formats differ");
        cv::Mat out;
        cv::resize(s, out, d.size(), 0, 0, cv::INTER_AREA);
        out.copyTo(d);
        SetVoid(r);
    });
}

// Convolves in place with the kernel frame, normalised to sum 1 (when its sum is not 0).
EXPORT void Convolve(ResultData* r, FrameData* src, FrameData* kernel)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(src);
        cv::Mat k;
        Wrap(kernel).convertTo(k, CV_32F);
        if (k.channels() > 1) cv::cvtColor(k, k, k.channels() == 3 ? cv::COLOR_BGR2GRAY : cv::COLOR_BGRA2GRAY);
        double sum = cv::sum(k)[0];
        if (sum != 0) k /= sum;
        cv::Mat fl, out;
        m.convertTo(fl, CV_MAKETYPE(CV_32F, m.channels()));
        cv::filter2D(fl, out, -1, k, cv::Point(-1, -1), 0, cv::BORDER_REFLECT);
        out.convertTo(m, m.type());
        SetVoid(r);
    });
}

// pattern 0..3 = BG, GB, RG, GR (cv::COLOR_BayerBG2BGR + pattern); the result is converted to
// the destination's depth and channel count.
EXPORT void Debayer(ResultData* r, FrameData* src, FrameData* dest, int pattern)
{
    Guard(r, [&] {
        if (pattern < 0 || pattern > 3) throw std::runtime_error("Bad Bayer pattern");
        cv::Mat s = Wrap(src), d = Wrap(dest);
        if (s.channels() != 1) throw std::runtime_error("Debayer needs a one-channel source");
        cv::Mat in = s;
        if (s.depth() != CV_8U && s.depth() != CV_16U) s.convertTo(in, CV_16U);
        cv::Mat bgr;
        cv::cvtColor(in, bgr, cv::COLOR_BayerBG2BGR + pattern);
        ConvertInto(bgr, d, cv::COLOR_BGR2GRAY, cv::COLOR_BGRA2GRAY);
        SetVoid(r);
    });
}

EXPORT void Grayscale(ResultData* r, FrameData* src, FrameData* dest)
{
    Guard(r, [&] {
        cv::Mat s = Wrap(src), d = Wrap(dest);
        cv::Mat grey;
        if (s.channels() == 3) cv::cvtColor(s, grey, cv::COLOR_BGR2GRAY);
        else if (s.channels() == 4) cv::cvtColor(s, grey, cv::COLOR_BGRA2GRAY);
        else grey = s;
        ConvertInto(grey, d, cv::COLOR_BGR2GRAY, cv::COLOR_BGRA2GRAY);
        SetVoid(r);
    });
}

// Inside the rectangle, pixels whose colour channels are all at or below threshold (0..255
// scale) are shaded dark blue so that the black area shows.
EXPORT void ShadeBlackAreaRGB(ResultData* r, FrameData* src, int xoffs, int yoffs, int width, int height, int threshold)
{
    Guard(r, [&] {
        cv::Mat m = Wrap(src);
        cv::Rect roi = cv::Rect(xoffs, yoffs, width, height) & cv::Rect(0, 0, m.cols, m.rows);
        if (roi.area() == 0 || m.channels() < 3) { SetVoid(r); return; }
        cv::Mat area = m(roi);
        double full = FullScale(m);
        cv::Mat fl;
        area.convertTo(fl, CV_MAKETYPE(CV_32F, m.channels()), 255.0 / full);
        std::vector<cv::Mat> ch;
        cv::split(fl, ch);
        cv::Mat mask = (ch[0] <= threshold) & (ch[1] <= threshold) & (ch[2] <= threshold);
        cv::Scalar shade(full * 0.25, 0, 0, full);
        area.setTo(shade, mask);
        SetVoid(r);
    });
}
