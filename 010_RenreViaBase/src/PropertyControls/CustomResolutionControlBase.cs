using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Translation;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Base class for a resolution control
    /// </summary>
    public abstract class CustomResolutionControlBase : BasePropertyControl<string, IIntFeature>, IResolution
    {
        public abstract Size GetSize();
        public abstract Size GetSensorSize();
        public abstract Size GetMaxBinnedSize();

        /// <summary>
        /// Selectable resolution values
        /// </summary>
        public IEnumerable<string> AvailableValues => _choices;

        /// <summary>
        /// Kept sorted by width, then pixel count, both descending, with _custom last when there is
        /// more than one size.
        /// </summary>
        protected List<string> _choices = new List<string>();
        /// <summary>
        /// Width, and height of the control, weird place to put them, but it's to avoid too many classes in the inheritence heriarchy
        /// </summary>

        protected int _width, _height;
        /// <summary>
        /// Upper bounds for every choice, taken from the size last given to
        /// InitializeStandardResolutions.
        /// </summary>
        protected int _maxWidth;
        protected int _maxHeight;

        /// <summary>
        /// The base gets a MockIntFeature because this control has no single feature. Derived
        /// constructors must call InitializeStandardResolutions and then FinishInitialization.
        /// </summary>
        protected CustomResolutionControlBase(IPreviewControl previewControl)
          : base(ControlNames.CaptureArea, new MockIntFeature(), previewControl)
        {
            //set template
            this.Id = CommonPropertyIDs.Resolution;
        }

        /// <summary>
        /// Requires at least one choice, or _choices[0] throws. Custom sizes are added before
        /// sorting so they fall into place by size.
        /// </summary>
        protected void FinishInitialization()
        {
            //create custom resolutions
            AddCustomResolutions();

            SortResolutionsAndAddCustom();

            //set the first resolution as the actual resolution
            SetWidthAndHeight(_choices[0]);
        }

        protected void InitializeStandardResolutions(Size maxSize)
        {
            _maxWidth = maxSize.Width;
            _maxHeight = maxSize.Height;

            AddStandardResolutions(maxSize.Width, maxSize.Height);
        }

        protected void ReCalculateChoices(Size size)
        {
            // Rebuilds the list for a new maximum size. _width and _height are left as they are,
            // even if no longer listed.
            _choices.Clear();

            InitializeStandardResolutions(size);
            AddCustomResolutions();
            SortResolutionsAndAddCustom();

            SendAvailableValuesChanged();
        }

        protected void SortResolutionsAndAddCustom()
        {
            //sort descending by size
            _choices = _choices.OrderByDescending(Width).ThenByDescending(Pixels)
                .ToList();

            //the Custom option..
            if (_choices.Count > 1)
            {
                _choices.Add(_custom);
            }
        }

        /// <summary>
        /// Add a standard set of resolutions based on the current width and height
        /// </summary>
        protected void AddStandardResolutions(int width, int height)
        {
            //native res first here
            AddChoiceNoAspectCheck(width, height);
            //if any value is odd, add a size rounded down to even values
            if (width % 2 != 0 || height % 2 != 0)
                AddChoiceNoAspectCheck(width / 2 * 2, height / 2 * 2);

            //square resolutions
            if (width != height)
            {
                // Square crops for non-square sizes. For example, 4000x3000 gives 3000x3000,
                // 2250x2250 and 1500x1500.
                AddChoice(Math.Min(width, height), Math.Min(width, height));
                AddChoice(Math.Min(width, height) * 0.75, Math.Min(width, height) * 0.75);
                AddChoice(Math.Min(width, height) * 0.5, Math.Min(width, height) * 0.5);
            }

            //normal divisions
            AddChoice(width * 0.75, height);
            AddChoice(width, height * 0.75);
            AddChoice(width * 0.75, height * 0.75);
            AddChoice(width * 0.50, height);
            AddChoice(width, height * 0.50);
            AddChoice(width * 0.50, height * 0.50);
            AddChoice(width * 0.25, height * 0.25);

            //add some 'standard' resolutions
            AddChoice(1920, 1200);
            AddChoice(1920, 1080);
            AddChoice(1600, 1200);
            AddChoice(1280, 1024);
            AddChoice(1024, 768);
            AddChoice(800, 600);
            AddChoice(640, 480);
            AddChoice(320, 240);
        }

        /// <summary>
        /// Unparseable strings count as 0 pixels, so they sort last.
        /// </summary>
        protected static int Pixels(string s)
        {
            var sz = FeatureBase.ParseResolution(s);
            return sz != null ? sz.Value.Width * sz.Value.Height : 0;
        }

        protected static int Width(string s) => FeatureBase.ParseResolution(s)?.Width ?? 0;

        #region IResolution implementation

        /// <summary>
        /// Refreshes the list of resolutions
        /// </summary>
        public event EventHandler<EventArgs> AvailableValuesChanged;

        /// <summary>
        /// We don't have any information for the user
        /// </summary>
        public virtual bool HasProperties => false;

        /// <summary>
        /// Shows a non-modal form describing this control.
        /// </summary>
        /// <param name="parentWindow">Window that the form should be parented to</param>
        public virtual void ShowProperties(IWin32Window parentWindow)
        {
            // Pairs with HasProperties being false. Derived classes that override one must
            // override both.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Text to display on the 'call properties' button
        /// </summary>
        public virtual string PropertiesButtonText => "";

        #endregion IResolution implementation

        #region serialisation

        public override void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public override void ReadValue(string s)
        {
            PropertyUtils.ReadValue(this, s);
        }

        #endregion serialisation

        protected void SendAvailableValuesChanged()
        {
            // Raised with null arguments, not EventArgs.Empty.
            AvailableValuesChanged?.Invoke(this, null);
        }

        protected void ChooseNewCustomValue()
        {
            var selected = SelectCustomValue();

            // Cancelling, or picking a size already listed, changes nothing, including the current
            // selection.
            if (string.IsNullOrEmpty(selected) || _choices.Contains(selected))
                return;

            //add this to the list of resolutions, just above the 'Custom' option
            _choices.Insert(_choices.IndexOf(_custom), selected);
            SendAvailableValuesChanged();

            Refresh();

            //set the current resolution to it
            SetResolution(selected);

            //store as a custom resolution
            StoreCustomResolution(selected);
        }

        protected void SetResolution(string value)
        {
            // Order matters: BeforeValueChange still sees the old size, then the fields update,
            // then AfterValueChange writes the new size out.
            BeforeValueChange(value);
            SetWidthAndHeight(value);
            AfterValueChange();
        }

        protected void SetWidthAndHeight(string value)
        {
            //set new resolution
            string[] d = value.Split('x');
            if (d.Length != 2)
                throw new InvalidOperationException("Invalid resolution string");
            int w = int.Parse(d[0]);
            int h = int.Parse(d[1]);
            _width = w;
            _height = h;

            SizeChanged();
        }

        protected virtual void SizeChanged()
        {
        }

        private static void StoreCustomResolution(string selected)
        {
            // The setting is a ';'-separated list. Trim drops the leading ';' when it was empty,
            // so "" plus "800x600" stores "800x600".
            var resolutions = $"{Properties.Settings.Default.CustomResolutions};{selected}";
            Properties.Settings.Default.CustomResolutions = resolutions.Trim(';');
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Displays the custom resolution selection form
        /// </summary>
        /// <returns></returns>
        private string SelectCustomValue()
        {
            UIBase.AssertDispatcherNotDisabled();
            
            //dispatcher is not enabled for the duration of this call, we can use a ShowDialog
            CustomResolutionForm v = new CustomResolutionForm(new Size(_maxWidth, _maxHeight), new Size(4, 2), CreateSizeVerifier());
            UIBase.AssertDispatcherNotDisabled();
            var res = v.ShowDialog();

            if (res != DialogResult.OK)
            {
                return null;
            }

            // Uses the form's ActualSize, formatted as "WxH" like every other entry.
            return $"{v.ActualSize.Width}x{v.ActualSize.Height}";
        }

        /// <summary>
        /// All the custom resolutions that we can currently support
        /// </summary>
        public IEnumerable<Size> GetCustomResolutions()
        {
            // Entries that fail to parse or exceed the current maximum are skipped but stay in the
            // setting. They return once a larger maximum applies.
            var list = Properties.Settings.Default.CustomResolutions;
            if (string.IsNullOrEmpty(list))
                yield break;
            foreach (var res in list.Split(';'))
            {
                //parse the size
                Size? sz = FeatureBase.ParseResolution(res);
                if(sz.HasValue && sz.Value.Width <= _maxWidth && sz.Value.Height <= _maxHeight)
                    yield return sz.Value;
            }
        }

        /// <summary>
        /// Add the custom resolutions to the list
        /// </summary>
        protected void AddCustomResolutions()
        {
            // Add all the stored custom resolutions that fit within the maximum size
            foreach (var sz in GetCustomResolutions())
            {
                if(!_choices.Contains(sz.ToString()))
                    AddChoiceNoAspectCheck(sz.Width, sz.Height);
            }
        }

        /// <summary>
        /// Add a resolution if its aspect ratio is no more extreme than 2:1
        /// </summary>
        protected void AddChoice(double w, double h)
        {
            //reject resolutions more than twice as wide as they are tall
            if (w > h * 2)
                return;
            //reject resolutions more than twice as tall as they are wide
            if (h > w * 2)
                return;

            //check max sizes
            RawAddChoice((int)Math.Round(w), (int)Math.Round(h));
        }

        /// <summary>
        /// Ignore aspect ratio rules, but check for max sizes
        /// </summary>
        protected void AddChoiceNoAspectCheck(int w, int h)
        {
            //check max sizes
            if (w <= _maxWidth && h <= _maxHeight)
            {
                RawAddChoice(w, h);
            }
        }

        /// <summary>
        /// Add a resolution, rounding it to a size the camera supports
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void RawAddChoice(int width, int height)
        {
            // Rejected if either dimension alone is over the maximum.
            if (width > _maxWidth || height > _maxHeight)
            {
                // Not valid
                return;
            }

            // The full maximum size is kept unchanged. Smaller sizes are snapped by the verifier,
            // with a 32x32 minimum, so the stored string can differ from the request. Two requests
            // that snap alike produce one entry.
            if (width < _maxWidth || height < _maxHeight)
            {
                // Check that we would be able to round this to something reasonable, ignore if not
                var sizes = CreateSizeVerifier().Verify(new Size(width, height), new Size(32, 32), new Size(_maxWidth, _maxHeight));
                // A null result means the size cannot be verified, so it is left out.
                if (sizes == null)
                    return; // We can't verify it so just ignore it
                width = sizes.Item2.Width;
                height = sizes.Item2.Height;
            }

            //return new string
            var new_s = width.ToString() + "x" + height.ToString();
            //check if we don't already have a string like this
            if (_choices.Contains(new_s))
                return;

            //add it to the list
            _choices.Add(new_s);
        }

        /// <summary>
        /// NullSizeVerifier by default. Derived classes supply one tied to their features.
        /// </summary>
        protected virtual ISizeVerification CreateSizeVerifier()
        {
            return new NullSizeVerifier();
        }

        public override bool StopPreviewWhenChanging => true;

        public override string Value
        {
            get
            {
                return _width.ToString() + "x" + _height.ToString();
            }
            set
            {
                // Setting the current value is a no-op and raises no events.
                if (value == Value)
                    return;
                // Value never becomes the Custom label. A cancelled dialog leaves the size
                // unchanged.
                if (value == _custom)
                {
                    //show the user a dialog
                    ChooseNewCustomValue();
                    return;
                }
                //set the new value!
                SetResolution(value);
            }
        }

        public virtual bool CanAddNewValues => false;

        /// <summary>
        /// Placeholder to fool the BasePropertyControl into thinking it has a Feature
        /// These controls do not actually have a unified feature that we can interact with
        /// </summary>
        protected class MockIntFeature : IIntFeature
        {
            public MockIntFeature()
            {
                // We report feature as always available, since we know from the underlying feature
                // that it is available (doesn't have any reliance on property controls being 
                // 'enabled' before considering if features are available)
                IsImplemented = true;
                IsAvailable = true;
                IsReadable = true;
                IsWritable = true;
            }

            /// <summary>
            /// Name and Id stay null, and Minimum, Maximum and Step stay 0.
            /// </summary>
            public PropertyName Name { get; private set; }
            public string Id { get; private set; }
            public bool IsImplemented { get; }
            public bool IsAvailable { get; }
            public bool IsReadable { get; }
            public bool IsWritable { get; }

            public void ApplyValue()
            {
            }

            public long Minimum { get; private set; }
            public long Maximum { get; private set; }
            public long Value { get; set; }
            public long Step { get; private set; }

            public virtual void Refresh()
            {
            }
        }
        /// <summary>
        /// One label shared by all instances. The Value setter recognises the Custom choice by this
        /// exact text.
        /// </summary>
        protected static string _custom = Resource.CustomResolutionControlBase__custom_Custom___;
    }
}
