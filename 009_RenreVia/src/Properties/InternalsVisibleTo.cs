using System.Runtime.CompilerServices;

// The test project drives the program's internal frame transforms directly.
[assembly: InternalsVisibleTo("RenreVia.Tests")]
