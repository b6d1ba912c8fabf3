/*
 * Base for property controls that list and switch a capture pin's formats through IAMStreamConfig.
 * Initialize reads each VideoInfo capability into a ModeInfo that keeps its capability index, lets
 * a subclass trim that list, then has the subclass build the string values. A change goes through
 * FindBestMode and UpdateMediaType, which fetches the capability again by its index, sets the
 * frame rate, applies it with SetFormat while preview is stopped and raises Changed. A static
 * table maps media subtype GUIDs to names so that modes can be labelled by their compression.
 */
namespace RenreVia.Cameras.NewDirectShow
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using DirectShowLib;

    using RenreVia.Base;
    using RenreVia.Base.Interfaces;
    using RenreVia.Base.PropertyControls;
    using RenreVia.Base.Utilities;

    public abstract class StreamConfigPropertyControl : ComBase, IDiscreteValuePropertyControl, IAutoCapable
    {
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        protected readonly IPreviewControl _previewControl;

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        protected readonly IPreviewHost _windowHandle;

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        protected readonly IAMStreamConfig _streamConfig;

        protected List<string> _values;

        protected List<ModeInfo> _modes;

        protected int _BufSize;

        /// <summary>
        /// Maps subtype GUIDs to display names; a null name marks a GUID that was registered more
        /// than once, and FourCCToString treats it as unnamed.
        /// </summary>
        private static readonly Dictionary<Guid, string> MediaSubTypes;

        /// <summary>
        /// Fills the table from every public static Guid field of MediaSubType, using the field
        /// name, then adds extra entries. An extra whose GUID is already present turns that entry
        /// null rather than replacing it.
        /// </summary>
        static StreamConfigPropertyControl()
        {
            MediaSubTypes = new Dictionary<Guid, string>();
            foreach (var fi in typeof(MediaSubType).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (fi.FieldType == typeof(Guid))
                {
                    var mst = (Guid)fi.GetValue(null);
                    AddMediaType(fi.Name, mst);
                }
            }

            // Extras
            AddMediaType("I420", new Guid("{30323449-0000-0010-8000-00AA00389B71}"));
            AddMediaType("Y800", new Guid("{30303859-0000-0010-8000-00AA00389B71}"));
            AddMediaType("Y8", new Guid("{20203859-0000-0010-8000-00AA00389B71}"));
            AddMediaType("Y160", new Guid("{30363159-0000-0010-8000-00AA00389B71}"));
            AddMediaType("YV16", new Guid("{32315659-0000-0010-8000-00AA00389B71}"));
            AddMediaType("Y422", new Guid("{32323459-0000-0010-8000-00AA00389B71}"));
            AddMediaType("GREY", new Guid("{59455247-0000-0010-8000-00AA00389B71}"));
        }

        /// <summary>
        /// A second registration of a GUID sets its name to null instead of keeping either name, so
        /// an ambiguous GUID falls back to the bit-count name.
        /// </summary>
        private static void AddMediaType(string name, Guid value)
        {
            if (MediaSubTypes.ContainsKey(value))
            {
                MediaSubTypes[value] = null;
            }
            else
            {
                MediaSubTypes.Add(value, name);
            }
        }

        protected StreamConfigPropertyControl(IAMStreamConfig streamConfig, IPreviewControl previewControl, IPreviewHost windowHandle)
        {
            _previewControl = previewControl;
            _streamConfig = streamConfig;
            _windowHandle = windowHandle;

            AvailableValuesChanged?.Invoke(this, null);
        }

        public bool Available
        {
            get { return true; }
        }

        /// <summary>
        /// Order matters: the modes must exist before AdjustModeList can filter them, and
        /// PopulateValueList builds _values from the adjusted list.
        /// </summary>
        public void Initialize()
        {
            this.PopulateModeList(_streamConfig);
            AdjustModeList();
            PopulateValueList();
        }

        protected virtual void AdjustModeList()
        {
            
        }

        protected abstract void PopulateValueList();

        public IEnumerable<string> AvailableValues => _values;

        public event EventHandler<EventArgs> AvailableValuesChanged;

        public bool HasProperties
        {
            get { return false; }
        }

        public void ShowProperties(IWin32Window parentWindow)
        {
            
        }

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public abstract PropertyName Name { get; }

        public virtual void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        /// <summary>
        /// Reloads the capabilities from the device and rebuilds both lists.
        /// </summary>
        public virtual void Refresh()
        {
            this.Initialize();
        }

        public void ApplyValue()
        {
            
        }

        private void PopulateModeList(IAMStreamConfig streamConfig)
        {
            _modes = GetAvailableModes(streamConfig);
        }

        /// <summary>
        /// Returns an empty list when there is no stream config or the capability count cannot be
        /// read. One CoTaskMem buffer of the reported caps size is reused for every GetStreamCaps
        /// call and freed at the end. Entries that fail or are not VideoInfo are skipped, so
        /// positions in the list need not equal capability indexes.
        /// </summary>
        private List<ModeInfo> GetAvailableModes(IAMStreamConfig streamConfig)
        {
            List<ModeInfo> modes = new List<ModeInfo>();
            if (streamConfig == null)
                return modes;

            int iC, iS;
            if (FAILED(streamConfig.GetNumberOfCapabilities(out iC, out iS)))
            {
                return modes;
            }
            // Kept so that GetMediaType can later allocate a caps buffer of the same size.
            _BufSize = iS;

            IntPtr pSC = Marshal.AllocCoTaskMem(iS);

            for (int i = 0; i < iC; ++i)
            {
                AMMediaType mediaType;
                if (streamConfig.GetStreamCaps(i, out mediaType, pSC) == 0 && mediaType != null)
                {
                    if (mediaType.formatType == FormatType.VideoInfo)
                    {
                        var mi = BuildModeInfoFromMediaType(mediaType, i);
                        modes.Add(mi);
                    }
                    // Each returned media type is freed whether or not it became a mode.
                    DsUtils.FreeAMMediaType(mediaType);
                }
            }

            Marshal.FreeCoTaskMem(pSC);

            return modes;
        }

        /// <summary>
        /// Throws InvalidOperationException when either header cannot be read. The description is
        /// width by height, for example 640x480.
        /// </summary>
        public static ModeInfo BuildModeInfoFromMediaType(AMMediaType mediaType, int i)
        {
            var vi = MakeVideoInfoHeader(mediaType);
            if (vi == null) throw new InvalidOperationException("Invalid or null video header in AMMediaType");
            var header = HEADER(mediaType.formatPtr);
            if (header == null) throw new InvalidOperationException("Invalid or null bitmap header in AMMediaType");
            int width = header.Width;
            int height = header.Height;
            string description = width + "x" + height;
            // AvgTimePerFrame is in 100-nanosecond units, so 333333 gives 1e7 / 333333 = 30.00003,
            // which rounds to one decimal as 30.
            float frameRate = (float)Math.Round(1e7f / vi.AvgTimePerFrame, 1);
            string compression = FourCCToString(mediaType.subType, vi.BmiHeader.Compression, header.BitCount);
            int binx = 1, biny = 1;
            // Pixels-per-metre values from 1 to 7 on both axes are taken as binning factors, so 2
            // and 2 give 2x2; any other value, including 0, leaves 1x1.
            if (header.XPelsPerMeter > 0 && header.XPelsPerMeter < 8 && header.YPelsPerMeter > 0 && header.YPelsPerMeter < 8)
            {
                binx = header.XPelsPerMeter;
                biny = header.YPelsPerMeter;
            }
            var mode = new ModeInfo(i, compression, frameRate, width, height, binx, biny)
            { Description = description };
            return mode;
        }

        /// <summary>
        /// A zero compression code takes the subtype name; otherwise the code is read as four
        /// characters.
        /// </summary>
        private static string FourCCToString(Guid mediaSubType, int p, int bitcount)
        {
            if (p == 0)
            {
                if (MediaSubTypes.TryGetValue(mediaSubType, out var name) && !string.IsNullOrEmpty(name))
                {
                    return name == "RGB8" ? "MONO8" : name;
                }

                // Without a usable name, the bit count decides: 8 gives MONO8, 32 gives RGB32 and
                // anything else gives RGB24.
                return bitcount == 8 ? "MONO8" : bitcount == 32 ? "RGB32" : "RGB24";
            }
            // Characters are taken from the lowest byte first, so a code of 0x44434241 yields
            // "ABCD".
            int d = p >> 24;
            int c = (p >> 16) & 0xff;
            int b = (p >> 8) & 0xff;
            int a = p & 0xff;
            var sb = new System.Text.StringBuilder();
            sb.Append((char)a);
            sb.Append((char)b);
            sb.Append((char)c);
            sb.Append((char)d);
            return sb.ToString();
        }

        /// <summary>
        /// The current format is built with index -1 and then swapped for the listed mode that
        /// compares equal with ==, so callers get its capability index. If none matches, the -1
        /// mode is returned; a failing GetFormat throws.
        /// </summary>
        protected ModeInfo GetCurrentMode()
        {
            AMMediaType mediaType;
            if (_streamConfig.GetFormat(out mediaType) == 0)
            {
                var mi = BuildModeInfoFromMediaType(mediaType, -1);
                DsUtils.FreeAMMediaType(mediaType);

                // Fixup to get proper mode set index
                foreach (var m in this._modes)
                {
                    if (m == mi) return m;
                }
                return mi;
            }

            throw new InvalidOperationException("Could not get current mode from IAmStreamConfig");
        }

        /// <summary>
        /// Fetches the capability at the given index again, using a caps buffer of the size read by
        /// GetAvailableModes. The caller owns the returned media type and must free it.
        /// </summary>
        protected AMMediaType GetMediaType(int index)
        {
            AMMediaType mediaType;
            IntPtr pSC = Marshal.AllocCoTaskMem(_BufSize);
            Logger.LogIfFailed(_streamConfig.GetStreamCaps(index, out mediaType, pSC));
            Marshal.FreeCoTaskMem(pSC);
            return mediaType;
        }

        /// <summary>
        /// Get the mode info that best matches the supplied 
        /// details
        /// </summary>
        protected ModeInfo FindBestMode(string resolution, string compression, bool preferCompression)
        {
            // First try for exact match
            foreach (ModeInfo mi in _modes)
            {
                if (mi.Description == resolution && mi.Compression == compression)
                    return mi;
            }

            // Now for preferred property
            if (preferCompression)
            {
                // Without an exact match, the first mode that shares only the preferred property
                // wins, and the current mode is the last resort.
                foreach (var mi in this._modes.Where(mi => mi.Compression == compression))
                {
                    return mi;
                }
            }
            else
            {
                foreach (var mi in this._modes.Where(mi => mi.Description == resolution))
                {
                    return mi;
                }
            }

            return GetCurrentMode();
        }

        /// <summary>
        /// A null mode does nothing. Preview is stopped around SetFormat if it was running, and
        /// Changed reports the value read before and after the change.
        /// </summary>
        protected void UpdateMediaType(ModeInfo newMode, float frameRate)
        {
            if (newMode != null)
            {
                // Read before SetFormat so that the event carries the previous value.
                string oldValue = this.Value;

                bool isPreviewing = _previewControl.Previewing;
                if (isPreviewing)
                    _previewControl.StopPreview("changing " + Name.DisplayName);

                //8/8/12 changed to use GetMediaType() to fetch proper version with
                //pbFormat array allocated
                AMMediaType mediaType = GetMediaType(newMode.Index);
                if (mediaType == null)
                {
                    Logger.Warn("Didn't get a media type back, can't change resolution etc.");
                    return;
                }

                VideoInfoHeader vih = MakeVideoInfoHeader(mediaType);
                // The frame rate becomes a period in 100-nanosecond units: 15 fps gives 1e7 / 15 =
                // 666666.
                vih.AvgTimePerFrame = (long)(1e7f / frameRate);
                // The edited header object is passed with the media type to the two-argument
                // overload before SetFormat is called.
                UpdateMediaType(mediaType, vih);
                VideoInfoHeader debugVIH = MakeVideoInfoHeader(mediaType);
                Logger.Info(string.Format("Setting new format on StreamConfig : UnkPtr={0:X}, FormatPtr={1:X}+{2}",
                    mediaType.unkPtr.ToInt64(), mediaType.formatPtr.ToInt64(), mediaType.formatSize));
                // A nonzero result shows a message box owned by the preview host's window. The
                // media type is still freed, preview restarted and Changed raised.
                if (_streamConfig.SetFormat(mediaType) != 0)
                {
                    MessageBox.Show(_windowHandle.Window, Resources.StreamConfigPropertyControl_UpdateMediaType_Cannot_change_resolution_frame_rate);
                }
                DsUtils.FreeAMMediaType(mediaType);

                if (isPreviewing)
                    _previewControl.StartPreview();

                Changed?.Invoke(this, new CameraPropertyChangedEventArgs(oldValue, this.Value));
            }
        }

        public bool StopPreviewWhenChanging => true;
        public string ToolTip { get; set; }

        public virtual bool ManualAvailable => true;

        public virtual bool AutoAvailable => false;

        public virtual bool Automatic
        {
            get => false;
            set => throw new NotImplementedException();
        }

        public event EventHandler<EventArgs> AutoChanged;

        #region Overrides of ControlPropertyDetails

        public string PropertiesButtonText { get; set; }

        #endregion

        public bool Enabled => true;

        public bool CanAddNewValues => false;

        public void SetEnabled(bool value)
        {
            throw new NotImplementedException();
        }

        protected virtual void OnAutoChanged()
        {
            AutoChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool DeviceIndependent => false;

        public virtual int LoadOrder => 0;

        public string ValueAsString => Value;

        public abstract string Value { get; set; }

        public abstract CommonPropertyIDs Id { get; }

        public bool IsFromCamera { get; set; }

        public virtual string BlocksProfileSaving() => null;
    }
}
