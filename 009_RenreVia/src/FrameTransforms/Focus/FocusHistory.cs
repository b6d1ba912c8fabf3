/*
 * Keeps a lock-guarded record of averaged focus scores and focuser movement for plotting. Each
 * AddData call appends one score at the current TimePoint and a running mean over up to 10 scores.
 * It also stamps focuser positions at fractional times within that step and folds their mean into
 * AverageSegment runs, which last while the mean position stays exactly the same. The Get methods
 * return copied lists trimmed to the last iLength scores. Reset empties every list and restarts
 * TimePoint at zero.
 */
using System;

namespace RenreVia.FrameTransforms.Focus;

using System.Collections.Generic;
using System.Linq;
using System.Drawing;

public class FocusHistory
{
    public class FocusPos
    {
        public double? Position;
        public double Time;
    }

    /// <summary>
    /// Trimmed from the front only when the count exceeds HistoryLength, so at most 501 scores
    /// stay.
    /// </summary>
    private readonly List<double> _scoreHistory = [];

    /// <summary>
    /// Position entries are not trimmed; each Time is the TimePoint of its step plus a fraction
    /// within that step.
    /// </summary>
    private readonly List<FocusPos> _positionHistory = [];
    private readonly List<AverageSegment> _segments = [];
    /// <summary>
    /// Runs parallel to _scoreHistory and is trimmed with it, so index i of both lists belongs to
    /// the same step.
    /// </summary>
    private readonly List<double> _smoothedScore = [];

    private const int HistoryLength = 500;

    private readonly object _lock = new();

    public void AddData(double focusScore, List<double> focuserPositionChangeTimes, List<double?> focuserPositions)
    {
        lock (_lock)
        {
            if (_scoreHistory.Count > HistoryLength)
            {
                _scoreHistory.RemoveAt(0);
                _smoothedScore.RemoveAt(0);
            }
            _scoreHistory.Add(focusScore);
            // Zip pairs each time fraction with its position and drops any extras if the lists
            // differ in length; times 0.25 and 0.75 at TimePoint 7 give Times 7.25 and 7.75.
            var newPos = focuserPositionChangeTimes
                .Zip(focuserPositions, (x, y) => new FocusPos { Position = y, Time = TimePoint + x });
            _positionHistory.AddRange(newPos);
            // Only steps with at least one known position feed the segments, and null positions
            // are left out of the mean.
            if (focuserPositions.Any(x => x.HasValue))
            {
                var averagePos = focuserPositions.Where(x => x.HasValue).Select(x => x.Value).Average();
                var lastSegment = _segments.LastOrDefault();
                // A new segment opens when none exists yet or when the mean position differs from
                // the last segment's. It is given the previous position so that it can work out
                // its travel direction.
                if (lastSegment is null || !lastSegment.Accept(averagePos, TimePoint, focusScore))
                {
                    var newSegment = new AverageSegment(lastSegment?.FocuserPosition);
                    newSegment.Accept(averagePos, TimePoint, focusScore);
                    _segments.Add(newSegment);
                }
            }

            // The smoothed value averages the last 10 scores or fewer, including this one: with 4
            // scores all 4 are used, with 25 only the last 10.
            var startFrameAvg = GetStartPoint(10);
            _smoothedScore.Add(_scoreHistory.GetRange(startFrameAvg, _scoreHistory.Count - startFrameAvg).Average());
            TimePoint++;
        }
    }

    public int TimePoint { get; private set; }

    public IEnumerable<AverageSegment> GetAverageSegments(int iLength)
    {
        lock (_lock)
        {
            // TimePoint minus Count is the step of the oldest kept score, and adding GetStartPoint
            // moves to the first of the last iLength scores; with TimePoint 600, 501 scores and
            // iLength 100, the result is 600 - 501 + 401 = 500.
            var firstTimePoint = TimePoint - _scoreHistory.Count + GetStartPoint(iLength);
            // SkipWhile relies on segments being stored in time order, so the result starts at the
            // first segment ending at or after that step.
            return _segments.SkipWhile(x => x.EndTime < firstTimePoint).ToList();
        }
    }

