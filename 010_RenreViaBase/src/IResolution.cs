/*
 * Discrete-value property control that also reports current, sensor and maximum binned sizes.
 */
using RenreVia.Base.PropertyControls;
using System.Drawing;
namespace RenreVia.Base
{
    public interface IResolution : IDiscreteValuePropertyControl
    {
        Size GetSize();
        Size GetSensorSize();
        Size GetMaxBinnedSize();
    }
}
