/*
 * Provides shared control setup and empty lifecycle hooks for fake cameras. GetControlsImpl
 * creates the colour space, resolution, exposure, gain and gamma controls into protected fields,
 * files them with a SER output chooser into two categories, and only then calls AddMoreControls,
 * so a subclass can build on those fields. Subclasses supply the format list and its default
 * through GetColourSpaces and GetDefaultColourSpace, and they may replace the resolution control
 * through CreateResolutionPropertyControl. The live, still and grab-thread hooks do nothing here.
 */
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// This is an abstract base proxy for the fake cameras for testing.
    /// </summary>
    /// <remarks>
    /// It contains the things that are common to all the fake cameras.
    /// </remarks>
    internal abstract class FakeCameraProxyBase : StillCapableCameraProxy
    {
        protected ColourSpacePropertyControl _colourPropertyControl;
        protected FakeResolutionControl _resolutionPropertyControl;
        protected DoublePropertyControl _gamma;
        protected ExposureDoublePropertyControl _fakeExposureControl;
        protected IntPropertyControl _gain;
        
        protected abstract List<ColourSpace> GetColourSpaces();
        
        protected abstract string GetDefaultColourSpace();

        protected abstract void AddMoreControls(IPreviewControl previewControl, ControlMap result);

        protected FakeCameraProxyBase(DeviceTagData dtd) : base(dtd)
        {
        }
        
        protected override void BeginStopPreview()
        {
        }
        
        /// <summary>
        /// Builds an enum feature whose choices are the format names, then selects the subclass's
        /// default name.
        /// </summary>
        private ColourSpacePropertyControl CreateColourSpaceControl(IPreviewControl previewControl)
        {
            var fmts = GetColourSpaces();
            var result = new ColourSpacePropertyControl(new EnumFeature(RenreVia.Base.ControlNames.ColourSpace, fmts.Select(x => x.Name).ToList()), fmts, previewControl)
            {
                Value = GetDefaultColourSpace()
            };
            return result;
        }
        
        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            var result = new ControlMap();

            _colourPropertyControl = CreateColourSpaceControl(previewControl);
            _resolutionPropertyControl = CreateResolutionPropertyControl(previewControl);

            // Exposure is held in milliseconds and shown scaled by 0.001 on a logarithmic control.
            _fakeExposureControl = new ExposureDoublePropertyControl(new DoublePropertyControl(new MockFloatFeature(RenreVia.Base.ControlNames.Exposure), null, previewControl) { Id = CommonPropertyIDs.Exposure, Logarithmic = true, DisplayScaling = 0.001 }, RawExposureValueType.MilliSeconds, 0.001);

            // Gain spans 0..500. The feature would start at its maximum, so Value is set to 100,
            // which the fake camera treats as a factor of 1.
            _gain = new IntPropertyControl(new FakeIntFeature(0, 500) { Name = RenreVia.Base.ControlNames.Gain }, new FakeBoolFeature(), previewControl) { Id = CommonPropertyIDs.Gain, Value = 100 };

            // Gamma spans 0.1..2.0 and starts at 1, the value at which no gamma is applied.
            _gamma = new DoublePropertyControl(new MockFloatFeature(RenreVia.Base.ControlNames.Gamma) { Minimum = 0.1, Maximum = 2.0, Value = 1 }, new FakeBoolFeature(), previewControl) { Id = CommonPropertyIDs.Gamma, Logarithmic = true };

            var captureControls = new List<IBasePropertyControl>()
            {
                _fakeExposureControl,
                _gain,
                _gamma
            };

            var fmt = new OutputFormatChooser("ser");
            var capturefmt = new List<IBasePropertyControl>()
            {
                fmt,
                _colourPropertyControl,
                _resolutionPropertyControl
            };

            result.Add(CategoryNames.CaptureFormatAndArea, capturefmt);
            result.Add(CategoryNames.CameraControls, captureControls);

            // Called last, so subclass controls can use the controls created above.
            AddMoreControls(previewControl, result);
            return result;
        }

        protected virtual FakeResolutionControl CreateResolutionPropertyControl(IPreviewControl previewControl)
        {
            return new FakeResolutionControl(previewControl);
        }

        /// <summary>
        /// Still mode is off by default; subclasses override this to enable it.
        /// </summary>
        public override bool CanRunStillMode
        {
            get { return false; }
        }
        protected override void PutCameraInLiveMode()
        {
        }
        
        protected override void PutCameraInStillMode()
        {
        }
        
        protected override void TearDownGrabThrad()
        {
        }
        
        protected override void SetupGrabThread()
        {
        }
    }
}