    public IEnumerable<FocusPos> GetPositionHistory(int iLength)
    {
        lock (_lock)
        {
            var firstTimePoint = TimePoint - _scoreHistory.Count + GetStartPoint(iLength);
            return _positionHistory.SkipWhile(x => x.Time < firstTimePoint).ToList();
        }
    }

    /// <summary>
    /// A run of consecutive steps at one mean focuser position, with their scores; its statistics
    /// are read under its own lock, separate from the history's lock.
    /// </summary>
    public class AverageSegment
    {
        private readonly double? _previousPositon;
        private readonly List<double> _scores = new();

        public AverageSegment(double? previousPositon)
        {
            _previousPositon = previousPositon;
        }

        public int StartTime { get; private set; }
        public int EndTime { get; private set; }
        public double FocuserPosition { get; private set; }
        /// <summary>
        /// +1 when this position is above the previous segment's and -1 otherwise; it stays 0 for a
        /// first segment, which has no predecessor.
        /// </summary>
        public int TravelDirection { get; private set; }

        public double AverageScore
        {
            get
            {
                lock (_lock) return _scores.Average();
            }
        }

        public Brush GetBrush()
        {
            if (TravelDirection > 0) return Brushes.Green;
            if (TravelDirection < 0) return Brushes.Red;
            return Brushes.Black;
        }

        public Pen GetPen()
        {
            if (TravelDirection > 0) return Pens.Green;
            if (TravelDirection < 0) return Pens.Red;
            return Pens.Black;
        }

        public double StandardDeviation
        {
            get
            {
                lock (_lock)
                {
                    // Sample standard deviation with an n - 1 divisor, reported as 0 for two or
                    // fewer scores; for scores 1, 2 and 3 the mean is 2, the squared deviations
                    // sum to 2, and 2 / 2 gives 1.
                    if (_scores.Count <= 2) return 0.0;
                    // Taking the same lock again through AverageScore works because a C# lock is
                    // reentrant on the same thread.
                    var mean = AverageScore;
                    return Math.Sqrt(_scores.Select(x => Math.Pow(x - mean, 2)).Sum() / (_scores.Count - 1));
                }
            }
        }
        public double StandardDeviationOfMean
        {
            get
            {
                lock (_lock)
                {
                    if (_scores.Count <= 1) return 0.0;
                    // For example, a standard deviation of 1 over 3 scores gives 1 / sqrt(3),
                    // about 0.577.
                    return StandardDeviation / Math.Sqrt(_scores.Count);
                }
            }
        }

        private readonly object _lock = new();

        public bool Accept(double averagePos, int sampleTimePoint, double focusScore)
        {
            lock (_lock)
            {
                // A fresh segment has StartTime == EndTime == 0, which marks it empty, so its
                // first Accept always succeeds. EndTime is then one past the step, so the two
                // values stay different afterwards.
                if (StartTime == EndTime)
                {
                    StartTime = sampleTimePoint;
                    EndTime = sampleTimePoint + 1;
                    FocuserPosition = averagePos;
                    _scores.Add(focusScore);
                    if (_previousPositon is not null)
                    {
                        TravelDirection = averagePos > _previousPositon.Value ? 1 : -1;
                    }
                    return true;
                }

                // Exact double comparison: any change in mean position, however small, ends the
                // segment, and the caller opens a new one.
                if (averagePos != FocuserPosition) return false;

                EndTime = sampleTimePoint + 1;
                _scores.Add(focusScore);
                return true;
            }
        }
    }

    public List<double> GetScoreHistory()
    {
        // Copies are made under the lock so callers can enumerate them while AddData keeps
        // changing the lists.
        lock (_lock) return _scoreHistory.ToList();
    }

    public List<double> GetSmoothedScoreHistory()
    {
        lock (_lock) return _smoothedScore.ToList();
    }

    public int GetStartPoint(int iLength)
    {
        // Index of the first of the last iLength scores, clamped at 0; 501 scores with iLength 10
        // give 491.
        return Math.Max(0, _scoreHistory.Count - iLength);
    }

    public void Reset()
    {
        lock (_lock)
        {
            TimePoint = 0;
            _scoreHistory.Clear();
            _smoothedScore.Clear();
            _segments.Clear();
            _positionHistory.Clear();
        }
    }
}
