/*
 * Wraps one ASI camera: the constructor fetches its fixed properties by index once, and every
 * later call addresses the camera by the CameraID from that snapshot. Fixed-property getters read
 * the stored struct without touching the device. ROI, start position, dropped frames, exposure
 * status and control values go to the native library on every access. OpenCamera opens and then
 * initialises the device and clears the cached control list, which Controls fills again on its
 * next read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AlvaRa.ASISDK.ObjectModel
{
	/// <summary>
	/// One ASI camera: its fixed properties (read by index when listed) and the calls on it once
	/// open. Failed native calls throw ASICameraException.
	/// </summary>
	public class Camera
	{
		/// <summary>
		/// Filled once by GetCameraProperty at construction and never reassigned, so the
		/// fixed-property getters show the camera as it was when listed.
		/// </summary>
		private readonly ASICameraDll.CameraInfo _info;
		/// <summary>
		/// Null until Controls first reads the list, and set back to null by OpenCamera.
		/// </summary>
		private List<CameraControl> _controls;

		internal Camera(int cameraIndex)
		{
			// A bad index throws from here, so no Camera object exists with an unfilled _info.
			ASICameraDll.Check(ASICameraDll.GetCameraProperty(out _info, cameraIndex));
		}

		public int CameraId => _info.CameraID;

		public string Name => _info.Name;

		public bool IsColor => _info.IsColorCam != 0;

		public ASICameraDll.BayerPattern BayerPattern => _info.BayerPattern;

		/// <summary>
		/// Width comes first: MaxWidth 1920 and MaxHeight 1080 give Size(1920, 1080).
		/// </summary>
		public Size Resolution => new Size(_info.MaxWidth, _info.MaxHeight);

		public double PixelSize => _info.PixelSize;

		public bool HasST4 => _info.ST4Port != 0;

		public bool HasCooler => _info.IsCoolerCam != 0;

		public bool IsUSB3Camera => _info.IsUSB3Camera != 0;

		public bool IsUSB3Host => _info.IsUSB3Host != 0;

		public int ADUBitDepth => _info.BitDepth;

		/// <summary>
		/// Bin factors up to the first zero entry.
		/// </summary>
		public List<int> SupportedBinFactors => _info.SupportedBins.TakeWhile(x => x != 0).ToList();

		/// <summary>
		/// Image types up to the first IMG_END entry.
		/// </summary>
		public List<ASICameraDll.ImageType> SupportedImageTypes =>
			_info.SupportedVideoFormat.TakeWhile(x => x != ASICameraDll.ImageType.IMG_END).ToList();

		public void OpenCamera()
		{
			ASICameraDll.Check(ASICameraDll.OpenCamera(CameraId));
			// Open comes before init. The cache is cleared only after both succeed, so a failed
			// open leaves any earlier list in place.
			ASICameraDll.Check(ASICameraDll.InitCamera(CameraId));
			_controls = null;
		}

		public void CloseCamera()
		{
			ASICameraDll.Check(ASICameraDll.CloseCamera(CameraId));
		}

		/// <summary>
		/// The camera's controls, read once after opening.
		/// </summary>
		public List<CameraControl> Controls
		{
			get
			{
				if (_controls == null)
				{
					int count;
					// If this or any GetControlCaps call throws, _controls stays null and the next
					// read starts over, so a half-filled list is never cached.
					ASICameraDll.Check(ASICameraDll.GetNumOfControls(CameraId, out count));
					var controls = new List<CameraControl>();
					for (var i = 0; i < count; i++)
					{
						ASICameraDll.ControlCaps caps;
						ASICameraDll.Check(ASICameraDll.GetControlCaps(CameraId, i, out caps));
						// Each control keeps the camera id so it can read and write its own value
						// later.
						controls.Add(new CameraControl(CameraId, caps));
					}
					_controls = controls;
				}
				return _controls;
			}
		}

		/// <summary>
		/// The control of this type, or null when the camera has none.
		/// </summary>
		public CameraControl GetControl(ASICameraDll.ControlType controlType)
		{
			// Returns the first match; going through Controls, the first use may trigger the
			// native reads.
			return Controls.FirstOrDefault(x => x.ControlType == controlType);
		}

		public CaptureAreaInfo CaptureAreaInfo
		{
			get
			{
				int width, height, bin;
				ASICameraDll.ImageType imageType;
				// Read fresh on each access; nothing here is cached.
				ASICameraDll.Check(ASICameraDll.GetROIFormat(CameraId, out width, out height, out bin, out imageType));
				return new CaptureAreaInfo(new Size(width, height), bin, imageType);
			}
			set
			{
				// Width, height, bin and image type go in one call. The setter does not check them
				// against Resolution or SupportedBinFactors, so out-of-range values surface as the
				// native error through Check.
				ASICameraDll.Check(ASICameraDll.SetROIFormat(CameraId, value.Size.Width, value.Size.Height, value.Binning, value.ImageType));
			}
		}

		public Point StartPos
		{
			get
			{
				int x, y;
				ASICameraDll.Check(ASICameraDll.GetStartPos(CameraId, out x, out y));
				return new Point(x, y);
			}
			set
			{
				ASICameraDll.Check(ASICameraDll.SetStartPos(CameraId, value.X, value.Y));
			}
		}

		public int DroppedFrames
		{
			get
			{
				int dropped;
				ASICameraDll.Check(ASICameraDll.GetDroppedFrames(CameraId, out dropped));
				return dropped;
			}
		}

		public void StartVideoCapture()
		{
			ASICameraDll.Check(ASICameraDll.StartVideoCapture(CameraId));
		}

		public void StopVideoCapture()
		{
			ASICameraDll.Check(ASICameraDll.StopVideoCapture(CameraId));
		}

		/// <summary>
		/// False when no frame came within waitMs.
		/// </summary>
		public bool GetVideoData(IntPtr buffer, int bufferSize, int waitMs)
		{
			// A timeout means no frame yet rather than a failure; every other non-Success code
			// still throws through Check.
			var result = ASICameraDll.GetVideoData(CameraId, buffer, bufferSize, waitMs);
			if (result == ASICameraDll.ErrorCode.ErrorTimeout)
			{
				return false;
			}
			ASICameraDll.Check(result);
			return true;
		}

		public void StartExposure(bool isDark)
		{
			ASICameraDll.Check(ASICameraDll.StartExposure(CameraId, isDark ? 1 : 0));
		}

		public void StopExposure()
		{
			ASICameraDll.Check(ASICameraDll.StopExposure(CameraId));
		}

		public ASICameraDll.ExposureStatus ExposureStatus
		{
			get
			{
				ASICameraDll.ExposureStatus status;
				ASICameraDll.Check(ASICameraDll.GetExpStatus(CameraId, out status));
				return status;
			}
		}

		public bool GetExposureData(IntPtr buffer, int bufferSize)
		{
			// Same rule as GetVideoData: ErrorTimeout gives false, and other errors throw.
			var result = ASICameraDll.GetDataAfterExp(CameraId, buffer, bufferSize);
			if (result == ASICameraDll.ErrorCode.ErrorTimeout)
			{
				return false;
			}
			ASICameraDll.Check(result);
			return true;
		}

		public void PulseGuideOn(ASICameraDll.GuideDirections direction)
		{
			ASICameraDll.Check(ASICameraDll.PulseGuideOn(CameraId, direction));
		}

		public void PulseGuideOff(ASICameraDll.GuideDirections direction)
		{
			ASICameraDll.Check(ASICameraDll.PulseGuideOff(CameraId, direction));
		}
	}
}
