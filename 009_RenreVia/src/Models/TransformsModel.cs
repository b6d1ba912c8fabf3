/*
 * Builds the fixed menu of frame transforms and tracks the selected one, reporting both the old
 * and new entry when the selection moves to a different instance. Entries that need settings get
 * their transform from a control created here, and that control stays attached to the entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using RenreVia.FrameTransforms;
using RenreVia.UI;

namespace RenreVia.Models
{
    public class TransformsModel
    {
        private TransformModel _selectedTransform;

        public event EventHandler<SelectedTransformChangedEventArgs> OnSelectedTransformChanged;

        private List<TransformModel> _transforms = new List<TransformModel>();

        /// <summary>
        /// The controls created here are not disposed in this method; each stays referenced by its
        /// entry in the list.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public TransformsModel()
        {
            // The first entry carries a null transform, so code reading Transform has to allow for
            // null.
            _transforms.Add(new TransformModel("No Transform", null, null, true));
            _transforms.Add(new TransformModel("Highlight Over Exposed", new ExposureHighlightFrameTransform()));
            _transforms.Add(new TransformModel("Image Boost", new BoostFrameTransform(2)));
            _transforms.Add(new TransformModel("Image Boost More", new BoostFrameTransform(4)));
            FocusScoreControl fsc = new FocusScoreControl();
            // Focus Score and Histogram are the only entries built with Visible false; the
            // histogram control is itself the transform as well as the control.
            _transforms.Add(new TransformModel("Focus Score", fsc.Transform, fsc, false));
            HistogramControl histC = new HistogramControl();
            _transforms.Add(new TransformModel("Histogram", histC, histC, false));
            _transforms.Add(new TransformModel("Frame Stack (5)", new FrameStackTransform(5)));
            _transforms.Add(new TransformModel("Frame Stack (10)", new FrameStackTransform(10)));
            ColourAlignControl cac = new ColourAlignControl();
            _transforms.Add(new TransformModel("RGB Align", cac.Transform, cac));
            _transforms.Add(new TransformModel("SPC Raw Debayer", new DebayerTransform()));
        }

        public IEnumerable<TransformModel> Transforms
        {
            get { return _transforms; }
        }

        /// <summary>
        /// Starts null because the constructor never sets it, so the first selection reports
        /// OldTransform as null.
        /// </summary>
        public TransformModel SelectedTransform
        {
            get { return _selectedTransform; }
            set
            {
                if (!ReferenceEquals(value, _selectedTransform))
                {
                    TransformModel oldTransform = _selectedTransform;
                    _selectedTransform = value;
                    if (OnSelectedTransformChanged != null)
                        OnSelectedTransformChanged(this, new SelectedTransformChangedEventArgs() { OldTransform = oldTransform, NewTransform = value });
                }
            }
        }
    }
}
