using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Implements the UI control for selecting the OutputFormat
    /// </summary>
    public sealed class OutputFormatChooser : IDiscreteValuePropertyControl, IAutoCapable
    {
        /// <summary>
        /// Lower-case extension without a dot, compared case-insensitively against each writer's
        /// extension once its dots are trimmed; in SetAppropriateFormat it is compared exactly
        /// after lower-casing, so a mixed-case value only matches there if it is already lower
        /// case.
        /// </summary>
        private readonly string _cameraPreferredType;

        /// <summary>
        /// Keyed by writer description, which is the text the user sees; Add throws if two suitable
        /// writers share a description.
        /// </summary>
        private readonly Dictionary<string, Type> _availableFormats = new Dictionary<string, Type>();

        /// <summary>
        /// Set only at the end of Initialize with arguments; Value, AvailableValues and Available
        /// throw until then, and SetAppropriateFormat only records its argument.
        /// </summary>
        private bool _initialized;// Have we got the valid camera features yet?
        private string _selectedFormat;
        private int _bitDepth;

        private bool _autoForLongExposure;
        private bool _automatic;
        private string _cameraPreferredFormat;
        private string _userPreferredVideoFormat;
        private string _firstLosslessFormat;

        public bool NeedsAttention => false;

        public OutputFormatChooser(string cameraPreferredType)
        {
            _cameraPreferredType = cameraPreferredType;
            AutoAvailable = false;
            Automatic = false;
        }

        /// <summary>
        /// Lower-cased so it can be matched against trimmed, lower-cased writer extensions.
        /// </summary>
        private static string GetUserPreferredType(bool wantsVideo) => (wantsVideo ? RenreVia.Properties.Settings.Default.PreferredVideoFileFormat : RenreVia.Properties.Settings.Default.PreferredStillFileFormat).ToLower();

        #region IDiscreteValuePropertyControl Members

        public IEnumerable<string> AvailableValues
        {
            get
            {
                if (!_initialized) throw new InvalidOperationException("Using OutputFormatChooser before it is initialized");

                return _availableFormats.Keys.ToList();
            }
        }

        public event EventHandler<EventArgs> AvailableValuesChanged;

        public string Value
        {
            get
            {
                if (!_initialized) throw new InvalidOperationException("Using OutputFormatChooser before it is initialized");

                return _selectedFormat;
            }
            set
            {
                if (!_initialized) throw new InvalidOperationException("Using OutputFormatChooser before it is initialized");

                // Changed is raised only for a real change, with the old and new values, so
                // setting the current value again fires nothing.
                if (_selectedFormat != value)
                {
                    var evt = new CameraPropertyChangedEventArgs(_selectedFormat, value);
                    _selectedFormat = value;
                    Changed?.Invoke(this, evt);
                }
            }
        }

        public bool HasProperties => false;

        public void ShowProperties(IWin32Window parentWindow) => throw new NotSupportedException();

        public bool CanAddNewValues => false;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        /// <summary>
        /// This property defines the name of this control and is the identifier which RenreVia users
        /// and developers will use to access this property
        /// </summary>
        public PropertyName Name => ControlNames.OutputFormat;

        /// <inheritdoc />
        public CommonPropertyIDs Id => CommonPropertyIDs.OutputFormat;

        /// <summary>
        /// Perform any initialisation required. 
        /// </summary>
        public void Initialize()
        {
            // Don't do anything - we do all our init when we get the colour space ID via the call to Initialize with args.
        }
        /// <summary>
        /// Write the value of this control to the provided

        /// <see cref="TextWriter" />
        /// </summary>
        /// <param name="tw"></param>
        public void WriteValue(TextWriter tw) => PropertyUtils.WriteValue(this, tw);

        /// <summary>
        /// Read the value of this control from the provided parameters.
        /// These parameters are designed to be the same as the values stored by the Camera implementation in GetCameraSettings
        /// </summary>
        /// <param name="value"></param>
        public void ReadValue(String value) => PropertyUtils.ReadValue(this, value);

        public void Refresh()
        {
        }
        public void ApplyValue()
        {
        }

        public bool StopPreviewWhenChanging => false;

        public string ToolTip { get; set; }

        #endregion

        public bool Available
        {
            get
            {
                if (!_initialized) throw new InvalidOperationException("Using OutputFormatChooser before it is initialized");

                // A single format offers no choice, so the control counts as available only with
                // two or more.
                return _availableFormats.Count > 1;
            }
        }

        public void Initialize(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            _bitDepth = significantBitDepth;
            // Cleared on every call because the suitable formats depend on the colour space and
            // bit depth passed in.
            _availableFormats.Clear();

            // In automatic mode the previous choice is dropped so it gets picked again for the new
            // frame layout; in manual mode the user's choice is kept if it is still available.
            if (Automatic)
            {
                _selectedFormat = null;
            }
            _userPreferredVideoFormat = null;
            _cameraPreferredFormat = null;
            _firstLosslessFormat = null;

            var writers = GetAvailableOutputFormats();
            foreach (var cfw in writers)
            {
                CheckAndAddIfSuitable(cfw, colourSpaceId, bytesPerPixelElement, significantBitDepth, colourPlanes);
            }

            // Priority: the user's preferred video format, then the camera's preferred type, then
            // the first lossless writer noted while scanning, then any available key at all.
            if (_selectedFormat == null)
            {
                _selectedFormat = _userPreferredVideoFormat ?? _cameraPreferredFormat ?? _firstLosslessFormat;
            }

            // A kept or preferred format that this frame layout cannot write is discarded.
            if (_selectedFormat != null && !_availableFormats.ContainsKey(_selectedFormat)) 
            {
                _selectedFormat = null;
            }

            if (string.IsNullOrEmpty(_selectedFormat))
            {
                // Stays null when no writer supports the format at all.
                _selectedFormat = _availableFormats.Keys.FirstOrDefault();
            }

            if (Automatic)
            {
                SetAppropriateFormat(_autoForLongExposure);
            }

            // Set after SetAppropriateFormat, which therefore returns early here; the automatic
            // choice is only made once the flag is set.
            _initialized = true;

            AvailableValuesChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Order matters: it is the order of AvailableValues and decides which writer wins the
        /// first-match fallbacks.
        /// </summary>
        public static IFileWriterInfo[] GetAvailableOutputFormats() => new IFileWriterInfo[] { new SerFileWriterInfo(), new AviFileWriterInfo(), new PngFileWriterInfo(), new FitsFileWriterInfo(), new JpgFileWriterInfo(), new TiffFileWriterInfo(), new WmvFileWriterInfo(), new AdvFileWriterInfo() };

        private void CheckAndAddIfSuitable(IFileWriterInfo cfw, ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            // Video writers are offered only in live view.
            if (!_inLiveView && cfw.IsVideo) // No video support during internal capture mode
                return;

            var level = cfw.CanSupportFormat(colourSpaceId, bytesPerPixelElement, significantBitDepth, colourPlanes);
            switch (level)
            {
                case ColourSpaceSupportLevel.NotSupported:
                    return;
                // Lossy writers are listed but never become the default choice on their own.
                case ColourSpaceSupportLevel.Lossy:
                    _availableFormats.Add(cfw.Description, cfw.GetWriterType());
                    break;
                case ColourSpaceSupportLevel.Inefficient:
                case ColourSpaceSupportLevel.Optimal:
                    // The first Inefficient or Optimal writer in list order becomes the fallback
                    // default.
                    if (_firstLosslessFormat == null)
                        _firstLosslessFormat = cfw.Description;
                    _availableFormats.Add(cfw.Description, cfw.GetWriterType());
                    break;
            }

            // Note these need to be separate if blocks because one file format may handle both!
            if (_availableFormats.ContainsKey(cfw.Description) && string.Compare(cfw.Extension.Trim('.'), _cameraPreferredType, true) == 0)
            {
                _cameraPreferredFormat = cfw.Description;
            }
            if (_availableFormats.ContainsKey(cfw.Description) && string.Compare(cfw.Extension.Trim('.'), GetUserPreferredType(true), true) == 0)
            {
                _userPreferredVideoFormat = cfw.Description;
            }
        }

        /// <summary>
        /// Get an appropriate <see cref="ICaptureFileWriter"/> based on the provided <see cref="FrameInfo"/>
        /// </summary>
        /// <param name="frameInfo">Frame parameters</param>
        /// <param name="requestedFormat">Format to request. Will attempt to give an appropriate format if the requested format isn't valid.</param>
        /// <returns>An appropriate file writing implementation</returns>
        public static ICaptureFileWriter GetWriter(FrameInfo frameInfo, string requestedFormat = null)
        {
            // A throwaway chooser with no camera preference, used only to pick and create a
            // writer.
            var ofc = new OutputFormatChooser("")
            {
                Automatic = true
            };
            ofc.Initialize(frameInfo.ColourSpaceId, frameInfo.BytesPerPixelElement, frameInfo.EffectiveBitDepth, frameInfo.ColorPlanes);
            // Needed because Initialize ran SetAppropriateFormat before _initialized was set, so
            // it did nothing there.
            ofc.SetAppropriateFormat(true); // Initialize may have selected a video format, but we want a still format, assuming one is available

            if (!string.IsNullOrEmpty(requestedFormat))
            {
                // Case-insensitive substring match on the description, so "png" matches a
                // description containing "PNG".
                var wanted = ofc.AvailableValues.FirstOrDefault(x => x.ToUpperInvariant().Contains(requestedFormat.ToUpperInvariant()));
                if (wanted != null)
                {
                    ofc.Value = wanted;
                }
            }
            var f = ofc.GetWriter();

            // If we requested a specific format and ended up with a video format, then recurse with no specific format.
            if (!string.IsNullOrEmpty(requestedFormat) && f.IsVideo)
            {
                f.Dispose();
                return GetWriter(frameInfo);
            }
            return f;
        }

        public ICaptureFileWriter GetWriter()
        {
            return GetWriter(_selectedFormat);
        }
        /// <summary>
        /// Get a <see cref="ICaptureFileWriter" /> appropriate for the provided output format
        /// </summary>
        /// <param name="selectedFormat"></param>
        /// <returns></returns>
        private ICaptureFileWriter GetWriter(string selectedFormat)
        {
            try
            {
                // Looks up the key ignoring case; if nothing matches, the raw name is tried and
                // the indexer throws, which is logged and rethrown.
                var formatName = _availableFormats.Keys.FirstOrDefault(x => x.ToUpperInvariant() == selectedFormat.ToUpperInvariant());
                return Activator.CreateInstance(_availableFormats[formatName ?? selectedFormat]) as ICaptureFileWriter;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Getting FileWriter");
                Logger.Error("Looking for writer for " + selectedFormat);
                Logger.Error("Available writers were " + string.Join(", ", _availableFormats.Keys));
                throw;
            }
        }

        /// <summary>
        /// Choose an appropriate output format when automatically selecting them
        /// </summary>
        /// <param name="longExposure"></param>
        public void SetAppropriateFormat(bool longExposure)
        {
            _autoForLongExposure = longExposure;
            if (!_initialized)
                return;

            bool wantVideo = !longExposure;

            var available = AvailableValues.ToList();
            // A writer is created for every available format just to read IsVideo and Extension;
            // they are all disposed at the end.
            var writers = available.Select(GetWriter).ToList();

            // Nothing changes if no writer of the wanted kind, video or still, exists.
            if (writers.Where(x => wantVideo == x.IsVideo).ToList().Any())
            {
                string userPreferredType = GetUserPreferredType(wantVideo);

                // First use the user's advanced preference
                int preferred = writers.FindIndex(x => x.IsVideo == wantVideo && x.Extension.ToLower().Trim('.') == userPreferredType);

                // For long exposure recordings, the format needs to be bit depth dependent:
                // For stills, fall back to FITS for anything where we can have >8 bit, otherwise PNG
                if (preferred == -1)
                    preferred = writers.FindIndex(x => x is FitsFileWriter && x.IsVideo == wantVideo && _bitDepth > 8);
                if (preferred == -1)
                    preferred = writers.FindIndex(x => x is PngFileWriter && x.IsVideo == wantVideo && _bitDepth <= 8);

                // If we didn't have a format suitable for this bit depth, then reasonably fall back to the default settings
                if (preferred == -1)
                    preferred = writers.FindIndex(x => x is SerFileWriter && x.IsVideo == wantVideo);
                if (preferred == -1)
                    preferred = writers.FindIndex(x => x.IsVideo == wantVideo && x.Extension.ToLower().Trim('.') == _cameraPreferredType);

                // If still nothing available then just take the first option...
                if (preferred == -1)
                    preferred = 0;

                // writers was built from available in the same order, so their indexes match.
                var toSelect = available[preferred];
                // Only automatic mode overrides the value; in manual mode it is just computed.
                if (Automatic && toSelect != Value)
                {
                    Logger.Info($"Changing output format to {toSelect} for {(longExposure ? "long exposure" : "short exposure")} based on user preference of {userPreferredType}");
                    Value = toSelect;
                }
            }
            writers.ForEach(x => x.Dispose());
        }

        public void AddAutoOption()
        {
            AutoAvailable = true;
        }

        public bool ManualAvailable => true;
        public bool AutoAvailable { get; set; }

        public bool Automatic
        {
            get
            {
                return _automatic;
            }
            set
            {
                if (_automatic == value)
                {
                    return;
                }

                // Set first, because SetAppropriateFormat only assigns Value when Automatic is
                // already true.
                _automatic = value;

                if (value)
                {
                    SetAppropriateFormat(_autoForLongExposure);
                }

                AutoChanged?.Invoke(this, null);
            }
        }

        public event EventHandler<EventArgs> AutoChanged;
        public string PropertiesButtonText { get; set; }
        public bool Enabled => true;
        public void SetEnabled(bool value) => throw new NotSupportedException();

        public bool DeviceIndependent => false;

        public int LoadOrder => 0;

        public string ValueAsString => Value;

        public bool IsFromCamera { get; set; }
        /// <summary>
        /// Defaults to true, so video formats are offered until told otherwise.
        /// </summary>
        private bool _inLiveView = true;
        public void UpdateForLiveView(bool value)
        {
            _inLiveView = value;
        }
        public string BlocksProfileSaving() => null;
    }
}
