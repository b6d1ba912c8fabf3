using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// Enumerates the various controls for NewDirectShow
    /// NOTE that each pin is probably going to provide a different IAMStreamConfig
    /// </summary>
    public class CaptureControlFactory
    {
        // Fields
        readonly CaptureGraphBuilder _captureGraphBuilder;
        readonly String _deviceName;
        readonly IPreviewControl _iPreviewControl;
        readonly IBaseFilter _sourceFilter;
        readonly IPreviewHost _windowHandle;
        object _controlProxy;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="captureGraphBuilder">The builder which will be used to supply control interfaces</param>
        /// <param name="iPreviewControl">The preview Control, for calculating framerates</param>
        /// <param name="deviceName">The device name</param>
        /// <param name="windowHandle">The system windowhandle</param>
       public CaptureControlFactory(CaptureGraphBuilder captureGraphBuilder, IPreviewControl iPreviewControl, String deviceName, IPreviewHost windowHandle)
        {
            _captureGraphBuilder = captureGraphBuilder;
            _iPreviewControl = iPreviewControl;
            // The source filter is read once, here; a source set on the builder afterwards is not
            // seen by this factory.
            _sourceFilter = _captureGraphBuilder.Source;
            // A null device name becomes a fixed placeholder, so later Contains and ToLower calls
            // on the name never see null.
            _deviceName = deviceName ?? "Device with no Name!";
            _windowHandle = windowHandle;
        }

        /// <summary>
        /// Builds the given capture control into a CaptureControl
        /// </summary>
        /// <param name="target">The capture control to build</param>
        public void Execute(CaptureControl target)
        {
            this.BuildControls(target);
        }
        /// <summary>
        /// Adds the capture control to the given map
        /// </summary>
        /// <param name="map">The control map to build</param>
        public void Execute(ControlMap map)
        {
            // A fresh CaptureControl is built for each call, so each map gets its own control
            // instances grouped by category.
            var cc = new CaptureControl(_deviceName, null);
            this.BuildControls(cc);
            foreach (var cat in cc.ControlCategories)
            {
                map.Add(cat, cc.GetControls(cat).ToList());
            }
        }

        /// <summary>
        /// Enumerate the controls supported by the captureGraphBuilder and it's underlying SourceFilter
        /// </summary>
        /// <param name="target">The destination for the controls</param>
        protected virtual void BuildControls(CaptureControl target)
        {
            // The fixed pause runs before any interface is queried, which adds 200 ms every time
            // the controls are built.
            Thread.Sleep(200);
            // The order of the groups is the order controls are added: video format first, then
            // camera, then proc amp.
            foreach (var control in GetPinControls())
            {
                target.AddControl(CategoryNames.VideoFormat, control);
            }
            foreach (var control in GetCameraControls())
            {
                target.AddControl(CategoryNames.CameraControl, control);
            }
            foreach (var control in GetProcAmpControls())
            {
                target.AddControl(CategoryNames.VideoProcAmp, control);
            }
        }
        /// <summary>
        /// Creates controls to control the attributes of the video format
        /// </summary>
        /// <returns>The list of controls to add to the CaptureControl</returns>
        IEnumerable<IBasePropertyControl> GetPinControls()
        {
            //We have to find the legacy config - the output pin config doesn't expose the right stuff
            var cfg = _captureGraphBuilder.FindInterface<IAMStreamConfig>();
            
            if (cfg != null)
            {
                Logger.Debug("Pin controls being added");
                // Only the first IAMStreamConfig found on the capture pin is used; every format
                // control shares it.
                return BuildPinControls(cfg, _sourceFilter, _windowHandle);
            }
            
            Logger.Info("IAMStreamConfig interface not supplied - no pin controls will be available");
            // An empty list rather than null, so BuildControls can always enumerate the result.
            return new List<IBasePropertyControl>();
        }
        IEnumerable<IBasePropertyControl> BuildPinControls(IAMStreamConfig videoConfig, IBaseFilter baseFilter, IPreviewHost windowHandle)
        {
            var list = new List<IBasePropertyControl>();
            var rpc = new ResolutionPropertyControl(videoConfig, _iPreviewControl, windowHandle);
            // The check needs a name starting with "asi" and containing "zwo" in any case, while
            // the frame-rate flag below needs "ZWO" in upper case only.
            if (IsASISpecialCamera())
            {
                // ZWO cameras support user or driver-binned modes but not horizontally binned horizontal ROI
                // modes -- we want to find the ZWO binned modes and hide the horizontal ROI modes
                rpc.FindBinnedModes = true;
            }
            list.Add(rpc);
            // In theory this frame rate control could be built upon either the config or current config - try with the base video config first as it's defined as input
            var framerate = new FrameRatePropertyControl(_captureGraphBuilder, videoConfig, _iPreviewControl, baseFilter, windowHandle, _deviceName.Contains("ZWO"));
            // The frame-rate control is dropped when it reports no video control; resolution and
            // colour space are always added.
            if (framerate.HasVideoControl)
                list.Add(framerate);
            var colourSpaceControl = new ColourSpaceControl(videoConfig, _iPreviewControl, windowHandle);
            list.Add(colourSpaceControl);
            return list;
        }

        private bool IsASISpecialCamera() {
            return CaptureControlFactory.IsASISpecialCamera(_deviceName);
        }

        public static bool IsASISpecialCamera(String name) {
            // ToLower uses the current culture, so the comparison can follow locale casing rules.
            var n = name.ToLower();
            return n.StartsWith("asi") && n.Contains("zwo");
        }

        IEnumerable<IBasePropertyControl> GetProcAmpControls()
        {
            var propertyPages = new List<IBasePropertyControl>();
            var procAmp = _captureGraphBuilder.FindInterface<IAMVideoProcAmp>();
            if (procAmp != null)
            {
                Logger.Info("Proc Amp controls being added via native IAMVideoProcAmp");
                propertyPages = BuildProcAmpControls(procAmp);
            } else
            {
                Logger.Info("No native IAmVideoProcAmp");
            }
            // The proxy is tried only when the native interface is missing or none of its
            // properties allow manual control.
            if (propertyPages.Count == 0)
            {
                // Second attempt at getting controls. If there are no controls exposed by the other components, we use a Proxy to know more about the device
                procAmp = GetControlProxy() as IAMVideoProcAmp;
                if (procAmp != null)
                {
                    Logger.Info("ProcAmp controls being added via proxied IAMVideoProcAmp");
                    propertyPages = BuildProcAmpControls(procAmp);
                }
                else
                {
                    Logger.Info("IAMVideoProcAmp interface not found - no proc amp controls will be available");
                }
            }

            return propertyPages;
        }

        static List<IBasePropertyControl> BuildProcAmpControls(IAMVideoProcAmp procAmp)
        {
            var list = new List<IBasePropertyControl>();
            if (procAmp != null)
                foreach (VideoProcAmpProperty property in Enum.GetValues(typeof(VideoProcAmpProperty)))
                {
                    var control = new ProcAmpPropertyControl(procAmp, property);
                    if (control.ManualAvailable)
                        list.Add(control);
                }
            return list;
        }

        IEnumerable<IBasePropertyControl> GetCameraControls()
        {
            var propertyPages = new List<IBasePropertyControl>();
            var cameraControl = _captureGraphBuilder.FindInterface<IAMCameraControl>();
            if (cameraControl != null)
            {
                Logger.Info("Camera controls being added via native IAMCameraControl");
                propertyPages = BuildCameraControls(cameraControl);
            } else
            {
                Logger.Info("No native IAMCameraControl");
            }

            // The same fallback rule as for proc amp applies: the proxy is used only when the
            // native path gave no controls.
            if (propertyPages.Count == 0)
            {
                // Second attempt at getting controls. If there are no controls exposed by the other components, we use a Proxy to know more about the device
                cameraControl = GetControlProxy() as IAMCameraControl;
                if (cameraControl != null)
                {
                    Logger.Info("Camera controls being added via proxied IAMCameraControl");
                    propertyPages = BuildCameraControls(cameraControl);
                }
                else
                {
                    Logger.Info("IAMCameraControl interface not found - no camera controls will be available");
                }
            }

            return propertyPages;
        }

        List<IBasePropertyControl> BuildCameraControls(IAMCameraControl cameraControl)
        {
            var list = new List<IBasePropertyControl>();
            if (cameraControl != null)
                foreach (CameraControlProperty property in Enum.GetValues(typeof(CameraControlProperty)))
                {
                    // Exposure gets its own control type and every other property gets the generic
                    // camera control.
                    IIntPropertyControl control = property == CameraControlProperty.Exposure
                        ? (IIntPropertyControl)new ExposurePropertyControl(cameraControl)
                        : new CameraPropertyControl(cameraControl, property);
                    // On these cameras the exposure control is wrapped even when manual mode is
                    // not reported, because the ManualAvailable filter is skipped on this branch.
                    if (control.Id == CommonPropertyIDs.Exposure && IsASISpecialCamera())
                    {
                        // The limits are read as base-2 exponents and turned into integer
                        // millionths. For example, a Minimum of -13 gives 2^-13 * 1e6, which is
                        // about 122, and a Maximum of 0 gives 1000000.
                        int min = (int)(Math.Pow(2, control.Minimum) * 1000000.0);
                        int max = (int)(Math.Pow(2, control.Maximum) * 1000000.0);
                        list.Add(new ExtendedExposureControl(control, min, max, 10000, 1e-06));
                    }
                    else
                    {
                        if(control.ManualAvailable)
                            list.Add(control);
                    }
                }
            return list;
        }

        object GetControlProxy()
        {
            // The proxy is created once and cached, so the proxy attempts for camera and proc amp
            // share one object. If GetProxy returns null, the lookup is repeated on the next call.
            if (_controlProxy == null)
            {
                var cameraControl = _captureGraphBuilder.FindInterface<IAMCameraControl>();
                var procAmp = _captureGraphBuilder.FindInterface<IAMVideoProcAmp>();
                _controlProxy = ProxyFactory.GetProxy(_deviceName, _sourceFilter, cameraControl, procAmp);
            }

            return _controlProxy;
        }
    }
}
