/*
 * Wraps a named frame transform or frame processor, together with an optional settings control.
 * The public constructors pass through private ones that set the name and visibility. Passing a
 * processor also fills FrameTransform when it implements IFrameTransform. The control is given
 * either directly or through a factory that runs once, on the first read of UIControl. The ROI and
 * focus-score flags come from the transform and are false when there is none.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using System;
using System.Windows.Forms;
using RenreVia.Properties;

namespace RenreVia.Models
{
    public class Transform : INamed
    {
        private Func<UserControl> _controlFactory;
        private UserControl _uiControl;

        public Transform(string name, IFrameTransform transform, UserControl control = null, bool visible = true)
            : this(name, transform, visible)
        {
            _uiControl = control;
        }

        public Transform(string name, IFrameTransform transform, Func<UserControl> controlFactory, bool visible = true)
            : this(name, transform, visible)
        {
            _controlFactory = controlFactory;
        }

        public Transform(string name, IFrameProcessor transform, UserControl control = null, bool visible = true)
            : this(name, transform, visible)
        {
            _uiControl = control;
        }

        public Transform(string name, IFrameProcessor transform, Func<UserControl> controlFactory, bool visible = true)
            : this(name, transform, visible)
        {
            _controlFactory = controlFactory;
        }

        /// <summary>
        /// A name-only entry with no transform, processor or control; it is always visible.
        /// </summary>
        public Transform(string name)
        {
            Name = name;
            Visible = true;
        }

        private Transform(string name, IFrameProcessor transform, bool visible)
            : this(name, visible)
        {
            FrameProcessor = transform;
            // Null when the processor does not also implement IFrameTransform.
            FrameTransform = transform as IFrameTransform;
        }

        private Transform(string name, IFrameTransform transform, bool visible)
            : this(name, visible)
        {
            // Only FrameTransform is set on this path; FrameProcessor stays null.
            FrameTransform = transform;
        }

        private Transform(string name, bool visible)
        {
            Name = name;
            Visible = visible;
        }

        public IFrameProcessor FrameProcessor { get; }

        public override string ToString()
        {
            return Name;
        }

        public string Name { get; }

        /// <summary>
        /// The protected setter lets subclasses change visibility.
        /// </summary>
        public bool Visible { get; protected set; }

        /// <summary>
        /// True only for transforms derived from FrameTransformBase that report a focus score.
        /// </summary>
        public bool IsFocusScore => (FrameTransform as FrameTransforms.FrameTransformBase)?.IsFocusScore ?? false;

        public IFrameTransform FrameTransform { get; }

        public UserControl UIControl
        {
            get
            {
                // The factory is called once and then dropped, so later reads return the same
                // control; with neither a factory nor a control this returns null.
                if (_uiControl == null && _controlFactory != null)
                {
                    _uiControl = _controlFactory.Invoke();
                    _controlFactory = null;
                }
                return _uiControl;
            }
        }

        /// <summary>
        /// Counts as required only when the transform also supports ROI.
        /// </summary>
        public bool RequiresROI => FrameTransform != null && FrameTransform.SupportsROI && FrameTransform.RequiresROI;

        public bool SupportsROI => FrameTransform != null && FrameTransform.SupportsROI;

    }
    
    /// <summary>
    /// Event data for a change of the selected transform.
    /// </summary>
    public class SelectedTransformChangedEventArgs : EventArgs
    {
        public Transform NewTransform { get; set; }
        public Transform OldTransform { get; set; }
    }

}
