/*
 * Collects per-stage elapsed times between StepEnded calls. Once 250 samples have built up, it
 * logs each stage's count, average, minimum and maximum. Start, End and StepEnded carry
 * [Conditional("PERFTRACE")], so callers compiled without that symbol drop the calls and nothing
 * is recorded.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class PerformanceTrace
    {
        private readonly List<PerfRecord> _records = new List<PerfRecord>();
        private readonly Stopwatch _sw = new Stopwatch();

        [Conditional("PERFTRACE")]
        public void Start()
        {
            _sw.Start();
        }

        [Conditional("PERFTRACE")]
        public void End()
        {
            _sw.Stop();
        }

        [Conditional("PERFTRACE")]
        public void StepEnded(string description)
        {
            // ElapsedTicks divided by Frequency is seconds and the factor 1000 makes milliseconds.
            // Example: 2,000,000 ticks at 10,000,000 per second is 200 ms.
            var timespan = _sw.ElapsedTicks * 1000.0 / Stopwatch.Frequency;
            RecordElapsed(description, timespan);
            // Restart zeroes the watch and keeps it running, so each record covers only the time
            // since the previous StepEnded or Start.
            _sw.Restart();
        }

        private void RecordElapsed(string description, double elapsed)
        {
            _records.Add(new PerfRecord{Stage = description, ElapsedMs = elapsed});
            // The limit of 250 counts records from all stages together. A stage's statistics
            // therefore cover only its share of each batch.
            if (_records.Count >= 250)
            {
                DumpRecords();
            }
        }

        private void DumpRecords()
        {
            var descriptions = _records.Select(x => x.Stage).Distinct().ToArray();
            for(var i = 0; i < descriptions.Length; i++)
            {
                var stage = descriptions[i];
                var elapsed = _records
                    .Where(x => x.Stage == stage)
                    .Select(x => x.ElapsedMs)
                    .ToArray();
                if (!elapsed.Any()) continue;
                var avgTime = elapsed.Average();
                var minTime = elapsed.Min();
                var maxTime = elapsed.Max();
                var itemCount = elapsed.Length;
                Logger.Info($"Timings for {stage} : {itemCount} samples, Average = {avgTime}ms, Min = {minTime}ms, Max = {maxTime}ms");
            }
            _records.Clear();
        }

        private class PerfRecord
        {
            public string Stage { get; set; }
            public double ElapsedMs { get; set; }
        }
    }
}
