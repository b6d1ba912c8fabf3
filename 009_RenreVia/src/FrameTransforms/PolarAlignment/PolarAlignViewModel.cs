/*
 * Presents the alignment model to a WPF view. The Next and Reset commands step or clear the
 * model's stage, and the string properties turn the stage, the latest frame's solve result and the
 * computed offsets into display text. Every getter reads the model directly, so nothing is cached
 * here. When the model raises StageChanged or FrameProcessed, the view model re-evaluates both
 * commands' enabled state and announces a change of all properties at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenreVia.Base;
using RenreVia.ImageProcessing;

namespace RenreVia.FrameTransforms.PolarAlignment
{
    /// <summary>
    /// Drives the polar alignment steps (first frame, second frame after turning the RA axis,
    /// then adjusting the mount) and shows each step's solve and the remaining pole error.
    /// </summary>
    internal class PolarAlignViewModel : INotifyPropertyChanged
    {
        private readonly PolarAlignmentModel _model;

        public PolarAlignViewModel(PolarAlignmentModel model)
        {
            _model = model;
            // Next is enabled in every stage except Adjust, and Reset in every stage except None;
            // Next() does the stepping.
            NextCommand = new LambdaCommand(o => _model.Stage != AlignmentStage.Adjust, o => Next());
            ResetCommand = new LambdaCommand(o => _model.Stage != AlignmentStage.None, o => _model.Reset());
            _model.StageChanged += (s, e) =>
            {
                NextCommand.SendCanExecuteChanged();
                ResetCommand.SendCanExecuteChanged();
                // A null property name tells WPF bindings that every property may have changed, so
                // NextText, Instructions, FrameStatus and the solve texts all refresh together.
                OnPropertyChanged(null);
            };
            _model.FrameProcessed += (s, e) => OnPropertyChanged(null);
        }

        public LambdaCommand NextCommand { get; }
        public LambdaCommand ResetCommand { get; }

        /// <summary>
        /// Leaving First or Second needs the latest frame to have solved, so pressing Next on an
        /// unsolved frame leaves the stage as it is. Adjust has no case because NextCommand is
        /// disabled there.
        /// </summary>
        private void Next()
        {
            switch (_model.Stage)
            {
                case AlignmentStage.None:
                    _model.Stage = AlignmentStage.First;
                    break;
                case AlignmentStage.First:
                    if (_model.LatestFrameStatus)
                        _model.Stage = AlignmentStage.Second;
                    break;
                case AlignmentStage.Second:
                    if (_model.LatestFrameStatus)
                        _model.Stage = AlignmentStage.Adjust;
                    break;
            }
        }

        public string NextText
        {
            get
            {
                switch (_model.Stage)
                {
                    case AlignmentStage.None: return "Start";
                    case AlignmentStage.First: return "Next: rotate RA";
                    case AlignmentStage.Second: return "Next: adjust";
                    default: return "Adjusting";
                }
            }
        }

        public string Instructions
        {
            get
            {
                switch (_model.Stage)
                {
                    case AlignmentStage.None:
                        return "Point the mount at the pole, then press Start.";
                    case AlignmentStage.First:
                        return _model.LatestFrameStatus
                            ? "First frame solved. Rotate the RA axis by about 90 degrees, then press Next."
                            : "Solving the first frame...";
                    case AlignmentStage.Second:
                        return _model.LatestFrameStatus
                            ? "Second frame solved. Press Next to start adjusting."
                            : "Solving the second frame...";
                    default:
                        return "Move the mount's altitude and azimuth adjusters to bring the pole onto the target.";
                }
            }
        }

        public bool Southern
        {
            get => _model.Hemisphere == Hemisphere.Southern;
            set
            {
                _model.Hemisphere = value ? Hemisphere.Southern : Hemisphere.Northern;
                // Only Southern is announced here; other text changes arrive through the model's
                // events.
                OnPropertyChanged(nameof(Southern));
            }
        }

        public int MinStarWidth { get => _model.MinStarWidth; set => _model.MinStarWidth = value; }
        public int MaxStarWidth { get => _model.MaxStarWidth; set => _model.MaxStarWidth = value; }
        public float GaussianBlurAmount { get => _model.GaussianBlurAmount; set => _model.GaussianBlurAmount = value; }
        public int BlackThreshold { get => _model.BlackThreshold; set => _model.BlackThreshold = value; }
        public string DigitalGain { get => _model.DigitalGain; set => _model.DigitalGain = value; }
        public IEnumerable<string> DigitalGains { get; } = new[] { "Off", "2x", "3x" };

        /// <summary>
        /// Empty in the None stage, so no solve status shows before Start.
        /// </summary>
        public string FrameStatus => _model.Stage == AlignmentStage.None ? "" : _model.LatestFrameStatus ? "Solved" : "Not solved";

        public string FirstSolve => Describe(_model.GetFirstSummary());
        public string SecondSolve => Describe(_model.GetSecondSummary());

        /// <summary>
        /// The offset is multiplied by 60 for the arcmin label, e.g. 0.25 shows as "Pole error:
        /// 15.0 arcmin"; the text is empty until the model reports an offset.
        /// </summary>
        public string PolarError => _model.OffsetCalculated ? $"Pole error: {_model.PolarOffset * 60:0.0} arcmin" : "";

        public string AltAzError
        {
            get
            {
                if (!_model.OffsetCalculated)
                    return "";
                var offset = _model.AltAzOffset;
                // The two-section format always prints a sign: Y = -0.02 gives "-1.2" and X = 0.01
                // gives "+0.6"; zero takes the first section and shows "+0.0".
                return $"Altitude {offset.Y * 60:+0.0;-0.0} arcmin, azimuth {offset.X * 60:+0.0;-0.0} arcmin";
            }
        }

        /// <summary>
        /// A null summary gives empty text. DegreesPerPixel times 3600 is shown per pixel, e.g.
        /// 0.0005 becomes 1.8"/px.
        /// </summary>
        private static string Describe(TransformSummary summary)
        {
            if (summary == null)
                return "";
            return summary.Solved
                ? $"{summary.UsedStars} of {summary.StarCount} stars, {summary.DegreesPerPixel * 3600:0.0}\"/px, {summary.TimeMs} ms"
                : $"Not solved ({summary.StarCount} stars)";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
