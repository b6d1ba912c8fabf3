using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public abstract class SimpleDeviceEnumerator : IDeviceEnumerator, IDisposable
    {
        public abstract System.Collections.Generic.IEnumerable<DeviceTagData> GetDevices();

        public abstract string ProviderDescription { get; }

        public abstract ICaptureProvider CreateCaptureProvider();

        public virtual BrandingInfo GetBrandingInfo()
        {
            return null;
        }

        public virtual DeviceInfo GetDeviceInfo(DeviceTagData dtd)
        {
            return null;
        }

        /// <summary>
        /// True if this is a DirectDriver before remoting is required (Adv*, MediaFoundation)
        /// </summary>
        public virtual bool IsDirectDriver => true;

        /// <summary>
        /// Gets a camera enumerator that uses remoting to find cameras
        /// </summary>
        /// <param name="type">The type that the methodName is on</param>
        /// <param name="methodName">The static method that finds devices</param>
        protected IEnumerable<DeviceTagData> GetDevicesByRemoting(Type type, string methodName,
            Func<string, string> fullNameToDispayName = null,
            Func<string, int, object> tagCreatorFunc = null)
        {
            // The list is built with ToList inside GetDevices, so all names are read before the
            // client is disposed.
            using (var rc = RemotingClient)
            {
                // The helper process must return a string array; any other result fails the cast
                // and ends in an empty list.
                return GetDevices(() => (string[])rc.SendMessage(
                        type,
                        methodName), type.Name,
                    fullNameToDispayName, tagCreatorFunc);
            }
        }

        /// <summary>
        /// Gets and returns a list of Devices
        /// </summary>
        /// <param name="deviceNameFinder">The method to invoke to get device names</param>
        /// <param name="infoText">what to display if there's an issue</param>
        /// <param name="fullNameToDispayName">method to turn the full name returned by deviceNameFinder into something a little shorter e.g. ASI or SX</param>
        /// <param name="tagCreatorFunc">creates the tag object, defaults to just the index</param>
        /// <param name="serialSelector">Function to extract the serial number from the device info</param>
        /// <returns>A DeviceTagData for  each available device</returns>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected IEnumerable<DeviceTagData> GetDevices(Func<string[]> deviceNameFinder,
            string infoText,
            Func<string, string> fullNameToDispayName = null,
            Func<string, int, object> tagCreatorFunc = null,
            Func<string, string> serialSelector = null)
        {
            // By default the full name is shown unchanged and the tag is the zero-based position
            // in the list.
            if (fullNameToDispayName == null)
            {
                fullNameToDispayName = (x) => x;
            }

            if (tagCreatorFunc == null)
            {
                tagCreatorFunc = (s, i) => i;
            }
            try
            {
                // ToList runs the enumeration here, so errors from the finder or the mapping
                // functions are caught below rather than when the caller iterates.
                return deviceNameFinder()
                    .Select((t, i) => new DeviceTagData
                    {
                        DeviceName = fullNameToDispayName(t),
                        DeviceTag = tagCreatorFunc(t, i),
                        DeviceEnumerator = this,
                        SerialNumber = serialSelector?.Invoke(t)
                    }).ToList();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Enumerate cameras");
                e.SetCategory(ErrorCategory.Camera)
                    .SetSubCategory(ProviderDescription);
                // Corrupted-state exceptions such as access violations only reach this catch
                // because of the attribute on the method.
                if (e is AccessViolationException av)
                {
                    av.LogInfo();
                }
            }

            // Any failure gives an empty list, so callers never receive null.
            return new DeviceTagData[0];
        }

        /// <summary>
        /// Each read creates a new client, so callers own it and must dispose it.
        /// </summary>
        protected static PipeRemotingClient RemotingClient => new PipeRemotingClient("Renrevia.CameraFinder.exe");

        protected virtual void Dispose(bool disposing)
        { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
