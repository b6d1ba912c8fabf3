// Stand-in for NBug.Handler (NBug crash reporter): the unhandled-exception handlers build a report that goes nowhere.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NBug
{
    public static class Handler
    {
        public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The runtime ends the process after this event, whatever the handler does.
            Settings.Process(e.ExceptionObject as Exception);
        }

        public static void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Settings.Process(e.Exception);
            if (Settings.ExitApplicationImmediately)
                Environment.Exit(1);
        }

        public static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Settings.Process(e.Exception);
            if (Settings.ExitApplicationImmediately)
                Environment.Exit(1);
            e.Handled = true;
        }

        public static void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Settings.Process(e.Exception);
        }
    }
}
