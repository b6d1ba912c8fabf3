using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RenreVia.Base
{
    /// <summary>
    /// Reads the processor load of this process, as a fraction of all cores from 0 to 1, averaged
    /// over the last windowSeconds. Each Read takes a sample; the window keeps the samples that are
    /// younger than windowSeconds plus the one just before them.
    /// </summary>
    internal sealed class ThreadLoadMonitor : ISensor, IDisposable
    {
        private readonly TimeSpan _window;
        private readonly Queue<(TimeSpan wall, TimeSpan cpu)> _samples = new Queue<(TimeSpan, TimeSpan)>();
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly Process _process = Process.GetCurrentProcess();
        private readonly object _lock = new object();
        private bool _disposed;

        public ThreadLoadMonitor(double windowSeconds)
        {
            _window = TimeSpan.FromSeconds(windowSeconds);
            Sample();
        }

        public double Read()
        {
            lock (_lock)
            {
                if (_disposed)
                    return 0;
                var latest = Sample();
                while (_samples.Count > 2)
                {
                    var oldest = _samples.Peek();
                    if (latest.wall - oldest.wall <= _window)
                        break;
                    _samples.Dequeue();
                }
                var first = _samples.Peek();
                var wall = (latest.wall - first.wall).TotalMilliseconds * Environment.ProcessorCount;
                if (wall <= 0)
                    return 0;
                var load = (latest.cpu - first.cpu).TotalMilliseconds / wall;
                return Math.Max(0, Math.Min(1, load));
            }
        }

        private (TimeSpan wall, TimeSpan cpu) Sample()
        {
            _process.Refresh();
            var sample = (_stopwatch.Elapsed, _process.TotalProcessorTime);
            _samples.Enqueue(sample);
            return sample;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _process.Dispose();
            }
        }
    }
}
