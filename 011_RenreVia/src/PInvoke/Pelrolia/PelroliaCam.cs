// Stand-in for the camera maker's P/Invoke wrapper of its SDK (pelroliacam.dll), written from
// the calls RenreVia.Cameras.Pelrolia makes. Under Mono the DLL is the C stand-in
// stubs/native/pelroliacam (a simulated camera), mapped by RenreVia.Cameras.Pelrolia.dll.config.
namespace PInvoke.Pelrolia
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// One camera of the Pelrolia SDK: enumeration, opening, settings, pull-mode capture with an
    /// event callback, software trigger and ST4 guiding. Failed calls throw
    /// PelroliaCameraException with the SDK's HRESULT.
    /// </summary>
    public class PelroliaCam : IDisposable
    {
        /// <summary>
        /// Library name shared by every DllImport in this class, so all the imports load the same
        /// native module.
        /// </summary>
        private const string Dll = "pelroliacam.dll";

        /// <summary>
        /// Model capability bits, combined bitwise. The underlying type is ulong because the last
        /// member lies above bit 31. Enum casts the native ulong straight to this type, so bits not
        /// named here survive the cast as unnamed values.
        /// </summary>
        [Flags]
        public enum eFLAG : ulong
        {
            FLAG_USB30 = 0x00000040,
            FLAG_TEC = 0x00000080,
            FLAG_ST4 = 0x00000200,
            FLAG_GETTEMPERATURE = 0x00000400,
            FLAG_ROI_HARDWARE = 0x00000800,
            FLAG_TRIGGER_SOFTWARE = 0x00080000,
            FLAG_FAN = 0x00200000,
            FLAG_TECONOFF = 0x00400000,
            FLAG_BINSKIP_SUPPORTED = 0x01000000,
            FLAG_USB30_OVER_USB20 = 0x02000000,
            ALTAIRCAM_FLAG_BLACKLEVEL = 0x08000000,
            ALTAIRCAM_FLAG_CG = 0x100000000
        }

        /// <summary>
        /// Only the numeric value of each member reaches the SDK, cast to uint by GetOption and
        /// SetOption, so a member must carry the number the library expects for that option.
        /// </summary>
        public enum eOPTION : uint
        {
            OPTION_FAN = 0x02,
            OPTION_TEC = 0x03,
            OPTION_TECTARGET = 0x04,
            OPTION_RAW = 0x05,
            OPTION_TRIGGER = 0x07,
            OPTION_RGB48 = 0x08,
            OPTION_BITDEPTH = 0x0a,
            ALTAIRCAM_OPTION_BLACKLEVEL = 0x15,
            ALTAIRCAM_OPTION_CG = 0x19,
            ALTAIRCAM_OPTION_TEC_VOLTAGE = 0x1a,
            ALTAIRCAM_OPTION_TEC_VOLTAGE_MAX = 0x1b,
            PELROLIA_OPTION_AGAIN = 0x1c
        }

        /// <summary>
        /// StartPullModeWithCallback casts the uint it receives from native code to this type, so
        /// an event code not listed here still reaches the handler as an unnamed value; handlers
        /// need to tolerate codes they do not recognise.
        /// </summary>
        public enum eEVENT : uint
        {
            EVENT_EXPOSURE = 0x0001,
            EVENT_TEMPTINT = 0x0002,
            EVENT_CHROME = 0x0003,
            EVENT_IMAGE = 0x0004,
            EVENT_STILLIMAGE = 0x0005,
            EVENT_ERROR = 0x0080,
            EVENT_DISCONNECTED = 0x0081
        }

        /// <summary>
        /// Read and written through the ProcessMode property as its plain integer value.
        /// </summary>
        public enum ePROCESSMODE : uint
        {
            PROCESSMODE_FULL = 0,
            PROCESSMODE_FAST = 1
        }

        /// <summary>
        /// Filled by Enum from a NativeInstance; flag holds the capability bits the SDK reported
        /// for the model.
        /// </summary>
        public class Model
        {
            public string name;
            public eFLAG flag;
            public uint maxspeed;
            public uint maxfanspeed;
        }

        /// <summary>
        /// One entry of Enum's result; Open sends only id to the SDK and keeps the whole object in
        /// Id.
        /// </summary>
        public class Instance
        {
            public string displayname;
            public string id;
            public Model model;
        }

        /// <summary>
        /// A setting's range as the SDK reports it.
        /// </summary>
        public class Range
        {
            /// <summary>
            /// The bounds are widened to long so that both the ushort gain range and the uint
            /// exposure range fit one type.
            /// </summary>
            public Range(long min, long max, long def)
            {
                Min = min;
                Max = max;
                Def = def;
            }

            public long Min { get; }
            public long Max { get; }
            public long Def { get; }
        }

        // Settings read and written through the SDK's generic property calls.
        private enum Prop
        {
            /// <summary>
            /// The members take their implicit values 0, 1, 2 and so on in this order, and Get and
            /// Put send that integer as the property id (ESize is 5, for example). Inserting or
            /// reordering a member therefore changes which setting every later property reads or
            /// writes.
            /// </summary>
            ExpoTime, ExpoAGain, AutoExpoEnable, AutoExpoTarget, RealTime, ESize, Speed, MaxSpeed,
            MaxBitDepth, MonoMode, HFlip, VFlip, ProcessMode, SkipMode, Chrome, Negative, Hue,
            Saturation, Contrast, Brightness, Gamma, Temp, Tint, Temperature, ResolutionNumber
        }

        /// <summary>
        /// Mirrors the native record field by field. Sequential layout keeps this order, and each
        /// string is an inline buffer of 64 ANSI characters, so changing a size or the order shifts
        /// every later field and breaks what Enum reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NativeInstance
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string displayname;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string modelname;
            public ulong flag;
            public uint maxspeed;
            public uint maxfanspeed;
        }

        /// <summary>
        /// Cdecl to match the imports; ctx is whatever was passed when capture started, which is
        /// IntPtr.Zero here and is ignored by the callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EventCallback(uint nEvent, IntPtr ctx);

        /// <summary>
        /// Apart from Enum, Open and Close, each import returns an int status that Check treats as
        /// a failure when it is negative. Enum instead returns the number of entries it filled.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_Enum([Out] NativeInstance[] list, int max);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr Pelrolia_Open([MarshalAs(UnmanagedType.LPStr)] string id);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern void Pelrolia_Close(IntPtr h);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get(IntPtr h, int prop, out int value);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_put(IntPtr h, int prop, int value);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_Option(IntPtr h, uint option, out int value);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_put_Option(IntPtr h, uint option, int value);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_Resolution(IntPtr h, uint index, out int width, out int height);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_put_Roi(IntPtr h, uint x, uint y, uint width, uint height);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_Roi(IntPtr h, out uint x, out uint y, out uint width, out uint height);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_ExpTimeRange(IntPtr h, out uint min, out uint max, out uint def);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_ExpoAGainRange(IntPtr h, out ushort min, out ushort max, out ushort def);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_put_MaxAutoExpoTimeAGain(IntPtr h, uint maxTime, ushort maxAGain);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_PixelSize(IntPtr h, uint index, out float x, out float y);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_RawFormat(IntPtr h, out uint fourCC, out uint bits);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_SerialNumber(IntPtr h, StringBuilder sn);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_get_ProductionDate(IntPtr h, StringBuilder date);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_AwbOnePush(IntPtr h);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_StartPullModeWithCallback(IntPtr h, EventCallback callback, IntPtr ctx);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_Stop(IntPtr h);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_Trigger(IntPtr h, ushort number);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_Flush(IntPtr h);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_PullImage(IntPtr h, IntPtr data, int bits, out uint width, out uint height);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] private static extern int Pelrolia_ST4PlusGuide(IntPtr h, uint direction, uint duration);

        /// <summary>
        /// Native handle: IntPtr.Zero while nothing is open, and set back to zero by Close.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Set only by StartPullModeWithCallback and never cleared, so the delegate stays
        /// referenced after Stop and Close.
        /// </summary>
        private EventCallback _callback;
        /// <summary>
        /// The callback reads this field each time an event arrives, so it always calls the handler
        /// from the latest start.
        /// </summary>
        private Action<eEVENT> _eventHandler;

        /// <summary>
        /// Cameras attached now (at most 16).
        /// </summary>
        public static Instance[] Enum()
        {
            // Room for 16 entries; the length is passed along so the native side knows the limit.
            var list = new NativeInstance[16];
            int n = Pelrolia_Enum(list, list.Length);
            // A negative count gives an empty array; with n = 3 only list[0] to list[2] are
            // copied.
            var result = new Instance[Math.Max(0, n)];
            for (int i = 0; i < result.Length; i++)
            {
                // Each entry's strings and numbers are copied into new managed objects, and the
                // raw ulong flag is cast to eFLAG.
                result[i] = new Instance
                {
                    displayname = list[i].displayname,
                    id = list[i].id,
                    model = new Model { name = list[i].modelname, flag = (eFLAG) list[i].flag, maxspeed = list[i].maxspeed, maxfanspeed = list[i].maxfanspeed }
                };
            }
            return result;
        }

        /// <summary>
        /// The instance this object was opened with.
        /// </summary>
        public Instance Id { get; private set; }

        /// <summary>
        /// Any handle already held is closed first, so reopening the same object does not keep the
        /// old handle. On failure the method returns false with the object closed and Id still
        /// naming whatever was opened before.
        /// </summary>
        public bool Open(Instance instance)
        {
            Close();
            _handle = Pelrolia_Open(instance.id);
            if (_handle == IntPtr.Zero)
                return false;
            Id = instance;
            return true;
        }

        public void Close()
        {
            // Calling again makes no native call once the handle is zero, and Started is cleared
            // either way, whether or not Stop ran.
            if (_handle != IntPtr.Zero)
            {
                Pelrolia_Close(_handle);
                _handle = IntPtr.Zero;
            }
            Started = false;
        }

        public void Dispose()
        {
            // Dispose only closes, so a using block releases the handle.
            Close();
        }

        private static void Check(int hr, string method, params object[] args)
        {
            // Negative status values throw, while zero and positive values pass. The method is
            // looked up by name through reflection, so the name passed must be a member of this
            // class, and args are carried in the exception as context.
            if (hr < 0)
            {
                throw new PelroliaCameraException(hr, typeof(PelroliaCam).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic), args);
            }
        }

        private int Get(Prop prop)
        {
            // Each property goes through the generic integer call; callers narrow the result
            // themselves, for example to ushort for Speed.
            Check(Pelrolia_get(_handle, (int) prop, out int value), nameof(Get), prop);
            return value;
        }

        private void Put(Prop prop, int value)
        {
            // The value is sent as a plain int; no range check is made here, so out-of-range
            // values are left for the SDK to reject through its status.
            Check(Pelrolia_put(_handle, (int) prop, value), nameof(Put), prop, value);
        }

        public string SerialNumber
        {
            get
            {
                // A 64-character buffer that the SDK fills with the serial number.
                var sb = new StringBuilder(64);
                Check(Pelrolia_get_SerialNumber(_handle, sb), nameof(Get));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The SDK gives the date as "yyyymmdd".
        /// </summary>
        public DateTime ProductionDate
        {
            get
            {
                var sb = new StringBuilder(16);
                Check(Pelrolia_get_ProductionDate(_handle, sb), nameof(Get));
                // ParseExact throws FormatException unless the text is exactly eight digits
                // forming a valid year, month and day.
                return DateTime.ParseExact(sb.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public SizeF GetPixelSize()
        {
            // The pixel size depends on the current resolution: ESize is read first, which costs
            // one more native call, and its value picks the entry.
            Check(Pelrolia_get_PixelSize(_handle, ESize, out float x, out float y), nameof(GetPixelSize));
            return new SizeF(x, y);
        }

        public RawFormat GetRawFormat()
        {
            // fourCC and bits are passed straight from the SDK into RawFormat.
            Check(Pelrolia_get_RawFormat(_handle, out uint fourCC, out uint bits), nameof(GetRawFormat));
            return new RawFormat(fourCC, bits);
        }

        public uint MaxBitDepth => (uint) Get(Prop.MaxBitDepth);
        /// <summary>
        /// Reads as true for any nonzero value.
        /// </summary>
        public bool MonoMode => Get(Prop.MonoMode) != 0;
        public uint ResolutionNumber => (uint) Get(Prop.ResolutionNumber);

        /// <summary>
        /// The index runs over the count given by ResolutionNumber, and the index is passed to the
        /// exception when the call fails.
        /// </summary>
        public Size GetResolution(uint index)
        {
            Check(Pelrolia_get_Resolution(_handle, index, out int w, out int h), nameof(GetResolution), index);
            return new Size(w, h);
        }

        /// <summary>
        /// Index of the resolution (0 = full sensor); setting it clears the ROI.
        /// </summary>
        public uint ESize
        {
            get => (uint) Get(Prop.ESize);
            // Written as a plain int, so the new index takes effect through the SDK.
            set => Put(Prop.ESize, (int) value);
        }

        /// <summary>
        /// Region of interest in the current resolution's pixels.
        /// </summary>
        public Rectangle ROI
        {
            get
            {
                // The SDK returns unsigned values, which are cast to int for the Rectangle.
                Check(Pelrolia_get_Roi(_handle, out uint x, out uint y, out uint w, out uint h), nameof(Get));
                return new Rectangle((int) x, (int) y, (int) w, (int) h);
            }
            // The coordinates are cast to uint, so a negative X or width reaches the SDK as a
            // large unsigned number instead of being rejected here; the rectangle itself goes into
            // the exception as context.
            set => Check(Pelrolia_put_Roi(_handle, (uint) value.X, (uint) value.Y, (uint) value.Width, (uint) value.Height), nameof(Put), value);
        }

        /// <summary>
        /// Speed is narrowed to ushort on read and widened back to int on write.
        /// </summary>
        public ushort Speed { get => (ushort) Get(Prop.Speed); set => Put(Prop.Speed, value); }
        public ushort MaxSpeed => (ushort) Get(Prop.MaxSpeed);
        public ePROCESSMODE ProcessMode { get => (ePROCESSMODE) Get(Prop.ProcessMode); set => Put(Prop.ProcessMode, (int) value); }
        /// <summary>
        /// The boolean settings read as true for any nonzero value and are written as 1 or 0.
        /// </summary>
        public bool HFlip { get => Get(Prop.HFlip) != 0; set => Put(Prop.HFlip, value ? 1 : 0); }
        public bool VFlip { get => Get(Prop.VFlip) != 0; set => Put(Prop.VFlip, value ? 1 : 0); }
        public bool SkipMode { get => Get(Prop.SkipMode) != 0; set => Put(Prop.SkipMode, value ? 1 : 0); }
        public bool Chrome { get => Get(Prop.Chrome) != 0; set => Put(Prop.Chrome, value ? 1 : 0); }
        public bool Negative { get => Get(Prop.Negative) != 0; set => Put(Prop.Negative, value ? 1 : 0); }
        /// <summary>
        /// The image settings pass their int unchanged in both directions, and their ranges are not
        /// checked here.
        /// </summary>
        public int Hue { get => Get(Prop.Hue); set => Put(Prop.Hue, value); }
        public int Saturation { get => Get(Prop.Saturation); set => Put(Prop.Saturation, value); }
        public int Contrast { get => Get(Prop.Contrast); set => Put(Prop.Contrast, value); }
        public int Brightness { get => Get(Prop.Brightness); set => Put(Prop.Brightness, value); }
        public int Gamma { get => Get(Prop.Gamma); set => Put(Prop.Gamma, value); }
        public int Temp { get => Get(Prop.Temp); set => Put(Prop.Temp, value); }
        public int Tint { get => Get(Prop.Tint); set => Put(Prop.Tint, value); }

        public bool AwbOnePush(Action onDone)
        {
            // Check runs first, so onDone is called synchronously on the caller's thread only
            // after the SDK accepted the request. The method returns true or throws; it never
            // returns false.
            Check(Pelrolia_AwbOnePush(_handle), nameof(AwbOnePush), onDone);
            onDone?.Invoke();
            return true;
        }

        /// <summary>
        /// Uses the same nonzero-means-true rule as the other switches.
        /// </summary>
        public bool AutoExpoEnable { get => Get(Prop.AutoExpoEnable) != 0; set => Put(Prop.AutoExpoEnable, value ? 1 : 0); }
        public ushort AutoExpoTarget { get => (ushort) Get(Prop.AutoExpoTarget); set => Put(Prop.AutoExpoTarget, value); }

        /// <summary>
        /// Exposure in microseconds.
        /// </summary>
        public uint ExpoTime { get => (uint) Get(Prop.ExpoTime); set => Put(Prop.ExpoTime, (int) value); }
        /// <summary>
        /// Written as 1 or 0 like the other switches.
        /// </summary>
        public bool RealTime { get => Get(Prop.RealTime) != 0; set => Put(Prop.RealTime, value ? 1 : 0); }

        /// <summary>
        /// Analogue gain in percent (100 = x1).
        /// </summary>
        public ushort ExpoAGain { get => (ushort) Get(Prop.ExpoAGain); set => Put(Prop.ExpoAGain, value); }

        public Range GetExpoAGainRange()
        {
            // The ushort bounds are widened into a Range.
            Check(Pelrolia_get_ExpoAGainRange(_handle, out ushort min, out ushort max, out ushort def), nameof(GetExpoAGainRange));
            return new Range(min, max, def);
        }

        public Range GetExpTimeRange()
        {
            // The uint bounds are widened into a Range.
            Check(Pelrolia_get_ExpTimeRange(_handle, out uint min, out uint max, out uint def), nameof(GetExpTimeRange));
            return new Range(min, max, def);
        }

        public bool SetMaxAutoExpoTimeAGain(uint maxTime, ushort maxAGain)
        {
            // Both limits are passed unchanged; the method returns true or throws.
            Check(Pelrolia_put_MaxAutoExpoTimeAGain(_handle, maxTime, maxAGain), nameof(SetMaxAutoExpoTimeAGain), maxTime, maxAGain);
            return true;
        }

        public int GetOption(eOPTION option)
        {
            // The option's value is read as an int through the generic option call.
            Check(Pelrolia_get_Option(_handle, (uint) option, out int value), nameof(GetOption), option);
            return value;
        }

        public void SetOption(eOPTION option, int value)
        {
            // The value is passed unchanged; any range check is left to the SDK's status.
            Check(Pelrolia_put_Option(_handle, (uint) option, value), nameof(SetOption), option, value);
        }

        /// <summary>
        /// Sensor temperature in tenths of a degree Celsius.
        /// </summary>
        public short Temperature => (short) Get(Prop.Temperature);

        /// <summary>
        /// Becomes true only after the start call succeeds, and is cleared by Stop and Close.
        /// </summary>
        public bool Started { get; private set; }

        /// <summary>
        /// Starts capture; the handler gets each SDK event on the SDK's thread (EVENT_IMAGE when a
        /// frame can be pulled).
        /// </summary>
        public void StartPullModeWithCallback(Action<eEVENT> handler)
        {
            // The handler is stored before the start call, so events raised while capture starts
            // already reach it.
            _eventHandler = handler;
            // Kept in a field so the delegate outlives the native thread that calls it.
            _callback = (e, ctx) => _eventHandler?.Invoke((eEVENT) e);
            // If the start call fails, Check throws and Started stays false, although the handler
            // and callback are already stored.
            Check(Pelrolia_StartPullModeWithCallback(_handle, _callback, IntPtr.Zero), nameof(StartPullModeWithCallback), handler);
            Started = true;
        }

        public void Stop()
        {
            // Without a handle no native call is made. If the SDK reports a failure, Check throws
            // before the next line, so Started stays true.
            if (_handle != IntPtr.Zero)
                Check(Pelrolia_Stop(_handle), nameof(Stop));
            Started = false;
        }

        /// <summary>
        /// In trigger mode, asks for the given number of frames.
        /// </summary>
        public void Trigger(ushort number)
        {
            // The number of frames is passed unchanged and goes into the exception when the call
            // fails.
            Check(Pelrolia_Trigger(_handle, number), nameof(Trigger), number);
        }

        public void Flush()
        {
            // Failure throws through Check like every other status call.
            Check(Pelrolia_Flush(_handle), nameof(Flush));
        }

        /// <summary>
        /// Copies the waiting frame into data at the given bits per pixel (8, 16, 24 or 48);
        /// throws when no frame is waiting.
        /// </summary>
        public void PullImage(IntPtr data, int bits, out uint width, out uint height)
        {
            // The size of data is not checked here, so the caller has to provide a buffer large
            // enough for the frame at the chosen bits. The frame's width and height come back
            // through the out parameters.
            Check(Pelrolia_PullImage(_handle, data, bits, out width, out height), nameof(PullImage), data, bits);
        }

        /// <summary>
        /// ST4 pulse on the camera's guide port: direction code 0 to 3, duration in ms.
        /// </summary>
        public void PulseGuide(uint direction, uint duration)
        {
            // Direction and duration are passed unchanged, with no range check here.
            Check(Pelrolia_ST4PlusGuide(_handle, direction, duration), nameof(PulseGuide), direction, duration);
        }
    }
}
