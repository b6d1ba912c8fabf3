using System;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// State and action behind one toolbar or menu item (the item's Tag). Enabled is worked out
    /// from the model each time it is read, so the form's UpdateToolStripItems always sees the
    /// current state; Checked is kept here, set by the item or by the model's events.
    /// </summary>
    public class ToolbarButtonViewModel
    {
        private readonly Func<bool> _enabled;
        private readonly Action<ToolbarButtonViewModel> _action;

        public ToolbarButtonViewModel(Func<bool> enabled, Action<ToolbarButtonViewModel> action = null)
        {
            _enabled = enabled;
            _action = action;
        }

        public bool Enabled => _enabled == null || _enabled();

        public bool Checked { get; set; }

        public void Action()
        {
            _action?.Invoke(this);
        }
    }
}
