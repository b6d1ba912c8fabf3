// No device enumerator: the Point Grey plug-in holds only its mode and feature helpers, which are
// internal; the tests check the mode helpers' rules directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RenreVia.Tests")]
