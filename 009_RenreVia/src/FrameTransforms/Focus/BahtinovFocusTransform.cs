/*
 * Scores focus with a Bahtinov mask: each frame's luminance is copied into an 8-bit bitmap and
 * handed to a BahtinovEvaluator, and its Offset becomes the score, judged by ZeroScoreBest. A
 * successful evaluator is kept in _be so that MarkupFrame can draw its result inside the ROI of a
 * frame. A failure clears _be and returns the evaluator's FailureCause as the message instead of a
 * score.
 */
namespace RenreVia.FrameTransforms.Focus;

using System.Drawing;
using RenreVia.ImageProcessing;

internal class BahtinovFocusTransform : FocusScoreTransformBase
{
    /// <summary>
    /// Evaluator from the last successful CalculateFocusParam; it is set to null on failure, so
    /// MarkupFrame draws nothing for an old result.
    /// </summary>
    private BahtinovEvaluator _be;

    public int LineWidth { get; set; } = 5;

    public int LinesPerDegree { get; set; } = 1;

    public BahtinovFocusTransform(Models.Application application) : base(application)
    {
    }

    public override bool RequiresROI => false;

    public override string TransformName => "Bahtinov Mask";

    protected unsafe override FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal)
    {
        using var bfr = Base.BufferFrame.CreateBitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
        var bmd = bfr.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

        for (var y = 0; y < height; y++)
        {
            // The row pointer is rebuilt from Scan0 plus Stride for each row because Stride can be
            // wider than width when rows are padded.
            var ptr = (byte*)bmd.Scan0.ToPointer();
            ptr += bmd.Stride * y;
            for (var x = 0; x < width; x++)
            {
                // Scales luminance so that maxVal maps to 255; for example, lum 50 with maxVal 200
                // gives 63.75, which is truncated to 63.
                var pixVal = (byte)(lum[x, y] / maxVal * 255.0);
                *ptr = pixVal;
                ptr++;
            }
        }
        // The bits are unlocked before the evaluator receives the bitmap, so the written pixels
        // are committed first.
        bfr.UnlockBits(bmd);
        var be = new BahtinovEvaluator(bfr)
        {
            PixelThreshold = 1,
            LinesPerDegree = this.LinesPerDegree,
            LineWidth = this.LineWidth
        };
        if (be.Execute())
        {
            var fr = new FocusResult { Score = be.Offset };
            this._be = be;
            return fr;
        }
        else
        {
            _be = null;
            return new FocusResult { Message = be.FailureCause };
        }
    }

    protected override void MarkupFrame(Base.ICapturedFrame frame, Rectangle roiRectangle)
    {
        if (_be is not null)
        {
            using var bmp = frame.GetDrawableBitmap();
            using var graphics = bmp.GetGraphics();
            // Clipping and translating to the ROI let the evaluator draw in coordinates relative
            // to the ROI's top-left corner without spilling outside it.
            graphics.Clip = new Region(roiRectangle);
            graphics.TranslateTransform(roiRectangle.X, roiRectangle.Y);
            _be.Markup(graphics, roiRectangle.Width, roiRectangle.Height);
        }
    }

    public override string GetHelpText()
    {
        return "Use a Bahtinov Focus mask to achieve best focus by making all 3 lines meet at a single point.";
    }

    protected override IBestScoreDefinition CreateScoreDefinition()
    {
        return new ZeroScoreBest();
    }
}
