namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// How a frame joins a live stack: Align moves it onto the first frame's stars, Blur smooths
    /// the copy used to find those stars, Filter drops frames that cannot be aligned instead of
    /// stacking them where they are.
    /// </summary>
    public class StackingParameters
    {
        public bool Align { get; set; }
        public bool Blur { get; set; }
        public bool Filter { get; set; }
    }
}
