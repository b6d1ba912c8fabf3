/*
 * Exposes a read-only Name; IConnectable and IWheel build on it.
 */
namespace RenreVia.Base.Interfaces
{
    public interface INamed
    {
        string Name { get; }
    }
}
