/*
 * Shared base for the simulated cameras. It builds the common Camera control group (colour space,
 * resolution, exposure, gain, gamma and output format), then passes the same ControlMap to the
 * subclass's AddMoreControls for extra controls. Subclasses read the protected fields set there in
 * GrabFrame and AddMoreControls, so GetControlsImpl must run before either. Preview stop and
 * grab-thread setup and teardown have nothing to start or stop, so they are empty.
 */
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    abstract class FakeCameraProxyBase : CameraProxyBase
    {
        protected ColourSpacePropertyControl _colourPropertyControl;
        protected FakeResolutionControl _resolutionPropertyControl;
        protected DoublePropertyControl _gamma;
        protected ExposureDoublePropertyControl _fakeExposureControl;

        protected abstract List<ColourSpace> GetColourSpaces();
        protected abstract string GetDefaultColourSpace();
        protected abstract void AddMoreControls(IPreviewControl previewControl, ControlMap result);

        protected FakeCameraProxyBase(DeviceTagData dtd) : base(dtd)
        {
        }

        protected override void BeginStopPreview()
        {
        }

        private ColourSpacePropertyControl CreateColourSpaceControl(IPreviewControl previewControl)
        {
            var colourSpaces = this.GetColourSpaces();
            // The drop-down's choices are the colour space names, so the default assigned below
            // must be one of them.
            var colourFeature = new ColourSpacePropertyControl(
                new EnumFeature(
                    ControlNames.ColourSpace,
                    colourSpaces.Select(x => x.Name).ToList()),
                    colourSpaces,
                    previewControl);
            colourFeature.Value = this.GetDefaultColourSpace();
            return colourFeature;
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            ControlMap result = new ControlMap();
            this._colourPropertyControl = this.CreateColourSpaceControl(previewControl);
            this._resolutionPropertyControl = this.CreateResolutionPropertyControl(previewControl);
            // Exposure is held in milliseconds, shown scaled by 0.001 on a logarithmic slider;
            // e.g. 1000 displays as 1.
            this._fakeExposureControl = new ExposureDoublePropertyControl(
                new DoublePropertyControl(new MockFloatFeature(ControlNames.Exposure), null, previewControl)
                {Id = CommonPropertyIDs.Exposure, Logarithmic = true, DisplayScaling = 0.001});
            
            // FakeIntFeature starts at its maximum, so gain starts at 100.
            var gain = new IntPropertyControl(new FakeIntFeature(0, 100) { Name = ControlNames.Gain },
                new FakeBoolFeature(), null) {Id = CommonPropertyIDs.Gain};

            // Gamma runs 0.1..2.0 and starts at 1.0, the value FakeCameraProxy treats as no
            // change.
            this._gamma = new DoublePropertyControl(new MockFloatFeature(ControlNames.Gamma)
                { Minimum = 0.1, Maximum = 2.0, Value = 1.0},
                    new FakeBoolFeature(), null);
            
            var controls = new List<IBasePropertyControl>
            {
                this._colourPropertyControl,
                this._resolutionPropertyControl,
                this._fakeExposureControl,
                gain,
                this._gamma,
            };
            var ofc = new OutputFormatChooser("ser");
            controls.Add(ofc);

            result.Add("Camera", controls);

            // Called last so subclasses can use the fields set above, such as
            // _fakeExposureControl.
            this.AddMoreControls(previewControl, result);

            return result;
        }

        /// <summary>
        /// Virtual so a subclass can supply a resolution control with other sizes.
        /// </summary>
        protected virtual FakeResolutionControl CreateResolutionPropertyControl(IPreviewControl previewControl)
        {
            return new FakeResolutionControl(previewControl);
        }

        protected override void TearDownGrabThrad()
        {
        }

        protected override void SetupGrabThread()
        {
        }
    }

}
