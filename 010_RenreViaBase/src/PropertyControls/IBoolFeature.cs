namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// On/off feature, such as an auto mode flag.
    /// </summary>
    public interface IBoolFeature : IFeatureBase
    {
        bool Value { get; set; }
    }
}
