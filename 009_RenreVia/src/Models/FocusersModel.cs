/*
 * Opens the focuser named in the saved settings by matching that name against the display names of
 * the focuser ids the finder reports. Any failure is traced and shown to the user through the
 * supplied UI provider. The failure also clears the saved name, so the next call returns null
 * without trying again. The id and display-name lookups pass straight through to the finder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Interfaces;
using RenreVia.Properties;

namespace RenreVia.Models
{
    public class FocusersModel
    {
        private readonly FocuserFinder _focuserFinder;

        public FocusersModel()
        {
            _focuserFinder = new FocuserFinder();
        }

        public IFocuserProxy GetFocuser(IUIProvider uiProvider)
        {
            // The setting holds the focuser's display name, as Focusers saves it.
            string focuserName = Settings.Default.FocuserDevice;
            try
            {
                if (string.IsNullOrEmpty(focuserName))
                {
                    return null;
                }

                // First throws when no id has a matching display name, and that lands in the catch
                // below like any other failure to open.
                return _focuserFinder.GetFocuser(GetAvailableFocuserIds().First(id => GetFocuserDisplayName(id) == focuserName));
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Creating focuser " + focuserName, ex);
                uiProvider.ShowMessageBox(string.Format(Resources.RenreViaModel_GetFocuser_, focuserName, ex.Message));
                // Clearing and saving the setting makes later calls return null at once instead of
                // failing again on the same focuser.
                Settings.Default.FocuserDevice = "";
                Settings.Default.Save();
                return null;
            }
        }

        public IEnumerable<string> GetAvailableFocuserIds()
        {
            return _focuserFinder.GetAvailableFocuserIds();
        }

        public string GetFocuserDisplayName(string id)
        {
            return _focuserFinder.GetFocuserDisplayName(id);
        }
    }
}
