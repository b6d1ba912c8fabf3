/*
 * Enumerates focuser ids, maps each id to a display name, and returns a focuser proxy for it.
 */
using System.Collections.Generic;

namespace RenreVia.Base.Interfaces
{
    public interface IFocuserFactory
    {
        IEnumerable<string> GetAvailableFocuserIds();
        string GetFocuserDisplayName(string id);
        IFocuserProxy GetFocuser(string id);
    }
}
