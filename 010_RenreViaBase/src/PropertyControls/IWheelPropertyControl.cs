/*
 * Extends the discrete-value property control contract with a settable Connected flag.
 */
namespace RenreVia.Base.PropertyControls
{
    public interface IWheelPropertyControl: IDiscreteValuePropertyControl
    {
        bool Connected { get; set; }
    }
}
