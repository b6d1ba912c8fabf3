/*
 * Exposes the frame filter's FrameDivisor as an int property with a range of 1 to 512 and no
 * automatic mode. Reads and writes go directly to the filter object given to the constructor. The
 * tooltip describes how many captured frames reach the output file.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.NewDirectShow;

namespace RenreVia.Cameras.NewDirectShow
{
    internal class FrameFilterPropertyControl : BaseIntPropertyControl
    {
        private readonly FrameFilter.IFrameFlt _frameFilter;

        public FrameFilterPropertyControl(FrameFilter.IFrameFlt _frameFilter)
        {
            this._frameFilter = _frameFilter;
			this.Minimum = 1;
			this.Maximum = 512;
            // Assigning through Value first reads the filter's current divisor. It writes 1 and
            // raises Changed only if the divisor differs. It does not skip the write for automatic
            // mode, because _auto is still false.
            Value = 1;
            ManualAvailable = true;
            AutoAvailable = false;
        }

        public override CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.FrameFilter; }
        }

        public override PropertyName Name
        {
            get { return ControlNames.FrameDivisor; }
        }

        public override void Refresh()
        { }

        protected override void RetrieveValue()
        {
            try
            {
                _value = _frameFilter.FrameDivisor;
            }
            catch (Exception ex)
            {
                // On failure the previous cached _value is kept and the error is only logged.
                Logger.Warn("Could not retrieve frame divisor value due to " + ex.Message);
            }
        }

        protected override void SetValue()
        {
            _frameFilter.FrameDivisor = _value;
        }

        public override string ToolTip
        {
            get
            {
                // For example, with a Value of 4 this gives "Only 1 frame in 4 will be written to
                // the output file when capturing." Reading Value here may also refresh it from the
                // filter.
                if (Value != 1)
                    return string.Format(
                        "Only 1 frame in {0} will be written to the output file when capturing.",
                        Value);
                return "All frames will be written to the output file when capturing.";
            }
        }
    }
}
