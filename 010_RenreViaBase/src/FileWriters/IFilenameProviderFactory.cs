/*
 * Builds an IFileNameProvider for a given target name.
 */
namespace RenreVia.Base.FileWriters
{
    public interface IFilenameProviderFactory
    {
        IFileNameProvider Create(string targetName);
    }
}
