/*
 * Generic property control with a range, a default, a current value and a manual or automatic
 * mode; T must be a value type.
 */
namespace RenreVia.Interfaces
{
	public interface IValuePropertyControl<T> : IBasePropertyControl where T : struct
	{
		bool ManualAvailable { get; }
		bool AutoAvailable { get; }
		bool Automatic { get; set; }
		T Minimum { get; }
		T Maximum { get; }
		T Default { get; }
		T Value { get; set; }
	}
}
