/*
 * Wraps a NetSparkle updater fed from one of two update-feed URLs, chosen by whether the build is
 * a beta. Start runs the background update loop. CheckUpdatesNow replaces any existing updater
 * with a fresh one that reports back to the given parent form, and shows a message box when no
 * update is found. Dispose releases whichever updater is current.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using AppLimit.NetSparkle;
using RenreVia.Models;
using RenreVia.Properties;

namespace RenreVia
{
    class SparkleUpdater : IDisposable
    {
        private Sparkle _sparkle;
        /// <summary>
        /// Set only by CheckUpdatesNow; the loop-finished callback needs it to reach the UI thread.
        /// </summary>
        private Form _parent;

        private void StartSparkleAutoUpdates()
        {
            CreateSparkle();
            _sparkle.StartLoop(true, false);
        }

        private void CreateSparkle()
        {
            _sparkle = new Sparkle(GetSparkleUrl(), null, false);
        }

        private static string GetSparkleUrl()
        {
            return TimebombModel.IsBeta
                       ? "http://www.capture-app.example/betaupdates.xml"
                       : "http://www.capture-app.example/updates.xml";
        }

        public void CheckUpdatesNow(Form parent)
        {
            _parent = parent;
            // Any earlier updater, including the background one from Start, is disposed before
            // being replaced, so at most one instance is alive.
            _sparkle?.Dispose();
            _sparkle = null;
            CreateSparkle();
            // Only this manual check subscribes to the finished event, so the background loop from
            // Start never uses _parent.
            _sparkle.checkLoopFinished +=
                _sparkle_checkLoopFinished;
            _sparkle.StartLoop(true, true);
        }

        private void _sparkle_checkLoopFinished(object sender, bool updateRequired)
        {
            // The event can arrive off the UI thread. Invoke re-enters this same method on the
            // form's thread, and the early return prevents running the body twice.
            if (_parent.InvokeRequired)
            {
                _parent.Invoke(
                    (LoopFinishedOperation)_sparkle_checkLoopFinished, sender, updateRequired);
                return;
            }

            // Only the no-update case shows a message here.
            if (!updateRequired)
            {
                MessageBox.Show(_parent,
                                Resources.RenreViaForm__sparkle_checkLoopFinished_No_new_updates_currently_available_,
                                "RenreVia");
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_sparkle")]
        public void Dispose()
        {
            if (_sparkle != null) _sparkle.Dispose();
        }

        public void Start()
        {
            StartSparkleAutoUpdates();
        }
    }
}
