/*
 * Exposes the camera's read modes as a discrete-value property. The names are read from the camera
 * by index when the control is built, and the camera's current mode index picks the starting
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    class ReadModeControl : DiscreteValuePropertyControl
    {
        private readonly Camera _camera;

        public ReadModeControl(Camera camera, IPreviewControl previewControl)
            : base(new QHYCameraProxy.EnumFeature(ControlNames.ReadMode,GetReadModeNames(camera)), null, previewControl, true)
        {
            _camera = camera;
            // Picks the entry at the camera's current mode index, so First throws if that index is
            // past the end of AvailableValues.
            Value = AvailableValues.Skip(camera.GetQHYCCDReadMode()).First();
        }

        private static List<string> GetReadModeNames(Camera camera)
        {
            var numModes = camera.GetQHYCCDNumberOfReadModes();
            var res = new List<string>();
            for (var i = 0; i < numModes; ++i)
            {
                res.Add(camera.GetQHYCCDReadModeName(i));
            }

            return res;
        }
    }
}
