/*
 * Choices for arranging output subfolders; None is the zero default.
 */
namespace RenreVia.Base.FileWriters
{
    public enum FolderOrganization
    {
        None,
        Date,
        TargetName,
        NoSubFolders,
    }
}
