/*
 * Integer property control that adds a Step size for value changes.
 */
namespace RenreVia.Interfaces
{
	public interface IIntPropertyControl : IValuePropertyControl<int>, IBasePropertyControl
	{
		int Step { get; }
	}
}
