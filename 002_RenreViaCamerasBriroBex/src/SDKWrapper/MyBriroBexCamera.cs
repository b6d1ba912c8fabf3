/*
 * Wraps a camera SDK that is loaded at runtime from a DLL beside this assembly and called through
 * a dynamic object, so no compile-time reference to the SDK class is needed. The constructor loads
 * and instantiates the SDK. InitCamera sizes the frame buffers and starts one background grab
 * thread. That thread polls the SDK under _grabLock and raises FrameReady with 8-bit or 16-bit
 * data. The _reading and _threadActive flags are shared between callers and that thread, and
 * Dispose clears both before releasing the SDK object; most other members forward straight to the
 * SDK.
 */
using RenreVia.Base;
using RenreVia.Base.Utilities;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.BriroBex.SDKWrapper
{
	public class MyBriroBexCamera
	{
		private Thread _readThread = null;
		private bool _reading = false;
		private readonly object _grabLock = new object();
		private byte[] _rawData = null;
		private ushort[] _rawData16 = null;
		private int _imgCount;

		/// <summary>
		/// Stays null when construction fails; calls through a null dynamic reference throw, so
		/// only MaxCamera and GetSensorTemperature guard against it.
		/// </summary>
		private dynamic _camera = null;

		/// <summary>
		/// Raised on the grab thread, not the caller's thread.
		/// </summary>
		public EventHandler<FrameReadyEventArgs> FrameReady;
		private ushort _hb;
		private ushort _vb;
		private ushort _pixClock;
		/// <summary>
		/// Converts the assembly's CodeBase URI into a local directory, unescaping sequences such
		/// as %20 into spaces.
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				var codeBase = Assembly.GetExecutingAssembly().CodeBase;
				var uri = new UriBuilder(codeBase);
				var path = Uri.UnescapeDataString(uri.Path);
				return Path.GetDirectoryName(path);
			}
		}
		public MyBriroBexCamera()
		{
			try
			{
				// Picks the x64 or x86 DLL by process bitness; LoadFile needs an absolute path,
				// hence the combine with AssemblyDirectory.
				var assy =  Assembly.LoadFile(Path.Combine(AssemblyDirectory, Environment.Is64BitProcess ? "I-Nova_x64.dll" : "I-Nova_x86.dll"));
				if (assy != null)
				{
					var typ = assy.GetType("LorneLor.BriroBexCamera");
					if (typ == null)
					{
						throw new Exception("Cannot Construct i-Nova SDK, missing files probably.");
					}
					_camera = Activator.CreateInstance(typ);
				}
			}
			catch (Exception ex)
			{
				// Failures are only printed, so the object is still constructed, with _camera left
				// null.
				Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
			
		}

		private bool _threadActive = true;
		
		public void Dispose()
		{
			try
			{
				_reading = false;
				_threadActive = false;
				// There is no join; a fixed one-second wait gives the grab loop a chance to see
				// the cleared flags before the SDK object is disposed.
				Thread.Sleep(1000);
				if (_camera != null)
				{
					_camera.Dispose();
					_camera = null;
				}
					

			}
			catch (Exception)
			{
				// ignored
			}
		}

		#region "SDK API"

		#region "Basic Control"

		/// <summary>
		///     return 0 if error, or return camera num
		/// </summary>
		/// <returns></returns>
		public int MaxCamera()
		{
			if (_camera == null)
				return 0;
			try
			{
				// Yields 0 both for no SDK instance and for an SDK exception.
				return _camera.MaxCamera();
			}
			catch (Exception er)
			{
				Logger.Error(er, "Counting BriroBex Cameras");
				return 0;
			}

		}

		public void CloseCamera()
		{
			_camera.CloseCamera();
		}

		public String OpenCamera(int n)
		{
			return _camera.OpenCamera(n);
		}

		public LorneLor.ENUM_SENDOR_ID SensorID()
		{
			return (LorneLor.ENUM_SENDOR_ID)_camera.SensorID();
		}

		public int GetArraySize()
		{
			return _camera.GetArraySize();
		}

		public String SerialNumber()
		{
			return _camera.SerialNumber();
		}

		public String GetName()
		{
			return _camera.GetName();
		}

		#endregion

		#region "UART"

		public String RecvUartData()
		{
			return _camera.RecvUartData();
		}

		/// <summary>
		///     Abort it if return false.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public bool SendUartData(byte[] buffer, int len)
		{
			// The SDK reports success as the integer 1.
			return _camera.SendUartData(buffer, len) == 1;
		}

		public void InitUart(LorneLor.ENUM_BAUD_RATE baudRate)
		{
			_camera.InitUart((byte) baudRate);
		}

		#endregion

		#region "Capture"

		/// <summary>
		///     initialize camera
		/// </summary>
		/// <param name="resolution"></param>
		/// <returns></returns>
		public bool InitCamera(LorneLor.ENUM_RESOLUTION resolution)
		{
			// Pauses the grab loop, and the lock keeps re-initialisation from overlapping an
			// in-flight GrabFrame call.
			_reading = false;
			bool bRet;
			lock (_grabLock)
			{
				bRet = _camera.InitCamera((byte) resolution) == 1;
			}
			if (bRet)
			{
				_rawData = new byte[GetArraySize()];
				_rawData16 = new ushort[GetArraySize()];
				// The thread is created only once; later InitCamera calls resume it by setting
				// _reading again.
				if (_readThread == null)
				{
					_readThread = new Thread(GrabFrame);
					_readThread.IsBackground = true;
					_readThread.Name = "BriroBex grab thread";
					_readThread.Start();
				}
				_reading = true;

			}
			return bRet;
		}

		public void OpenVideo()
		{
			_camera.OpenVideo();
		}

		public void CloseVideo()
		{
			_camera.CloseVideo();
		}

		/// <summary>
		///     Grabs frames on the background read thread.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void GrabFrame()
		{
			UISyncLockout.LockoutThread();
			bool bRet = false;
			// The outer loop keeps the thread alive while grabbing is paused, checking once a
			// second.
			while (_threadActive)
			{
				while (_reading)
				{
					try
					{
						// Polls the SDK under the lock until a frame arrives or a flag is cleared;
						// bRet is reset on each poll, so leaving because of a flag leaves it false
						// and no frame is raised.
						SpinWait.SpinUntil(() => { bRet = false; if(!_threadActive || !_reading) return true; lock (_grabLock) { bRet = _camera.GrabFrame() == 1; } return bRet; });
						if (bRet)
						{
							// Speed V2 delivers 8-bit RawData; any other speed delivers 16-bit
							// RawData16.
							if (GetFrameSpeed() == LorneLor.ENUM_FRAME_SPEED.V2)
							{
								_rawData = _camera.RawData;
								// Handlers run synchronously, so the next grab waits until they
								// return.
								FrameReady?.Invoke(this, new FrameReadyEventArgs(_rawData, _imgCount));
							}
							else
							{
								_rawData16 = _camera.RawData16;
								FrameReady?.Invoke(this, new FrameReadyEventArgs(_rawData16, _imgCount));
							}

							_imgCount++;
						}
						
					}
					catch (Exception ex)
					{
						// The HandleProcessCorruptedStateExceptions attribute lets access
						// violations reach this catch; they are logged and the loop continues.
						if(ex is AccessViolationException)
							((AccessViolationException)ex).LogInfo();
						Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
					}
				}
				Thread.Sleep(1000);
			}

		}

		public float GetRowTime()
		{
			// Row time is (width + HB) / pixel clock, using double division; for example, width
			// 1280, HB 100 and clock 40 give 1380 / 40 = 34.5.
			return (float) (1.0/ GetPixClock() * (GetImageWidth() + GetHB()));
		}

		public uint GetExpTime()
		{
			return _camera.GetExpTime();
		}

		public void SetExpTime(uint ms)
		{
			var rowTime = GetRowTime();
			// Converts the exposure into a row count; with the row time above, ms = 10 gives 10000
			// / 34.5 ≈ 289.86, which is truncated to 289.
			var num = (uint) (1000*ms/(double) rowTime);
			_camera.SetExpTime(num);
		}

		public void SetLines(uint lines)
		{
			// Passes a raw line count to the same SDK exposure call with no conversion.
			_camera.SetExpTime(lines);
		}

		public uint GetLines()
		{
			return _camera.GetExpTime();
		}

		public void CancelLongExpTime()
		{
			_camera.CancelLongExpTime();
		}

		public uint GetAnalogGain()
		{
			return _camera.GetAnalogGain();
		}

		public void SetAnalogGain(ushort gain)
		{
			_camera.SetAnalogGain(gain);
		}

		public int GetImageHeight()
		{
			return _camera.GetImageHeight();
		}

		public int GetImageWidth()
		{
			return _camera.GetImageWidth();
		}

		public void SetROI(int hOff, int vOff, int width, int height)
		{
			_camera.SetROI(hOff, vOff, width, height);
		}

		public LorneLor.ENUM_FRAME_SPEED GetFrameSpeed()
		{
			return (LorneLor.ENUM_FRAME_SPEED)_camera.GetFrameSpeed();
		}

		public void SetFrameSpeed(LorneLor.ENUM_FRAME_SPEED speed)
		{
			_camera.SetFrameSpeed((byte) speed);
		}

		public byte GetBlackLevel()
		{
			return _camera.GetBlackLevel();
		}

		public void SetBlackLevel(byte blackLevel)
		{
			_camera.SetBlackLevel(blackLevel);
		}

		public LorneLor.ENUM_DATA_WIDTH GetDataWide()
		{
			return (LorneLor.ENUM_DATA_WIDTH)_camera.GetDataWide();
		}

		public void SetDataWide(LorneLor.ENUM_DATA_WIDTH bWordWidth)
		{
			_camera.SetDataWide((byte) bWordWidth);
		}

		#endregion

		#region "ST4 Function"

		public void SendST4(byte value)
		{
			_camera.SendST4(value);
		}

		public void InitST4()
		{
			_camera.InitST4();
		}

		#endregion

		#region "Advanced Control"

		public void SetHB(ushort usHB)
		{
			_hb = usHB;
			// The value is cached here as well as sent to the SDK, but GetHB reads it back from
			// the SDK.
			_camera.SetHB(usHB);
		}

		public void SetVB(ushort usVB)
		{
			_vb = usVB;
			_camera.SetVB(usVB);
		}

		public ushort GetHB()
		{
			return _camera.GetHB();
		}

		public ushort GetVB()
		{
			return _camera.GetVB();
		}

		public void SetPixClock(ushort pixClock)
		{
			_pixClock = pixClock;
			_camera.SetPixClock(pixClock);
		}

		public ushort GetPixClock()
		{
			return _camera.GetPixClock();
		}

		public double GetSensorTemperature()
		{
			// Returns 0 when there is no SDK instance.
			if (_camera != null)
				return _camera.GetSensorTemperature();
			return 0;
		}

		public bool HasST4()
		{
			// The SDK reports capability as the integer 1.
			return _camera.HasST4() == 1;
		}

		public bool HasUART()
		{
			return _camera.HasUART() == 1;
		}

		public bool HasColorSensor()
		{
			return _camera.HasColorSensor() == 1;
		}

		#endregion

		#endregion
	}
}
