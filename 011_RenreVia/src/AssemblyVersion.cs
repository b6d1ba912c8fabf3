using System.Reflection;

[assembly: AssemblyVersion(AssemblyVersionGit.VersionString)]
[assembly: AssemblyFileVersion(AssemblyVersionGit.VersionString)]
