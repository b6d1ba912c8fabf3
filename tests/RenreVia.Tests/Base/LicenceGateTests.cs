/*
 * Licensed features must be switched off without a licence. File controls for dark and flat frames
 * keep a chosen path that loads, yet hand out no frame reference. Processing controls fall back to
 * their first choice, and line suppression falls back to 0 and disables its threshold. The
 * controls are internal, so they are created by reflection. Their interface arguments come from
 * Double, a RealProxy that answers by member name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class LicenceGateTests
    {
        /// <summary>
        /// An interface double: named members give the answers set, all others their type's default.
        /// </summary>
        private class Double<T> : RealProxy
        {
            /// <summary>
            /// Keyed by member name with any "get_" prefix removed, so properties and methods share
            /// one dictionary.
            /// </summary>
            private readonly Dictionary<string, object> _answers;
            public Double(Dictionary<string, object> answers) : base(typeof(T)) { _answers = answers; }
            /// <summary>
            /// GetTransparentProxy gives an object castable to T that sends every call to Invoke.
            /// </summary>
            public static T Make(Dictionary<string, object> answers) => (T)new Double<T>(answers).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                // "get_ColorPlanes" is looked up as "ColorPlanes", and "GetSize" as it stands.
                var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
                if (!_answers.TryGetValue(name, out var answer))
                    answer = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // The answer is returned with no out arguments.
                return new ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The file loads (it stays selected) but the licence check drops the frame.
        /// </summary>
        [Theory]
        [InlineData("DarkSelectionControl")]
        [InlineData("FlatSelectionControl")]
        public void ACalibrationFrameThatLoadsIsDroppedWithoutALicence(string controlName)
        {
            // A real PNG file, so the control's file loading succeeds and only the licence check
            // can drop the frame.
            var path = Path.Combine(Path.GetTempPath(), "rv-calibration-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = BufferFrame.CreateBitmap(2, 2, PixelFormat.Format8bppIndexed))
                bitmap.Save(path, ImageFormat.Png);
            // Loading and releasing it here shows the file itself is readable.
            FrameLoader.Load(path).Release();

            var size = new Size(2, 2);
            var preview = Double<RenreVia.Base.Interfaces.IPreviewControl>.Make(new Dictionary<string, object>());
            var resolution = Double<IResolution>.Make(new Dictionary<string, object> { ["GetSize"] = size, ["GetMaxBinnedSize"] = size });
            var colourSpace = Double<IColourSpaceControl>.Make(new Dictionary<string, object> { ["ColorPlanes"] = 1, ["BitDepth"] = 8 });
            // The controls are internal to RenreVia.Base: made the way the camera proxies make them.
            var type = typeof(FileSelectionControlBase).Assembly.GetType("RenreVia.Base.PropertyControls." + controlName);
            // The two controls take different argument lists: the dark control has colour space
            // before resolution and three trailing nulls.
            var args = controlName == "DarkSelectionControl"
                ? new object[] { preview, "Test", colourSpace, resolution, null, null, null }
                : new object[] { preview, "Test", resolution, colourSpace };
            var control = (FileSelectionControlBase)Activator.CreateInstance(type, args);
            control.Value = path;

            // The path stays selected, but the frame reference is null.
            Assert.Equal(path, control.Value);
            Assert.Null(control.GetFrameReference());
        }

        /// <summary>
        /// Choosing a licensed processing step falls back to off when there is no licence.
        /// </summary>
        [Theory]
        [InlineData("BackgroundSubtractionControl")]
        [InlineData("LineSuppressionControl")]
        [InlineData("PlanetaryStabilizationControl")]
        public void AProcessingChoiceFallsBackToOffWithoutALicence(string controlName)
        {
            var preview = Double<RenreVia.Base.Interfaces.IPreviewControl>.Make(new Dictionary<string, object>());
            var type = typeof(FileSelectionControlBase).Assembly.GetType("RenreVia.Base." + controlName);
            if (controlName == "LineSuppressionControl")
            {
                // A local captured by the feature's setter and getter acts as its storage, with
                // range 0 to 40.
                double threshold = 35;
                var thresholdControl = new DoublePropertyControl(new RenreVia.Base.Features.LambdaDoubleFeature(ControlNames.LineSuppressionThreshold, x => threshold = x, () => threshold, 0, 40), null, preview);
                var line = (IntPropertyControl)Activator.CreateInstance(type, preview, thresholdControl);
                // 50 falls back to 0, and the threshold control is disabled along with it.
                line.Value = 50;
                Assert.Equal(0, line.Value);
                Assert.False(thresholdControl.Enabled);
                return;
            }
            var control = (DiscreteValuePropertyControl)Activator.CreateInstance(type, preview);
            // The last available choice is requested, and the first is what remains.
            control.Value = control.AvailableValues.Last();
            Assert.Equal(control.AvailableValues.First(), control.Value);
        }
    }
}
