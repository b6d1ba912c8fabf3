/*
 * Lists the cameras that ASICameras reports, each as its camera id and name joined by a semicolon,
 * and returns an empty array when the native SDK library cannot be found.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    class ASICameraFinder
    {
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public string[] FindCameras()
        {
            try
            {
                return ASICameras
                    .Cameras
                    .Select(x => string.Format("{0};{1}", x.CameraId, x.Name))
                    .ToArray();
            }
            catch(DllNotFoundException)
            {
                return new string[0];
            }
        }
    }
}
