/*
 * Picks the mode helper for a camera: a GigE camera gets GigEModeHelper, and any other camera is
 * cast to ManagedCamera for Format7Helper.
 */
using RenreVia.Base;
using FlyCapture2Managed;

namespace RenreVia.Cameras.PointGrey
{
    internal class CameraModeHelper
    {
        public static ICameraModeHelper Create(ManagedCameraBase camera)
        {
            if (camera is ManagedGigECamera ptGrey)
                return new GigEModeHelper(ptGrey);
            return new Format7Helper((ManagedCamera)camera);
        }
    }
}
