/*
 * Collects focuser factories from plug-in assemblies in the executable's directory and acts as one
 * factory over all of them. The constructor scans files matching *FocuserProxy*.dll and loads each
 * one. It creates an instance of every type implementing IFocuserFactory and maps each id that
 * instance reports to it. Later lookups send display-name and focuser requests to the factory that
 * owns the id. The map is filled only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia
{
    internal class FocuserFinder : IFocuserFactory
    {
        /// <summary>
        /// Maps each focuser id to the factory that reported it; ids must be unique across all
        /// plug-ins.
        /// </summary>
        private readonly Dictionary<string, IFocuserFactory> _allFocusers;

        public FocuserFinder()
        {
            _allFocusers = new Dictionary<string, IFocuserFactory>();
            // The code base is a file URI; its local path works on Windows and Unix alike.
            var mainExe = new FileInfo(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            if (mainExe.Directory != null)
                foreach (
                    FileInfo fi in
                        mainExe.Directory.GetFiles("*FocuserProxy*.dll"))
                {
                    TryLoadFocuserProxy(fi);
                }
        }

        public IEnumerable<string> GetAvailableFocuserIds()
        {
            return _allFocusers.Keys;
        }

        public string GetFocuserDisplayName(string id)
        {
            // An unknown id throws KeyNotFoundException from the dictionary indexer.
            return _allFocusers[id].GetFocuserDisplayName(id);
        }

        public IFocuserProxy GetFocuser(string id)
        {
            Tracer.TraceStart(LogLevel.Verbose);
            var result = _allFocusers[id].GetFocuser(id);
            Tracer.TraceEnd(LogLevel.Verbose);
            return result;
        }

        private void TryLoadFocuserProxy(FileInfo fi)
        {
            try
            {
                
                var ass = Assembly.LoadFrom(fi.FullName);
                var types = ass.GetTypes();
                foreach (var type in types)
                {
                    foreach (Type i in type.GetInterfaces())
                    {
                        if (i != typeof(IFocuserFactory)) continue;
                        LoadFocusers(type);
                    }
                }
            }
            catch (BadImageFormatException)
            {
                //ignore - the dll is for the wrong platform (x86 vs 64 bits)
            }
            catch (Exception ex)
            {
                // Any other failure, including a duplicate id from LoadFocusers, is logged and the
                // scan moves on to the next file; ids added before the failure stay registered.
                Tracer.TraceWarningExceptionMessage("Failed to loaded FocuserProxy assembly {1} because : {0}", ex, fi.Name);
            }
        }

        private void LoadFocusers(Type t)
        {
            // The type needs a public parameterless constructor; otherwise
            // Activator.CreateInstance throws, and the catch in TryLoadFocuserProxy handles it.
            var obj = (IFocuserFactory) Activator.CreateInstance(t);
            foreach (string id in obj.GetAvailableFocuserIds())
            {
                _allFocusers.Add(id, obj);
            }
        }
    }
}
