// Stand-in for the NBug.Core.Util.Storage namespace (NBug crash reporter), which the program imports.
// Reports are never stored, so there is never one waiting to be sent.
namespace NBug.Core.Util.Storage
{
    public static class StoredReports
    {
        public static int Count => 0;
    }
}
