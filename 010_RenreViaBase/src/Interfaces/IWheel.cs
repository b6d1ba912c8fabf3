/*
 * Named, connectable filter wheel with a properties dialog, filter names, settable position and
 * current filter, raising events when connection or position changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenreVia.Base.Interfaces
{
    public interface IWheel : IConnectable, INamed
    {
        void ShowProperties(IWin32Window parent);
        List<string> FilterNames { get; }
        int Position { get; set; }
        string CurrentFilter { get; }
        event EventHandler<EventArgs> ConnectedChanged;
        event EventHandler<EventArgs> PositionChanged;
        Object AscomWheel { get; }
    }

}
