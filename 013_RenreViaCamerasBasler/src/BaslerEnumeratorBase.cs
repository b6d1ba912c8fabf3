/*
 * Holds static state shared by every Basler enumerator: one lock that serialises enumeration, and
 * a cached device list with the UTC time it was fetched.
 */
using System;
using System.Collections.Generic;
using PylonC.NET;
using PylonC.NETSupportLibrary;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Basler
{
    public abstract class BaslerEnumeratorBase : SimpleDeviceEnumerator
    {
        protected static readonly object _lock = new object();

        protected static List<DeviceEnumerator.Device> _cachedDevices = null;
        protected static DateTime _deviceCacheTime;
    }
}
