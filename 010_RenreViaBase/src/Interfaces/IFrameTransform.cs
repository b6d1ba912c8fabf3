/*
 * Processing step for captured frames, with ROI support, an active switch, a status text, a
 * WinForms settings control and a capabilities description.
 */
using System.Windows.Forms;

namespace RenreVia.Base.Interfaces
{
    public interface IFrameTransform : IWithROIRect
    {
        bool TransformFrame(ICapturedFrame frame);
        void SetActive(bool isActive);
        bool WantsFrame { get; }
        UserControl GetControl();
        string Status { get; }
        IFrameTransformCapabilities Capabilities { get; }
    }
}
