/*
 * Holds a fixed set of reticule drawers (an empty one, then a double cross, then a circle) and the
 * current choice. Selecting a different drawer resets it and raises SelectedReticuleChanged with
 * null args. IsVisible is false while the empty drawer is selected.
 */
using RenreVia.UI.Reticules;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenreVia.Models
{
    public class Reticules : IEnumerable<IReticuleDrawer>
    {
        private IReticuleDrawer _selectedReticule;

        private readonly List<IReticuleDrawer> _availableReticules = new List<IReticuleDrawer>();

        public Reticules()
        {
            _availableReticules.Add(new NullReticuleDrawer());
            _availableReticules.Add(new DoubleCrossReticule());
            _availableReticules.Add(new CircleReticuleDrawer());
            // Starts on the empty drawer, so no reticule shows until another one is chosen.
            SelectedReticule = _availableReticules[0];
        }

        public IReticuleDrawer SelectedReticule
        {
            get { return _selectedReticule; }
            // The value must not be null, because Reset is called on it right after assignment.
            set
            {
                if (_selectedReticule != value)
                {
                    _selectedReticule = value;
                    _selectedReticule.Reset();
                    SelectedReticuleChanged?.Invoke(this, null);
                }
            }
        }

        public bool IsVisible
        {
            get { return _selectedReticule != null && !(_selectedReticule is NullReticuleDrawer);}
        }

        public IEnumerator<IReticuleDrawer> GetEnumerator()
        {
            return _availableReticules.GetEnumerator();
        }

        /// <summary>
        /// Forwards to the generic enumerator over the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _availableReticules.Count;

        public IReticuleDrawer this[int i] => _availableReticules[i];

        public event EventHandler<EventArgs> SelectedReticuleChanged;

    }
}
