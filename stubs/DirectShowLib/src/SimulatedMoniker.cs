// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the device moniker of the simulated webcam (internal): binding it to an
// object makes a new capture filter; it does nothing else a COM moniker does.

using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    internal class SimulatedMoniker : IMoniker
    {
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            var filter = new SimulatedCaptureFilter();
            var iid = riidResult;
            // A requested interface the filter lacks gives null here, whereas a real moniker's
            // bind fails with E_NOINTERFACE, which .NET interop raises as an exception.
            ppvResult = Array.Exists(filter.GetType().GetInterfaces(), i => i.GUID == iid) ? filter : null;
        }

        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw new NotSupportedException();
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotSupportedException();
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotSupportedException();
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => ppenumMoniker = null;
        /// <summary>
        /// Gives an empty class ID, where a real moniker reports the CLSID of its class.
        /// </summary>
        public void GetClassID(out Guid pClassID) => pClassID = Guid.Empty;
        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => ppszDisplayName = DsDevice.SimulatedWebcamPath;
        public void GetSizeMax(out long pcbSize) => pcbSize = 0;
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) => pFileTime = new FILETIME();
        public void Hash(out int pdwHash) => pdwHash = DsDevice.SimulatedWebcamPath.GetHashCode();
        public void Inverse(out IMoniker ppmk) => throw new NotSupportedException();
        public int IsDirty() => 1;
        public int IsEqual(IMoniker pmkOtherMoniker) => pmkOtherMoniker is SimulatedMoniker ? 0 : 1;
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => 1;
        public int IsSystemMoniker(out int pdwMksys) { pdwMksys = 0; return 1; }
        public void Load(IStream pStm) => throw new NotSupportedException();
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotSupportedException();
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => ppmkReduced = this;
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotSupportedException();
        public void Save(IStream pStm, bool fClearDirty) => throw new NotSupportedException();
    }
}
