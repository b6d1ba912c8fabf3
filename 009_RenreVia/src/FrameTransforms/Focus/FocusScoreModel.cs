/*
 * Turns the per-frame focus events of one FocusScoreTransformBase into averaged readings. Frame
 * scores collect in a buffer until the chosen number of frames or seconds is reached. The mean, or
 * the transform's best score when UseBestValues is set, then goes into History with the focuser
 * positions seen meanwhile, after which the best score and delta are recomputed and OnUpdate
 * fires. An error message from the transform is published instead and clears the score buffer.
 * Black level and noise reduction settings pass straight through to the transform.
 */
namespace RenreVia.FrameTransforms.Focus;

using System;
using System.Collections.Generic;
using System.Linq;

public class FocusScoreModel
{
    private readonly List<double> _scores = new List<double>();
    /// <summary>
    /// Parallel lists for the current interval: the elapsed seconds at which each new focuser
    /// position appeared, and that position.
    /// </summary>
    private readonly List<double> _delays = new List<double>();
    private readonly List<double?> _focusPositions = new();

    private FocusScoreTransformBase _transform;
    private DateTime _startCollectingTime;
    /// <summary>
    /// False by default and SecondsToAverage starts at 1.0, so readings are averaged over
    /// one-second intervals until SetAverageOption is called.
    /// </summary>
    private bool _averageUseFrameCount;
    private int _framesToAverage;
    private object _lock = new();

    public FocusHistory History { get; } = new();

    public FocusScoreModel(FocusScoreTransformBase transform)
    {
        _transform = transform;
        _transform.FocusModel = this;
        transform.OnFocusScore += TransformOnOnFocusScore;
        transform.ActiveChanged += TransformOnActiveChanged;
        SecondsToAverage = 1.0;
    }

    private void TransformOnActiveChanged(object sender, ActiveEventArgs activeEventArgs)
    {
        if (activeEventArgs.Active)
        {
            Shown?.Invoke(this, null);
        }
    }

    public event EventHandler<EventArgs> Shown;

    public event EventHandler<EventArgs> OnUpdate;

    private void TransformOnOnFocusScore(object sender, FocusScoreEventArgs e)
    {
        lock (_lock)
        {
            // On an error, only the score buffer is cleared and the interval clock restarts; the
            // message goes out through OnUpdate and nothing is added to History.
            if (!string.IsNullOrEmpty(e.Message))
            {
                _scores.Clear();
                _startCollectingTime = DateTime.UtcNow;

                ErrorMessage = e.Message;
                OnUpdate?.Invoke(this, null);
                return;
            }

            ErrorMessage = null;
            _scores.Add(e.Value);
            var elapsed = (DateTime.UtcNow - this._startCollectingTime).TotalSeconds;
            // After a 30 second gap (30 seconds past the averaging interval when that is longer)
            // the interval clock restarts, so a stale start time cannot swallow new frames in one huge interval.
            if (elapsed > (SecondsToAverage < 30 ? 30 : SecondsToAverage + 30))
            {
                _startCollectingTime = DateTime.UtcNow;
                elapsed = 0;
            }
            // A position is recorded only when it differs from the last one recorded in this
            // interval, so a focuser that stands still adds a single entry.
            if (e.FocusValue.HasValue && (!_focusPositions.Any() || e.FocusValue.Value != _focusPositions.Last())) {
                _delays.Add(elapsed);
                _focusPositions.Add(e.FocusValue);
            }
            if (_scores.Count > 0)
            {
                // Frame mode completes when the buffer holds _framesToAverage scores, and time
                // mode when more than SecondsToAverage seconds have passed since the interval
                // started.
                if (_averageUseFrameCount ? (_scores.Count >= _framesToAverage) : (elapsed > SecondsToAverage))
                {
                    var best = _transform.ScoreDefinition.SelectBestFrom(_scores);
                    this.AveragedOverFrames = _scores.Count;
                    // One history point is added per interval, after which all three buffers and
                    // the clock restart for the next interval.
                    AddScore(UseBestValues ? best : _scores.Average(), GetFocusTimes(elapsed), _focusPositions);
                    _scores.Clear();
                    _delays.Clear();
                    _focusPositions.Clear();
                    _startCollectingTime = DateTime.UtcNow;

                    OnUpdate?.Invoke(this, null);
                }
            }
        }
    }

    private List<double> GetFocusTimes(double elapsed)
    {
        // A single position change is placed mid-interval at 0.5. Otherwise each delay becomes a
        // fraction of the interval: delays 0.2 and 0.8 with elapsed 1.6 give 0.125 and 0.5.
        if (_delays.Count == 1) return new List<double> { 0.5 };

        return _delays.Select(x => x / elapsed).ToList();
    }

    private void AddScore(double score, List<double> times, List<double?> focusPositions)
    {
        History.AddData(score, times, focusPositions);
        CurrentScore = score;
        var hist = History.GetScoreHistory();
        // BestScore is chosen from the whole kept score history, and Delta compares it with the
        // new score through the same ScoreDefinition.
        this.BestScore = _transform.ScoreDefinition.SelectBestFrom(hist);
        this.Delta = _transform.ScoreDefinition.CalculateDelta(BestScore, score);
        // int.MaxValue makes GetStartPoint return 0, so the whole position history is checked; the
        // graph becomes available once any entry has a known position.
        GraphAvailable = History.GetPositionHistory(int.MaxValue).Any(x => x.Position.HasValue);
    }

    public IBestScoreDefinition ScoreDefinition => _transform.ScoreDefinition;
    public string ErrorMessage { get; set; }
    public bool GraphAvailable { get; private set; }
    public double Delta { get; private set; }
    public double BestScore { get; private set; }
    public double CurrentScore { get; private set; }
    public int AveragedOverFrames { get; private set; }
    public bool UseBestValues { get; set; }
    public double BlackLevel { get => _transform.BlackLevel; set => _transform.BlackLevel = value; }
    public bool ReduceNoise { get => _transform.ApplyNoiseReduction; set => _transform.ApplyNoiseReduction = value; }

    public double SecondsToAverage { get; set; }

    public void Reset()
    {
        lock (_lock)
        {
            _scores.Clear();
            _delays.Clear();
            _focusPositions.Clear();
            History.Reset();
        }
    }

    public void SetAverageOption(object averageOption)
    {
        // An int selects frame-count mode and a TimeSpan selects time mode; any other value leaves
        // the current mode unchanged. In frame mode, SecondsToAverage still sets the 30-second gap
        // rule.
        if (averageOption is int i)
        {
            this._framesToAverage = i;
            _averageUseFrameCount = true;
        }
        else if (averageOption is TimeSpan ts)
        {
            SecondsToAverage = ts.TotalSeconds;
            _averageUseFrameCount = false;
        }
    }

    public string HelpText => _transform.GetHelpText();

    /// <summary>
    /// Spaces are removed, so "Bahtinov Mask" becomes "BahtinovMask".
    /// </summary>
    public string Name => _transform.TransformName.Replace(" ", "");
}
