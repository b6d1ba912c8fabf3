/*
 * Carries log text, one or more lines, to Logger.OnLog handlers.
 */
using System;

namespace RenreVia.Base.Utilities
{
    public class LogEventArgs : EventArgs
    {
        public string Message;
    }
}
