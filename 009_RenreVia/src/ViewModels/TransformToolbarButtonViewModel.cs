using System;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A button that selects one transform by name; the form selects it through
    /// Model.Transforms.SelectTransform(FilterName) when the item is clicked.
    /// </summary>
    public class TransformToolbarButtonViewModel : ToolbarButtonViewModel
    {
        public TransformToolbarButtonViewModel(string filterName, Func<bool> enabled)
            : base(enabled)
        {
            FilterName = filterName;
        }

        public string FilterName { get; }

        public override string ToString()
        {
            return FilterName;
        }
    }
}
