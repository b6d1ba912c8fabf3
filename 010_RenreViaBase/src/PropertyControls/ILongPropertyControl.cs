namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Integer setting whose range may exceed int.
    /// </summary>
    public interface ILongPropertyControl : IValuePropertyControlT<long>
    {
    }
}
