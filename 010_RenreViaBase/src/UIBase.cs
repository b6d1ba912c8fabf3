using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace RenreVia.Base
{
    /// <summary>
    /// Small helpers for code that may run on the UI thread.
    /// </summary>
    public static class UIBase
    {
        /// <summary>
        /// Throws when the calling thread's WPF dispatcher has processing disabled, since a modal
        /// dialog started then would never get its messages (a deadlock).
        /// </summary>
        public static void AssertDispatcherNotDisabled()
        {
            Dispatcher.FromThread(Thread.CurrentThread)?.AssertNotDisabled();
        }

        /// <summary>
        /// Used inside wait loops: on a thread that runs a message loop (the UI thread) pending
        /// window messages are handled so the UI stays alive; on any other thread it just yields
        /// for a millisecond.
        /// </summary>
        public static void DoWindowsEvents()
        {
            if (Application.MessageLoop && !UISyncLockout.IsThreadLockedOut)
                Application.DoEvents();
            else
                Thread.Sleep(1);
        }
    }
}
