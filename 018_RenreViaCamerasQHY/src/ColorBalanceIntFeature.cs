/*
 * Picks a starting value, written to the camera, for a colour-balance integer control from the
 * maximum the base constructor read from the camera.
 */
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    internal class ColorBalanceIntFeature : IntFeature
    {
        public ColorBalanceIntFeature(PropertyName name, Camera camera, CONTROL_ID id) : base(name, camera, id)
        {
            // SV305 (at least) has other ranges, so force defaults
            if (IsAvailable)
            {
               
                // Example: a range of 0 to 100 matches neither pair, so Value becomes 50.
                if (Maximum == 128 || Maximum == 127)
                    Value = 0;
                else if (Maximum == 256 || Maximum == 255)
                    Value = 64;
                else
                    Value = (Minimum + Maximum) / 2;
            }
        }
    }
}
