/*
 * Modes passed to IFileNameProvider.Initialize; Unset is the zero default.
 */
namespace RenreVia.Base.FileWriters
{
    public enum FileNameProviderModes
    {
        Unset,
        SingleFile,
        Sequence,
        LiveStack,
        LiveStackRaw,
        LiveStackProcessed,
    }
}
