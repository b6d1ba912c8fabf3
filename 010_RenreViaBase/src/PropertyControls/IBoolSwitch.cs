namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// An on/off switch, such as the auto mode of a setting. Value should only be set while
    /// Enabled is true.
    /// </summary>
    public interface IBoolSwitch
    {
        bool Value { get; set; }
        bool Enabled { get; }
    }
}
