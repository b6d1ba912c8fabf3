// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the status values of one frame.

namespace Adv
{
    public partial class AdvRecorder
    {
        public class AdvStatusEntry
        {
            public float Gain { get; set; }
            public float Shutter { get; set; }
            public float CameraOffset { get; set; }
            public AdvTimeStamp SystemTime { get; set; } = AdvTimeStamp.Missing;
            public FixStatus FixStatus { get; set; }
            public long VideoCameraFrameId { get; set; }

            /// <summary>Values of the defined tags, by definition index; null means not recorded.</summary>
            public object[] AdditionalStatusTags { get; set; }
        }
    }
}
