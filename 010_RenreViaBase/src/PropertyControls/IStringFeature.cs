namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Free-text feature.
    /// </summary>
    public interface IStringFeature : IValueFeature<string>
    {
    }
}
