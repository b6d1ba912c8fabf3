/*
 * Finds filter wheel proxies through a finder built with a DLL name pattern and opens the wheel
 * named in the saved settings. An empty setting yields null. A failure to open is traced and shown
 * to the user, then the setting is cleared and saved so later calls return null at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Interfaces;
using RenreVia.Properties;

namespace RenreVia.Models
{
    public class WheelsModel
    {
        private readonly ProxyFinder<IWheelProxy> _wheelFinder;

        public WheelsModel()
        {
            _wheelFinder = new ProxyFinder<IWheelProxy>("*WheelProxy*.dll");
        }

        public IEnumerable<string> GetAvailableWheelNames()
        {
            return _wheelFinder.GetAvailableDevices();
        }

        public IWheelProxy GetWheelProxy(IUIProvider uiProvider)
        {
            string deviceName = Settings.Default.WheelDevice;

            try
            {
                if (string.IsNullOrEmpty(deviceName))
                {
                    return null;
                }

                // Opens by the saved name directly, whereas focusers are matched through their
                // display names.
                return _wheelFinder.OpenDevice(deviceName);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Creating filter wheel " + deviceName, ex);
                uiProvider.ShowMessageBox(String.Format("Cannot create the filter wheel {0} because : \r\n{1}",
                                        deviceName, ex.Message));
                Settings.Default.WheelDevice = "";
                Settings.Default.Save();
                return null;
            }
        }
    }
}
