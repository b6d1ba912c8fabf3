namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Gain controls that say in which unit their value is.
    /// </summary>
    public interface IGainType
    {
        GainType GainType { get; }
    }
}
