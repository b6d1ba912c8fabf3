// Stands in for TIS.Imaging.VideoFormat: one format a device streams, named "FOURCC (WxH)".
namespace TIS.Imaging
{
    public class VideoFormat
    {
        public VideoFormat(FrameType frameType)
        {
            FrameType = frameType;
        }

        public FrameType FrameType { get; }
        public int Width => FrameType.Width;
        public int Height => FrameType.Height;
        public string Name => $"{FrameType.FourCC.Trim()} ({Width}x{Height})";

        public static explicit operator string(VideoFormat format) => format?.Name;

        public override string ToString() => Name;
    }
}
