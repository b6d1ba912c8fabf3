using System;
using System.ComponentModel;
using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// Shared part of the camera panel's per-control view models: name, tool tip, enabled state,
    /// and a refresh of every bound value when the control reports a change (on any thread; WPF
    /// marshals PropertyChanged of plain objects itself).
    /// </summary>
    public abstract class PropertyViewModelBase : IDisposable, INotifyPropertyChanged
    {
        protected PropertyViewModelBase(IBasePropertyControl property)
        {
            Property = property;
            Name = property.Name.DisplayName;
            ToolTip = property.ToolTip;
            Property.Changed += PropertyOnChanged;
        }

        protected IBasePropertyControl Property { get; }

        public string Name { get; }

        public string ToolTip { get; }

        public bool Enabled => Property.Enabled;

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropertyOnChanged(object sender, CameraPropertyChangedEventArgs e)
        {
            // An empty name tells WPF that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
            Property.Changed -= PropertyOnChanged;
        }
    }
}
