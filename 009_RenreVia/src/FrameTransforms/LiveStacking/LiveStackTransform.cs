using System;
using System.Windows.Forms;
using Application = RenreVia.Models.Application;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// Live stacking as a frame processor: every preview frame is aligned on the first frame's
    /// stars and added to a running stack, and the mean of the stack is shown in its place. A new
    /// frame size or format starts a new stack.
    /// </summary>
    public class LiveStackTransform : IFrameProcessor
    {
        private readonly Application _app;
        private readonly object _lock = new object();
        private LiveStackProcessorBase _processor;
        private LiveStackControl _control;

        public LiveStackTransform(Application app)
        {
            _app = app;
        }

        public static string TransformName => "Live Stack";

        public StackingParameters Parameters { get; } = new StackingParameters { Align = true, Blur = true, Filter = true };

        public float BlurSigma { get; set; } = 1;

        /// <summary>
        /// Finds the stars used for alignment.
        /// </summary>
        public IStarDetector StarDetector { get; set; } = new OpenCVStarDetector(1, 16, 100);

        public int StackedFrames => _processor?.StackedFrames ?? 0;

        public int RejectedFrames => _processor?.RejectedFrames ?? 0;

        /// <summary>
        /// Takes the frame's reference and returns a new frame, the stack's mean, with one
        /// reference for the caller.
        /// </summary>
        public ICapturedFrame ProcessFrame(ICapturedFrame frame)
        {
            lock (_lock)
            {
                var info = frame.Info;
                if (_processor == null || _processor.Width != info.Width || _processor.Height != info.Height
                    || _processor.ColorPlanes != info.ColorPlanes || _processor.ColourSpaceId != info.ColourSpaceId
                    || (_processor.BitDepth > 8) != (info.BitDepth > 8))
                {
                    _processor = info.BitDepth > 8
                        ? (LiveStackProcessorBase)new LiveStackProcessor16bpp(info.Width, info.Height, info.ColorPlanes, info.BitDepth, info.ColourSpaceId)
                        : new LiveStackProcessor8bpp(info.Width, info.Height, info.ColorPlanes, info.ColourSpaceId);
                }
                _processor.Process(frame, Parameters, BlurSigma, Parameters.Align ? StarDetector : null);
                var stack = GetStack();
                stack.Info.CopyInfoFrom(info);
                frame.Release();
                return stack;
            }
        }

        private BufferFrame GetStack()
        {
            return _processor.GetStackAsFrame(_processor.BitDepth > 8 ? 16 : 8);
        }

        public ICapturedFrame ReGetFrame(bool withStars)
        {
            lock (_lock)
                return _processor == null || _processor.StackedFrames == 0 ? null : GetStack();
        }

        /// <summary>
        /// Empties the stack; the next frame starts a new one.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
                _processor?.Reset();
            ImageUpdateRequest?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ImageUpdateRequest;

        public UserControl GetControl()
        {
            return _control ?? (_control = new LiveStackControl(this));
        }
    }
}
