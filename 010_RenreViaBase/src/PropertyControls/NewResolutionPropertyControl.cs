/*
 * Drives a selectable resolution through an IResolutionPanTiltControl. The list of standard
 * choices is built from the implementation's maximum size. A chosen "WxH" string is parsed and
 * written as the new size, after any pan/tilt offset has been zeroed. ProxySizeVerifier clamps
 * requested sizes to the given bounds and then lets the implementation adjust them.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Translation;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace RenreVia.Base.PropertyControls
{
    public class NewResolutionPropertyControl : CustomResolutionControlBase
    {
        protected IResolutionPanTiltControl _impl;
        public NewResolutionPropertyControl(IResolutionPanTiltControl impl, Interfaces.IPreviewControl previewControl) : base(previewControl)
        {
            // _impl must be set before InitializeStandardResolutions, which receives its
            // MaximumSize.
            _impl = impl;
            InitializeStandardResolutions(_impl.MaximumSize);
            FinishInitialization();
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            return new ProxySizeVerifier(_impl);
        }

        /// <summary>
        /// When pan/tilt exists, the offset is reset to (0,0) before AfterValueChange writes the
        /// new size.
        /// </summary>
        protected override void BeforeValueChange(object newValue)
        {
            base.BeforeValueChange(newValue);
            if (_impl.HasPanTilt)
            {
                _impl.Offset = new Point(0, 0);
            }
        }

        /// <summary>
        /// Value holds text such as "1920x1080", which splits into Size(1920, 1080). A string
        /// without exactly one 'x' throws InvalidOperationException, and a non-numeric part makes
        /// int.Parse throw. The size is written to _impl before the base step runs.
        /// </summary>
        protected override void AfterValueChange()
        {
            string[] vals = Value.Split('x');
            if (vals.Length != 2)
            {
                throw new InvalidOperationException("Invalid resolution string");
            }
            var szNew = new Size(int.Parse(vals[0]), int.Parse(vals[1]));
            _impl.Size = szNew;
            base.AfterValueChange();
        }

        public override void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public override void ReadValue(string s)
        {
            PropertyUtils.ReadValue(this, s);
        }

        public override Size GetSize()
        {
            return _impl.Size;
        }
        public override Size GetSensorSize()
        {
            return _impl.MaximumSize;
        }

        public override Size GetMaxBinnedSize()
        {
            return GetSensorSize();
        }
        /// <summary>
        /// Resolution changes report that the preview must stop, unlike the value controls in this
        /// folder.
        /// </summary>
        public override bool StopPreviewWhenChanging
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The maximum is captured before the refresh so a change can be detected. Only then are
        /// the choices rebuilt. If the current value is no longer offered, the first choice is
        /// taken, and First throws when the rebuilt list is empty.
        /// </summary>
        public override void Refresh()
        {
            var szMaxSize = _impl.MaximumSize;
            _impl.Refresh();
            if(szMaxSize != _impl.MaximumSize)
            {
                ReCalculateChoices(_impl.MaximumSize);
                if(!AvailableValues.Contains(Value))
                {
                    Value = AvailableValues.First();
                }
            }
        }

        public override int LoadOrder
        {
            get
            {
                return _impl.LoadOrder;
            }
        }
    }

    public class ProxySizeVerifier : ISizeVerification
    {
        private readonly IResolutionPanTiltControl _impl;

        public ProxySizeVerifier(IResolutionPanTiltControl impl)
        {
            this._impl = impl;
        }

        /// <summary>
        /// Each dimension is clamped into [min, max], with min winning if the bounds cross, and
        /// then passed by ref to ValidateSize for device-specific adjustment. Example: 5000x3000
        /// with a max of 4000x3000 becomes 4000x3000 and is reported as "Nearest valid size". An
        /// unchanged result carries an empty message.
        /// </summary>
        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            long w = szDesired.Width;
            long h = szDesired.Height;
            w = Math.Min(w, max.Width);
            w = Math.Max(w, min.Width);
            h = Math.Min(h, max.Height);
            h = Math.Max(h, min.Height);
            _impl.ValidateSize(ref w, ref h);

            var result = new Size((int)w, (int)h);
            return new Tuple<string, Size>(result == szDesired ? "" : "Nearest valid size", result);
        }
    }
}
