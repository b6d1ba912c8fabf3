/*
 * Finds and creates plugin objects. Execute scans each file in the assembly directory that matches
 * the pattern, loads it as an assembly, and reads its TAttr attributes. Each attribute's
 * semicolon-separated ProviderClasses names the types to try; every type that passes the filter
 * and casts to TInter is instantiated. A failure in one file or type is logged and skipped, so the
 * scan goes on.
 */
namespace RenreVia.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Utilities;

    public class InterfaceFactory<TInter, TAttr> where TInter : class where TAttr : ProviderClassAttribute
    {
        private readonly string _pattern;
        private List<TInter> _result;
        private Predicate<Type> _typeFilter;

        public InterfaceFactory(string pattern = "*.dll")
        {
            _pattern = pattern;
        }

        public List<TInter> Execute(Predicate<Type> typeFilter = null)
        {
            // A null filter accepts every type.
            _typeFilter = typeFilter ?? (t => true);
            // Each call starts a new list, so a list returned earlier is left untouched.
            _result = new List<TInter>();
            LoadFromDirectory(ActivationContext.AssemblyDirectory);
            return _result;
        }

        private static string ToPath(string p)
        {
            if (p.StartsWith("file:///"))
                p = p.Substring(8);

            var fi = new FileInfo(p);
            return fi.DirectoryName;
        }

        private void LoadFromDirectory(string folderName)
        {
            if (!Directory.Exists(folderName))
                return;

            foreach (var dll in Directory.GetFiles(folderName, _pattern))
                ScanDll(dll);
        }

        private void ScanDll(string filename)
        {
            try
            {
                Logger.Info("Probing for camera providers : " + filename);
                if (new FileInfo(filename).Name.StartsWith("msvc"))
                    return; // these guys are native DLLs with extra file extensions

                // A file that is not a managed assembly throws here, and the catch below logs it.
                var ass = Assembly.LoadFrom(filename);
                ScanAssembly(ass);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Loading implementation assemby : " + filename);
            }
        }

        private void ScanAssembly(Assembly ass)
        {
            var l = ass.GetCustomAttributes(typeof(TAttr), true);
            if (l.Length == 0) return;

            // For example, ProviderClasses "A.X;B.Y" gives two type names, each tried on its own.
            foreach (TAttr p in l)
                foreach (var typename in p.ProviderClasses.Split(';'))
                    TryLoadType(ass, typename);
        }

        private void TryLoadType(Assembly ass, string typename)
        {
            try
            {
                // GetType returns null for a name not in this assembly, and that name is skipped
                // without logging.
                var type = ass.GetType(typename);
                if (type == null)
                    return;
                if (!_typeFilter(type))
                    return;

                // A type that does not implement TInter gives null from the cast and is dropped
                // without logging.
                var inst = Activator.CreateInstance(type) as TInter;
                if (inst != null)
                    _result.Add(inst);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Constructing provider object", ass.FullName + " : " + typename);
            }
        }
    }
}
