/*
 * Runs a polar-alignment routine over incoming camera frames and draws its results onto each
 * frame. Frames reach the transform either through ProcessFrame, which first debayers raw frames
 * or expands single-plane frames to three planes, or through TransformFrame, which wraps a raw
 * buffer. Both paths pass the frame to the model's HandleFrame. While a stage is active,
 * HandleFrame rebuilds the star detector from the persisted settings, solves the frame for that
 * stage and draws the aligner's markup onto the bitmap. The settings panel is a WPF control whose
 * view model wraps the same model instance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.ImageProcessing;
using RenreVia.UI;

namespace RenreVia.FrameTransforms.PolarAlignment
{
    internal class PolarAlignmentModel
    {
        /// <summary>
        /// Each setting is stored under its own key, so values survive restarts; the second
        /// argument is the default used when nothing is stored yet.
        /// </summary>
        private readonly PersistedBool _southernHemisphere = new PersistedBool("Polar.SouthernHemisphere", false);
        private readonly PersistedInt _maxStarWidth = new PersistedInt("Polar.MaxStarWidth", 16);
        private readonly PersistedInt _minStarWidth = new PersistedInt("Polar.MinStarWidth", 1);
        private readonly PersistedFloat _gaussianBlurAmount = new PersistedFloat("Polar.GaussianBlurAmount", 1);
        private readonly PersistedString _digitalGain = new PersistedString("Polar.DigitalGain", "Off");
        private readonly PersistedInt _blackThreshold = new PersistedInt("Polar.BlackThreshold", 50);
        public PolarAlignmentModel()
        {
            // Properties such as OffsetCalculated and PolarOffset read _polarAligner directly, so
            // the aligner must exist before anything else touches the model.
            Reset();
        }

        public void Reset()
        {
            // A new aligner replaces the old one, so any earlier solved stages are no longer used,
            // and the stage goes back to idle.
            CreateAligner();
            Stage = AlignmentStage.None;
        }

        private void CreateAligner()
        {
            _polarAligner =
                new PolarAligner(CreateStarDetector(), Hemisphere == Hemisphere.Southern);
        }
        
        private PolarAligner _polarAligner;

        private OpenCVStarDetector CreateStarDetector()
        {
            // A fresh detector is built from the current width, blur, threshold and gain settings
            // each time, so edits made through the properties below take effect on the next frame.
            var ret = new OpenCVStarDetector(MinStarWidth, MaxStarWidth, 100, _gaussianBlurAmount.Value)
            {
                Threshold = _blackThreshold.Value,
                DigitalGain = GetDigitalGain()
            };
            return ret;
        }

        private float GetDigitalGain()
        {
            // Gain is stored as text: "Off" or any value without a trailing x gives 1, and "4x"
            // gives 4. A non-integer prefix such as "1.5x" makes int.Parse throw.
            if (!DigitalGain.EndsWith("x"))
                return 1;
            return int.Parse(DigitalGain.TrimEnd('x'));
        }

        public void HandleFrame(ICapturedFrame frame)
        {
            // The size is recorded even while idle, so it stays current before alignment starts.
            FrameSize = new Size(frame.Info.Width, frame.Info.Height);
            if (Stage == AlignmentStage.None)
                return;
            // The detector is replaced on every active frame so that setting changes are picked up
            // without rebuilding the aligner and losing its solved state.
            _polarAligner.SetStarDetector(CreateStarDetector());
            using (var bmp = frame.GetDrawableBitmap())
            {
                // Only RGB frames count as colour; the flag is passed to Markup.
                var colour = frame.Info.ColourSpaceId == ColourSpaceId.RGB;
                // Duplicate frames skip solving, but they still get the markup from the last
                // solution and still raise FrameProcessed.
                if (!frame.Info.IsDuplicate)
                {
                    switch (Stage)
                    {
                        case AlignmentStage.None:
                            break;
                        case AlignmentStage.First:
                            LatestFrameStatus = _polarAligner.SolveFirstFrame(bmp.GetBitmap());
                            break;
                        case AlignmentStage.Second:
                            LatestFrameStatus = _polarAligner.SolveSecondFrame(bmp.GetBitmap());
                            break;
                        case AlignmentStage.Adjust:
                            LatestFrameStatus = _polarAligner.SolveAdjustmentFrame(bmp.GetBitmap());
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                if (Stage != AlignmentStage.None)
                {
                    using (var g = bmp.GetGraphics())
                    {
                        _polarAligner.Markup(g, new Rectangle(0, 0, frame.Info.Width, frame.Info.Height), colour);
                    }
                }
                // Raised with null arguments after each active frame, once markup has been drawn.
                FrameProcessed?.Invoke(this, null);
            }
        }

        public bool LatestFrameStatus { get; set; }

        /// <summary>
        /// Becomes true once the aligner's own state reaches Adjusting.
        /// </summary>
        public bool OffsetCalculated => _polarAligner.State == AlignState.Adjusting;

        private AlignmentStage _stage;
        public AlignmentStage Stage
        {
            get => _stage;
            set
            {
                _stage = value;
                // The event fires on every assignment, even when the value does not change.
                StageChanged?.Invoke(this, null);
            }
        }

        public Hemisphere Hemisphere
        {
            get => _southernHemisphere.Value ? Hemisphere.Southern : Hemisphere.Northern;
            set
            {
                _southernHemisphere.Value = value == Hemisphere.Southern;
                // Changing hemisphere builds a new aligner without resetting Stage, so solving
                // continues in the current stage against the fresh aligner.
                CreateAligner();
            }
        }

        public Size FrameSize { get; private set; }
    
        public TransformSummary GetFirstSummary()
        {
            return _polarAligner.GetFirstTransformSummary();
        }

        public TransformSummary GetSecondSummary()
        {
            return _polarAligner.GetSecondTransformSummary();
        }
    
        public double PolarOffset => _polarAligner.PolarError;

        public PointF AltAzOffset => _polarAligner.CalcAltAzOffset();

        public event EventHandler<EventArgs> FrameProcessed;
        public event EventHandler<EventArgs> StageChanged;

        /// <summary>
        /// These setters only persist the value; the running detector sees it when HandleFrame next
        /// rebuilds it.
        /// </summary>
        public int MaxStarWidth
        {
            get => _maxStarWidth.Value;
            set => _maxStarWidth.Value = value;
        }

        public int MinStarWidth
        {
            get => _minStarWidth.Value;
            set => _minStarWidth.Value = value;
        }

        public float GaussianBlurAmount
        {
            get => _gaussianBlurAmount.Value;
            set => _gaussianBlurAmount.Value = value;
        }

        public int BlackThreshold
        {
            get => _blackThreshold.Value;
            set => _blackThreshold.Value = value;
        }

        public string DigitalGain
        {
            get => _digitalGain.Value;
            set => _digitalGain.Value = value;
        }
    }
    
    internal class PolarAlignTransform : FrameTransformBase, IDisposable, IFrameProcessor
    {
        private System.Windows.Forms.UserControl _wpfHost;
        public override bool AltersImage { get; } = true;

        private PolarAlignmentModel _model;
        public PolarAlignTransform()
        {
            _model = new PolarAlignmentModel();
        }

        //--This method handles non RGB frames (bayerized CFA etc)
        public ICapturedFrame ProcessFrame(ICapturedFrame frame)
        {
            if (frame.Info.IsRaw)
            {
                // The debayered frame replaces the raw one: the input is released and the
                // converted frame is both processed and returned down the chain.
                var result = frame.DebayerFrame();
                frame.Release();
                HandleFrame(result);
                return result;
            }
            if (frame.Info.ColorPlanes == 1)
            {
                // Single-plane frames are expanded to three planes before solving, with the same
                // release-and-replace handling as raw frames.
                ICapturedFrame res = frame.ChangeColorPlaneCount(3);
                frame.Release();
                HandleFrame(res);
                return res;
            }
            //--ELSE process normally:
            HandleFrame(frame);
            return frame;
        }

        public ICapturedFrame ReGetFrame(bool withStars)
        {
            // Always returns null, whatever the argument.
            return null;
        }

        public event EventHandler<EventArgs> ImageUpdateRequest;
    
        public override void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen, int width, int height, int bytesPerPixel, bool upsideDown)
        {
            // The wrapper is disposed as soon as the model has finished with it; the size and
            // format arguments go unused because the model reads them from frameInfo.
            using (var dispFrame = new DisposableFrame(frameInfo, pBuffer, (uint)bufferLen))
            {
                HandleFrame(dispFrame);
            }
        }

        private void HandleFrame(ICapturedFrame bufferFrame)
        {           
            _model.HandleFrame(bufferFrame);  
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            // Formats outside this list are reported as unsupported.
            switch (pixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format64bppArgb:
                    return true;
                default:
                    return false;
            }
        }

        //--ROI methods are not used in this transform
        public override void SetROIRect(Rectangle value)
        {

        }

        /// <summary>
        /// These are never assigned, so both always read false.
        /// </summary>
        public override bool SupportsROI { get; }
        public override bool RequiresROI { get; }

        public override bool IsEndOfChainTransform
        {
            // Always reports true, marking this as an end-of-chain transform.
            get { return true; }
        }

        public static string TransformName
        {
            get { return "Polar Align"; }
        }

        public override void SetActive(bool isActive)
        {         
        }

        public void Dispose()
        {
            // The host exists only if GetControl has been called, which is why the null check is
            // needed.
            _wpfHost?.Dispose();
        }

        public override System.Windows.Forms.UserControl GetControl()
        {
            // The WPF panel is made on first use, so the transform itself loads without WPF.
            return _wpfHost ?? (_wpfHost = new WPFHostControl(new PolarAlignControl { DataContext = new PolarAlignViewModel(_model) }, "Polar Align", false));
        }
    
        protected virtual void OnImageUpdateRequest()
        {
            // EventArgs.Empty is used here, while the model's events pass null.
            ImageUpdateRequest?.Invoke(this, EventArgs.Empty);
        }

        public override bool IsFocusScore => false;
    }


}
