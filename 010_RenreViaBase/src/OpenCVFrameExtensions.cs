/*
 * Wraps native image-processing entry points of RenreVia.StarDetector.dll as extension methods on
 * ICapturedFrame, Bitmap and string. Each public method describes its pixel buffers as
 * FrameWrapper objects (size, planes, bit depth, stride and data pointer) and hands the native
 * function and its arguments to ActionRunner. ActionRunner gives the native side a ResultData
 * block to fill, turns the reported result code into a managed value through TypedResultWrapper
 * and a parser, and turns native error reports into exceptions. FrameDisposer then releases each
 * wrapper's buffer lease or bitmap lock, whether the call succeeded or threw. Images loaded from
 * file come back as a native FrameData pointer that FrameDataPtrParser turns into a BufferFrame,
 * and Debayer gets its pattern index from GetPattern.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Memory;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// Each public wrapper follows the same order: build wrappers, call ActionRunner.Run, then the
    /// wrappers are disposed inside Run. A caller never sees a FrameWrapper and never has to
    /// release a lease itself.
    /// </summary>
    public static class OpenCVFrameExtensions
    {
        /// <summary>
        /// The four Bayer entries take consecutive values from Base, so BG=46, GB=47, RG=48 and
        /// GR=49. GetPattern subtracts Base, which turns them into the indices 0 to 3 that the
        /// native Debayer receives.
        /// </summary>
        private enum OpenCVTransformIDs
        {
            Base = 46,
            /// <summary>
            /// Aliasing Base makes the first Bayer entry equal to Base, so its index after
            /// subtraction is 0.
            /// </summary>
            COLOR_BayerBG2BGR = Base,
            COLOR_BayerGB2BGR,
            COLOR_BayerRG2BGR,
            COLOR_BayerGR2BGR
        }

        /// <summary>
        /// Every native import takes a ResultData as its first argument and reports its outcome
        /// only by writing into it; none returns a value directly. All use the Cdecl calling
        /// convention.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GaussianBlur(ResultData result, FrameWrapper frameData, float amount);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Threshold(ResultData result, FrameWrapper frameData, int threshold, int type);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VarianceFocusScore(ResultData result, FrameWrapper frameData);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ContrastFocusScore(ResultData result, FrameWrapper frameData);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DetectStars(ResultData result, FrameWrapper frameData, int minSize, int maxSize, float blurAmount, float gamma, float minThreshold, float digitalGain);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ApplyGamma(ResultData result, FrameWrapper frameData, float gamma);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ApplyOffset(ResultData result, FrameWrapper frameData, int offset, int smoothingMode);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdjustSaturation(ResultData result, FrameWrapper frameData, float adjustment);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Centroid(ResultData result, FrameWrapper frameData, int rthreshold, int gthreshold, int bthreshold);
        /// <summary>
        /// oldX and oldY are float arrays of a blittable type, so the marshaller pins them and
        /// passes pointers for the call. featureHWM is a raw pointer that the public AlignTwoFrames
        /// builds from a pinned ref int.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AlignTwoFrames(ResultData result, FrameWrapper frameOld, FrameWrapper frameNew, int oldPointCount, float[] oldX, float[] oldY, IntPtr featureHWM);
        /// <summary>
        /// matrixElements receives the array from Matrix.Elements, which for a System.Drawing 2D
        /// matrix holds six values: m11, m12, m21, m22, dx, dy.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern void Transform(ResultData result, FrameWrapper frameData, float[] matrixElements);

        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SuppressLineNoise(ResultData result, FrameWrapper frameData, int arg3, float arg4);
        
        /// <summary>
        /// The file path is marshalled as a null-terminated ANSI string, so characters outside the
        /// current ANSI code page do not reach the native side intact.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SaveImage(ResultData result, FrameWrapper frameData,
            [MarshalAs(UnmanagedType.LPStr)]string filePath, int compressionSettings);

        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BilateralFilter(ResultData result, FrameWrapper frameData, float sigmaColor, float sigmaSpace);
        
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void WeinerDeconvolve(ResultData result, FrameWrapper frameData, FrameWrapper pPSF, float snr);
        
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void UnsharpMask(ResultData result, FrameWrapper pImage, float sigma, float amount);
        /// <summary>
        /// With no CharSet given, DllImport marshals this string as ANSI too, the same as the
        /// explicit LPStr on SaveImage.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LoadImageFile(ResultData result, string filePath);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ErrorTest(ResultData result, int action);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MedianBlur(ResultData result, FrameWrapper frame, int width);
        
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Test(ResultData result, FrameWrapper frameData, int i, float f);

        /// <summary>
        /// A bool parameter is marshalled by default as a 4-byte Win32 BOOL, so the native side
        /// receives 0 or 1 as an int-sized value.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NewDetectStars(ResultData result, FrameWrapper frameData, float f, bool downscale, float blurSigma);

        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Resize(ResultData result, FrameWrapper src, FrameWrapper dst);
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Convolve(ResultData result, FrameWrapper src, FrameWrapper kernel);

        /// <summary>
        /// pattern is the 0-to-3 index from GetPattern, not a raw colour-conversion code.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Debayer(ResultData result, FrameWrapper src, FrameWrapper dest, int pattern);

        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Grayscale(ResultData result, FrameWrapper src, FrameWrapper dest);

        /// <summary>
        /// The rectangle is given as an offset plus width and height within src.
        /// </summary>
        [DllImport("RenreVia.StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ShadeBlackAreaRGB(ResultData result, FrameWrapper src,
            int xoffs, int yoffs, int width, int height, int threshold);


        /// <summary>
        /// Tells the native layer to throw an exception. Used for testing on the way in
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ErrorTest(int action)
        {
            // This uses the one-argument Run overload, whose action has no FrameWrapper;
            // FrameDisposer gets only the int, so there is nothing to dispose and only the log
            // flag matters.
            ActionRunner<object, object, NullParser<object>>.Run(ErrorTest, action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BufferFrame LoadImageViaOpenCV(this string filePath)
        {
            // LoadImageFile returns a pointer result that FrameDataPtrParser turns into a managed
            // frame, which also frees the native memory.
            // The native side takes the path as it is: the program's backslash paths are given in
            // this system's separators (a no-op on Windows).
            return ActionRunner<BufferFrame, IntPtr, FrameDataPtrParser>.Run(LoadImageFile, filePath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BilateralFilter(this ICapturedFrame frame, float sigmaColor, float sigmaSpace)
        {
            // The FrameWrapper built here takes a buffer lease on the frame. FrameDisposer inside
            // Run disposes it after the native call, so the native filter works in place on the
            // leased buffer.
            ActionRunner<object, object, NullParser<object>>.Run(BilateralFilter, new FrameWrapper(frame), sigmaColor, sigmaSpace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnsharpMask(this ICapturedFrame frame, float sigmaColor, float sigmaSpace)
        {
            // The two values are passed in order as the native sigma and amount arguments.
            ActionRunner<object, object, NullParser<object>>.Run(UnsharpMask, new FrameWrapper(frame), sigmaColor, sigmaSpace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WeinerDeconvolve(this ICapturedFrame frame, ICapturedFrame psf, double snr)
        {
            // The native import takes a float, so snr is narrowed from double here; both the image
            // and the point-spread frame get their own leased wrapper.
            ActionRunner<object, object, NullParser<object>>.Run(WeinerDeconvolve, new FrameWrapper(frame), new FrameWrapper(psf), (float)snr);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SaveImage(this ICapturedFrame frame, string filename, int compressionSettings)
        {
            // The native side must report result code 4. GetResult then yields a boxed bool, and
            // the unboxing cast in TypedResultWrapper matches TInter exactly.
            return ActionRunner<bool, bool, NullParser<bool>>.Run(SaveImage, new FrameWrapper(frame), filename,
                compressionSettings);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Transform(this Bitmap frame, Matrix matrix)
        {
            // FrameWrapper(Bitmap) locks the whole bitmap ReadWrite in its own pixel format. The
            // lock is released by FrameDisposer after the call, so transformed pixels are written
            // back into the bitmap.
            ActionRunner<object, object, NullParser<object>>.Run(Transform, new FrameWrapper(frame), matrix.Elements);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Transform(this ICapturedFrame frame, Matrix matrix)
        {
            // Same as the Bitmap overload, but the pixels come from a leased frame buffer instead
            // of a locked bitmap.
            ActionRunner<object, object, NullParser<object>>.Run(Transform, new FrameWrapper(frame), matrix.Elements);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AlignTwoFrames(this ICapturedFrame frame, ICapturedFrame secondFrame, int oldPointCount,
            float[] oldX, float[] oldY, ref int featureHWM)
        {
            // The unsafe block is needed only to take the address of the ref parameter.
            unsafe
            {
                // fixed pins the caller's int for the duration of the block, so the native side
                // can read and write it through the pointer. Whatever it stores is seen in
                // featureHWM when the method returns; the pointer is not valid after the block
                // ends.
                fixed (int* featureHWMPtr = &featureHWM)
                {
                    // The native result is a string (code 1), copied and freed in GetResult.
                    return ActionRunner<string, string, NullParser<string>>.Run(AlignTwoFrames, new FrameWrapper(frame),
                        new FrameWrapper(secondFrame), oldPointCount, oldX, oldY, (IntPtr)featureHWMPtr);
                }
            }
        }
        
        /// <summary>
        /// Find centroid points in frame
        /// </summary>
        /// <param name="rthreshold">0-255</param>
        /// <param name="gthreshold">0-255</param>
        /// <param name="bthreshold">0-255</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PointF[] Centroid(this ICapturedFrame frame, int rthreshold, int gthreshold, int bthreshold)
        {
            // The native side returns a string (TInter), and CentroidParser converts it into the
            // PointF array (TRet). Here the two type parameters differ, unlike the NullParser
            // calls.
            return ActionRunner<PointF[], string, CentroidParser>.Run(Centroid, new FrameWrapper(frame), rthreshold, gthreshold, bthreshold);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AdjustSaturation(this ICapturedFrame frame, float adjustment)
        {
            ActionRunner<object, object, NullParser<object>>.Run(AdjustSaturation, new FrameWrapper(frame), adjustment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyGamma(this ICapturedFrame frame, float gamma)
        {
            // gamma is applied in place to the leased frame buffer.
            ActionRunner<object, object, NullParser<object>>.Run(ApplyGamma, new FrameWrapper(frame), gamma);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyOfset(this ICapturedFrame frame, int offset, int smoothingMode)
        {
            // smoothingMode is passed on as a plain int with no check on this side.
            ActionRunner<object, object, NullParser<object>>.Run(ApplyOffset, new FrameWrapper(frame), offset, smoothingMode);
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GaussianBlur(this ICapturedFrame frame, float amount)
        {
            // The frame overload leases the frame's buffer, while the Bitmap overload below locks
            // the bitmap's bits; both go through the same native import.
            ActionRunner<object, object, NullParser<object>>.Run(GaussianBlur, new FrameWrapper(frame), amount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GaussianBlur(this Bitmap bitmap, float amount)
        {
            ActionRunner<object, object, NullParser<object>>.Run(GaussianBlur, new FrameWrapper(bitmap), amount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Threshold(this ICapturedFrame frame, int threshold, ThresholdType type)
        {
            // The ThresholdType value is passed as its underlying integer, so its numeric values
            // must match what the native side expects.
            ActionRunner<object, object, NullParser<object>>.Run(Threshold, new FrameWrapper(frame), threshold, (int)type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double VarianceFocusScore(this ICapturedFrame frame)
        {
            // The native side must report code 2 (double); any other code either throws in
            // GetResult or fails the unboxing cast to double.
            return ActionRunner<double, double, NullParser<double>>.Run(VarianceFocusScore, new FrameWrapper(frame));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ContrastFocusScore(this ICapturedFrame frame)
        {
            return ActionRunner<double, double, NullParser<double>>.Run(ContrastFocusScore, new FrameWrapper(frame));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TestCV(this ICapturedFrame frame, int i, float f)
        {
            // The call passes through to the native Test import with both values unchanged.
            ActionRunner<object, object, NullParser<object>>.Run(Test, new FrameWrapper(frame), i, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NewDetectStars(this ICapturedFrame frame, float sigmaFactor, bool downscale, float blurSigma)
        {
            // The returned text is passed on as is; any parsing of the detected stars happens in
            // the callers.
            return ActionRunner<string, string, NullParser<string>>.Run(NewDetectStars, new FrameWrapper(frame), sigmaFactor, downscale, blurSigma);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NewDetectStars(this Bitmap frame, float sigmaFactor, bool downscale, float blurSigma)
        {
            return ActionRunner<string, string, NullParser<string>>.Run(NewDetectStars, new FrameWrapper(frame), sigmaFactor, downscale, blurSigma);
        }

        /// <summary>
        /// Resize an image
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Resize(this ICapturedFrame src, ICapturedFrame dst)
        {
            // Both frames are leased. The native side reads the source size and the destination
            // size from their wrappers, so the destination frame's dimensions decide the output
            // size.
            ActionRunner<object, object, NullParser<object>>.Run(Resize, new FrameWrapper(src), new FrameWrapper(dst));
        }
        /// <summary>
        /// Convolve an image with a kernel
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Convolve(this ICapturedFrame src, ICapturedFrame kernel)
        {
            ActionRunner<object, object, NullParser<object>>.Run(Convolve, new FrameWrapper(src), new FrameWrapper(kernel));
        }
        /// <summary>
        /// Debayer the source image into the destination
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debayer(this ICapturedFrame src, ICapturedFrame dst)
        {
            // GetPattern runs on the source colour space and throws ArgumentOutOfRangeException
            // for any non-Bayer space. Both frames are wrapped, so both buffers are leased for the
            // call.
            ActionRunner<object, object, NullParser<object>>.Run(Debayer, new FrameWrapper(src), new FrameWrapper(dst), GetPattern(src.Info.ColourSpaceId));
        }
        /// <summary>
        /// Debayer the source image into the destination
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debayer(this ICapturedFrame src, System.Drawing.Imaging.BitmapData dst)
        {
            // FrameWrapper(BitmapData) takes no lease and does not unlock anything. The caller
            // must keep the bitmap locked until this returns and must unlock it afterwards.
            ActionRunner<object, object, NullParser<object>>.Run(Debayer, new FrameWrapper(src), new FrameWrapper(dst), GetPattern(src.Info.ColourSpaceId));
        }

        /// <summary>
        /// Convert the source image into the destination
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Grayscale(this ICapturedFrame src, System.Drawing.Imaging.BitmapData dst)
        {
            // As with Debayer into BitmapData, locking and unlocking the destination bitmap stays
            // with the caller.
            ActionRunner<object, object, NullParser<object>>.Run(Grayscale, new FrameWrapper(src), new FrameWrapper(dst));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MedianBlur(this ICapturedFrame src, int width)
        {
            // width is handed to the native median filter unchanged.
            ActionRunner<object, object, NullParser<object>>.Run(MedianBlur, new FrameWrapper(src), width);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShadeBlackAreaRGB(this ICapturedFrame src, 
            int xoffs, int yoffs, int width, int height, int threshold)
        {
            // Only src is a wrapper, so FrameDisposer disposes just its lease; the five ints
            // appear only in the failure log.
            ActionRunner<object, object, NullParser<object>>.Run(ShadeBlackAreaRGB, new FrameWrapper(src), 
                xoffs, yoffs, width, height, threshold);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DetectStars(this ICapturedFrame frame, int minSize, int maxSize, float blurAmount, float gamma, float minThreshold, float digitalGain)
        {
            // Both overloads call the same native DetectStars; only the wrapper that builds the
            // buffer description differs.
            return ActionRunner<string, string, NullParser<string>>.Run(DetectStars, new FrameWrapper(frame), minSize, maxSize, blurAmount, gamma, minThreshold, digitalGain);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DetectStars(this Bitmap frame, int minSize, int maxSize, float blurAmount, float gamma, float minThreshold, float digitalGain)
        {
            return ActionRunner<string, string, NullParser<string>>.Run(DetectStars, new FrameWrapper(frame), minSize, maxSize, blurAmount, gamma, minThreshold, digitalGain);
        }

        /// <summary>
        /// Buffer holds a resized image half the size of the original. Using OpenCV
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BufferFrame Bin2(this ICapturedFrame src)
        {
            // Integer division rounds down: a 1001x751 frame gives a 500x375 buffer. The new
            // buffer reuses the source's colour-space details and camera name.
            var result = new BufferFrame(src.Info.Width / 2, src.Info.Height / 2, src.GetColourSpaceInfo(), src.Info.CameraName);
            // Resize takes its output size from result, so this produces the half-size copy in the
            // freshly created buffer.
            Resize(src, result);
            return result;
        }
        
        public static ColourSpaceInfo GetColourSpaceInfo(this ICapturedFrame frame) {
            // Copies six colour-format fields from the frame info into a ColourSpaceInfo; Bin2
            // uses it to make a destination with the same format.
            return new ColourSpaceInfo(frame.Info.ColourSpaceId, frame.Info.ColorPlanes, frame.Info.BitDepth, frame.Info.EffectiveBitDepth, frame.Info.BytesPerPixel, frame.Info.IsPacked);
        }

        /// <summary>
        /// Tell OpenCV to suppress line noise
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double SuppressLineNoise(this ICapturedFrame frame, int strength, float percentThreshold)
        {
            // The native result must be a double (code 2).
            return ActionRunner<double, double, NullParser<double>>.Run(SuppressLineNoise, new FrameWrapper(frame), strength, percentThreshold);
        }


#region Inner classes

        /// <summary>
        /// Used only by LoadImageViaOpenCV: TInter is the pointer that ResultWrapper hands over
        /// under code 5. After it is zeroed there, this parser owns and frees both the struct block
        /// and the pixel block.
        /// </summary>
        class FrameDataPtrParser : IParseResult<IntPtr, BufferFrame>
        {
            public BufferFrame Parse(IntPtr data)
            {
                // The struct is copied into a managed FrameData first, so freeing its native block
                // on the next line loses nothing; pData is a separate allocation that stays alive
                // until the end of Parse.
                var mc= Marshal.PtrToStructure<FrameData>(data);
                Marshal.FreeCoTaskMem(data);

                var width = mc.width;
                var height = mc.height;
                var colorChannels = mc.channels;
                var bitdepth = mc.bitDepth;
                var pmatData = mc.pData;
                
                // Any channel count other than 1 is labelled BGR, so a 3- or 4-channel image both
                // get ColourSpaceId.BGR.
                var colourSpace =
                    colorChannels == 1 ?
                                       ColourSpaceId.Mono : ColourSpaceId.BGR;

                // Bytes per pixel is channels*bitDepth/8 and the buffer length is width*height
                // times that, which assumes rows with no padding. A 640x480 image with 3 channels
                // at 8 bits gives 3 bytes per pixel, 921600 bytes and the format text "BGR24"; 1
                // channel at 16 bits gives "Mono16".
                var result = new BufferFrame(new FrameInfo(width, height,
                    colourSpace,
                    colorChannels, bitdepth, colorChannels * bitdepth / 8,
                    bitdepth, false, "Loaded from file",
                    $"{colourSpace}{colorChannels * bitdepth}"), pmatData,
                    (uint)(width * height * colorChannels * bitdepth / 8));

                 // The order is clone, then release the wrapper over the native memory, then free
                 // pmatData. Freeing comes last so nothing reads the native pixels after they are
                 // gone.
                 var retval= result.Clone(false);
                 result.Release();
                 Marshal.FreeCoTaskMem(pmatData);
                 return retval;
            }
        }

        /// <summary>
        /// Sequential layout must match the native struct exactly: four ints, a pointer, then three
        /// ints. Reordering or adding fields here changes the offsets the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class FrameData
        {
            public int width;
            public int height;
            public int channels;
            public int bitDepth;
            public IntPtr pData;
            public int isSigned;
            public int isRaw;
            public int stride;
        }

        /// <summary>
        /// Derives from FrameData so the data fields come first in the same order; a wrapper is
        /// passed wherever the native side expects the frame struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class FrameWrapper : FrameData, IDisposable
        {
            /// <summary>
            /// This is what keeps pData valid: a frame buffer lease or an UnlockBits object. It is
            /// null for the BitmapData and tuple constructors, where the caller owns the buffer's
            /// lifetime.
            /// </summary>
            private readonly IDisposable _lease;

            public override string ToString()
            {
                 
                // FrameDisposer's failure log joins its parameters with string.Join, which calls
                // this, so a failed call records each frame's size, depth, pointer and stride.
                return $"{width}x{height}x{channels}x{bitDepth} bits, data=0x{pData.ToInt64():X}, raw={isRaw}, signed = {isSigned}, stride={stride}";
            }

            public FrameWrapper(ICapturedFrame frame)
            {
                // The lease is taken before pData is read from it, and it is kept until Dispose so
                // the pointer stays valid for the whole native call.
                IBufferAccessLease lease = frame.GetBufferLease();
                width = frame.Info.Width;
                height = frame.Info.Height;
                channels = frame.Info.ColorPlanes;
                bitDepth = frame.Info.BitDepth;
                pData = lease.Buffer;
                isSigned = frame.Info.Signed ? 1 : 0;
                isRaw = frame.Info.IsRaw ? 1 : 0;
                stride = frame.Info.Stride;
                _lease = lease;
            }

            public FrameWrapper(Bitmap bm)
            {
                // Locks the full image in its own pixel format with ReadWrite, so in-place native
                // changes are kept. Stride comes from the lock because rows may be padded; for
                // example, 24-bit rows of width 101 use 304 bytes rather than 303.
                var lockData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
                width = bm.Width;
                height = bm.Height;
                channels = bm.PixelFormat.GetPlanes();
                bitDepth = bm.PixelFormat.GetBitDepth();
                pData = lockData.Scan0;
                isSigned = 0;
                isRaw = 0;
                stride = lockData.Stride;
                // The UnlockBits object stands in as the lease, so disposing the wrapper unlocks
                // the bitmap.
                _lease = new UnlockBits(lockData, bm);
            }

            /// <summary>
            /// Describes memory that is already locked; the wrapper stores no lease, so its Dispose
            /// does nothing.
            /// </summary>
            public FrameWrapper(BitmapData bd)
            {
                width = bd.Width;
                height = bd.Height;
                channels = bd.PixelFormat.GetPlanes();
                bitDepth = bd.PixelFormat.GetBitDepth();
                pData = bd.Scan0;
                isSigned = 0;
                isRaw = 0;
                stride = bd.Stride;
            }

            /// <summary>
            /// The caller passes a lease it already holds; _lease stays null so disposing the
            /// wrapper leaves that lease open.
            /// </summary>
            public FrameWrapper((ICapturedFrame, IBufferAccessLease) src)
            {
                IBufferAccessLease lease = src.Item2;
                var frame = src.Item1;
                width = frame.Info.Width;
                height = frame.Info.Height;
                channels = frame.Info.ColorPlanes;
                bitDepth = frame.Info.BitDepth;
                pData = lease.Buffer;
                isSigned = frame.Info.Signed ? 1 : 0;
                isRaw = frame.Info.IsRaw ? 1 : 0;
                stride = frame.Info.Stride;
                _lease = null;
            }


            public void Dispose()
            {
                // The null-conditional call makes disposal a no-op for wrappers that own no lease.
                _lease?.Dispose();
            }
        }

        /// <summary>
        /// All fields are blittable, so the marshaller passes a pointer to the pinned object and
        /// values the native side writes land directly in this instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class ResultData
        {
            public IntPtr ptrValue;
            public double realValue;
            public int intValue;
            public int boolValue;
            /// <summary>
            /// The codes that GetResult reads are -1 error text, 1 string, 2 double, 3 int, 4 bool
            /// and 5 pointer. A fresh instance starts at 0, which GetResult rejects, so the native
            /// side must set a code on every call, even for functions with no result.
            /// </summary>
            public int resultType;
        }

        class ResultWrapper : IDisposable
        {
            public readonly ResultData Data;

            protected ResultWrapper()
            {
                Data = new ResultData();
            }

            /// <summary>
            /// Returns the field that matches the code, boxed as object; TypedResultWrapper then
            /// unboxes it to the caller's type.
            /// </summary>
            protected object GetResult()
            {
                switch (Data.resultType)
                {
                    // The error text is copied and its native block freed before throwing;
                    // RunActionWithErrorHandling then inspects this message to tell memory
                    // failures apart.
                    case -1:
                        //The native code returns an error message as a C# exception
                        string e = Marshal.PtrToStringAnsi(Data.ptrValue);
                        Marshal.FreeCoTaskMem(Data.ptrValue);
                        // Zeroing the pointer means Dispose will not free the same block a second
                        // time.
                        Data.ptrValue = IntPtr.Zero;

                        throw new Exception(e);
                    case 1:
                        string s = Marshal.PtrToStringAnsi(Data.ptrValue);
                        Marshal.FreeCoTaskMem(Data.ptrValue);
                        Data.ptrValue = IntPtr.Zero;
                        return s;
                    case 2:
                        return Data.realValue;
                    case 3:
                        return Data.intValue;
                    case 4:
                        return Data.boolValue != 0;
                    case 5:
                        // Ownership of the pointer passes to the parser: ptrValue is cleared so
                        // Dispose does not free memory the parser will still read.
                        var result = Data.ptrValue;
                        Data.ptrValue = IntPtr.Zero;
                        return result;
                    default:
                        // This also covers a code left at 0 because the native call never set one.
                        throw new InvalidOperationException($"Unexpected result type {Data.resultType}");
                }
            }

            /// <summary>
            /// Freeing a zero pointer is a no-op. For codes 2 to 4 ptrValue is never cleared, so
            /// any pointer the native side left in it is freed here.
            /// </summary>
            public void Dispose()
            {
                //This SHOULD be zero, but let's be sure there's no memory leak
                Marshal.FreeCoTaskMem(Data.ptrValue);
                Data.ptrValue = IntPtr.Zero;
            }
        }

        class TypedResultWrapper<T> : ResultWrapper
        {
            /// <summary>
            /// Hides the base method with a typed one. The cast is an unboxing conversion, so the
            /// boxed type must match T exactly: a double reported where T is int throws
            /// InvalidCastException.
            /// </summary>
            public new T GetResult()
            {
                return (T)base.GetResult();
            }
        }

        /// <summary>
        /// TRet is what the public method returns, TInter is the type carried in ResultData, and
        /// TParser converts one into the other. The overloads differ only in how many extra
        /// arguments they pass after the frame.
        /// </summary>
        class ActionRunner<TRet, TInter, TParser>
            where TParser : IParseResult<TInter, TRet>, new()
        {
            public static TRet Run<T1>(Action<ResultData, T1> func, T1 targetFrame)
            {
                // ShouldLog is cleared only after a successful parse, so FrameDisposer logs the
                // parameters only when the call did not finish normally.
                var log = new NeedToLogParameters();
                // The return happens inside the using block, so the result is fully parsed before
                // the wrappers' leases or bitmap locks are released.
                using (new FrameDisposer(log, targetFrame))
                {
                    // The single-argument overload does not require a FrameWrapper; FrameDisposer
                    // disposes T1 only if it happens to be one.
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame));
                }

            }
            public static TRet Run<T1>(Action<ResultData, FrameWrapper, T1> func, FrameWrapper targetFrame,  T1 param1)
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1));
                }
            }

            public static TRet Run<T1, T2>(Action<ResultData, FrameWrapper, T1, T2> func, FrameWrapper targetFrame, T1 param1, T2 param2)
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1, param2))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1, param2));
                }
            }
            public static TRet Run<T1, T2, T3>(Action<ResultData, FrameWrapper, T1, T2, T3> func, FrameWrapper targetFrame, T1 param1, T2 param2, T3 param3)
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1, param2, param3))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1, param2, param3));
                }
            }

            public static TRet Run<T1, T2, T3, T4>(Action<ResultData, FrameWrapper, T1, T2, T3, T4> func, FrameWrapper targetFrame, T1 param1, T2 param2, T3 param3, T4 param4
            )
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1, param2, param3, param4))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1, param2, param3, param4));
                }
            }
            public static TRet Run<T1, T2, T3, T4, T5>(Action<ResultData, FrameWrapper, T1, T2, T3, T4, T5> func, FrameWrapper targetFrame, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5
            )
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1, param2, param3, param4, param5))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1, param2, param3, param4, param5));
                }
            }
            public static TRet Run<T1, T2, T3, T4, T5, T6>(Action<ResultData, FrameWrapper, T1, T2, T3, T4, T5, T6> func, FrameWrapper targetFrame, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6
            )
            {
                var log = new NeedToLogParameters();
                using (new FrameDisposer(log, targetFrame, param1, param2, param3, param4, param5, param6))
                {
                    return RunActionWithErrorHandling(log, rd => func(rd, targetFrame, param1, param2, param3, param4, param5, param6));
                }
            }


            /// <summary>
            /// Dealing with unexpected out of memory conditions from OpenCV:
            /// OpenCVBridge now checks for OpenCV errors, and propagates them to CS-Layer
            /// ==>
            /// CS-Layer catches OpenCV exceptions, and creates a memory dump and a log entry
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            private static TRet RunActionWithErrorHandling(INeedToLogParams needToLogParameters, Action<ResultData> func)
            {
                // The catch order matters: access violations and SEH exceptions from native code
                // are handled first, and everything else, including errors reported through code
                // -1, falls to the general handler.
                try
                {
                    using (var data = new TypedResultWrapper<TInter>())
                    {
                        // The native function writes into data.Data in place; nothing is returned
                        // from the call itself.
                        func.Invoke(data.Data);
                        // ReSharper disable once UseObjectOrCollectionInitializer
                        TParser p = new TParser();
                        // GetResult throws here for code -1 or an unknown code, which sends
                        // control to the general handler below.
                        var retval = p.Parse(data.GetResult());
                        // Cleared only once the result is parsed, so parameters are logged for
                        // native failures as well as for parse failures.
                        needToLogParameters.ShouldLog = false;
                        return retval;
                    }
                }
                catch (AccessViolationException accessViolationException)
                {
                    // HandleProcessCorruptedStateExceptions lets .NET Framework deliver an access
                    // violation to this handler; it is logged and then rethrown unchanged.
                    Logger.Error(accessViolationException, "Access violation within OpenCV");
                    accessViolationException.LogInfo();
                    throw;
                }
                catch (SEHException sehException)
                {
                    // A memory dump is taken before logging, then the SEH exception is rethrown
                    // with its original stack.
                    MemoryDiagnostics.Dump(BufferCategory.Unknown, $"SEH calling OpenCV");
                    Logger.Error(sehException, "SEH Calling OpenCV");
                    throw;
                }
                catch (Exception exception)
                {
                    // Native out-of-memory failures show up only as message text, so a message
                    // containing either substring becomes an OutOfMemoryException with the
                    // original as its inner exception.
                    if (exception.Message.Contains("cv::Mat::create") ||
                        exception.Message.Contains("bad allocation"))
                    {
                        Logger.Error(exception, "Out of memory error within OpenCV");
                        MemoryDiagnostics.Dump(BufferCategory.Unknown, $"OpenCV failed to create matrix");
                        throw new OutOfMemoryException("OpenCV memory allocation failure", exception);
                    }

                    // All other errors are rethrown with throw; so their stack trace is kept.
                    throw;
                }
            }
        }


        /// <summary>
        /// These subclasses fix the type arguments of ActionRunner; they add nothing, and its
        /// static Run overloads can be reached through them.
        /// </summary>
        class VoidActionRunner : ActionRunner<object, object, NullParser<object>>
        { }

        class StringActionRunner : ActionRunner<string, string, NullParser<string>>
        { }

        class IntActionRunner : ActionRunner<int, int, NullParser<int>>
        { }

        class DoubleActionRunner : ActionRunner<double, double, NullParser<double>>
        { }

        class BoolActionRunner : ActionRunner<bool, bool, NullParser<bool>>
        { }
        class IntPtrActionRunner : ActionRunner<IntPtr, IntPtr, NullParser<IntPtr>>
        { }

        /// <summary>
        /// Serves two purposes for one native call: it collects every FrameWrapper among the
        /// arguments for disposal, and it keeps all the arguments for the failure log.
        /// </summary>
        private class FrameDisposer : IDisposable
        {
            private readonly INeedToLogParams _needToLogParams;
            private readonly object[] _parameters;

            private readonly System.Collections.Generic.List<FrameWrapper>
                _toDispose = new System.Collections.Generic.List<FrameWrapper>();

            public FrameDisposer(INeedToLogParams needToLogParams, params object[] parameters)
            {
                _needToLogParams = needToLogParams;
                _parameters = parameters;
                // Only FrameWrapper arguments are collected; scalars, arrays and strings are kept
                // just for logging.
                foreach (var p in parameters)
                {
                    if (p is FrameWrapper fw)
                    {
                        _toDispose.Add(fw);
                    }
                }
            }

            public void Dispose()
            {
                // Logging comes before disposal, so the parameter list is written while the
                // wrappers are still intact.
                if (_needToLogParams.ShouldLog)
                {
                    Logger.Info($"OpenCV function called with parameters : {string.Join(", ", _parameters)}");
                }

                // Each wrapper is disposed in argument order; this releases frame leases and
                // unlocks bitmaps locked by FrameWrapper(Bitmap).
                foreach (var fw in _toDispose)
                {
                    fw.Dispose();
                }
            }
        }

        /// <summary>
        /// Pairs a LockBits result with its bitmap, so that unlocking can run through IDisposable
        /// when it is used as a FrameWrapper lease.
        /// </summary>
        internal class UnlockBits : IDisposable
        {
            private readonly BitmapData _bd;
            private readonly Bitmap _bm;

            public UnlockBits(BitmapData bd, Bitmap bm)
            {
                _bd = bd;
                _bm = bm;
            }

            public void Dispose()
            {
                _bm.UnlockBits(_bd);
            }
        }

#endregion inner classes
        /// <summary>
        /// Map a Bayer colour space, adjusted for flip, to the native debayer pattern index
        /// </summary>
        private static int GetPattern(ColourSpaceId infoColourSpaceId)
        {
            // The colour space is first passed through AdjustForFlip(true, true), and the mapping
            // below uses that adjusted value, not the frame's reported one.
            var adjusted = infoColourSpaceId.AdjustForFlip(true, true);
            switch (adjusted)
            {
                // Worked example: an adjusted Bayer_RGGB maps to COLOR_BayerRG2BGR, which is 48,
                // and 48 - 46 gives index 2. Likewise GRBG gives 3, GBRG gives 1 and BGGR gives 0.
                case ColourSpaceId.Bayer_RGGB: return OpenCVTransformIDs.COLOR_BayerRG2BGR - OpenCVTransformIDs.Base;
                case ColourSpaceId.Bayer_GRBG: return OpenCVTransformIDs.COLOR_BayerGR2BGR - OpenCVTransformIDs.Base;
                case ColourSpaceId.Bayer_GBRG: return OpenCVTransformIDs.COLOR_BayerGB2BGR - OpenCVTransformIDs.Base;
                case ColourSpaceId.Bayer_BGGR: return OpenCVTransformIDs.COLOR_BayerBG2BGR - OpenCVTransformIDs.Base;
            }

            // Any adjusted colour space that is not one of the four Bayer layouts ends here,
            // including mono and BGR frames.
            throw new ArgumentOutOfRangeException(nameof(infoColourSpaceId), infoColourSpaceId, null);
        }
    }
}
