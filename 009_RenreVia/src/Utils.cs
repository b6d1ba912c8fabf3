/*
 * Starts an action on a new named background STA thread and logs any exception it throws, so a
 * failure is traced instead of ending the process.
 */
using System;
using System.Threading;
using RenreVia.Base.Utilities;

namespace RenreVia
{
    public static class Utils
    {
        public static void RunInThread(Action action, string threadName)
        {
            var thread = new Thread(RunInThreadProc) { Name = threadName };
            // WPF windows and many COM components require an STA thread.
            thread.SetApartmentState(ApartmentState.STA); // Sets Thread to Apartment STA
            thread.IsBackground = true;
            thread.Start(action);
        }

        private static void RunInThreadProc(object obj)
        {
            try
            {
                ((Action)obj).Invoke();
            }
            catch (Exception ex)
            {
                Tracer.TraceException("RunInThreadProc", ex);
            }
        }
    }
}
