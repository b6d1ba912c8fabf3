/*
 * Lists focuser ids, maps an id to a display name, and returns the proxy for that id.
 */
using System.Collections.Generic;

namespace RenreVia.Interfaces
{
    public interface IFocuserFactory
    {
        IEnumerable<string> GetAvailableFocuserIds();
        string GetFocuserDisplayName(string id);
        IFocuserProxy GetFocuser(string id);
    }
}
