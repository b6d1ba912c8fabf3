// Stands in for TIS.Imaging.FrameType: the size and FourCC of a video format's frames.
namespace TIS.Imaging
{
    public class FrameType
    {
        public FrameType(string fourCC, int width, int height, int bytesPerPixel)
        {
            FourCC = fourCC;
            Width = width;
            Height = height;
            BytesPerPixel = bytesPerPixel;
        }

        public string FourCC { get; }
        public int Width { get; }
        public int Height { get; }
        public int BytesPerPixel { get; }
        public int BufferSize => Width * Height * BytesPerPixel;
    }
}
