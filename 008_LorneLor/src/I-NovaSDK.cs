/*
 * Wraps a camera driver assembly that is loaded at run time. The constructor picks the x64 or x86
 * DLL, creates the driver's LorneLor.BriroBexCamera by reflection, and keeps its type in t and the
 * instance in o. Each public method looks up the driver method of the same name and invokes it,
 * turning int results of 1 into true. A successful InitCamera sizes the buffers and starts one
 * background thread running GrabFrame, which polls the driver under driverLock, fetches RawData or
 * RawData16 according to the frame speed, and raises FrameReady. Reading pauses and resumes that
 * loop and ThreadActive ends it; Dispose clears both before disposing the driver.
 */
using System;

namespace LorneLor {
    
    /// <summary>
    /// Data is a byte[] at high frame speed and a UInt16[] at any other speed; GrabFrame passes
    /// only Data and the counter, so WordWidth keeps its default.
    /// </summary>
    public class FrameReadyEventArgs : EventArgs
    {       
        public Array    Data;
        public int      ImgCount;
        public ENUM_DATA_WIDTH WordWidth;

        public FrameReadyEventArgs(Array d, int i) 
        {
            Data = d;
            ImgCount = i;
        }

    }
    public class BriroBexCamera
    {
		/// <summary>
		/// Errors are written to the console and not rethrown, so a failed load leaves t and o null
		/// and every later pass-through call fails when it dereferences t.
		/// </summary>
		public BriroBexCamera() 
		{
            try
            {
                ImgCount = 0;
                System.Reflection.Assembly ass = null;
                // Driver DLLs are looked up in the application's base directory.
                string path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
                // The choice goes by the process's pointer size, so a 32-bit process on a 64-bit
                // OS loads the x86 DLL.
                if (Is64BitOperatingSystem())
                    ass = System.Reflection.Assembly.LoadFile(path + "\\\\I-Nova_x64.dll");
                else
                    ass = System.Reflection.Assembly.LoadFile(path + "\\\\I-Nova_x86.dll");
                if (ass != null)
                {
                    // The driver type has the same full name as this wrapper; only the driver's
                    // type is used from here on.
                    t = ass.GetType("LorneLor.BriroBexCamera");
                }
                if (t != null)
                {
                    o = System.Activator.CreateInstance(t);
                }
                else
                {
                    throw new Exception("Cannot Construct i-Nova SDK, missing files probably.");
                }                
            }            
            catch (Exception e)
            {
                Console.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }
		}
        
		/// <summary>
		/// Clearing both flags lets GrabFrame's SpinUntil predicate and both of its loops exit; the
		/// one-second sleep gives the read thread that time before the driver object is disposed.
		/// Exceptions are swallowed.
		/// </summary>
		public void Dispose()
		{
            try
            {
                Reading = false;
                ThreadActive = false;
                System.Threading.Thread.Sleep(1000);
                if (t != null)
                {	
                    if (o != null)
				    {
				        System.Reflection.MethodInfo mi = t.GetMethod("Dispose");
                        if (mi != null)
                        {
					        mi.Invoke(o, null);
					        mi = null;
				        }
                        o = null;
                    }
				    t = null;
			    }
            }
            catch { }
		}	

		/// <summary>
		/// Like the other pass-throughs, this looks the method up on every call and unboxes the
		/// driver's return value directly.
		/// </summary>
		public int MaxCamera()
		{
			int nCount;
			System.Reflection.MethodInfo mi = t.GetMethod("MaxCamera");
			nCount = (int)mi.Invoke(o, null);
			return nCount;
		}
		
		public void CloseCamera()
		{			
			System.Reflection.MethodInfo mi = t.GetMethod("CloseCamera");
			mi.Invoke(o, null);
		}

		public string OpenCamera(int n)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("OpenCamera", new Type[] { typeof(int) });
			return (string)mi.Invoke(o, new object [] { n });
		}
		
