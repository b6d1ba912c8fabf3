/*
 * Minimal boolean setting with a read-only Enabled flag; it does not extend IBasePropertyControl.
 */
namespace RenreVia.Interfaces
{
	public interface IBoolControl
	{
		bool Value { get; set; }
		bool Enabled { get; }
	}
}
