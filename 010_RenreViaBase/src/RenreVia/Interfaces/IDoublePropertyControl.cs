/*
 * Double-valued property control adding a logarithmic-scale flag and a display scaling factor.
 */
namespace RenreVia.Interfaces
{
	public interface IDoublePropertyControl : IValuePropertyControl<double>, IBasePropertyControl
	{
		bool Logarithmic { get; }

		double DisplayScaling { get; }
	}
}
