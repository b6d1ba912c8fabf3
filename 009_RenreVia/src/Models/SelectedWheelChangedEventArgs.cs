/*
 * Carries the previous and newly selected wheel for a selection-change event.
 */
using System;

namespace RenreVia.Models
{
    public class SelectedWheelChangedEventArgs : EventArgs
    {
        public Wheel NewWheel { get; set; }
        public Wheel OldWheel { get; set; }
    }
}
