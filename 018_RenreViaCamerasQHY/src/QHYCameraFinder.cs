/*
 * Collects the ids of QHY cameras the SDK reports, asking for one id per index and skipping null
 * or empty ones; with no cameras it returns an empty array.
 */
using static RenreVia.Cameras.QHY.QHYSDK;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Cameras.QHY
{
    public class QHYCameraFinder
    {
        public string[] FindCameras()
        {
            var ret = new List<string>();
            // scan the QHY camera
            var num = QHYSDK.NumberOfCameras;
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    var str = QHYSDK.GetCameraId(i);
                    if (!string.IsNullOrEmpty(str))
                        ret.Add(str);
                }
            }

            return ret.ToArray();
        }
    }
}
