/*
 * Holds one image in a buffer that is either taken from BufferFactory, wrapped around caller
 * memory, or filled from a Bitmap. Every constructed frame registers itself in _activeFrames.
 * AddRef and Release count users, and the last Release frees the memory and drops the attached
 * dark. Conversions never change the frame itself: they build a new frame through DeriveInfo and
 * NewDerivedFrame, which copy the metadata. They read and write samples through ReadElement and
 * WriteElement, which pick byte, short or ushort storage and clamp on write. The Attach and Set
 * methods only record work, and ApplyProcessing later carries it out on this frame's own pixels.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Memory;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// The frame type: pixels in an unmanaged buffer with no row padding (rows are
    /// Info.Stride bytes apart), colour planes interleaved in B, G, R(, A) order, and a reference
    /// count that starts at 1 for the creator. Calibration and processing (dark, flat, line
    /// suppression, background subtraction, stabilisation, timestamp) are attached first and
    /// carried out together, once, by ApplyProcessing.
    /// </summary>
    public class BufferFrame : ICapturedFrame
    {
        /// <summary>
        /// Used as a concurrent set, since the byte value is never read. Constructors add the frame
        /// and Free removes it, so a frame that is never fully released stays listed by DumpActive.
        /// </summary>
        private static readonly ConcurrentDictionary<BufferFrame, byte> _activeFrames = new ConcurrentDictionary<BufferFrame, byte>();
        private static readonly object _backgroundLock = new object();
        /// <summary>
        /// Shared by every frame because it is static. It is -1 until the first smoothed level is
        /// stored and is not reset anywhere here. _backgroundLock serialises updates from frames
        /// processed at the same time.
        /// </summary>
        private static double _smoothedBackground = -1;

        /// <summary>
        /// Guards _pinnedLease and _memory between Buffer and Free, and the _processed check in
        /// ApplyProcessing.
        /// </summary>
        private readonly object _lock = new object();
        private IMemoryBuffer _memory;
        /// <summary>
        /// Taken on the first read of Buffer and held until Free, so the pointer Buffer returns
        /// stays usable for the frame's life. Leases from GetBufferLease are separate, and each
        /// caller disposes its own.
        /// </summary>
        private IBufferAccessLease _pinnedLease;
        /// <summary>
        /// 1 belongs to the creator; 0 means the frame has been freed.
        /// </summary>
        private int _refCount = 1;
        private FrameFlags _flags;
        private bool _immutable;
        /// <summary>
        /// When set, Free drops its reference to the memory without disposing it.
        /// </summary>
        private bool _ignoreCleanup;
        /// <summary>
        /// Set as soon as ApplyProcessing starts, so a later call does nothing. Clone copies it,
        /// and derived frames start without it.
        /// </summary>
        private bool _processed;

        /// <summary>
        /// Held with its own reference (AddRef). That reference is released after subtraction, when
        /// another dark replaces it, or in Free.
        /// </summary>
        private BufferFrame _dark;
        private FlatFrame _flat;
        private bool _stabilize;
        private int _lineSuppression;
        private double _lineSuppressionThreshold;
        private BackgroundSubtractionMode _backgroundMode;
        private bool _addTimestamp;

        #region Construction

        /// <summary>
        /// A buffer size of 0 makes the private constructor compute Stride x Height.
        /// </summary>
        public BufferFrame(int width, int height, ColourSpaceInfo colourSpaceInfo, string cameraName = null)
            : this(MakeInfo(width, height, colourSpaceInfo, cameraName), 0)
        {
        }

        /// <summary>
        /// bufferSize, when not 0, sets the buffer size instead of width x height x bytes per
        /// pixel (for cameras that deliver more than the image).
        /// </summary>
        public BufferFrame(int width, int height, IColourSpaceControl colourSpaceControl, uint bufferSize = 0)
            : this(MakeInfo(width, height, new ColourSpaceInfo(colourSpaceControl.GetCurrentColourSpace()), null), bufferSize)
        {
        }

        /// <summary>
        /// Wraps memory that the caller owns and keeps valid for the frame's lifetime; nothing is
        /// copied and the memory is not freed with the frame.
        /// </summary>
        public BufferFrame(FrameInfo info, IntPtr buffer, uint bufferSize)
        {
            if (buffer == IntPtr.Zero)
                throw new ArgumentNullException(nameof(buffer));
            Info = info ?? throw new ArgumentNullException(nameof(info));
            BufferSize = bufferSize;
            _memory = new ExternalMemoryBuffer(buffer, bufferSize);
            // Registered and counted like a pooled frame, so it must still be released.
            _activeFrames[this] = 0;
        }

        /// <summary>
        /// Copies the bitmap's pixels into a new frame of the bitmap's own format, disposing the
        /// bitmap afterwards when disposeBitmap is set.
        /// </summary>
        public BufferFrame(Bitmap bitmap, bool disposeBitmap)
            : this(bitmap, null, disposeBitmap)
        {
        }

        public BufferFrame(Bitmap bitmap, string cameraName = null, bool disposeBitmap = false)
            : this(MakeInfo(bitmap, cameraName), 0)
        {
            // The frame's format was taken from this bitmap's pixel format, so rows copy across
            // without conversion.
            CopyFromBitmap(bitmap);
            if (disposeBitmap)
                bitmap.Dispose();
        }

        /// <summary>
        /// Copies the bitmap's pixels into a frame described by colourSpaceInfo (e.g. a raw Bayer
        /// frame read into an 8bpp bitmap); the pixel sizes of the two must agree.
        /// </summary>
        public BufferFrame(Bitmap bitmap, ColourSpaceInfo colourSpaceInfo)
            : this(MakeInfo(bitmap.Width, bitmap.Height, colourSpaceInfo, null), 0)
        {
            // By now the chained constructor has allocated and registered a buffer. The caller
            // never gets this object, so Release frees it before the throw.
            if (bitmap.PixelFormat.GetBytesPerPixel() != Info.BytesPerPixel)
            {
                Release();
                throw new ArgumentException($"Bitmap format {bitmap.PixelFormat} does not match colour space {colourSpaceInfo}");
            }
            CopyFromBitmap(bitmap);
        }

        private BufferFrame(FrameInfo info, uint bufferSize, bool? pooled = null)
        {
            Info = info;
            // For example, Stride 1280 and Height 480 give 614400 bytes. A larger explicit size
            // keeps the extra bytes a camera delivers beyond the image.
            BufferSize = bufferSize != 0 ? bufferSize : (uint)(info.Stride * info.Height);
            // With no choice given, the factory's own overload decides about pooling; a value
            // chooses explicitly. A null result is turned into OutOfMemoryException.
            _memory = pooled.HasValue
                ? BufferFactory.Instance.GetBuffer(BufferSize, pooled.Value)
                : BufferFactory.Instance.GetBuffer(BufferSize);
            if (_memory == null)
                throw new OutOfMemoryException($"Could not allocate a frame buffer of {BufferSize} bytes");
            _activeFrames[this] = 0;
        }

        private static FrameInfo MakeInfo(int width, int height, IColourSpace cs, string cameraName)
        {
            return new FrameInfo(width, height, cs.ColourSpaceId, cs.ColorPlanes, cs.BitDepth, cs.BytesPerPixel,
                cs.EffectiveBitDepth, cs.IsPacked, cameraName, cs.ColourSpaceName);
        }

        private static FrameInfo MakeInfo(Bitmap bitmap, string cameraName)
        {
            var pf = bitmap.PixelFormat;
            var bitDepth = pf.GetBitDepth();
            // The bitmap's bit depth also serves as the effective bit depth, and the data is
            // marked not packed.
            var cs = new ColourSpaceInfo(pf.GetSpaceId(), pf.GetPlanes(), bitDepth, bitDepth, pf.GetBytesPerPixel(), false);
            return MakeInfo(bitmap.Width, bitmap.Height, cs, cameraName);
        }

        /// <summary>
        /// Info for a frame made from this one: the geometry and format given, every other field
        /// (exposure, times, camera, extended data...) copied.
        /// </summary>
        private FrameInfo DeriveInfo(int width, int height, ColourSpaceId id, int planes, int bitDepth, int effectiveBitDepth)
        {
            // Samples take 1 byte up to 8 bits and 2 bytes above that, so 12-bit RGB with 3 planes
            // gives 6 bytes per pixel.
            var bytesPerElement = bitDepth <= 8 ? 1 : 2;
            // The result is kept between 1 and bitDepth. For example, ChangeBitDepth from 12 to 8
            // on data with an effective depth of 2 would give -2, which becomes 1.
            effectiveBitDepth = Math.Max(1, Math.Min(effectiveBitDepth, bitDepth));
            var cs = new ColourSpaceInfo(id, planes, bitDepth, effectiveBitDepth, bytesPerElement * planes, false);
            var info = MakeInfo(width, height, cs, Info.CameraName);
            // CopyInfoFrom runs first, then the fields listed in CopyMetadata are assigned one by
            // one on top.
            CopyMetadata(Info, info);
            return info;
        }

        private static void CopyMetadata(FrameInfo from, FrameInfo to)
        {
            to.CopyInfoFrom(from);
            to.ExposureMs = from.ExposureMs;
            to.EndTimeStamp = from.EndTimeStamp;
            to.GPSStartTimeStamp = from.GPSStartTimeStamp;
            to.GPSEndTimeStamp = from.GPSEndTimeStamp;
            to.IsDuplicate = from.IsDuplicate;
            to.Signed = from.Signed;
            to.FrameType = from.FrameType;
            to.FrameStartTime = from.FrameStartTime;
            to.FullDataPopulated = from.FullDataPopulated;
        }

        /// <summary>
        /// A new frame of the given format that inherits this frame's state (flags, debayer,
        /// filter decision, settings text) but not its pending processing.
        /// </summary>
        private BufferFrame NewDerivedFrame(FrameInfo info, FrameFlags extraFlag, bool? pooled = null)
        {
            // Dark, flat, line suppression, background, stabilisation and timestamp settings are
            // not copied, and _processed starts false. Processing attached to the source therefore
            // never runs on a derived frame. The buffer size comes from the new info's Stride x
            // Height.
            var result = new BufferFrame(info, 0, pooled)
            {
                _flags = _flags | extraFlag,
                Debayer = Debayer,
                FilterState = FilterState,
                FrameSettings = FrameSettings
            };
            return result;
        }

        /// <summary>
        /// Makes an 8bpp bitmap with a grey palette, other formats as they come.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, PixelFormat pixelFormat)
        {
            var bitmap = new Bitmap(width, height, pixelFormat);
            // An indexed bitmap's default palette is not a grey ramp, so 8-bit data would show in
            // the wrong colours without this step.
            if (pixelFormat == PixelFormat.Format8bppIndexed)
                SetGreyPalette(bitmap);
            return bitmap;
        }

        private static void SetGreyPalette(Bitmap bitmap)
        {
            var palette = bitmap.Palette;
            // Bounded both by the palette's size and by 256, the number of 8-bit levels.
            for (var i = 0; i < palette.Entries.Length && i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            // Bitmap.Palette hands back a copy, so the edited palette only takes effect once it is
            // assigned back.
            bitmap.Palette = palette;
        }

        #endregion

        #region ICapturedFrame basics

        public FrameInfo Info { get; }

        public uint BufferSize { get; }

        public bool Debayer { get; private set; }

        public FilterState FilterState { get; set; }

        public string FrameSettings { get; set; }

        public FrameFlags Flags => _flags;

        public bool DarkSubtracted => (_flags & FrameFlags.DarkSubtracted) != 0;

        public bool IsImmutable => _immutable;

        public IntPtr Buffer
        {
            get
            {
                // The lock makes two threads reading Buffer share one lease instead of each
                // creating their own.
                lock (_lock)
                {
                    CheckValid();
                    if (_pinnedLease == null)
                        _pinnedLease = _memory.GetAccessLease();
                    return _pinnedLease.Buffer;
                }
            }
        }

        /// <summary>
        /// Each call creates a new lease, and the caller must dispose it. Every caller in this
        /// class does so with using.
        /// </summary>
        public IBufferAccessLease GetBufferLease()
        {
            CheckValid();
            return _memory.GetAccessLease();
        }

        public void AddRef()
        {
            // A result of 1 or less means the count was already 0, so the frame is freed. The
            // increment is undone and the call throws. For example, 0 becomes 1 and is decremented
            // back to 0.
            if (Interlocked.Increment(ref _refCount) <= 1)
            {
                Interlocked.Decrement(ref _refCount);
                throw new ObjectDisposedException(nameof(BufferFrame), "AddRef on a frame that has been freed");
            }
        }

        public void Release()
        {
            // Only the caller that brings the count to 0 frees the frame. A further Release leaves
            // the count negative and throws.
            var count = Interlocked.Decrement(ref _refCount);
            if (count == 0)
                Free();
            else if (count < 0)
                throw new InvalidOperationException("Frame released more times than it was referenced");
        }

        private void Free()
        {
            // The memory is detached under the lock, so Buffer and CheckValid see null at once,
            // and it is disposed outside the lock.
            _activeFrames.TryRemove(this, out _);
            IMemoryBuffer memory;
            lock (_lock)
            {
                _pinnedLease?.Dispose();
                _pinnedLease = null;
                memory = _memory;
                _memory = null;
            }
            _dark?.Release();
            _dark = null;
            _flat = null;
            if (!_ignoreCleanup)
                memory?.Dispose();
        }

        public void CheckValid()
        {
            // Checks both the count and the memory field, because Free clears the memory after the
            // count has already reached 0.
            if (Volatile.Read(ref _refCount) <= 0 || _memory == null)
                throw new ObjectDisposedException(nameof(BufferFrame), $"Frame {Info} used after it was freed");
        }

        public void IgnoreDestructorCleanup()
        {
            _ignoreCleanup = true;
        }

        public void SetFlag(FrameFlags flag)
        {
            _flags |= flag;
        }

        public void SetDebayer(bool debayer, ColourSpaceId? forcedColourSpace = null)
        {
            // The forced id is applied only when debayering a raw id; otherwise the colour space
            // in Info is left as it is.
            if (debayer && forcedColourSpace.HasValue && forcedColourSpace.Value.IsRaw())
                Info.SetBayerColourSpaceId(forcedColourSpace.Value);
            Debayer = debayer;
        }

        /// <summary>
        /// From here on the pixels may not change: the frame is shared with the writer or the
        /// preview.
        /// </summary>
        public void MarkImmutable()
        {
            _immutable = true;
        }

        private void CheckMutable()
        {
            CheckValid();
            // Only CopyFrom, BitshiftShorts, FlipVertical, AttachDark, AttachFlat and
            // ApplyProcessing (when it has work) call this. The Set methods for processing options
            // do not.
            if (_immutable)
                throw new InvalidOperationException("Attempt to change a frame that has been marked immutable");
        }

        public static void DumpActive()
        {
            var frames = _activeFrames.Keys;
            Logger.Info($"{frames.Count} frames are active:");
            foreach (var frame in frames)
            {
                // A frame can be freed while this loop runs, which is why _memory is read with ?.
                Logger.Info($"  {frame.Info} refs={Volatile.Read(ref frame._refCount)} bytes={frame.BufferSize} category={frame._memory?.Category}");
            }
        }

        #endregion

        #region Copies and conversions

        public BufferFrame Clone() => Clone(true);

        /// <summary>
        /// A copy of the pixels and state, including any processing attached but not yet applied.
        /// pooled=false keeps the copy out of the frame pool.
        /// </summary>
        public BufferFrame Clone(bool pooled)
        {
            CheckValid();
            var info = DeriveInfo(Info.Width, Info.Height, Info.ColourSpaceId, Info.ColorPlanes, Info.BitDepth, Info.EffectiveBitDepth);
            // pooled true passes null, which means the factory default. BufferSize is copied
            // rather than recomputed, so bytes beyond the image come along too.
            var result = new BufferFrame(info, BufferSize, pooled ? (bool?)null : false)
            {
                _flags = _flags | FrameFlags.Cloned,
                Debayer = Debayer,
                FilterState = FilterState,
                FrameSettings = FrameSettings,
                _processed = _processed,
                _flat = _flat,
                _stabilize = _stabilize,
                _lineSuppression = _lineSuppression,
                _lineSuppressionThreshold = _lineSuppressionThreshold,
                _backgroundMode = _backgroundMode,
                _addTimestamp = _addTimestamp
            };
            // The clone shares the dark and takes its own reference to it, so each frame releases
            // once. The flat is shared with no counting.
            if (_dark != null)
            {
                _dark.AddRef();
                result._dark = _dark;
            }
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                NativeMethods.RtlMoveMemory(dst.Buffer, src.Buffer, result.BufferSize, BufferSize);
            }
            return result;
        }

        /// <summary>
        /// The part of the frame inside roi, which must lie within the frame. A raw frame cut at an
        /// odd offset gets the Bayer pattern seen from there.
        /// </summary>
        public BufferFrame CutROI(Rectangle roi)
        {
            CheckValid();
            // Width and height must be positive and every edge must lie inside the frame;
            // otherwise the call throws before allocating anything.
            if (roi.X < 0 || roi.Y < 0 || roi.Right > Info.Width || roi.Bottom > Info.Height || roi.Width <= 0 || roi.Height <= 0)
                throw new ArgumentOutOfRangeException(nameof(roi), $"ROI {roi} is not inside the {Info.Width}x{Info.Height} frame");
            var id = Info.ColourSpaceId;
            if (id.IsRaw())
            {
                // Only an odd offset changes the Bayer phase; even offsets keep the source
                // pattern.
                if (roi.X % 2 == 1) id = id.OffsetX();
                if (roi.Y % 2 == 1) id = id.OffsetY();
            }
            var result = NewDerivedFrame(DeriveInfo(roi.Width, roi.Height, id, Info.ColorPlanes, Info.BitDepth, Info.EffectiveBitDepth), FrameFlags.CutROI);
            var bpp = Info.BytesPerPixel;
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                for (var y = 0; y < roi.Height; y++)
                {
                    // Rows are addressed in bytes: with 2 bytes per pixel and an ROI at (10, 4),
                    // row 0 starts at 4 x Stride + 20.
                    var s = src.Buffer + (roi.Y + y) * Info.Stride + roi.X * bpp;
                    var d = dst.Buffer + y * result.Info.Stride;
                    NativeMethods.RtlMoveMemory(d, s, (uint)(roi.Width * bpp));
                }
            }
            return result;
        }

        ICapturedFrame ICapturedFrame.ChangeBitDepth(int bitDepth) => ChangeBitDepth(bitDepth);

        /// <summary>
        /// A copy with each sample shifted to the new bit depth (1 to 16), e.g. 12 to 8 bits
        /// divides by 16.
        /// </summary>
        public BufferFrame ChangeBitDepth(int bitDepth)
        {
            CheckValid();
            if (bitDepth < 1 || bitDepth > 16)
                throw new ArgumentOutOfRangeException(nameof(bitDepth), bitDepth, "Bit depth must be between 1 and 16");
            // A negative shift moves bits right: from 12 to 8 bits, 4095 >> 4 = 255. From 8 to 16
            // bits, 255 << 8 = 65280. The effective depth moves by the same shift.
            var shift = bitDepth - Info.BitDepth;
            var info = DeriveInfo(Info.Width, Info.Height, Info.ColourSpaceId, Info.ColorPlanes, bitDepth, Info.EffectiveBitDepth + shift);
            var result = NewDerivedFrame(info, FrameFlags.AlteredBitDepth);
            // Counts samples rather than bytes, because ReadElement and WriteElement index in
            // elements of each frame's own size.
            var count = Info.Width * Info.Height * Info.ColorPlanes;
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                for (var i = 0; i < count; i++)
                {
                    var v = ReadElement(src.Buffer, Info, i);
                    v = shift >= 0 ? v << shift : v >> -shift;
                    WriteElement(dst.Buffer, info, i, v);
                }
            }
            return result;
        }

        ICapturedFrame ICapturedFrame.ChangeColorPlaneCount(int colorPlanes) => ChangeColorPlaneCount(colorPlanes);

        /// <summary>
        /// A copy with 1, 3 or 4 planes: mono is spread to every colour plane (a raw frame is
        /// debayered instead), colour is reduced to luminance, and a fourth plane is added at full
        /// scale or dropped.
        /// </summary>
        public BufferFrame ChangeColorPlaneCount(int colorPlanes)
        {
            CheckValid();
            if (colorPlanes != 1 && colorPlanes != 3 && colorPlanes != 4)
                throw new ArgumentOutOfRangeException(nameof(colorPlanes), colorPlanes, "Only 1, 3 or 4 colour planes are supported");
            // This path returns Clone, which unlike the conversions keeps any pending processing.
            if (colorPlanes == Info.ColorPlanes)
                return Clone();
            // A single-plane raw frame is debayered first, to 4 planes when it is 8-bit and 3 when
            // it is 16-bit. It is converted again only if the count still differs, and the
            // intermediate frame is released.
            if (Info.ColorPlanes == 1 && Info.IsRaw)
            {
                var debayered = DebayerFrame();
                if (debayered.Info.ColorPlanes == colorPlanes)
                    return debayered;
                var changed = debayered.ChangeColorPlaneCount(colorPlanes);
                debayered.Release();
                return changed;
            }

            var id = colorPlanes == 1 ? ColourSpaceId.Mono : ColourSpaceId.RGB;
            var info = DeriveInfo(Info.Width, Info.Height, id, colorPlanes, Info.BitDepth, Info.EffectiveBitDepth);
            var result = NewDerivedFrame(info, FrameFlags.PlaneCountChanged);
            var pixels = Info.Width * Info.Height;
            var inPlanes = Info.ColorPlanes;
            // The highest value for the bit depth, such as 255 at 8 bits, written into an added
            // fourth plane.
            var full = (1 << Info.BitDepth) - 1;
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                for (var p = 0; p < pixels; p++)
                {
                    if (colorPlanes == 1)
                    {
                        // Planes are B, G, R.
                        var b = ReadElement(src.Buffer, Info, p * inPlanes);
                        var g = ReadElement(src.Buffer, Info, p * inPlanes + 1);
                        var r = ReadElement(src.Buffer, Info, p * inPlanes + 2);
                        // For example, a pure red 255 gives 0.299 x 255 + 0.5 = 76.745, stored as
                        // 76. Equal b, g and r stay unchanged.
                        WriteElement(dst.Buffer, info, p, (int)(0.114 * b + 0.587 * g + 0.299 * r + 0.5));
                    }
                    else
                    {
                        for (var c = 0; c < colorPlanes; c++)
                        {
                            int v;
                            // Mono input fills the first three planes and sets a fourth to full.
                            // Colour input copies its own planes, so going from 4 to 3 drops the
                            // last plane and going from 3 to 4 adds one at full.
                            if (inPlanes == 1)
                                v = c < 3 ? ReadElement(src.Buffer, Info, p) : full;
                            else
                                v = c < inPlanes ? ReadElement(src.Buffer, Info, p * inPlanes + c) : full;
                            WriteElement(dst.Buffer, info, p * colorPlanes + c, v);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Debayers a raw frame into a new RGB frame: 32bpp (four 8-bit planes) for 8-bit frames
        /// or when eightBit is asked for, otherwise 48bpp (three 16-bit planes).
        /// </summary>
        public BufferFrame DebayerFrame(bool eightBit = false)
        {
            CheckValid();
            if (!Info.IsRaw)
                throw new InvalidOperationException($"Cannot debayer a {Info.ColourSpaceId} frame");
            // A 16-bit frame asked for 8-bit output is first reduced by ChangeBitDepth(8), and
            // that temporary frame is released in the finally. The result is still derived from
            // this frame, so its metadata and flags come from here.
            if (Info.BytesPerPixelElement == 1 || eightBit)
            {
                var source = Info.BytesPerPixelElement == 1 ? this : ChangeBitDepth(8);
                try
                {
                    // The effective depth is capped at 8 to match the 8-bit planes.
                    var info = DeriveInfo(Info.Width, Info.Height, ColourSpaceId.RGB, 4, 8, Math.Min(8, source.Info.EffectiveBitDepth));
                    var result = NewDerivedFrame(info, FrameFlags.Debayered);
                    // The result is already colour, so the Debayer setting inherited through
                    // NewDerivedFrame is cleared.
                    result.Debayer = false;
                    new RGBDeBayer8(source, new FrameDebayerTarget(result)).Execute();
                    return result;
                }
                finally
                {
                    if (!ReferenceEquals(source, this))
                        source.Release();
                }
            }
            else
            {
                var info = DeriveInfo(Info.Width, Info.Height, ColourSpaceId.RGB, 3, Info.BitDepth, Info.EffectiveBitDepth);
                var result = NewDerivedFrame(info, FrameFlags.Debayered);
                result.Debayer = false;
                var target = new FrameDebayerTarget(result);
                // Signed 16-bit samples need the signed debayer; the unsigned one is used
                // otherwise.
                if (Info.Signed)
                    new UnmanagedDebayer16Signed(this, target).Execute();
                else
                    new UnmanagedDebayer16(this, target).Execute();
                return result;
            }
        }

        /// <summary>
        /// An 8-bit copy with the level stretch applied through its lookup table.
        /// </summary>
        public BufferFrame DisplayTransform(ILevelStretch levelStretch)
        {
            CheckValid();
            // The table is requested for 1 << BitDepth input levels, for example 4096 for 12-bit
            // data.
            var table = levelStretch.GetLookupTable8(1 << Info.BitDepth);
            var info = DeriveInfo(Info.Width, Info.Height, Info.ColourSpaceId, Info.ColorPlanes, 8, 8);
            var result = NewDerivedFrame(info, FrameFlags.LevelStretch);
            var count = Info.Width * Info.Height * Info.ColorPlanes;
            // Indices are clamped to the table, so negative signed samples map to its first entry
            // and values past its end map to its last.
            var top = table.Length - 1;
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                unsafe
                {
                    // The result is 8-bit with one byte per element, so sample index i is also its
                    // byte offset.
                    var d = (byte*)dst.Buffer;
                    for (var i = 0; i < count; i++)
                    {
                        var v = ReadElement(src.Buffer, Info, i);
                        d[i] = table[v < 0 ? 0 : v > top ? top : v];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An RGGB raw frame sampled from this RGB frame, with the same sample size.
        /// </summary>
        public BufferFrame MakeBayerRGGBFromRGB()
        {
            CheckValid();
            if (Info.ColorPlanes < 3)
                throw new InvalidOperationException("MakeBayerRGGBFromRGB needs an RGB frame");
            var info = DeriveInfo(Info.Width, Info.Height, ColourSpaceId.Bayer_RGGB, 1, Info.BitDepth, Info.EffectiveBitDepth);
            var result = NewDerivedFrame(info, FrameFlags.PlaneCountChanged);
            var planes = Info.ColorPlanes;
            using (var src = GetBufferLease())
            using (var dst = result.GetBufferLease())
            {
                for (var y = 0; y < Info.Height; y++)
                {
                    for (var x = 0; x < Info.Width; x++)
                    {
                        // R G / G B; the planes are stored B, G, R.
                        var plane = y % 2 == 0 ? (x % 2 == 0 ? 2 : 1) : (x % 2 == 0 ? 1 : 0);
                        var p = y * Info.Width + x;
                        WriteElement(dst.Buffer, info, p, ReadElement(src.Buffer, Info, p * planes + plane));
                    }
                }
            }
            return result;
        }

        public byte[] ToBytes()
        {
            CheckValid();
            // Bytes past Stride x Height are left out, and a buffer shorter than that limits the
            // copy.
            var length = (int)Math.Min(BufferSize, (uint)(Info.Stride * Info.Height));
            var result = new byte[length];
            using (var lease = GetBufferLease())
            {
                Marshal.Copy(lease.Buffer, result, 0, length);
            }
            return result;
        }

        public ushort[] ToUshorts()
        {
            CheckValid();
            // Counts 16-bit values, so an odd byte count loses its last byte.
            var length = (int)Math.Min(BufferSize, (uint)(Info.Stride * Info.Height)) / 2;
            var result = new ushort[length];
            using (var lease = GetBufferLease())
            {
                unsafe
                {
                    fixed (ushort* p = result)
                    {
                        NativeMethods.RtlMoveMemory(new IntPtr(p), lease.Buffer, (uint)(length * 2));
                    }
                }
            }
            return result;
        }

        #endregion

        #region In-place changes

        public void CopyFrom(byte[] data) => CopyFromArray(data);
        public void CopyFrom(short[] data) => CopyFromArray(data);
        public void CopyFrom(ushort[] data) => CopyFromArray(data);

        /// <summary>
        /// Copies length bytes (at most the buffer size) into the frame.
        /// </summary>
        public void CopyFrom(IntPtr source, int length)
        {
            CheckMutable();
            using (var lease = GetBufferLease())
            {
                // A negative length is treated as 0.
                NativeMethods.RtlMoveMemory(lease.Buffer, source, BufferSize, (uint)Math.Max(0, length));
            }
        }

        private void CopyFromArray(Array data)
        {
            // Pinning keeps the garbage collector from moving the array during the native copy.
            // ByteLength gives the total bytes, for example 200 for a ushort[100].
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                CopyFrom(handle.AddrOfPinnedObject(), System.Buffer.ByteLength(data));
            }
            finally
            {
                handle.Free();
            }
        }

        private void CopyFromBitmap(Bitmap bitmap)
        {
            var bd = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                using (var lease = GetBufferLease())
                {
                    // Bitmap rows are padded to multiples of 4 bytes, so only the smaller stride
                    // is copied. A 3-pixel 8bpp bitmap has stride 4 against the frame's 3. A
                    // bottom-up bitmap's negative stride still walks rows through Scan0 + y x
                    // Stride.
                    var rowBytes = (uint)Math.Min(Info.Stride, Math.Abs(bd.Stride));
                    for (var y = 0; y < Info.Height; y++)
                    {
                        NativeMethods.RtlMoveMemory(lease.Buffer + y * Info.Stride, bd.Scan0 + y * bd.Stride, rowBytes);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(bd);
            }
        }

        /// <summary>
        /// Shifts every 16-bit sample left by bits, e.g. 12-bit data by 4 to fill the 16-bit range.
        /// </summary>
        public void BitshiftShorts(int bits)
        {
            CheckMutable();
            // Zero or negative bits change nothing. Bits shifted past 16 are lost in the cast, for
            // example 0x0FFF << 4 = 0xFFF0. Any bytes past the image are shifted as well.
            if (bits <= 0)
                return;
            var count = (int)(BufferSize / 2);
            using (var lease = GetBufferLease())
            {
                unsafe
                {
                    var p = (ushort*)lease.Buffer;
                    for (var i = 0; i < count; i++)
                        p[i] = (ushort)(p[i] << bits);
                }
            }
        }

        public void FlipVertical()
        {
            CheckMutable();
            var stride = Info.Stride;
            var row = new byte[stride];
            using (var lease = GetBufferLease())
            {
                // Swaps rows from both ends towards the middle, using one row of scratch space;
                // the middle row of an odd height stays where it is.
                for (int top = 0, bottom = Info.Height - 1; top < bottom; top++, bottom--)
                {
                    var t = lease.Buffer + top * stride;
                    var b = lease.Buffer + bottom * stride;
                    Marshal.Copy(t, row, 0, stride);
                    NativeMethods.RtlMoveMemory(t, b, (uint)stride);
                    Marshal.Copy(row, 0, b, stride);
                }
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// The dark is subtracted in ApplyProcessing; the frame keeps a reference until then.
        /// </summary>
        public void AttachDark(BufferFrame dark)
        {
            CheckMutable();
            // The new dark gets its reference before the old one is released, so attaching the
            // same dark twice never lets its count reach 0 in between.
            dark.AddRef();
            _dark?.Release();
            _dark = dark;
        }

        public void AttachFlat(FlatFrame flat)
        {
            CheckMutable();
            _flat = flat;
        }

        public void SetStabilization(bool on) => _stabilize = on;

        public void SetLineSuppresion(int strength, double threshold)
        {
            _lineSuppression = strength;
            _lineSuppressionThreshold = threshold;
        }

        public void SetBackgroundSubtraction(BackgroundSubtractionMode mode) => _backgroundMode = mode;

        public void FlagAddTimestamp() => _addTimestamp = true;

        /// <summary>
        /// Carries out the attached processing, once: dark subtraction, flat correction, line
        /// suppression, background subtraction, stabilisation and the timestamp, in that order.
        /// </summary>
        public void ApplyProcessing()
        {
            lock (_lock)
            {
                // _processed is tested and set under the lock, so concurrent callers run the work
                // once.
                if (_processed)
                    return;
                var work = _dark != null || _flat != null || _lineSuppression > 0 ||
                           _backgroundMode != BackgroundSubtractionMode.None || _stabilize || _addTimestamp;
                // With nothing attached, the frame is only marked processed, which skips the
                // mutability check, so an immutable frame passes here.
                if (!work)
                {
                    _processed = true;
                    return;
                }
                CheckMutable();
                _processed = true;
            }

            // The dark is released straight after use rather than held until Free. The timestamp
            // comes last, so stabilisation does not move it and background subtraction does not
            // dim it.
            if (_dark != null)
            {
                SubtractDark(_dark);
                _dark.Release();
                _dark = null;
                SetFlag(FrameFlags.DarkSubtracted);
            }
            if (_flat != null)
            {
                if (Info.Signed)
                    _flat.ApplyToSigned(this);
                else
                    _flat.ApplyTo(this);
                _flat = null;
            }
            if (_lineSuppression > 0)
                this.SuppressLineNoise(_lineSuppression, (float)_lineSuppressionThreshold);
            if (_backgroundMode != BackgroundSubtractionMode.None)
                SubtractBackground(_backgroundMode);
            if (_stabilize)
                Stabilize();
            if (_addTimestamp)
                DrawTimestamp(Info.EndTimeStamp);
        }

        /// <summary>
        /// Subtracts the dark sample by sample, stopping at 0; a deeper dark is first shifted down
        /// to this frame's bit depth.
        /// </summary>
        private void SubtractDark(BufferFrame dark)
        {
            // A deeper dark is shifted down, for example a 16-bit dark on a 12-bit frame by 4. A
            // shallower dark is not scaled up. When the sizes differ, only the shorter sample
            // count is processed. A sample of 100 with a dark of 120 becomes 0.
            var shift = Math.Max(0, dark.Info.BitDepth - Info.BitDepth);
            var count = Math.Min(Info.Width * Info.Height * Info.ColorPlanes,
                dark.Info.Width * dark.Info.Height * dark.Info.ColorPlanes);
            using (var f = GetBufferLease())
            using (var d = dark.GetBufferLease())
            {
                for (var i = 0; i < count; i++)
                {
                    var v = ReadElement(f.Buffer, Info, i) - (ReadElement(d.Buffer, dark.Info, i) >> shift);
                    WriteElement(f.Buffer, Info, i, v < 0 ? 0 : v);
                }
            }
        }

        /// <summary>
        /// Takes the sky level (the value below which 1% of samples lie) off every sample.
        /// SmoothedOffset follows the level slowly from frame to frame so it does not flicker.
        /// </summary>
        private void SubtractBackground(BackgroundSubtractionMode mode)
        {
            var count = Info.Width * Info.Height * Info.ColorPlanes;
            if (count == 0)
                return;
            // One bin per possible value; values above the top bin are counted in it.
            var histogram = new int[1 << Info.BitDepth];
            var top = histogram.Length - 1;
            using (var lease = GetBufferLease())
            {
                for (var i = 0; i < count; i++)
                {
                    var v = ReadElement(lease.Buffer, Info, i);
                    histogram[v > top ? top : v]++;
                }
                // Advances while the running total stays within 1% of the samples. With 10000
                // samples the limit is 100. Bins of 50, 40 and 30 give 50, then 90, then 120,
                // which is over, so the level is 2.
                var limit = count / 100;
                var level = 0;
                for (var seen = 0; level < top && seen + histogram[level] <= limit; level++)
                    seen += histogram[level];

                double offset = level;
                if (mode == BackgroundSubtractionMode.SmoothedOffset)
                {
                    lock (_backgroundLock)
                    {
                        // The first frame sets the level outright. After that each frame moves it
                        // a tenth of the way, so 20 followed by a new level of 30 gives 21.
                        _smoothedBackground = _smoothedBackground < 0 ? level : 0.9 * _smoothedBackground + 0.1 * level;
                        offset = _smoothedBackground;
                    }
                }
                // The offset is rounded; 0 or less leaves the frame untouched.
                var subtract = (int)Math.Round(offset);
                if (subtract <= 0)
                    return;
                for (var i = 0; i < count; i++)
                {
                    var v = ReadElement(lease.Buffer, Info, i) - subtract;
                    WriteElement(lease.Buffer, Info, i, v < 0 ? 0 : v);
                }
            }
        }

        /// <summary>
        /// Moves the image so that the brightness-weighted centre of everything brighter than the
        /// mean sits in the middle of the frame; uncovered edges are black. Raw frames move by
        /// whole Bayer cells.
        /// </summary>
        private void Stabilize()
        {
            int dx, dy;
            var width = Info.Width;
            var height = Info.Height;
            var planes = Info.ColorPlanes;
            using (var lease = GetBufferLease())
            {
                double total = 0;
                for (var i = 0; i < width * height * planes; i++)
                    total += ReadElement(lease.Buffer, Info, i);
                // The total covers every plane but is divided by the pixel count. This makes it
                // the mean of per-pixel plane sums, which is what each v below adds up.
                var mean = total / (width * height);
                double sum = 0, sx = 0, sy = 0;
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        double v = 0;
                        for (var c = 0; c < planes; c++)
                            v += ReadElement(lease.Buffer, Info, (y * width + x) * planes + c);
                        v -= mean;
                        if (v <= 0)
                            continue;
                        sum += v;
                        sx += v * x;
                        sy += v * y;
                    }
                }
                if (sum <= 0)
                    return;
                // The shift that moves the centre to the middle. A 640-wide frame with its centre
                // at x 300 moves 20 pixels right.
                dx = (int)Math.Round(width / 2.0 - sx / sum);
                dy = (int)Math.Round(height / 2.0 - sy / sum);
                if (Info.IsRaw)
                {
                    // Makes the shift even by rounding towards zero, since C# remainders take the
                    // sign of the dividend: 5 becomes 4 and -5 becomes -4.
                    dx -= dx % 2;
                    dy -= dy % 2;
                }
                if (dx == 0 && dy == 0)
                    return;

                var stride = Info.Stride;
                var bpp = Info.BytesPerPixel;
                // The image is copied out and the buffer blanked, so any area not copied back
                // below stays black.
                var copy = new byte[stride * height];
                Marshal.Copy(lease.Buffer, copy, 0, copy.Length);
                NativeMethods.RtlFillMemory(lease.Buffer, copy.Length, 0);
                var span = width - Math.Abs(dx);
                // A shift as wide as the frame leaves the buffer entirely black.
                if (span <= 0)
                    return;
                var srcX = Math.Max(0, -dx);
                var dstX = Math.Max(0, dx);
                for (var y = 0; y < height; y++)
                {
                    // Destination row y takes source row y - dy; rows with no source stay black.
                    var srcY = y - dy;
                    if (srcY < 0 || srcY >= height)
                        continue;
                    Marshal.Copy(copy, srcY * stride + srcX * bpp, lease.Buffer + y * stride + dstX * bpp, span * bpp);
                }
            }
        }

        private void DrawTimestamp(DateTime time)
        {
            using (var drawable = GetDrawableBitmap())
            using (var g = drawable.GetGraphics())
            using (var font = new Font(FontFamily.GenericMonospace, Math.Max(8, Info.Height / 40f), GraphicsUnit.Pixel))
            {
                // The time is printed as given with " UTC" appended; no conversion is made here.
                var text = time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " UTC";
                var size = g.MeasureString(text, font);
                g.FillRectangle(Brushes.Black, 2, 2, size.Width, size.Height);
                g.DrawString(text, font, Brushes.White, 2, 2);
            }
        }

        /// <summary>
        /// Draws the time into a raw buffer of width x height pixels, working out the pixel format
        /// from the length (1 or 2 bytes: mono; 3, 4, 6 or 8: RGB).
        /// </summary>
        public static void AddTimeStamp(DateTime time, IntPtr buffer, uint length, int width, int height)
        {
            if (width <= 0 || height <= 0)
                return;
            // Integer division of the length by the pixel count. For example, 921600 bytes at
            // 640x480 give 3, which is read as 8-bit RGB.
            var bpp = (int)(length / (uint)(width * height));
            int planes, bits;
            switch (bpp)
            {
                case 1: planes = 1; bits = 8; break;
                case 2: planes = 1; bits = 16; break;
                case 3: planes = 3; bits = 8; break;
                case 4: planes = 4; bits = 8; break;
                case 6: planes = 3; bits = 16; break;
                case 8: planes = 4; bits = 16; break;
                default: throw new ArgumentException($"Cannot timestamp a buffer of {length} bytes for {width}x{height} pixels");
            }
            var info = new FrameInfo(width, height, planes == 1 ? ColourSpaceId.Mono : ColourSpaceId.RGB, planes, bits, bpp, bits, false, null, null);
            // Wraps the caller's memory without copying, so the drawing lands directly in their
            // buffer; the wrapper is released afterwards.
            var frame = new BufferFrame(info, buffer, length);
            try
            {
                frame.DrawTimestamp(time);
            }
            finally
            {
                frame.Release();
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// The bitmap format the frame is shown in: 32 or 64bpp RGB for a raw frame shown
        /// debayered, otherwise the frame's own format.
        /// </summary>
        public PixelFormat GetDisplayPixelFormat()
        {
            if (Debayer && Info.IsRaw)
                return Info.BytesPerPixelElement == 1 ? PixelFormat.Format32bppRgb : PixelFormat.Format64bppArgb;
            return Info.GetPixelFormat();
        }

        public Bitmap GetFrameBitmap()
        {
            CheckValid();
            var bitmap = CreateBitmap(Info.Width, Info.Height, GetDisplayPixelFormat());
            try
            {
                UpdateBitmap(bitmap);
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
            return bitmap;
        }

        /// <summary>
        /// Writes the frame into a bitmap of the same size and GetDisplayPixelFormat.
        /// </summary>
        public void UpdateBitmap(Bitmap bitmap)
        {
            CheckValid();
            var format = GetDisplayPixelFormat();
            // Size and format must match exactly, or the call throws before the bitmap is locked.
            if (bitmap.Width != Info.Width || bitmap.Height != Info.Height || bitmap.PixelFormat != format)
                throw new ArgumentException($"Bitmap {bitmap.Width}x{bitmap.Height} {bitmap.PixelFormat} does not match frame {Info} shown as {format}");
            // The palette is set on every update because the caller's bitmap may carry another
            // one.
            if (format == PixelFormat.Format8bppIndexed)
                SetGreyPalette(bitmap);
            var bd = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, format);
            try
            {
                if (Debayer && Info.IsRaw)
                {
                    var target = new BitmapDataDebayerTarget(bd);
                    if (Info.BytesPerPixelElement == 1)
                        new RGBDeBayer8(this, target).Execute();
                    else if (Info.Signed)
                        new UnmanagedDebayer16Signed(this, target).Execute();
                    else
                        new UnmanagedDebayer16(this, target).Execute();
                }
                else
                {
                    using (var lease = GetBufferLease())
                    {
                        // Rows are Info.Stride bytes apart in the frame and bd.Stride apart in the
                        // bitmap, so each row is copied on its own.
                        for (var y = 0; y < Info.Height; y++)
                            NativeMethods.RtlMoveMemory(bd.Scan0 + y * bd.Stride, lease.Buffer + y * Info.Stride, (uint)Info.Stride);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(bd);
            }
        }

        public DrawableBitmap GetDrawableBitmap()
        {
            CheckValid();
            return new DrawableBitmap(this);
        }

        /// <summary>
        /// The sample(s) at x, y: the raw value and its Bayer channel, the luminance, or the red,
        /// green and blue values. Null outside the frame.
        /// </summary>
        public PixelValue GetPixelValue(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Info.Width || y >= Info.Height || _memory == null)
                return null;
            var result = new PixelValue(x, y);
            var planes = Info.ColorPlanes;
            var index = (y * Info.Width + x) * planes;
            using (var lease = GetBufferLease())
            {
                if (Info.IsRaw)
                {
                    // The pattern is the enum name after the underscore, so Bayer_RGGB gives
                    // "RGGB". The pixel at (1,1) reads index 3, which is 'B'.
                    var name = Info.ColourSpaceId.ToString();
                    var pattern = name.Substring(name.IndexOf('_') + 1);
                    result.SetRaw(ReadElement(lease.Buffer, Info, index), pattern[(y % 2) * 2 + x % 2]);
                }
                else if (planes == 1)
                {
                    result.SetLum(ReadElement(lease.Buffer, Info, index));
                }
                else
                {
                    result.SetRgb(new[]
                    {
                        ReadElement(lease.Buffer, Info, index),
                        ReadElement(lease.Buffer, Info, index + 1),
                        ReadElement(lease.Buffer, Info, index + 2)
                    });
                }
            }
            return result;
        }

        #endregion

        #region Sample access

        /// <summary>
        /// index counts elements. One-byte elements are unsigned, and two-byte elements are read as
        /// short or ushort according to Signed.
        /// </summary>
        private static unsafe int ReadElement(IntPtr buffer, FrameInfo info, int index)
        {
            if (info.BytesPerPixelElement == 1)
                return ((byte*)buffer)[index];
            if (info.Signed)
                return ((short*)buffer)[index];
            return ((ushort*)buffer)[index];
        }

        private static unsafe void WriteElement(IntPtr buffer, FrameInfo info, int index, int value)
        {
            // Values are clamped to the element's range: 300 becomes 255 in a byte, -5 becomes 0
            // in a ushort, and 40000 becomes 32767 in a short.
            if (info.BytesPerPixelElement == 1)
            {
                ((byte*)buffer)[index] = (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
            }
            else if (info.Signed)
            {
                ((short*)buffer)[index] = (short)(value < short.MinValue ? short.MinValue : value > short.MaxValue ? short.MaxValue : value);
            }
            else
            {
                ((ushort*)buffer)[index] = (ushort)(value < 0 ? 0 : value > 65535 ? 65535 : value);
            }
        }

        #endregion

        public override string ToString() => $"BufferFrame {Info}";
    }
}
