/*
 * Lets a transform say whether the license permits its use.
 */
namespace RenreVia.Base.Interfaces
{
    public interface ILicensedTransform
    {
        bool CanUse();
    }
}
