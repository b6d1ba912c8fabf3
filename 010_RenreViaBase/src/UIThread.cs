using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace RenreVia.Base
{
    /// <summary>
    /// "await UIThread.Instance" continues on the UI thread. The UI thread is the one that calls
    /// Register (the program does so at start-up), or failing that the first thread with a
    /// message loop that asks IsOnUIThread, or the thread of the first open form. With no UI at
    /// all the code simply continues where it is.
    /// </summary>
    public sealed class UIThread : INotifyCompletion
    {
        private static Thread _thread;
        private static SynchronizationContext _context;

        private UIThread()
        {
        }

        public static UIThread Instance { get; } = new UIThread();

        /// <summary>
        /// Makes the calling thread the UI thread
        /// </summary>
        public static void Register()
        {
            _context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            _thread = Thread.CurrentThread;
        }

        public static bool IsOnUIThread
        {
            get
            {
                if (_thread != null)
                    return _thread == Thread.CurrentThread;
                if (Application.MessageLoop)
                {
                    Register();
                    return true;
                }
                var form = FirstOpenForm();
                return form != null && !form.InvokeRequired;
            }
        }

        private static bool HasUI => _thread != null || FirstOpenForm() != null;

        private static Form FirstOpenForm()
        {
            var forms = Application.OpenForms;
            return forms.Count > 0 ? forms[0] : null;
        }

        public UIThread GetAwaiter() => this;

        public bool IsCompleted => IsOnUIThread || !HasUI;

        public void OnCompleted(Action continuation)
        {
            if (_context != null)
            {
                _context.Post(state => continuation(), null);
                return;
            }
            var form = FirstOpenForm();
            if (form != null)
                form.BeginInvoke(continuation);
            else
                continuation();
        }

        public void GetResult()
        {
        }
    }
}
