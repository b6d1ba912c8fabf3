/*
 * Selection-change event data specialised for focusers, carrying the old and new Focuser.
 */
#region using

using RenreVia.Properties;

#endregion

namespace RenreVia.Models
{
    public class SelectedFocuserChangedEventArgs : SelectionChangedEventArgs<Focuser>
    {
    }
}
