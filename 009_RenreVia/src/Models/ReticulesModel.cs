/*
 * Holds the fixed list of reticule drawers and which one is selected, raising an event when the
 * selection moves to a different instance.
 */
using System;
using System.Collections.Generic;
using RenreVia.UI.Reticules;

namespace RenreVia.Models
{
    public class ReticulesModel
    {
        private IReticuleDrawer _selectedReticule;
        public event EventHandler<EventArgs> SelectedReticuleChanged;
        private List<IReticuleDrawer> _availableReticules = new List<IReticuleDrawer>();

        public ReticulesModel()
        {
            _availableReticules.Add(new NullReticuleDrawer());
            _availableReticules.Add(new DoubleCrossReticule());
            _availableReticules.Add(new CircleReticuleDrawer());
            // Starts on the NullReticuleDrawer entry; no handler can be attached yet, so this
            // first assignment raises no event.
            SelectedReticule = _availableReticules[0];
        }

        public IEnumerable<IReticuleDrawer> Reticules
        {
            get { return _availableReticules; }
        }

        public IReticuleDrawer SelectedReticule
        {
            get { return _selectedReticule; }
            set
            {
                // Reference comparison: reassigning the current instance raises nothing, and the
                // event passes null as its arguments.
                if (!ReferenceEquals(_selectedReticule, value))
                {
                    _selectedReticule = value;
                    if(SelectedReticuleChanged != null)
                        SelectedReticuleChanged(this, null);
                }
            }
        }

        public bool IsVisible
        {
            // False both with no selection and with the null drawer selected.
            get { return _selectedReticule != null && !(_selectedReticule is NullReticuleDrawer); }
        }
    }
}
