/*
 * Named device whose connection state can be read and set.
 */
namespace RenreVia.Base.Interfaces
{
    public interface IConnectable : INamed
    {
        bool Connected { get; set; }
    }
}