		public ENUM_SENDOR_ID SensorID()
		{			
			System.Reflection.MethodInfo mi = t.GetMethod("SensorID");
			return (ENUM_SENDOR_ID)mi.Invoke(o, null);
		}
		
		public int GetArraySize()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetArraySize");
			return (int)mi.Invoke(o, null);
		}
		
		public string SerialNumber()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SerialNumber");
			return (string)mi.Invoke(o, null);
		}

		public string GetName()
		{	
			System.Reflection.MethodInfo mi = t.GetMethod("GetName");
			return (string)mi.Invoke(o, null);
		}

		public string RecvUartData()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("RecvUartData");
			return (string)mi.Invoke(o, null);
		}

		/// <summary>
		/// The driver returns an int; 1 maps to true and any other value to false, as in HasST4,
		/// HasUART and HasColorSensor.
		/// </summary>
		public bool SendUartData(byte [] Buffer, int len)
		{										
			System.Reflection.MethodInfo mi = t.GetMethod("SendUartData", new Type[] { typeof(byte[]), typeof(int)});
            return (int)mi.Invoke(o, new object[] { Buffer, len }) == 1 ? true : false;
		}

		public void InitUart(ENUM_BAUD_RATE BaudRate)
		{									
			System.Reflection.MethodInfo mi = t.GetMethod("InitUart", new Type [] { typeof(byte) });
			mi.Invoke(o, new object[] { BaudRate });
		}

		/// <summary>
		/// Reading is cleared before driverLock is taken so that the read thread's SpinUntil
		/// predicate stops polling. Only on success are the buffers resized to GetArraySize
		/// elements and Reading set again. A failure leaves Reading false, so grabbing stays paused
		/// until a later call succeeds.
		/// </summary>
		public bool InitCamera(ENUM_RESOLUTION resolution)
		{
            Reading = false;
            lock (driverLock)
            {
			System.Reflection.MethodInfo mi = t.GetMethod("InitCamera", new Type[] { typeof(byte) });
            bool bRet = (int)mi.Invoke(o, new object[] { resolution }) == 1 ? true : false;
            if (bRet)
            {
                RawData = new byte[GetArraySize()];
                RawData16 = new UInt16[GetArraySize()];
                // The thread is started once and kept; later InitCamera calls only toggle Reading.
                if (ReadThread == null)//if this is the first time
                {
                    ReadThread = new System.Threading.Thread(GrabFrame);
                    // A background thread does not keep the process alive on exit.
                    ReadThread.IsBackground = true;
                    ReadThread.Start();
                }
                Reading = true;
            }        
            return bRet;
            }
		}

		public void OpenVideo()
		{	
			System.Reflection.MethodInfo mi = t.GetMethod("OpenVideo");
            mi.Invoke(o, null);
		}

		public void CloseVideo()
		{	
			System.Reflection.MethodInfo mi = t.GetMethod("CloseVideo");
            mi.Invoke(o, null);
		}

        /// <summary>
        /// GrabFrame overwrites these with the arrays read from the driver's fields, so the arrays
        /// allocated in InitCamera hold data only until the first frame.
        /// </summary>
        Byte[] RawData;
        UInt16[] RawData16;
        /// <summary>
        /// Starts at 0 in the constructor, is sent with each FrameReady, and is incremented
        /// afterwards; InitCamera does not reset it.
        /// </summary>
        int ImgCount;
        int expTime;
        public bool PermanentPolling { get { return b; } set { b = value; } }
        
        /// <summary>
        /// On .NET Framework this attribute lets the catch block here receive corrupted-state
        /// exceptions, such as access violations, which would otherwise bypass it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void GrabFrame()
        {
            System.Reflection.FieldInfo fi = null;
            bool bRet = false;
            System.Reflection.MethodInfo m = t.GetMethod("GrabFrame");
            while (ThreadActive)
            {
                while (Reading)
                {
                    try
                    {
                        // The predicate calls the driver's GrabFrame until it returns 1, taking
                        // driverLock for one call at a time, so InitCamera can get in between
                        // polls. If reading stops, it returns true with bRet false, so no frame is
                        // published.
                        System.Threading.SpinWait.SpinUntil(() =>
                        {
                            lock (driverLock)
                            {
                                bRet = false;
                                if (!ThreadActive || !Reading)
                                    return true;
                                bRet = ((int)m.Invoke(o, null) == 1) ? true : false;
                                return bRet;
                            }
                        });
                        if (bRet) // we got a frame
                        {
                            Array frame;
                            lock (driverLock)
                            {
                                // The frame speed decides the element type: FRAME_SPEED_HIGH reads
                                // the driver's byte RawData field, and any other speed reads its
                                // UInt16 RawData16 field.
                                if (GetFrameSpeed() == ENUM_FRAME_SPEED.FRAME_SPEED_HIGH)
                                {
                                    fi = t.GetField("RawData");
                                    RawData = (byte[])fi.GetValue(o);
                                    frame = RawData;
                                }
                                else
                                {
                                    fi = t.GetField("RawData16");
                                    RawData16 = (UInt16[])fi.GetValue(o);
                                    frame = RawData16;
                                }
                            }
                            // Raised outside driverLock on the read thread; the next poll waits
                            // until every handler returns.
                            if (FrameReady != null)
                                FrameReady(this, new FrameReadyEventArgs(frame, ImgCount));
                            ImgCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

		public float GetRowTime()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetRowTime");
			return (float)mi.Invoke(o, null);
		}
		
		public UInt32 GetExpTime()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetExpTime");
			return (UInt32)mi.Invoke(o, null);
		}

		/// <summary>
		/// Converts milliseconds into the unit the driver takes by multiplying by 1000 and dividing
		/// by the row time. For example, 10 ms with a row time of 20 gives 10000 / 20 = 500, which
		/// is sent to SetExpTime; the float result is truncated by the cast.
		/// </summary>
		public void SetExpTime(UInt32 ms)
		{
			float fRowTime = GetRowTime();
            expTime = (int)ms;
            UInt32 ulTime = (UInt32)(((float)ms * 1000.0f) / fRowTime);

			System.Reflection.MethodInfo mi = t.GetMethod("SetExpTime", new Type[] { typeof(UInt32) });
            mi.Invoke(o, new object[] { ulTime });
		}

		public void CancelLongExpTime()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("CancelLongExpTime");
            mi.Invoke(o, null);
		}

		public UInt32 GetAnalogGain()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetAnalogGain");
            return (UInt32)mi.Invoke(o, null);
		}

		public void SetAnalogGain(UInt16 Gain)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetAnalogGain", new Type[] { typeof(ushort)} );
            mi.Invoke(o, new object[] { Gain });
		}

		public int GetImageHeight()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetImageHeight");
			return (int)mi.Invoke(o, null);
		}

		public int GetImageWidth()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetImageWidth");
            return (int)mi.Invoke(o, null);
		}

		public void SetROI(int HOff, int VOff, int Width, int Height)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetROI", new Type[] { typeof(int), typeof(int), typeof(int), typeof(int) });
            mi.Invoke(o, new object[] { HOff, VOff, Width, Height });
		}

		/// <summary>
		/// GrabFrame also calls this once per frame while it holds driverLock.
		/// </summary>
		public ENUM_FRAME_SPEED GetFrameSpeed() 
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetFrameSpeed");
			return (ENUM_FRAME_SPEED)mi.Invoke(o, null);
		}

		public void SetFrameSpeed(ENUM_FRAME_SPEED speed)
		{
			// The new speed also changes which array type GrabFrame reads from the next frame on.
			System.Reflection.MethodInfo mi = t.GetMethod("SetFrameSpeed", new Type[] { typeof(byte) });
            mi.Invoke(o, new object[] { speed });
		}

		public byte GetBlackLevel()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetBlackLevel");
			return (byte)mi.Invoke(o, null);
		}

		public void SetBlackLevel(byte BlackLevel)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetBlackLevel", new Type[] { typeof(byte) });
            mi.Invoke(o, new object[] { BlackLevel });
		}

		public ENUM_DATA_WIDTH GetDataWide()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetDataWide");
			return (ENUM_DATA_WIDTH)mi.Invoke(o, null);
		}

		public void SetDataWide(ENUM_DATA_WIDTH bWordWidth)
		{
			// The explicit byte cast is needed because ENUM_DATA_WIDTH is int-backed while the
			// driver method is looked up with a byte parameter.
			System.Reflection.MethodInfo mi = t.GetMethod("SetDataWide", new Type[] { typeof(byte) });
            mi.Invoke(o, new object [] { (byte)bWordWidth });
		}

		public void SendST4(byte value)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SendST4", new Type[] { typeof(byte) });
            mi.Invoke(o, new object [] { value });
		}

		public void InitST4()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("InitST4");
            mi.Invoke(o, null);
		}

		public void SetHB(UInt16 usHB)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetHB", new Type[] { typeof(UInt16) });
            mi.Invoke(o, new object [] { usHB });
		}

		public void SetVB(UInt16 usVB)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetVB", new Type[] { typeof(UInt16) });
            mi.Invoke(o, new object[] { usVB });
		}

		public UInt16 GetHB()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetHB");
			return (UInt16)mi.Invoke(o, null);
		}

		public UInt16 GetVB()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetVB");
			return (UInt16)mi.Invoke(o, null);
		}

		public void SetPixClock(UInt16 PixClock)
		{
			System.Reflection.MethodInfo mi = t.GetMethod("SetPixClock", new Type[] { typeof(UInt16) });
            mi.Invoke(o, new object[] { PixClock });
		}

		public UInt16 GetPixClock()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetPixClock");
			return (UInt16)mi.Invoke(o, null);
		}

		public double GetSensorTemperature()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("GetSensorTemperature");
			return (double)mi.Invoke(o, null);
		}

		public bool HasST4()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("HasST4");
			return ((int)mi.Invoke(o, null) == 1 ? true : false);
		}

		public bool HasUART()
		{
			System.Reflection.MethodInfo mi = t.GetMethod("HasUART");
            return ((int)mi.Invoke(o, null) == 1 ? true : false);
		}

        
        public bool HasColorSensor()
        {
            System.Reflection.MethodInfo mi = t.GetMethod("HasColorSensor");
            return ((int)mi.Invoke(o, null) == 1 ? true : false);
        }
		/// <summary>
		/// Any pointer size other than 4 or 8 also returns false and so selects the x86 DLL.
		/// </summary>
		private static bool Is64BitOperatingSystem()
		{
			//64-bit pointers are 8 bytes
			if(IntPtr.Size == 4)
				return false; //32-bit
			else if(IntPtr.Size == 8)
				return true; //64-bit
			else
				return false;
		}

        private System.Threading.Thread ReadThread = null;
        /// <summary>
        /// Cleared by InitCamera and Dispose, and set again only after a successful InitCamera.
        /// </summary>
        volatile bool Reading = false;
        /// <summary>
        /// Starts true; once Dispose clears it the read thread ends, and it is never restarted
        /// because ReadThread stays non-null.
        /// </summary>
        volatile bool ThreadActive = true;
        /// <summary>
        /// Serialises the driver calls made by InitCamera and by the read thread; the other wrapper
        /// methods call the driver without taking it.
        /// </summary>
        private readonly object driverLock = new object();
        private bool b;
        /// <summary>
        /// A public delegate field rather than an event, so subscribers attach with += and the read
        /// thread invokes it directly after a null check.
        /// </summary>
        public EventHandler<FrameReadyEventArgs> FrameReady;
        /// <summary>
        /// The driver's type and instance; both are null after a failed constructor or after
        /// Dispose.
        /// </summary>
        private Type t;
        private object o; 

    }
}
