namespace RenreVia.Base.PropertyControls
{
    public interface IIntPropertyControl : IValuePropertyControlT<int>
    {
        /// <summary>
        /// Valid values are reached from Minimum in steps of this size.
        /// </summary>
        int Step { get; }
    }
}
