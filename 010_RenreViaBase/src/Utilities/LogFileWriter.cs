/*
 * Creates a per-process log file under the local application data folder, appends each message to
 * it and to an in-memory copy, and flushes the file at most every five seconds unless forced. A
 * background thread calls FlushLog every five seconds, and holding Shift forces flushes. If a
 * write or flush throws, the writer is dropped, and later messages are kept only in memory. Writes
 * and flushes share _lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenreVia.Base.Utilities
{
    public sealed class LogFileWriter : IDisposable
    {
        private readonly object _lock = new object();
        private readonly StringBuilder _allText = new StringBuilder();
        private StreamWriter _writer;
        public string FileName { get; }

        public LogFileWriter()
        {
            // Starts the five-second flush interval from construction.
            _lastFlush = DateTime.UtcNow;
            try
            {
                var logpath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"RenreVia\logs");
                Directory.CreateDirectory(logpath);
                // Sortable local time with colons replaced, which Windows file names disallow,
                // plus the process id, so two instances started in the same second get separate
                // files.
                FileName = Path.Combine(logpath,
                    $"Log_{DateTime.Now.ToString("s").Replace(":", "_")}-{Process.GetCurrentProcess().Id}.log");
                // FileShare.Read lets other programs read the log while it is being written.
                _writer = new StreamWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read));

                // A background thread does not keep the process alive at exit.
                new Thread(FlushThreadProc) {IsBackground = true, Name="LogFlushThread"}.Start();

                Task.Run(() => ClearOldLogs(logpath));
            }
            catch(Exception e)
            {
                // On failure _writer stays null, so messages are kept only in _allText.
                Logger.Error(e, "Creating log file");
            }
        }

        private static void ClearOldLogs(string logpath)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(logpath);
                foreach (var fi in di.GetFiles())
                {
                    // Delete log files older than 60 days
                    if ((DateTime.UtcNow - fi.CreationTime).TotalDays > 60)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped so the remaining files are
                            // still tried.
                            fi.Delete();
                        }
                        catch (Exception)
                        {
                            // Ignore, can't delete it
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Deleting old logs");
            }
        }

        private void FlushThreadProc()
        {
            try
            {
                while (true)
                {
                    // Wake up and flush log file
                    Thread.Sleep(5000);
                    FlushLog();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "FlushThreadProc failure");
            }
        }
        private DateTime _lastFlush;
        public void FlushLog(bool force = false)
        {
            // Quick exit without locking; the check is repeated under the lock because another
            // thread may discard the writer in between.
            if (_writer == null)
            {
                return;
            }
            try
            {
                lock (_lock)
                {
                    if (_writer == null)
                    {
                        return;
                    }

                    // Without force, a call 3 s after the last flush does nothing, and one 6 s
                    // after it flushes.
                    if (force || (DateTime.UtcNow - _lastFlush).TotalSeconds > 5)
                    {
                        _writer.Flush();
                        _lastFlush = DateTime.UtcNow;
                    }
                }
            }
            catch (Exception e)
            {
                DiscardBrokenWriter();

                Logger.Error(e, "Flushing Log File");
            }
        }

        private void DiscardBrokenWriter()
        {
            try
            {
                // The field is cleared before disposing, so a Dispose that throws still leaves
                // _writer null and later calls skip the file.
                var writer = _writer;
                _writer = null;
                writer?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Discarding broken log writer");
            }
        }

        public void WriteToLogFile(string msg)
        {
            lock (_lock)
            {
                try
                {
                    // Every message is kept in memory for GetAllText, whether or not the file
                    // write succeeds.
                    _allText.AppendLine(msg);
                    _writer?.WriteLine(msg);
                }
                catch (Exception e)
                {
                    DiscardBrokenWriter();
                    Logger.Error(e, "Writing to log file");
                }

                // Holding Shift forces a flush for the next 20 messages
                bool shifted = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                // Holding Shift gives 20 and a forced flush. Each later message without Shift
                // gives 19, 18, … 1, all still forced, then 0 and timed flushing resumes.
                _forceCount = shifted ? 20 : _forceCount == 0 ? 0 : _forceCount - 1;
                // FlushLog takes _lock again, which a Monitor lock allows on the same thread.
                FlushLog(_forceCount > 0);
            }
        }

        private int _forceCount;

        public string GetAllText()
        {
            lock (_lock)
            {
                return _allText.ToString();
            }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId="_writer")]
        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }

        private void Cleanup()
        {
            try
            {
                _writer?.Dispose();
                _writer = null;
            }
            catch (Exception)
            {
                // Ignore.
            }
        }

        /// <summary>
        /// Releases the file if Dispose was never called.
        /// </summary>
        ~LogFileWriter()
        {
            Cleanup();
        }
    }
}
