/*
 * Turns a focus-scoring model into bindable WPF state: persisted user settings are pushed into the
 * model, and each model update rebuilds score text and two OxyPlot charts. The charts are a
 * per-frame score history and a score-versus-focuser-position scatter. The constructor restores
 * settings keyed by the model's Name, subscribes to the model's OnUpdate and Shown events, and
 * runs one DoUpdate. Every later refresh goes through DoUpdate, which updates warnings and score
 * strings and calls UpdateHistoryModel and UpdateGraphModel. Those methods build fresh PlotModels,
 * carry the user's current zoom and pan over via RePanZoomAxis, and then swap them in through the
 * HistoryModel and GraphModel properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using RenreVia.Base;
using RenreVia.Base.Utilities;

namespace RenreVia.FrameTransforms.Focus
{
    // ReSharper disable once ClassTooBig
    sealed class FocusScoreViewModel : DispatcherObject, INotifyPropertyChanged
    {
        // ReSharper disable HeuristicUnreachableCode
        // ReSharper disable ConstantNullCoalescingCondition
        private readonly FocusScoreModel _model;
        /// <summary>
        /// Stored as a percentage; the model receives it divided by 100, so the default of 10
        /// reaches the model as 0.1.
        /// </summary>
        private readonly PersistedFloat _blackLevel;
        private readonly PersistedBool _reduceNoise;
        /// <summary>
        /// Index into AverageOptions, not the option itself.
        /// </summary>
        private readonly PersistedInt _averageOption;
        /// <summary>
        /// Holds one of the ValueSelections strings; only an exact match with "Best Score" switches
        /// the model to best values.
        /// </summary>
        private readonly PersistedString _valueSelection;
        private string _currentScore;
        private string _bestScore;
        private string _scoreDiff;
        private bool _noGraph;

        /// <summary>
        /// The views bind to these two models, and they are replaced wholesale on each update.
        /// </summary>
        private PlotModel _historyModel, _graphModelModel;

        private string _framesUsedText;

        public LambdaCommand ResetCommand { get; set; }

        public ObservableCollection<object> AverageOptions { get; }

        public ObservableCollection<float> AngularResolutions { get; }

        /// <summary>
        /// Width of the history chart's visible window, in frames.
        /// </summary>
        private const int _displayHistoryLength = 50;

        private string _warningText;

        private int _lineWidth;

        private Visibility _showBahtinovControls;
        private float _angularResolution;
        private bool _bahtinov;
        /// <summary>
        /// Set once DoUpdate has thrown; after that every DoUpdate returns at once, so a failing
        /// update is not retried on each later model event.
        /// </summary>
        private bool _dead;

        public FocusScoreViewModel(FocusScoreModel model)
        {
            // Each setting key includes the model's Name, so every scoring model keeps its own
            // stored values.
            _blackLevel = new PersistedFloat($"FocusScore.BlackLevel.{model.Name}", 10);
            _reduceNoise = new PersistedBool($"FocusScore.ReduceNoise.{model.Name}", true);
            _averageOption = new PersistedInt($"FocusScore.AverageOver.{model.Name}", 0);
            _valueSelection = new PersistedString($"FocusScore.ScoreSelection.{model.Name}", "Average Score");
            _model = model;
            // Model updates are routed through ModelOnOnUpdate, and showing the model clears its
            // history through Reset.
            _model.OnUpdate += ModelOnOnUpdate;
            _model.Shown += (s, a) => Reset();
            // ReSharper disable once AssignNullToNotNullAttribute - wrong inspection
            ResetCommand = new LambdaCommand(o => true, o => Reset());
            // Mixed list: TimeSpan entries and plain integers sit side by side, and the chosen
            // element is passed to SetAverageOption unchanged. The persisted AverageOption must
            // stay a valid index into these seven entries.
            AverageOptions = new ObservableCollection<object>
            {
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(5),
                1,
                5,
                10,
                20
            };

            ValueSelections = new ObservableCollection<string>
            {
                "Average Score",
                "Best Score"
            };
            ShowBahtinovControls = Visibility.Collapsed;
            // Bahtinov mode is picked by a case-insensitive "baht" substring in the model name. It
            // shows the extra controls, centres the history chart on zero and fixes the best score
            // at zero for bar colouring.
            _bahtinov = model.Name.ToLower().Contains("baht");
            if (_bahtinov)
            {
                ShowBahtinovControls = Visibility.Visible;
                // AngularResolutions, AngularResolution and LineWidth are only given values in
                // Bahtinov mode; otherwise AngularResolutions stays null.
                AngularResolutions = new ObservableCollection<float>
                {
                    1, 0.5f, 1/3f, 0.25f, 0.2f
                };
                AngularResolution = 1;
                LineWidth = 5;
            }

            // Pushes the restored settings into the model before the first DoUpdate, so the first
            // charts already reflect them.
            _model.BlackLevel = BlackLevel / 100;
            _model.ReduceNoise = ReduceNoise;
            _model.SetAverageOption(AverageOptions[AverageOption]);
            _model.UseBestValues = ValueSelection == ValueSelections[1];

            DoUpdate();
        }

        /// <summary>
        /// Clears the model's history, then redraws at once instead of waiting for the next model
        /// event.
        /// </summary>
        private void Reset()
        {
            _model.Reset();
            DoUpdate();
        }

        /// <summary>
        /// The class derives from DispatcherObject and binds to WPF, so the redraw is handed to
        /// RunInUIThread rather than run on the raising thread.
        /// </summary>
        private void ModelOnOnUpdate(object sender, EventArgs eventArgs)
        {
            this.RunInUIThread(DoUpdate);
        }

        private void DoUpdate()
        {
            try
            {
                if (_dead) return;
                // An error message replaces the whole update: charts and score strings keep their
                // previous contents until the model reports no error.
                if (!string.IsNullOrEmpty(_model.ErrorMessage))
                {
                    WarningText = _model.ErrorMessage;
                    return;
                }
                WarningText = "";
                UpdateHistoryModel();

                if (_model.GraphAvailable)
                {
                    UpdateGraphModel();
                    NoGraph = false;
                }
                else
                {
                    NoGraph = true;
                }

                BestScore = _model.BestScore.ToString("F3");
                CurrentScore = _model.CurrentScore.ToString("F3");
                ScoreDiff = _model.Delta.ToString("F3");
                // With zero frames the previous FramesUsedText is kept rather than cleared.
                if (_model.AveragedOverFrames > 0)
                {
                    FramesUsedText = $"Last sample : {_model.AveragedOverFrames} frames";
                }
            }
            catch (Exception)
            {
                // Marks the view model unusable and rethrows; later calls see _dead and do
                // nothing.
                _dead = true;
                throw;
            }
            
        }

        /// <summary>
        /// Builds the score-versus-position scatter. Each averaging segment lasting more than one
        /// time unit becomes a point with an error bar. Points are split by travel direction: green
        /// up-triangles for positive and red down-triangles for negative. Colour fades toward white
        /// as segments get older.
        /// </summary>
        private void UpdateGraphModel()
        {
            var model = new PlotModel();
            // Segments of one time unit or less are dropped. If none remain, the method returns
            // early and GraphModel is left as it was.
            var averageSegments =
                _model.History.GetAverageSegments(int.MaxValue).Where(x => x.EndTime - x.StartTime > 1).ToList();
            if (!averageSegments.Any()) return;
            var focusPositions = averageSegments.Select(x => x.FocuserPosition).ToList();
            var avgScores = averageSegments.Select(x => x.AverageScore).ToList();
            var xMin = focusPositions.Min();
            var xMax = focusPositions.Max();
            // The +1 keeps the axis from collapsing when every segment has the same position. For
            // a single position of 100, xDelta is 1 and the axis spans 99.9 to 100.1.
            var xDelta = xMax - xMin + 1;
            model.Axes.Add(new LinearAxis
            {
                Minimum = xMin - xDelta * 0.1, Maximum = xMax + xDelta * 0.1,
                IsAxisVisible = true, Position = AxisPosition.Bottom
            });

            var yMin = avgScores.Min();
            var yMax = avgScores.Max();

            // The +0.1 does the same for scores. For averages from 2 to 4, yDelta is 2.1 and the
            // axis spans 1.79 to 4.21.
            var yDelta = yMax - yMin + 0.1;
            model.Axes.Add(new LinearAxis
            {
                Minimum = yMin - yDelta*0.1,
                Maximum =  yMax + yDelta*0.1, IsAxisVisible = true, Position = AxisPosition.Left
            });

            var maxEnd = averageSegments.Max(x => x.EndTime);

            // Hidden colour axis mapping values 0..maxEnd onto a green-to-white palette;
            // approaching points store maxEnd - EndTime, so the newest segment maps to full green.
            model.Axes.Add(new LinearColorAxis
            {
                Minimum = 0, Maximum = maxEnd,
                Position = AxisPosition.Right,
                Key = "green",
                Palette = OxyPalette.Interpolate(100, Colors.Green.ToOxyColor(), Colors.White.ToOxyColor()),
                IsAxisVisible = false
            });
            var approachingAvg = new ScatterErrorSeries
            {
                MarkerType =MarkerType.Triangle,
                MarkerStroke =Colors.Green.ToOxyColor(),
                MarkerOutline = new[]
                {
                    new ScreenPoint(-1, 0.87),
                    new ScreenPoint(1, 0.87),
                    new ScreenPoint(0, -0.87),
                }
                ,
                ColorAxisKey = "green",
                ErrorBarStopWidth = 10,
                TrackerFormatString = "Direction : +ve\r\nFocuser Pos : {2:0}\r\nAverage Score : {4:0.000}\r\nEst. Score Error : +/- {ErrorY:0.000}\r\nAge : {6}"
            };

            foreach (var a in averageSegments.Where(x => x.TravelDirection >= 0))
            {
                if (a.EndTime - a.StartTime <= 1) continue;

                // The error bar is twice the standard deviation of the mean; the last argument is
                // the colour-axis value.
                var data = new ScatterErrorPoint(a.FocuserPosition, a.AverageScore, 0, a.StandardDeviationOfMean * 2,
                    10, maxEnd - a.EndTime);
                approachingAvg.Points.Add(data);
            }

            model.Series.Add(approachingAvg);

            // Second hidden colour axis for receding points, running white to red.
            model.Axes.Add(new LinearColorAxis
            {
                Minimum = 0, Maximum = maxEnd,
                Position = AxisPosition.Right,
                Key = "red",
                Palette = OxyPalette.Interpolate(100, Colors.White.ToOxyColor(), Colors.Red.ToOxyColor()),
                IsAxisVisible = false
            });
            var receedingAvg = new ScatterErrorSeries
            {
                MarkerType =MarkerType.Custom,
                MarkerStroke =Colors.Red.ToOxyColor(),
                MarkerOutline = new[]
                {
                    new ScreenPoint(-1, -0.87),
                    new ScreenPoint(1, -0.87),
                    new ScreenPoint(0, 0.87),
                }
                ,
                ColorAxisKey = "red",
                ErrorBarStopWidth = 10,
                TrackerFormatString = "Direction : -ve\r\nFocuser Pos : {2:0}\r\nAverage Score : {4:0.000}\r\nEst. Score Error : +/- {ErrorY:0.000}\r\nAge : {6}"
            };
            foreach (var a in averageSegments.Where(x => x.TravelDirection < 0))
            {
                if (a.EndTime - a.StartTime <= 1) continue;
                // Receding points store EndTime itself against the white-to-red palette, so the
                // newest segment (EndTime == maxEnd) is full red and older ones are paler.
                var data = new ScatterErrorPoint(a.FocuserPosition, a.AverageScore, 0, a.StandardDeviationOfMean * 2,
                    10, a.EndTime);
                receedingAvg.Points.Add(data);
            }

            model.Series.Add(receedingAvg);

            // While the current view shows the pan or zoom-rectangle cursor the user is
            // interacting, so the new model is discarded, annotations included, and the old chart
            // stays in place.
            var baseCtrl = GraphModel?.PlotView as PlotBase;
            if (baseCtrl != null)
            {
                if (baseCtrl.Cursor == baseCtrl.PanCursor) return;
                if (baseCtrl.Cursor == baseCtrl.ZoomRectangleCursor) return;
            }
            // The first axis found for each direction is the position axis and the score axis; the
            // user's zoom and pan on both carry over to the new model.
            RePanZoomAxis(GraphModel, model, x => x.IsHorizontal());
            RePanZoomAxis(GraphModel, model, x => x.IsVertical());

            var curPoint = new PolylineAnnotation();

            // The last segment gives the current position and travel direction, used for the
            // marker line and arrow.
            var xPos = focusPositions.LastOrDefault();
            var direction = averageSegments.Select(x => x.TravelDirection).LastOrDefault();
            // Axes[1] is the score axis because it was added second; the dashed line spans its
            // whole configured range.
            curPoint.Points.Add(new DataPoint(xPos, model.Axes[1].Minimum));
            curPoint.Points.Add(new DataPoint(xPos, model.Axes[1].Maximum));
            curPoint.LineStyle = LineStyle.DashDot;
            var c = (direction >= 0 ? Colors.Green : Colors.Red).ToOxyColor();
            curPoint.Color = c;
            curPoint.Text = "Current Focuser Position";
            model.Annotations.Add(curPoint);

            var arrow = new ArrowAnnotation();
            // The arrow sits at 10% of the score range above the bottom. Its length is one
            // twentieth of the position range multiplied by the travel direction, so it points the
            // way the focuser moves and has zero length when the direction is 0.
            var arrowY = model.Axes[1].Minimum + (model.Axes[1].Maximum - model.Axes[1].Minimum) * 0.1;
            arrow.StartPoint = new DataPoint(xPos, arrowY);
            var arrowSize = (model.Axes[0].Maximum - model.Axes[0].Minimum)/20;
            arrow.EndPoint = new DataPoint(xPos + arrowSize * direction, arrowY);
            arrow.Color = c;
            model.Annotations.Add(arrow);

            GraphModel = model;
        }

        /// <summary>
        /// Builds the rolling per-frame chart: one coloured bar per stored score, plus either a
        /// focuser-position step trace with average-score steps or a smoothed score line when no
        /// positions were recorded.
        /// </summary>
        private void UpdateHistoryModel()
        {
            // Create the plot model
            var tmp = new PlotModel
            { LegendPlacement = LegendPlacement.Inside, LegendPosition = LegendPosition.TopLeft };

            // TimePoint is the running frame count and places the newest bar.
            var current = _model.History.TimePoint;

            // Keeps the window 50 frames wide and never starting below zero. At TimePoint 30 the
            // axis runs from -0.5 to 49.5; at 120 it runs from 69.5 to 119.5, following the newest
            // frames.
            var max = Math.Max(current, _displayHistoryLength);

            // Make the graph always display the previous 50 frames 
            tmp.Axes.Add(new LinearAxis
            {
                MinorStep = 1,
                IsAxisVisible = false,
                Minimum = max - _displayHistoryLength - 0.5,
                Maximum = max - 0.5,
                Position = AxisPosition.Bottom
            });

            var scores = _model.History.GetScoreHistory();
            // DefaultIfEmpty makes both bounds 0 when there are no scores, so Max and Min do not
            // throw.
            var upperBound = scores.DefaultIfEmpty().Max();
            var lowerBound = scores.DefaultIfEmpty().Min();
            if (_bahtinov)
            {
                // Bahtinov scores are drawn symmetric about zero. Bounds of -1 and 3 become -3 and
                // 3.
                var bound = Math.Max(Math.Abs(upperBound), Math.Abs(lowerBound));
                lowerBound = -bound;
                upperBound = bound;
            }

            // Pads by 10% of the span plus 0.1 on each side; for scores 2 to 4 the axis runs from
            // 1.7 to 4.3.
            tmp.Axes.Add(new LinearAxis
            { Minimum = lowerBound - (upperBound - lowerBound) * 0.1 - 0.1, Maximum = upperBound + (upperBound - lowerBound) * 0.1+0.1, IsAxisVisible = true });

            var rectangleBarSeries = new NoTrackerRectangleBarSeries
            {
                Title = "Series 1", StrokeThickness = 1,
                FontSize = 16,
                FontWeight = 700,
                RenderInLegend = false
            };

            var scoreDefinition = _model.ScoreDefinition;
            // The score definition decides whether higher or lower is better; bar colour comes
            // from each score's distance from the worst, relative to the best-to-worst distance.
            var bestScore = scoreDefinition.SelectBestFrom(scores);
            if (_bahtinov)
            {
                bestScore = 0.0;
            }
            var worst = scoreDefinition.SelectWorstFrom(scores);
            var range = scoreDefinition.CalculateDelta(bestScore, worst);
            // Offset so the last bar ends at TimePoint. With 40 stored scores at TimePoint 100,
            // the bars cover 60 to 100.
            var offset = current - scores.Count;
            
            foreach (var bar in scores.Select((x, i) => new RectangleBarItem(i + offset, 0, i + offset + 1, x)
            {
                Color = GetBarColor(scoreDefinition.CalculateDelta(x, worst), range).ToOxyColor()
            }))
            {
                rectangleBarSeries.Items.Add(bar);
            }

            tmp.Series.Add(rectangleBarSeries);

            var posHistory = _model.History.GetPositionHistory(int.MaxValue).ToList();
            // A single non-null position anywhere in the history selects the position trace and
            // average steps over the smoothed line.
            if (posHistory.Any(x=>x.Position != null))
            {
                BuildFocuserPositionTrace(tmp, posHistory);
                // Build average lines
                BuildAverageScoreLine(tmp);
            }
            else
            {
                BuildSmoothedScoreLine(tmp);
            }
            

            // Same interaction guard as the scatter: while the user pans or zooms, the freshly
            // built history model is discarded.
            var baseCtrl = HistoryModel?.PlotView as PlotBase;
            if (baseCtrl != null)
            {
                if (baseCtrl.Cursor == baseCtrl.PanCursor) return;
                if (baseCtrl.Cursor == baseCtrl.ZoomRectangleCursor) return;
            }
            // Only the time axis carries over, so the score axis always rescales to the new data.
            RePanZoomAxis(HistoryModel, tmp, x => x.IsHorizontal());

            HistoryModel = tmp;
        }

        /// <summary>
        /// Copies the user's zoom and pan from an old axis to the matching axis of a replacement
        /// model. A user zoom is detected when the old axis's configured Minimum differs from its
        /// ActualMinimum. The zoom factor is configured span divided by actual span, so a user who
        /// zoomed to show half the range gives a factor of 2.
        /// </summary>
        private static void RePanZoomAxis(PlotModel oldModel, PlotModel newModel, Func<Axis,bool> axisSelector)
        {
            if (oldModel == null || newModel == null) return;
            // First throws if no axis matches the selector, so both models must have one.
            var oldAxis = oldModel.Axes.First(axisSelector);
            var newAxis = newModel.Axes.First(axisSelector);
            if (oldAxis.Minimum != oldAxis.ActualMinimum)
            {
                var zoom = (oldAxis.Maximum - oldAxis.Minimum)/(oldAxis.ActualMaximum - oldAxis.ActualMinimum);
                var oldMin = oldAxis.ActualMinimum;
                // The new axis has no actual range or scale until it is first laid out. The
                // correction therefore waits for the first TransformChanged and removes its
                // handler afterwards, so later user pans are not undone.
                newAxis.TransformChanged += AutoUnsubscribeDelegate
                ( x => newAxis.TransformChanged -= x,
                    () =>
                    {
                        newAxis.ZoomAt(zoom, 0);
                        var delta = newAxis.ActualMinimum - oldMin;
                        // Pans by the gap between the new and old actual minimum, scaled into
                        // screen units, so the view starts where it did before.
                        newAxis.Pan(delta * newAxis.Scale);
                    });
            }
        }

        /// <summary>
        /// Builds a handler that runs the action once and then detaches itself. The variable is
        /// declared first so the lambda can pass its own reference to unsubscribe.
        /// </summary>
        private static EventHandler AutoUnsubscribeDelegate(Action<EventHandler> unsubscribe, Action action)
        {
            EventHandler result = null;
            result = (s, a) =>
            {
                action();
                unsubscribe(result);
            };
            return result;
        }

        private void BuildAverageScoreLine(PlotModel model)
        {
            // Unlike the scatter, every segment is drawn here, including short ones.
            var averageSegments = _model.History.GetAverageSegments(int.MaxValue).ToList();
            if (!averageSegments.Any()) return;
            var avgLine = new StairStepSeries
            {
                Color = Colors.Blue.ToOxyColor(),
                Title = "Average Score",
                FontSize = 14,
                VerticalLineStyle = LineStyle.Dot,
                VerticalStrokeThickness = 1,
                TrackerFormatString = "{0} : {4:0.000}"
            };
            foreach (var seg in averageSegments)
            {
                // Each segment becomes a flat step from its start to its end time, both shifted
                // half a unit left.
                avgLine.Points.Add(new DataPoint(seg.StartTime - 0.5, seg.AverageScore));
                avgLine.Points.Add(new DataPoint(seg.EndTime - 0.5, seg.AverageScore));
            }
            model.Series.Add(avgLine);
        }

        private void BuildSmoothedScoreLine(PlotModel model)
        {
            // Build trace of smoothed moving average
            var smooth = _model.History.GetSmoothedScoreHistory();
            var averLine = new LineSeries
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                Color = Colors.Blue.ToOxyColor(),
                Title = "Average", 
                TrackerFormatString= "Average over preceding 10 samples\r\nSample # : {2}\r\n Score : {4:0.000}"
            };
            // Offset so the last smoothed value sits at TimePoint, matching the bars' right-hand
            // end.
            var off = _model.History.TimePoint - smooth.Count;
            for (int i = 0; i < smooth.Count; i++)
            {
                averLine.Points.Add(new DataPoint(i + off, smooth[i]));
            }
            model.Series.Add(averLine);
        }

        /// <summary>
        /// Draws focuser position as a bold black step line on its own right-hand axis, keyed
        /// "focusPos" so it scales independently of scores.
        /// </summary>
        private static void BuildFocuserPositionTrace(PlotModel model, List<FocusHistory.FocusPos> positions)
        {
            // Build focuser trace on top
            model.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Right,
                Key = "focusPos",
                MinimumPadding = 0.1,
                MaximumPadding = 0.1
            });
            var lineSeries = new StairStepSeries
            {
                YAxisKey = "focusPos",
                LabelFormatString = "{1:0}",
                Color = Colors.Black.ToOxyColor(),
                FontSize = 14,
                Title = "Focuser Position",
                VerticalLineStyle = LineStyle.Dot,
                VerticalStrokeThickness = 1,
                FontWeight = 700,
                TrackerFormatString="{0} : {4}"
            };
            double? lastPos = null;
            double lastX = double.MinValue;
            foreach (var pos in positions)
            {
                // Frames without a position are skipped and do not break the line.
                if (pos.Position == null) continue;
                var x = pos.Time - 0.5;
                // A point is added only when the position changes; the step series holds each
                // value until the next change.
                if (pos.Position != lastPos)
                {
                    lineSeries.Points.Add(new DataPoint(x, pos.Position.Value));
                }
                lastPos = pos.Position;
                lastX = x;
            }
            // Closing point at the last frame's time, so the final step reaches the newest frame
            // instead of ending at its last change.
            if (lastPos != null)
            {
                lineSeries.Points.Add(new DataPoint(lastX, lastPos.Value));
            }
            model.Series.Add(lineSeries);
        }

        /// <summary>
        /// Maps a score's distance from the worst, as a fraction of the best-to-worst range, to a
        /// colour. Below 0.5 is red, 0.5 to 0.8 blends red to yellow, and from 0.8 up blends yellow
        /// to light green. A zero range, such as a single score, is green.
        /// </summary>
        private static Color GetBarColor(double currentscore, double range)
        {
            if (range == 0) return Colors.Green;
            var c = currentscore/range;
            if (c < 0.5)
            {
                return Colors.Red;
            }

            if (c < 0.8)
            {
                // Rescales 0.5..0.8 to 0..1; c = 0.65 gives 0.5, halfway between red and yellow.
                return ColorBlend(Colors.Red, Colors.Yellow, (c - 0.5)/0.3);
            }

            return ColorBlend(Colors.Yellow, Colors.LightGreen, (c - 0.8) / 0.2);
        }

        private static Color ColorBlend(Color c1, Color c2, double frac)
        {
            // Blends each RGB channel separately; alpha comes from Color.FromRgb, so it is opaque.
            return Color.FromRgb(Blend(c1.R,c2.R,frac), Blend(c1.G, c2.G, frac), Blend(c1.B, c2.B, frac));
        }

        private static byte Blend(int p1, int p2, double frac)
        {
            // Linear interpolation truncated toward zero: red (255) to yellow (255) green channel
            // 0 to 255 at 0.5 gives 127.
            return (byte)((int)((p2 - p1)*frac) + p1);
        }

        public double BlackLevel
        {
            // Exposed as double for binding while stored as float; each change is also pushed to
            // the model as a fraction.
            get { return (float) (PersistedValue<float>) _blackLevel; }
            set
            {
                // Comparing first avoids a store write and a change notification when the binding
                // echoes the same value.
                if (value.Equals((float) (PersistedValue<float>) _blackLevel)) return;
                ((PersistedValue<float>) _blackLevel).Value = (float)value;
                OnPropertyChanged(nameof(BlackLevel));
                _model.BlackLevel = (float) (PersistedValue<float>) _blackLevel/100.0;
            }
        }

        public bool ReduceNoise
        {
            get { return ((PersistedValue<bool>) _reduceNoise); }
            set
            {
                if (value == (PersistedValue<bool>) _reduceNoise) return;
                ((PersistedValue<bool>) _reduceNoise).Value = value;
                OnPropertyChanged(nameof(ReduceNoise));
                // Each change is persisted, announced, and then applied to the model.
                _model.ReduceNoise = ((PersistedValue<bool>) _reduceNoise);
            }
        }

        public int AverageOption
        {
            get { return ((PersistedValue<int>) _averageOption); }
            set
            {
                if (value == (PersistedValue<int>) _averageOption) return;
                ((PersistedValue<int>) _averageOption).Value = value;
                OnPropertyChanged(nameof(AverageOption));
                // The new index selects the option from AverageOptions; it must lie within that
                // list.
                _model.SetAverageOption(AverageOptions[(PersistedValue<int>) _averageOption]);
            }
        }

        public string ValueSelection
        {
            get { return ((PersistedValue<string>) _valueSelection); }
            set
            {
                if (value == (PersistedValue<string>) _valueSelection) return;
                ((PersistedValue<string>) _valueSelection).Value = value;
                OnPropertyChanged(nameof(ValueSelection));
                // Compares against the literal, while the constructor compares against
                // ValueSelections[1]; both resolve to the same string.
                _model.UseBestValues = (PersistedValue<string>)_valueSelection == "Best Score";
            }
        }

        /// <summary>
        /// Score strings are preformatted to three decimals by DoUpdate.
        /// </summary>
        public string CurrentScore
        {
            get => _currentScore;
            set
            {
                if (value.Equals(_currentScore)) return;
                _currentScore = value;
                OnPropertyChanged(nameof(CurrentScore));
            }
        }

        public string BestScore
        {
            get => _bestScore;
            set
            {
                if (value.Equals(_bestScore)) return;
                _bestScore = value;
                OnPropertyChanged(nameof(BestScore));
            }
        }

        public string ScoreDiff
        {
            get => _scoreDiff;
            set
            {
                if (value.Equals(_scoreDiff)) return;
                _scoreDiff = value;
                OnPropertyChanged(nameof(ScoreDiff));
            }
        }

        public bool NoGraph
        {
            get
            {
                return _noGraph;
            }
            set
            {
                if (value == _noGraph) return;
                _noGraph = value;
                OnPropertyChanged(nameof(NoGraph));
            }
        }

        /// <summary>
        /// Replaced on each accepted update; views bind to it and redraw when notified.
        /// </summary>
        public PlotModel HistoryModel
        {
            // ReSharper disable once AnnotateCanBeNullTypeMember
            get => _historyModel;
            set
            {
                if (Equals(value, _historyModel)) return;
                _historyModel = value;
                OnPropertyChanged(nameof(HistoryModel));
            }
        }

        public PlotModel GraphModel
        {
            // ReSharper disable once AnnotateCanBeNullTypeMember
            get => _graphModelModel;
            set
            {
                if (Equals(value, _graphModelModel)) return;
                _graphModelModel = value;
                OnPropertyChanged(nameof(GraphModel));
            }
        }

        /// <summary>
        /// Returns a new controller on every read, bound to a fixed mouse and keyboard scheme.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public PlotController HistoryController
        {
            get
            {
                var controller = new PlotController();
                controller.UnbindAll();
                controller.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);
                // Double left-click resets the view.
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, 2,
                                         PlotCommands.ResetAt);
                // Left drag pans and right or middle drag zooms a rectangle. These are the cursors
                // that the update methods check to skip swapping charts mid-gesture.
                controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
                controller.BindMouseWheel(PlotCommands.ZoomWheel);
                controller.BindMouseDown(OxyMouseButton.Middle, PlotCommands.ZoomRectangle);
                controller.BindMouseDown(OxyMouseButton.Right, PlotCommands.ZoomRectangle);
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control | OxyModifierKeys.Alt,
                                         PlotCommands.ZoomRectangle);
                controller.BindKeyDown(OxyKey.Left, PlotCommands.PanLeft);
                controller.BindKeyDown(OxyKey.Right, PlotCommands.PanRight);
                controller.BindKeyDown(OxyKey.Up, PlotCommands.PanUp);
                controller.BindKeyDown(OxyKey.Down, PlotCommands.PanDown);
                return controller;
            }
        }

        public ObservableCollection<string> ValueSelections { get; private set; }

        public string FramesUsedText
        {
            get
            {
                return _framesUsedText;
            }
            set
            {
                if (value == _framesUsedText) return;
                _framesUsedText = value;
                OnPropertyChanged(nameof(FramesUsedText));
            }
        }

        public string HelpText
        {
            // ReSharper disable once AnnotateCanBeNullTypeMember
            get { return _model.HelpText; }
        }

        public string WarningText
        {
            get { return _warningText; }
            set
            {
                if (value == _warningText) return;
                _warningText = value;
                OnPropertyChanged(nameof(WarningText));
            }
        }

        /// <summary>
        /// Set only in Bahtinov mode, where the constructor gives it 5.
        /// </summary>
        public int LineWidth
        {
            get { return _lineWidth; }
            set
            {
                if (value == _lineWidth) return;
                _lineWidth = value;
                OnPropertyChanged(nameof(LineWidth));
            }
        }

        public Visibility ShowBahtinovControls
        {
            get { return _showBahtinovControls; }
            set
            {
                if (value == _showBahtinovControls) return;
                _showBahtinovControls = value;
                OnPropertyChanged(nameof(ShowBahtinovControls));
            }
        }

        /// <summary>
        /// Set only in Bahtinov mode; starts at 1, the first entry of AngularResolutions.
        /// </summary>
        public float AngularResolution
        {
            get { return _angularResolution; }
            set
            {
                if (value.Equals(_angularResolution)) return;
                _angularResolution = value;
                OnPropertyChanged(nameof(AngularResolution));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after each real change; the setters skip the call when the value is unchanged.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
