/*
 * Contract for a video device that previews, captures to files and exposes its controls. Members
 * cover device listing, opening and closing; file capture, set up by PrepareToCapture with a
 * FileNameProvider and run by RunCapture and StopCapture; single stills; pausing; status and menu
 * items; and error and capture events. It extends IPreviewControl for preview control and
 * IDisposable for cleanup.
 */
using System;
using System.Drawing;
using RenreVia.Base;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenreVia.Interfaces
{
	public interface ICaptureProvider : IPreviewControl, IDisposable
	{
		bool Capturing { get; }
		string DeviceName { get; }
		/// <summary>
		/// An optional per-frame processing hook, typed as IFrameTransform.
		/// </summary>
		IFrameTransform FrameTransform { get; set; }
		int CapturedFrameCount { get; }
		GetDisplayRectHandler RequestDisplayRectangleCallback { get; set; }
		CaptureControl CaptureControl { get; }
		string ProviderDescription { get; }
		event EventHandler<CaptureEventArgs> OnCaptureEvent;
		event EventHandler<ErrorMsgEventArgs> OnError;
		void Initialize(IWin32Window previewTargetWindow);
		bool PrepareToCapture(FileNameProvider fileNameProvider);
		bool RunCapture();
		bool StopCapture();
		bool CaptureSingleFrame(FileNameProvider fnp);
		void PauseUnpause();
		bool IsPaused { get; }
		DeviceStatus GetStatus(bool updateAll);
		IList<ToolStripItem> MakeMenuOptions();
		IEnumerable<DeviceTagData> GetDevices();
		void OpenDevice(DeviceTagData dtd);
		void CloseDevice();
		bool IsSelectedDevice(DeviceTagData dtd);
		bool HasDevice();
		bool GetCapability(DeviceCapability capability);
		void RenderFile(string p);
		void RenderFileToFile(string p);
		/// <summary>
		/// Nullable, so a provider can report that no video size is known.
		/// </summary>
		Size? GetVideoSize();
		void SetWindowPosition(Rectangle windowPos);
	}
}
