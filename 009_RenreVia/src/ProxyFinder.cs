using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia
{
    /// <summary>
    /// Finds the device proxies of one kind (filter wheels, mounts) in the plug-in DLLs beside the
    /// program whose names match a pattern such as "*WheelProxy*.dll": every public class there
    /// that implements IFactory&lt;T&gt; is created once, and the devices of all of them are
    /// listed together. A device is opened by the factory that listed it.
    /// </summary>
    internal class ProxyFinder<T>
    {
        private readonly string _pattern;
        private List<IFactory<T>> _factories;
        private readonly Dictionary<string, IFactory<T>> _factoryByDevice = new Dictionary<string, IFactory<T>>();

        public ProxyFinder(string pattern)
        {
            _pattern = pattern;
        }

        /// <summary>
        /// Asks every factory for its devices afresh. When two factories list the same name, the
        /// first one found keeps it.
        /// </summary>
        public string[] GetAvailableDevices()
        {
            var names = new List<string>();
            _factoryByDevice.Clear();
            foreach (var factory in Factories)
            {
                string[] devices;
                try
                {
                    devices = factory.GetAvailableDevices() ?? new string[0];
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Listing devices from " + factory.GetType().FullName);
                    continue;
                }

                foreach (var device in devices)
                {
                    if (_factoryByDevice.ContainsKey(device))
                    {
                        Logger.Info($"Ignoring device {device} listed again by {factory.GetType().FullName}");
                        continue;
                    }
                    _factoryByDevice.Add(device, factory);
                    names.Add(device);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Opens a device by the name GetAvailableDevices gave; throws ArgumentException for a name
        /// no factory lists.
        /// </summary>
        public T OpenDevice(string deviceName, IUIDisableSource disableSource = null)
        {
            // The factories open only what they have listed, so list first if not done yet.
            if (!_factoryByDevice.ContainsKey(deviceName))
                GetAvailableDevices();
            if (!_factoryByDevice.TryGetValue(deviceName, out var factory))
                throw new ArgumentException($"No device named '{deviceName}' was found in {_pattern}", nameof(deviceName));
            return factory.OpenDevice(deviceName, disableSource);
        }

        private IEnumerable<IFactory<T>> Factories
        {
            get
            {
                if (_factories == null)
                {
                    _factories = new List<IFactory<T>>();
                    var folder = Path.GetDirectoryName(typeof(ProxyFinder<T>).Assembly.Location);
                    if (folder != null && Directory.Exists(folder))
                        foreach (var dll in Directory.GetFiles(folder, _pattern))
                            LoadFactories(dll);
                }
                return _factories;
            }
        }

        private void LoadFactories(string dll)
        {
            try
            {
                Logger.Info("Probing for device proxies : " + dll);
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(dll).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The types that did load are still usable.
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && t.IsPublic
                                                      && typeof(IFactory<T>).IsAssignableFrom(t)
                                                      && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    _factories.Add((IFactory<T>)Activator.CreateInstance(type));
                }
            }
            catch (BadImageFormatException)
            {
                // Not a .NET assembly, or one for the other platform (x86 vs x64).
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Loading device proxy assembly : " + dll);
            }
        }
    }
}
