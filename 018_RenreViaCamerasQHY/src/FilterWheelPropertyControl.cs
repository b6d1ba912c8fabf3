/*
 * UI control for the on-camera filter wheel that adds a "Setup..." dialog for renaming filters.
 * When the dialog is confirmed, the new names go to FilterWheelFeature, which stores them. The
 * control then raises the list-changed and value-changed events so the framework shows the renamed
 * entries.
 */
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.WheelProxy.ZWO;

namespace RenreVia.Cameras.QHY
{
    class FilterWheelPropertyControl : DiscreteValuePropertyControl
    {
        public FilterWheelPropertyControl(FilterWheelFeature mainFeature, Base.Interfaces.IPreviewControl previewControl) :
            base(mainFeature, null, previewControl, false)
        {
            Id = CommonPropertyIDs.FilterWheel;
            PropertiesButtonText = "Setup...";
        }

        public override bool HasProperties => true;

        public override void ShowProperties(System.Windows.Forms.IWin32Window parentWindow)
        {
            var wnd = new FilterNamesWindow();
            if (parentWindow != null)
            {
                // Makes the caller's window the owner of the WPF dialog through its native handle.
                WindowInteropHelper helper = new WindowInteropHelper(wnd);
                helper.Owner = parentWindow.Handle;
            }

            wnd.Configure("QHY On-Camera Filter Wheel", AvailableValues.ToArray());

            var res = wnd.ShowDialog();
            if (res.HasValue && res.Value)
            {
                // The value is captured before renaming, so the change event carries both the old
                // display name and the new one for the same wheel position.
                var oldVal = Value;
                ((FilterWheelFeature) MainFeature).UpdateFilterNames(wnd.Names.ToList());
                // And tell the framework we've changed
                SendAvailableValuesChanged();
                SendChangedEvent(new CameraPropertyChangedEventArgs(oldVal, Value));
            }
        }
    }
}
