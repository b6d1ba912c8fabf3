namespace RenreVia.Base.PropertyControls
{
    public enum GuideDirection
    {
        None, North, East, South, West
    }
    /// <summary>
    /// Wheel controls also report whether the wheel is connected.
    /// </summary>
    public interface IWheelPropertyControl: IDiscreteValuePropertyControl
    {
        bool Connected { get; set; }
    }
}
