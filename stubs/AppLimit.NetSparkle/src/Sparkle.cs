// Stand-in for AppLimit.NetSparkle.Sparkle (update checker): there is no network here, so a check reads no
// appcast and always ends with "no update required".
using System;
using System.Threading;

namespace AppLimit.NetSparkle
{
    public delegate void LoopFinishedOperation(object sender, bool updateRequired);

    public class Sparkle : IDisposable
    {
        private Thread _loop;
        private volatile bool _disposed;

        public Sparkle(string appcastUrl, string referenceAssembly, bool showDiagnostic)
        {
            AppcastUrl = appcastUrl;
        }

        public string AppcastUrl { get; }

        /// <summary>
        /// Raised on the check thread when a check has ended, with whether an update was found.
        /// </summary>
        public event LoopFinishedOperation checkLoopFinished;

        /// <summary>
        /// Starts the check on a background thread. With doInitialCheck false nothing is checked.
        /// </summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            if (!doInitialCheck || _disposed)
                return;
            _loop = new Thread(() =>
            {
                if (!_disposed)
                    checkLoopFinished?.Invoke(this, false);
            })
            {
                IsBackground = true,
                Name = "Update check"
            };
            _loop.Start();
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
