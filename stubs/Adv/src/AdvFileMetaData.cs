// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the file's descriptive metadata.

namespace Adv
{
    public class AdvFileMetaData
    {
        public string RecorderSoftwareName { get; set; }
        public string RecorderSoftwareVersion { get; set; }
        public string RecorderHardwareName { get; set; }
        public string CameraModel { get; set; }
        public string CameraSensorInfo { get; set; }
        public string ObjectName { get; set; }
        public int BinningX { get; set; }
        public int BinningY { get; set; }
        public double? EffectivePixelSizeX { get; set; }
        public double? EffectivePixelSizeY { get; set; }
        public double? RAHours { get; set; }
        public double? DEDeg { get; set; }
    }
}
