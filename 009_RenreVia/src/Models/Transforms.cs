/*
 * Keeps a fixed catalogue of image transforms and exposes only those usable with the current
 * preview pixel format and camera. The constructor builds every entry once.
 * CalculateAvailableTransforms then filters them into the available list, which the enumerator,
 * Count and both indexers read, and which is rebuilt whenever PreviewPixelFormat changes. The
 * selected transform, the area-selection flag and the selection rectangle share state: changing
 * any of them pushes the current region of interest into the selected frame transform if it
 * supports one. Events report selection, availability and region changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.FrameTransforms;
using RenreVia.FrameTransforms.Focus;
using RenreVia.FrameTransforms.LiveStacking;
using RenreVia.FrameTransforms.PolarAlignment;
using RenreVia.UI;

namespace RenreVia.Models
{
    public class Transforms : IEnumerable<Transform>, INotifyPropertyChanged
    {
        private readonly Application _app;
        /// <summary>
        /// Full catalogue in construction order; the "None" entry is always at index 0.
        /// AllTransforms exposes this list, unfiltered.
        /// </summary>
        private readonly List<Transform> _transforms = new List<Transform>();
        /// <summary>
        /// Filtered view of _transforms that keeps its order; it is null until the constructor's
        /// final call fills it.
        /// </summary>
        private List<Transform> _availTransforms;
        private PixelFormat _previewPixelFormat;
        private Transform _selectedTransform;
        private bool _areaSelection;
        /// <summary>
        /// Kept even while AreaSelection is off, so switching area selection back on restores the
        /// last rectangle.
        /// </summary>
        private Rectangle _selectionRect;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public Transforms(Application app)
        {
            _app = app;
            // This entry has neither processor nor transform, so IsAvailable always keeps it.
            // Being first, it is what NullTransform and the fallback in PreviewPixelFormat return.
            _transforms.Add(new Transform("None"));
            _transforms.Add(new Transform(ExposureHighlightFrameTransform.TransformName, new ExposureHighlightFrameTransform()));
            _transforms.Add(new Transform("Image Boost", new BoostFrameTransform(2)));
            _transforms.Add(new Transform("Image Boost More", new BoostFrameTransform(4)));
            AddFocusScoreWpfTransform(new ContrastFocusScoreTransform(app));
            AddFocusScoreWpfTransform(new HistogramRangeFocusScoreTransform(app));
            AddFocusScoreWpfTransform(new FWHMFocusScoreTransform(app));
            AddFocusScoreWpfTransform(new MultiStarFWHMFocusScoreTransform(app));
            AddFocusScoreWpfTransform(new FourierFocusScoreTransform(app));
            AddFocusScoreWpfTransform(new BahtinovFocusTransform(app));


            var htc = new HistogramTransformControl();
            _transforms.Add(new Transform(HistogramTransformControl.TransformName, htc, htc, false));

            _transforms.Add(new Transform("Frame Stack (3)", new FrameStackTransform(3)));
            _transforms.Add(new Transform("Frame Stack (5)", new FrameStackTransform(5)));
            _transforms.Add(new Transform("Frame Stack (10)", new FrameStackTransform(10)));

            var slt = new LiveStackTransform(app);
            _transforms.Add(new Transform(LiveStackTransform.TransformName, slt, slt.GetControl(), false));

            var pat = new PolarAlignTransform();
            // The cast makes overload resolution pick the constructor that takes a frame processor
            // together with a control factory.
            _transforms.Add(new Transform(PolarAlignTransform.TransformName, (IFrameProcessor)pat, () => pat.GetControl(), false));

            var caControl = new ColourAlignControl();
            _transforms.Add(new Transform("RGB Align", caControl.Transform, caControl));

            _transforms.Add(new Transform("SPC Raw Debayer", new DebayerTransform()));

            var sm = new StopMotionControl();
            _transforms.Add(new Transform("Stop Motion Video", sm.Transform, sm));

            // Must run last: NullTransform, Count, the indexers and enumeration all dereference
            // _availTransforms.
            CalculateAvailableTransforms();
        }

        private void AddFocusScoreWpfTransform(FocusScoreTransformBase transform)
        {
            // The lambda defers building the control, and each call creates a new chain: the
            // transform is wrapped in a model, then a view model, then a WPF control hosted for
            // WinForms.
            _transforms.Add(new Transform(transform.TransformName, transform,
                                          () => new WPFHostControl(new WPFFocusScoreControl
                                                                   {
                                                                       DataContext =
                                                                           new FocusScoreViewModel(
                                                                               new FocusScoreModel(transform))
                                                                   }, transform.TransformName, false)));
        }

        public Transform NullTransform
        {
            get { return _availTransforms.First(); }
        }

        public Transform SelectedTransform
        {
            get
            {
                return _selectedTransform;
            }
            set
            {
                // Ignores re-selecting the current entry and anything not currently available;
                // null is accepted and clears the selection.
                if (value != _selectedTransform &&
                    (_availTransforms.Contains(value) || value == null))
                {
                    Tracer.Trace(LogLevel.Verbose, $"Selecting transform {value}");
                    var oldTransform = _selectedTransform;
                    _selectedTransform = value;
                    // The region of interest is applied before the event fires, so handlers see
                    // the new transform already configured with the current area.
                    SetSelectedRect(value?.FrameTransform);
                    SelectedTransformChanged?.Invoke(this, new SelectedTransformChangedEventArgs
                    {
                        OldTransform = oldTransform,
                        NewTransform = value
                    });
                }
            }
        }

        /// <summary>
        /// False both with no selection and with the "None" entry selected.
        /// </summary>
        public bool AnyTransformSelected => _selectedTransform != null && _selectedTransform != NullTransform;

        public PixelFormat PreviewPixelFormat
        {
            get
            {
                return _previewPixelFormat;
            }
            set
            {
                if (_previewPixelFormat != value)
                {
                    _previewPixelFormat = value;
                    CalculateAvailableTransforms();
                    // Contains(null) is false, so a null selection is also replaced with the first
                    // available entry, which is "None".
                    if (!_availTransforms.Contains(SelectedTransform))
                    {
                        SelectedTransform = _availTransforms.FirstOrDefault();
                    }
                }
            }
        }

        public bool AreaSelection
        {
            get
            {
                return _areaSelection;
            }
            set
            {
                if (value != _areaSelection)
                {
                    _areaSelection = value;
                    OnPropertyChanged(nameof(AreaSelection));
                }
                // Runs even when the value is unchanged, so the current rectangle is reapplied to
                // the selected transform.
                SetSelectedRect();
            }
        }

        private void SetSelectedRect()
        {
            SetSelectedRect(SelectedTransform?.FrameTransform);
        }

        private void SetSelectedRect(IFrameTransform frameTransform)
        {
            // Transforms without ROI support are left untouched, and no ROISelectionChanged is
            // raised for them. With area selection off, an empty rectangle is sent.
            if (frameTransform != null && frameTransform.SupportsROI)
            {
                frameTransform.SetROIRect(_areaSelection ? _selectionRect : Rectangle.Empty);
                ROISelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        public Rectangle SelectionRect
        {
            get
            {
                return _selectionRect;
            }
            set
            {
                _selectionRect = value;
                SetSelectedRect();
            }
        }

        public IEnumerable<Transform> AllTransforms => _transforms;

        public IEnumerator<Transform> GetEnumerator()
        {
            return _availTransforms.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _availTransforms.Count;
        public Transform this[int i] => _availTransforms[i];
        /// <summary>
        /// First throws when no available entry has that name; IsTransformAvailable checks this
        /// first.
        /// </summary>
        public Transform this[string name] => _availTransforms.First(x => x.Name == name);

        public event EventHandler<SelectedTransformChangedEventArgs> SelectedTransformChanged;
        public event EventHandler<EventArgs> AvailableTransformsChanged;

        public event EventHandler ROISelectionChanged;

        public void SelectTransform(string name)
        {
            // Searches the full catalogue, but the setter ignores entries that are not available.
            // An unknown name yields null, which clears the selection.
            var tr = _transforms.FirstOrDefault(x => x.Name == name);
            SelectedTransform = tr;
        }

        private void CalculateAvailableTransforms()
        {
            var previewPF = GetReducedPixelFormat(PreviewPixelFormat);
            _availTransforms = _transforms.Where(x => IsAvailable(x, previewPF)).ToList();

            // Raised with null event args.
            AvailableTransformsChanged?.Invoke(this, null);
        }

        private bool IsAvailable(Transform x, PixelFormat reducedPixelFormat)
        {
            // Entries with neither a processor nor a transform are always offered.
            if (x.FrameProcessor == null && x.FrameTransform == null) return true;
            // Either the exact preview format or its reduced form is enough, so a transform that
            // handles only 8bpp indexed still appears for a 16bpp grayscale preview.
            if (x.FrameTransform != null) return x.FrameTransform.Capabilities.SupportsPixelFormat(PreviewPixelFormat) || x.FrameTransform.Capabilities.SupportsPixelFormat(reducedPixelFormat);
            // Processor-only entries need a selected camera that reports it can process frames.
            return x.FrameProcessor != null && _app.SelectedCamera != null && _app.SelectedCamera.CanDoFrameProcessing;
        }

        private static PixelFormat GetReducedPixelFormat(PixelFormat previewPixelFormat)
        {
            // Maps deep formats to shallower ones: 16bpp grayscale becomes 8bpp indexed, and 64bpp
            // ARGB becomes 32bpp RGB. Every other format is returned unchanged.
            switch (previewPixelFormat)
            {
                case PixelFormat.Format16bppGrayScale:
                    return PixelFormat.Format8bppIndexed;
                case PixelFormat.Format64bppArgb:
                    return PixelFormat.Format32bppRgb;
            }

            return previewPixelFormat;
        }

        public bool IsTransformAvailable(string name)
        {
            return _availTransforms.Any(x => x.Name == name);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
