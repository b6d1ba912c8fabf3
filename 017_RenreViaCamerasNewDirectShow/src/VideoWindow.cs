/*
 * Hosts a DirectShow video window inside a parent window. SetupVideoWindow makes it a visible
 * child of the given handle at a given rectangle, ResizeVideoWindow follows later size changes,
 * and Close hides it and detaches it from the parent. Dispose runs Close before releasing the COM
 * object, and resize calls after that are skipped because the field is null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

using DirectShowLib;
using System.Diagnostics.CodeAnalysis;

namespace RenreVia.Cameras.NewDirectShow
{
    public sealed class VideoWindow : ComUtil, IDisposable
    {
        private readonly IntPtr _parentHandle;
        private IVideoWindow _videoWindow;

        public VideoWindow(IVideoWindow iVideoWindow, IntPtr parentWindowHandle)
        {
            _videoWindow = (IVideoWindow)iVideoWindow;
            this._parentHandle = parentWindowHandle;
        }

        public void Dispose()
        {
            this.Close();

            if (this._videoWindow != null)
            {
                if (Marshal.IsComObject(this._videoWindow)) Marshal.ReleaseComObject(this._videoWindow);
            }
            this._videoWindow = null;
        }

        public void SetupVideoWindow(Rectangle r)
        {
            // Owner and style are set before position and visibility, and any failing HRESULT
            // becomes an exception.
            DsError.ThrowExceptionForHR(_videoWindow.put_Owner(this._parentHandle));
            DsError.ThrowExceptionForHR(_videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren));

            this.ResizeVideoWindow(r);
            DsError.ThrowExceptionForHR(_videoWindow.put_Visible(OABool.True));
        }

        /// <summary>
        /// The HRESULT from SetWindowPosition is ignored, so resize failures go unnoticed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IVideoWindow.SetWindowPosition(System.Int32,System.Int32,System.Int32,System.Int32)")]
        public void ResizeVideoWindow(Rectangle r)
        {
            // Resize the video preview window to match owner window size
            this._videoWindow?.SetWindowPosition(r.Left, r.Top, r.Width, r.Height);
        }

        /// <summary>
        /// The results of both calls are ignored, so Close does not throw when they fail and
        /// Dispose always reaches the release.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IVideoWindow.put_Owner(System.IntPtr)")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IVideoWindow.put_Visible(DirectShowLib.OABool)")]
        public void Close()
        {
            // Relinquish ownership (IMPORTANT!) after hiding video window
            if (this._videoWindow != null)
            {
                this._videoWindow.put_Visible(OABool.False);
                this._videoWindow.put_Owner(IntPtr.Zero);
            }
        }

        /// <summary>
        /// Reads the native video size when the same COM object also exposes IBasicVideo; returns
        /// null if it does not or if either read fails.
        /// </summary>
        internal Size? GetVideoSize()
        {
            if (this._videoWindow is IBasicVideo basicVideo)
            {
                if (FAILED(basicVideo.get_VideoWidth(out var vw))) return null;
                if (FAILED(basicVideo.get_VideoHeight(out var vh))) return null;
                return new Size(vw, vh);
            }
            return null;
        }

        /// <summary>
        /// The reference stays owned by this wrapper. Dispose releases it, and this method returns
        /// null after that.
        /// </summary>
        public IVideoWindow GetInterface()
        {
            return _videoWindow;
        }
    }
}
