/// <summary>
/// The version AssemblyVersion.cs stamps on this assembly; the original build generated this
/// class from the git history, here it is fixed.
/// </summary>
internal static class AssemblyVersionGit
{
    public const string VersionString = "1.0.0.0";
}
