/*
 * Supplies a file delete that logs failures instead of throwing, and a disposable that runs a
 * given action on Dispose, usable with using blocks.
 */
using System;
using System.IO;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public static class Utils
    {
        public static void SafeDelete(string filename)
        {
            // Null, empty and missing paths return silently; any failure during the delete is
            // logged as a warning and swallowed.
            if (string.IsNullOrEmpty(filename)) return;
            try
            {
                if (!System.IO.File.Exists(filename))
                    return;
                System.IO.File.Delete(filename);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Trying to delete " + filename);
            }
        }
    }

    public class ActionOnDispose : IDisposable
    {
        private readonly Action _func;

        public ActionOnDispose(Action func)
        {
            _func = func;
        }

        /// <summary>
        /// Runs the action again on each Dispose call, with no guard against repeats.
        /// </summary>
        public void Dispose()
        {
            _func();
        }
    }
}
