namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Integer feature. Valid values are Minimum plus whole multiples of Step.
    /// </summary>
    public interface IIntFeature : IValueFeature<long>
    {
        long Step { get; }
    }
}
