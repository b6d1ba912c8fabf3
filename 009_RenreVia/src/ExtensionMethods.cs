/*
 * Extension helpers that show WPF windows owned by a Windows Forms window, and that marshal work
 * onto the thread owning a DispatcherObject. The run helpers differ in two ways: whether they run
 * inline when already on that thread, and whether the caller waits for the action to finish.
 * DoEvents pumps pending dispatcher work at Background priority.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Threading;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace RenreVia
{
    public static class ExtensionMethods
    {
        private delegate void VoidHandler();

        public static void DoEvents(this DispatcherObject dobj)
        {
            // Allows the UI to do events until all are processed
            // Used where being busy for a period of time requires that the display
            // is frequently updated without using a background event/thread
            dobj.Dispatcher.Invoke(DispatcherPriority.Background, new VoidHandler(delegate { }));
        }

        public static void Show(this Window target, IWin32Window parentForm)
        {
            // This is needed because the WPF window is modeless inside a Windows Forms message
            // loop; without it, keyboard input does not reach its controls properly.
            ElementHost.EnableModelessKeyboardInterop(target);
            // Setting the Win32 owner before Show keeps the window above its parent form and ties
            // it to the parent's minimise and close.
            var h = new WindowInteropHelper(target) {Owner = parentForm.Handle};

            target.Show();
        }

        public static bool? ShowDialog(this Window target, IWin32Window parentForm)
        {
            var h = new WindowInteropHelper(target) {Owner = parentForm.Handle};

            return target.ShowDialog();
        }


        /// <summary>
        /// Runs the action inline when called on the dispatcher's thread; otherwise it queues the
        /// action and returns at once without waiting.
        /// </summary>
        public static void RunInUIThread(this DispatcherObject target, Action action)
        {
            if (target.Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            target.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
        /// <summary>
        /// Always queues, even on the UI thread, so the action runs only after the current work
        /// item finishes.
        /// </summary>
        public static void RunViaDispatcher(this DispatcherObject target, Action action)
        {
            target.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
        /// <summary>
        /// Blocks the caller until the UI thread has run the action.
        /// </summary>
        public static void RunSyncInUIThread(this DispatcherObject target, Action action)
        {
            if (target.Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            target.Dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        public static T RunSyncInUIThread<T>(this DispatcherObject target, Func<T> action)
        {
            if (target.Dispatcher.CheckAccess())
            {
                return action();
            }
            // Dispatcher.Invoke returns the delegate's result as object, so it is cast back to T.
            return (T) target.Dispatcher.Invoke(DispatcherPriority.Normal, action);
        }
    }
}
