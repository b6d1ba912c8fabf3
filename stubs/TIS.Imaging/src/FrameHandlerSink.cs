// Stands in for TIS.Imaging.FrameHandlerSink: the sink that hands each frame of a frame type to
// the program (through ICImagingControl.ImageAvailable).
namespace TIS.Imaging
{
    public class FrameHandlerSink
    {
        public FrameHandlerSink(FrameType frameType)
        {
            FrameType = frameType;
        }

        public FrameType FrameType { get; }
        public bool SnapMode { get; set; }
    }
}
