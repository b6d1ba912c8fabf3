/*
 * Lists mount proxies found by scanning for matching DLL files, with a built-in "On Camera ST4"
 * entry always first, and tracks the selected mount. Changing the selection disconnects the
 * previous mount, raises SelectedWheelChanged with mount-specific args, restarts a running camera
 * preview, and saves the mount name to settings. A saved name that matches nothing leaves the
 * selection null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Properties;


namespace RenreVia.Models
{
	public class Mounts : IEnumerable<Mount>
    {
        private readonly Application _appModel;
        private readonly List<Mount> _mounts;

        /// <summary>
        /// Static, so all instances share one finder that looks for proxy assemblies matching the
        /// wildcard file pattern.
        /// </summary>
        internal static readonly ProxyFinder<IMountProxy> MountFinder = new ProxyFinder<IMountProxy>("*MountProxy*.dll");
        private Mount _selectedMount;

        public Mounts(Application appModel)
        {
            _appModel = appModel;
            _mounts = MountFinder.GetAvailableDevices().Select(x => new Mount(appModel, x)).ToList();
            // Inserted at index zero so it comes before every discovered device.
            _mounts.Insert(0, new Mount(appModel, "On Camera ST4"));

            // With no match the value is null, which equals the field, so the setter does nothing.
            SelectedMount = _mounts.FirstOrDefault(x => x.Name == Settings.Default.MountDevice);
        }

        public Mount SelectedMount
        {
            get { return _selectedMount; }
            set
            {
                if (_selectedMount != value)
                {
                    var oldSelectedMount = _selectedMount;
					if (oldSelectedMount != null) oldSelectedMount.Connected = false;
					_selectedMount = value;

					// The event is typed with the wheel-changed args, so handlers must cast to
					// SelectedMountChangedEventArgs to read the mounts.
					SelectedWheelChanged?.Invoke(this, new SelectedMountChangedEventArgs() {
						OldMount = oldSelectedMount,
						NewMount = value
					});

                    if (_appModel.SelectedCamera != null && _appModel.SelectedCamera.IsPreviewing)
                    {
                        _appModel.SelectedCamera.RestartPreview();
                    }
                    Settings.Default.MountDevice = _selectedMount == null ? "" : _selectedMount.Name;
                    Settings.Default.Save();
                }
            }
        }

        #region IEnumerable<Mount> Members

        public IEnumerator<Mount> GetEnumerator()
        {
            return _mounts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _mounts.Count;

        public Mount this[int i] => _mounts[i];

        #endregion

        public event EventHandler<SelectedWheelChangedEventArgs> SelectedWheelChanged;

    }
}
