/*
 * Holds UI-side Control wrappers built from a capture control's property controls, and finds them
 * by common property id. The list is rebuilt from scratch each time SetCaptureControl is called.
 * The named properties are shortcuts over GetControl and return null until a matching control
 * exists.
 */
#region

using System.Linq;
using System.Collections.Generic;
using RenreVia.Base.PropertyControls;

#endregion

namespace RenreVia.Models
{
    public class Controls : List<Control>
    {
        private readonly Application _application;

        public Controls(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Replaces the whole list. It flattens every category's controls into one sequence and
        /// wraps each one. A null capture control leaves the list empty.
        /// </summary>
        internal void SetCaptureControl(CaptureControl cc)
        {
            Clear();
            if (cc != null)
                AddRange(cc.ControlCategories.SelectMany(cc.GetControls).Select(CreateControl));
        }

        /// <summary>
        /// Exposure property controls get the ExposureControl subclass so the Exposure property's
        /// cast can work; every other control gets a plain Control.
        /// </summary>
        private Control CreateControl(IBasePropertyControl x)
        {
            return x is IExposurePropertyControl ? new ExposureControl((IExposurePropertyControl)x, _application) : new Control(x, _application);
        }

        /// <summary>
        /// Returns the first control with that id, or null if none matches.
        /// </summary>
        public Control GetControl(CommonPropertyIDs id)
        {
            return this.FirstOrDefault(x => x.Id == id);
        }

        public Control Resolution => GetControl(CommonPropertyIDs.Resolution);

        /// <summary>
        /// A null lookup result passes through the cast unchanged.
        /// </summary>
        public ExposureControl Exposure => (ExposureControl)GetControl(CommonPropertyIDs.Exposure);

        public Control Gain => GetControl(CommonPropertyIDs.Gain);

        public Control ColourSpace => GetControl(CommonPropertyIDs.ColourSpace);

        public Control OutputFormat => GetControl(CommonPropertyIDs.OutputFormat);

        public Control Binning => GetControl(CommonPropertyIDs.Binning);

        public Control Focus => GetControl(CommonPropertyIDs.Focus);
        public Control FilterWheel => GetControl(CommonPropertyIDs.FilterWheel);

        public Control FindById(CommonPropertyIDs id)
        {
            return GetControl(id);
        }
    }
}
