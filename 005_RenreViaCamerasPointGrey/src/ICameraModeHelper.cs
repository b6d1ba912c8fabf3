using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base;

namespace RenreVia.Cameras.PointGrey
{
    /// <summary>
    /// The image mode of a Point Grey camera (Format7 or GigE image settings): its size limits and
    /// steps, the colour spaces it offers, and setting size, format and offsets.
    /// </summary>
    internal interface ICameraModeHelper
    {
        Size GetMaxSize();
        Size GetOffsetStepSize();
        Size GetSizeStepSize();
        IEnumerable<ColourSpace> GetColourSpaces();
        void Setup(Size size, IColourSpace colourSpace);
        void SetXOffset(int offset);
        void SetYOffset(int offset);
    }
}
