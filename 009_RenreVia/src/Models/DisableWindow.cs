/*
 * Disables the application window for the lifetime of a using block, then restores whatever
 * enabled state it had before.
 */
using System;

namespace RenreVia.Models
{
    internal class DisableWindow : IDisposable
    {
        private readonly Application _app;
        private readonly bool _wasEnabled;

        public DisableWindow(Application app)
        {
            _app = app;
            _wasEnabled = app.WindowEnabled;
            app.WindowEnabled = false;
        }

        public void Dispose()
        {
            _app.WindowEnabled = _wasEnabled;
        }
    }
}
