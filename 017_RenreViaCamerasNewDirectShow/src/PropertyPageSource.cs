/*
 * Opens a DirectShow filter's own property pages from a menu item or a direct call. The wrapped
 * object is cast to ISpecifyPropertyPages on each use; if it lacks that interface, HasProperties
 * reports false and ShowPage opens nothing. ShowPage optionally stops the preview, asks for the
 * page class IDs, hands them to OleCreatePropertyFrame with the object as the single target, frees
 * the ID array and then restarts the preview.
 */
namespace RenreVia.Cameras.NewDirectShow
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using DirectShowLib;

    using RenreVia.Base.Interfaces;
    using RenreVia.Base.Utilities;

    public class PropertyPageSource
    {
        private static class NativeMethods
        {
            /// <summary>
            /// With PreserveSig set to false, a failing HRESULT from the frame call is raised as an
            /// exception instead of being returned.
            /// </summary>
            [DllImport("olepro32.dll", EntryPoint = "OleCreatePropertyFrame", PreserveSig = false)]
            public static extern void OleCreatePropertyFrame(
                IntPtr hwndOwner, uint x, uint y,
                [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption,
                uint cObjects,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 4)] object[] lplpUnk,
                uint cPages,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] Guid[] lpPageClsID,
                uint lcid,
                uint dwReserved,
                IntPtr lpvReserved);
        }

        private readonly string _menuCaption;
        private readonly IPreviewControl _previewControl;
        private readonly IntPtr _parentWindowHandle;
        private readonly object _sourceInterface;
        private readonly bool _stopWhenShowing;

        public PropertyPageSource(string p, object sourceInterface, IPreviewControl iPreviewControl, IntPtr parentWindowHandle, bool stopWhenShowing)
        {
            _menuCaption = p;
            _sourceInterface = sourceInterface;
            _previewControl = iPreviewControl;
            _parentWindowHandle = parentWindowHandle;
            _stopWhenShowing = stopWhenShowing;
        }

        /// <summary>
        /// Asks the filter for its page list on every read; it is true only when GetPages returns 0
        /// and lists at least one page, and in that case the CoTaskMem array GetPages allocated is
        /// released here.
        /// </summary>
        public bool HasProperties
        {
            get
            {
                ISpecifyPropertyPages so = _sourceInterface as ISpecifyPropertyPages;
                if (so == null)
                    return false;

                DsCAUUID result;
                if (so.GetPages(out result) == 0 && result.cElems > 0)
                {
                    Marshal.FreeCoTaskMem(result.pElems);
                    return true;
                }
                else
                    return false;
            }
        }

        public ToolStripItem MakeMenuItem()
        {
            var result = new ToolStripMenuItem(_menuCaption);
            result.Click += result_Click;
            return result;
        }

        private void result_Click(object sender, EventArgs e)
        {
            ShowPage();
        }

        public void ShowPage()
        {
            Logger.LogStart(LogLevel.Info);

            ISpecifyPropertyPages so = _sourceInterface as ISpecifyPropertyPages;

            // The preview is stopped before the frame opens and restarted after the call returns,
            // so the filter is idle while the user changes its settings.
            if (this._stopWhenShowing)
                _previewControl.StopPreview("showing filter property pages");

            if (so != null)
            {
                Logger.LogIfFailed(so.GetPages(out DsCAUUID result));

                // Show the page 
                NativeMethods.OleCreatePropertyFrame(_parentWindowHandle, 30, 30, null, 1,
                    new object[] { _sourceInterface }, (uint)result.cElems, result.ToGuidArray(), 0, 0, IntPtr.Zero);
                // The GUID array from GetPages is CoTaskMem memory owned by the caller, so it is
                // freed once the frame call has returned.
                Marshal.FreeCoTaskMem(result.pElems);
            }

            if (this._stopWhenShowing)
                _previewControl.StartPreview();

            Logger.LogEnd(LogLevel.Info);
        }
    }
}
