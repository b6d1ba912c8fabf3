using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A setting chosen from a list of strings.
    /// </summary>
    public interface IDiscreteValuePropertyControl : IValuePropertyControl
    {
        IEnumerable<string> AvailableValues { get; }
        event EventHandler<EventArgs> AvailableValuesChanged;

        string Value { get; set; }

        /// <summary>
        /// True when the setting has a properties dialog, opened by ShowProperties.
        /// </summary>
        bool HasProperties { get; }
        string PropertiesButtonText { get; }
        void ShowProperties(IWin32Window parentWindow = null);

        /// <summary>
        /// True when values outside AvailableValues may be entered.
        /// </summary>
        bool CanAddNewValues { get; }
    }
}
