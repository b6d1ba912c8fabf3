using System;
using System.Collections.ObjectModel;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A drop-down button whose menu lists Items (for the focus scores: one
    /// TransformToolbarButtonViewModel per transform).
    /// </summary>
    public class DropdownButtonViewModel : ToolbarButtonViewModel
    {
        public DropdownButtonViewModel(Func<bool> enabled) : base(enabled)
        {
        }

        public ObservableCollection<ToolbarButtonViewModel> Items { get; } = new ObservableCollection<ToolbarButtonViewModel>();
    }
}
