/*
 * Lists the focusers found by the shared finder and tracks which one is selected, saving the
 * choice in user settings. The constructor builds the list once, then restores the saved selection
 * by display name. If no name matches, the selection stays null. Changing the selection
 * disconnects the previous focuser, raises SelectedFocuserChanged, restarts the camera preview if
 * one is running, and saves the new name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Properties;


namespace RenreVia.Models
{
    public class Focusers : IEnumerable<Focuser>
    {
        private readonly Application _appModel;
        private readonly List<Focuser> _Focusers;

        /// <summary>
        /// Static, so every Focusers instance shares one finder.
        /// </summary>
        internal static readonly FocuserFinder FocuserFinder = new FocuserFinder();
        private Focuser _selectedFocuser;

        public Focusers(Application appModel)
        {
            _appModel = appModel;
            _Focusers = FocuserFinder.GetAvailableFocuserIds()
                                     .Select(x => new Focuser(x, FocuserFinder.GetFocuserDisplayName(x)))
                                     .ToList();

            // Goes through the setter, so a match fires the event and saves settings again.
            // _appModel must already be set because the setter reads SelectedCamera.
            SelectedFocuser = _Focusers.FirstOrDefault(x => x.Name == Settings.Default.FocuserDevice);
        }

        public Focuser SelectedFocuser
        {
            get { return _selectedFocuser; }
            set
            {
                // Reassigning the same focuser does nothing: there is no disconnect, event or
                // save.
                if (_selectedFocuser != value)
                {
                    var oldSelectedFocuser = _selectedFocuser;
					if (oldSelectedFocuser != null) oldSelectedFocuser.Connected = false;
					_selectedFocuser = value;

                    SelectedFocuserChanged?.Invoke(this, new SelectedFocuserChangedEventArgs
                    {
                        OldSelection = oldSelectedFocuser,
                        NewSelection = value
                    });

                    // A running preview is restarted so it picks up the device change.
                    if (_appModel.SelectedCamera != null && _appModel.SelectedCamera.IsPreviewing)
                    {
                        _appModel.SelectedCamera.RestartPreview();
                    }

                    // Clearing the selection stores an empty string.
                    Settings.Default.FocuserDevice = _selectedFocuser == null ? "" : _selectedFocuser.Name;
                    Settings.Default.Save();
                }
            }
        }

        #region IEnumerable<Focuser> Members

        public IEnumerator<Focuser> GetEnumerator()
        {
            return _Focusers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Focusers.GetEnumerator();
        }

        public int Count => _Focusers.Count;

        public Focuser this[int i] => _Focusers[i];

        #endregion

        public event EventHandler<SelectedFocuserChangedEventArgs> SelectedFocuserChanged;

    }
}
