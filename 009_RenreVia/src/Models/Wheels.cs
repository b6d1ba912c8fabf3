/*
 * Holds a wheel list built once at construction from the proxy finder's devices, and tracks one
 * selected wheel. Changing the selection disconnects the old wheel, raises SelectedWheelChanged,
 * restarts a running camera preview through the application model, and saves the new wheel's name
 * to settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Properties;

namespace RenreVia.Models
{
    public class Wheels : IEnumerable<Wheel>
    {
        private readonly Application _appModel;
        internal static readonly ProxyFinder<IWheelProxy> WheelFinder =
            new ProxyFinder<IWheelProxy>("*WheelProxy*.dll");
        private readonly List<Wheel> _wheels;
        private Wheel _selectedWheel;

        public Wheels(Application appModel)
        {
            _appModel = appModel;
            _wheels = WheelFinder.GetAvailableDevices().Select(x => new Wheel(x)).ToList();
            // Restores the saved choice by name. If no name matches, assigning null leaves the
            // field null without raising the event or saving. _appModel must be set first because
            // the setter reads it.
            SelectedWheel = _wheels.FirstOrDefault(x => x.Name == Settings.Default.WheelDevice);
        }

        public Wheel SelectedWheel
        {
            get { return _selectedWheel; }
            set
            {
                // Reassigning the same wheel, or null over null, does nothing.
                if (!ReferenceEquals(_selectedWheel, value))
                {
                    var og = _selectedWheel;
                    if (og != null)
                        og.Connected = false;
                    _selectedWheel = value;
                    SelectedWheelChanged?.Invoke(this, new SelectedWheelChangedEventArgs {OldWheel = og, NewWheel = value});
                    if (_appModel.SelectedCamera != null && _appModel.SelectedCamera.IsPreviewing)
                    {
                        _appModel.SelectedCamera.RestartPreview();
                    }
                    // A cleared selection is stored as an empty name.
                    Settings.Default.WheelDevice = _selectedWheel == null ? "" : _selectedWheel.Name;
                    Settings.Default.Save();
                }
            }
        }

        public IEnumerator<Wheel> GetEnumerator()
        {
            return _wheels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count { get { return _wheels.Count; } }

        public Wheel this[int i]
        {
            get { return _wheels[i]; }
        }

        public event EventHandler<SelectedWheelChangedEventArgs> SelectedWheelChanged;
    }
}
