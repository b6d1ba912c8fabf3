/*
 * Surrounds a block of code with a Windows side-by-side activation context built from a manifest
 * file. The constructor resolves the manifest path, creates the context and activates it, keeping
 * both the handle and the activation cookie. Dispose uses the cookie to deactivate and then
 * releases the handle. Activation belongs to the calling thread and nested contexts unwind in
 * reverse order, so an instance suits a using block on the thread that made it. When the platform
 * check fails, both fields stay zero and Dispose does nothing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RenreVia.Base
{
    /// <summary>
    /// Activates a side-by-side (registration-free COM) manifest for the lifetime of the object,
    /// so that COM classes named in it can be created without being registered. The manifest is
    /// looked for beside this assembly. Side-by-side activation is a Windows feature: elsewhere
    /// (Mono) this is an empty scope.
    /// </summary>
    public sealed class ActivationContext : IDisposable
    {
        /// <summary>
        /// Zero means nothing is active, which is what Dispose tests. It stays zero on other
        /// platforms and after a failed constructor.
        /// </summary>
        private IntPtr _context = IntPtr.Zero;
        private IntPtr _cookie = IntPtr.Zero;

        /// <summary>
        /// The folder this assembly was loaded from, where the plug-ins and data files live.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so it is parsed and escapes such as %20 are turned back
                // into characters before the directory is taken.
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var path = Uri.UnescapeDataString(new UriBuilder(codeBase).Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Mono running on Windows also reports Win32NT, so the Mono.Runtime type check is what
        /// keeps it out.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;

        public ActivationContext(string manifestFile)
        {
            if (!IsWindows)
                return;

            // A relative name is looked up in the assembly's folder, not in the process's working
            // directory.
            var manifestPath = Path.IsPathRooted(manifestFile) ? manifestFile : Path.Combine(AssemblyDirectory, manifestFile);
            var actCtx = new ACTCTX
            {
                cbSize = Marshal.SizeOf(typeof(ACTCTX)),
                lpSource = manifestPath
            };

            _context = NativeMethods.CreateActCtx(ref actCtx);
            // CreateActCtx reports failure with the handle value -1, not zero.
            if (_context == InvalidHandle)
            {
                _context = IntPtr.Zero;
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot create activation context from " + manifestPath);
            }

            // The constructor is about to throw, so no Dispose will follow. The created context is
            // released here, after the error code has been read so that the release cannot
            // overwrite it.
            if (!NativeMethods.ActivateActCtx(_context, out _cookie))
            {
                var error = Marshal.GetLastWin32Error();
                NativeMethods.ReleaseActCtx(_context);
                _context = IntPtr.Zero;
                throw new Win32Exception(error, "Cannot activate activation context from " + manifestPath);
            }
        }

        public void Dispose()
        {
            if (_context == IntPtr.Zero)
                return;
            NativeMethods.DeactivateActCtx(0, _cookie);
            NativeMethods.ReleaseActCtx(_context);
            _context = IntPtr.Zero;
            _cookie = IntPtr.Zero;
        }

        private static readonly IntPtr InvalidHandle = new IntPtr(-1);

        /// <summary>
        /// Field order and sizes must match the native structure. Unicode marshalling gives the
        /// wide strings that CreateActCtxW expects, and cbSize has to be filled in by the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ACTCTX
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public string lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateActCtxW")]
            public static extern IntPtr CreateActCtx(ref ACTCTX actctx);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeactivateActCtx(int dwFlags, IntPtr lpCookie);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern void ReleaseActCtx(IntPtr hActCtx);
        }
    }
}
