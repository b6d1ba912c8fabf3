/*
 * Wraps an ASCOM camera driver for live preview and file capture. StartPreview starts a background
 * thread that loops: it starts an exposure of _duration seconds, polls ImageReady, reads
 * ImageArray, hands the buffer to the current file writer while capturing, then posts it to the UI
 * thread, where ProcessImage scales it into a 32-bit bitmap shown in the PictureBox.
 * GetCaptureControl builds the settings panel; its exposure, binning, format and gain controls
 * feed the camera and _duration. Capturing runs PrepareToCapture (which needs GetCaptureControl to
 * have run first), then StartCapture, then StopCapture, and _lock keeps the writer from being
 * closed while a frame is being saved.
 */
using System.Threading;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using RenreVia.Base.FileWriters;

	using global::ASCOM.DeviceInterface;
	using global::ASCOM.DriverAccess;
	using System.Windows.Forms;
	using System.Threading;
	using System.Drawing.Imaging;
    using RenreVia.Base;
	using System.Collections;
	using RenreVia.Cameras.ASCOM;
	using RenreVia.Interfaces;
	using global::System;

namespace RenreVia.Cameras.ASCOMCamera
{
    partial class CameraProxy : IDisposable
    {
        // ASCOM camera object:
        ICameraV2 cameraObj;

        // This window is used to paint captured images and frame overlays:
        PictureBox _pictureBox;

        // Parent capture control
        RenreVia.Base.CaptureControl _captureControl;

        // Thread to fetch images from ASCOM driver and post to window
        volatile bool runPreview;
        /// <summary>
        /// Read by the preview thread once without the lock and again under _lock, so once
        /// StopCapture clears it the thread will not start another save.
        /// </summary>
        volatile bool _isCapturing;

        /// <summary>
        /// Set by PrepareToCapture and cleared by StopCapture; the preview thread uses it only
        /// while _isCapturing is true.
        /// </summary>
        private volatile ICaptureFileWriter _writer;

        /// <summary>
        /// Guards the handoff between SaveImage on the preview thread and StopCapture finishing and
        /// disposing the writer.
        /// </summary>
        object _lock = new object();

        public readonly IPreviewControl _previewControl;
        /// <summary>
        /// ProcessImage copies this into a local once per frame, so it can be replaced or cleared
        /// from another thread between frames.
        /// </summary>
        public IFrameTransform FrameTransform;
        /// <summary>
        /// Set by the frame handlers each time a frame is drawn, and holds the enum's default value
        /// until then; it decides the colour space and plane count given to the writer and format
        /// chooser.
        /// </summary>
        private ColourSpaceId _colourSpace;
        private OutputFormatChooser _fileFormatChooser;
        /// <summary>
        /// Non-null from StartPreview until StopPreview, and Previewing reports exactly that.
        /// </summary>
        Thread previewThread;
        /// <summary>
        /// Display buffer sized to NumX by NumY in StartPreview; SaveImage also uses its width to
        /// tell whether an image array arrives width-first.
        /// </summary>
        Bitmap _bitmap;

        /// <summary>
        /// Connects to the driver during construction, so a bad ProgID or unreachable device fails
        /// here: the error is traced and rethrown wrapped in InvalidOperationException. The
        /// exposure starts at 1.0 second.
        /// </summary>
        public CameraProxy(string progId, PictureBox pictureBox, IPreviewControl previewControl)
        {
            _previewControl = previewControl;
            _duration = 1.0;
            try
            {
                cameraObj = new Camera(progId)
                {
                    Connected = true
                };
                _pictureBox = pictureBox;
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Creating ASCOM camera " + progId, ex);
                cameraObj = null;
                throw new InvalidOperationException("Failed to initialize ASCOM camera ('" + progId + "')", ex);
            }
        }

        public int CapturedFrameCount { get; set; }

        public bool Previewing
        {
            get { return previewThread != null; }
        }

        public bool Capturing
        {
            get { return _isCapturing; }
        }

        /// <summary>
        /// Exposure length in seconds passed to StartExposure. The preview thread reads it at the
        /// start of each exposure, so a change takes effect from the next frame.
        /// </summary>
        public double _duration { get; set; }

        /// <summary>
        /// Only disconnects the driver; the preview thread is not stopped here, because that is
        /// StopPreview's job.
        /// </summary>
        public void Dispose()
        {
            if (cameraObj != null)
            {
                cameraObj.Connected = false;
                cameraObj = null;
            }
        }

        /// <summary>
        /// Builds the settings panel once and caches it until StopPreview disposes it; the next
        /// call after that rebuilds it. As well as returning the panel, this creates
        /// _fileFormatChooser, which PrepareToCapture depends on.
        /// </summary>
        internal CaptureControl GetCaptureControl()
        {
            if (_captureControl == null)
            {
                _captureControl = new CaptureControl(_previewControl);

                var gen = new CommandControl(Resource.CameraProxy_GetCaptureControl_Options);
                gen.Executed += cc_Executed;
                _captureControl.AddControl(Resource.CameraProxy_GetCaptureControl_General, gen);

                // Exposure Length:
                var dpc = new DoublePropertyControl() { Default = 1.0, 
					Name = Resource.CameraProxy_GetCaptureControl_Exposure, Id = CommonPropertyIDs.Exposure, Logarithmic = true, Minimum = 0.01, Maximum = 1000.0, Value = _duration };
                // The range is 0.01 to 1000 seconds on a log scale. It is seeded from the current
                // _duration, so a rebuilt panel keeps the last exposure.
                dpc.Changed += dpc_Changed;
                _captureControl.AddControl(Resource.CameraProxy_GetCaptureControl_Camera, dpc);

                // Binning:
                var bc = new BinningControl(cameraObj, _previewControl);
                _captureControl.AddControl(Resource.CameraProxy_GetCaptureControl_Camera, bc);

                // File Format:
                _fileFormatChooser = new OutputFormatChooser("fits");
                // The colour space is whatever the last displayed frame set, so a panel built
                // before any frame arrives sees the default colour space.
                _fileFormatChooser.Initialize(GetColourSpace(),
                    4,
                    GetBitDepth(),
                    GetColourPlanes());
                _captureControl.AddControl(Resource.CameraProxy_GetCaptureControl_Camera, _fileFormatChooser);

                // Gain
                IBasePropertyControl gain = BuildGainControl(cameraObj);
                // A null result means the driver offered no usable gain, and no gain control is
                // added.
                if (gain != null)
                {
                    _captureControl.AddControl(Resource.CameraProxy_GetCaptureControl_Camera, gain);
                }
            }
            return _captureControl;
        }

        /// <summary>
        /// Tries the numeric gain range first: if GainMin is strictly below GainMax, e.g. 0 and
        /// 100, an integer control is returned. If the driver throws here, the exception is
        /// swallowed and the list mode is tried. A driver whose DriverInfo contains "camera v2
        /// simulator" in any case gets no control. Otherwise a Gains list with at least two entries
        /// gives a discrete control, and a single entry, an empty or null list, or an exception
        /// gives null.
        /// </summary>
        private IBasePropertyControl BuildGainControl(ICameraV2 camera)
        {
            try
            {
                short min = camera.GainMin;
                short max = camera.GainMax;
                if(min < max)
                {
                    
                    return new IntegerGainControl(camera, min, max);
                }
            }
            catch (Exception)
            {}
            if(camera.DriverInfo.ToLower().Contains("camera v2 simulator"))
            {
                return null;
            }
            try
            {
                ArrayList gains = camera.Gains;
                if(gains != null && gains.Count > 1)
                {
                    return new DiscreteGainsControl(camera, gains);
                }
            }
            catch(Exception)
            {}
            return null;
        }

        /// <summary>
        /// Copies the exposure control's value into _duration, which the preview thread uses for
        /// its next exposure.
        /// </summary>
        void dpc_Changed(object sender, EventArgs e)
        {
            var dpc = (DoublePropertyControl)sender;
            _duration = dpc.Value;
        }

        /// <summary>
        /// Shows the driver's setup dialog between stopping and restarting preview, so StartPreview
        /// re-reads binning and sensor size afterwards. If the first attempt throws, the driver is
        /// disconnected, the dialog is shown again and the camera is reconnected; an exception from
        /// that second attempt propagates and preview is not restarted.
        /// </summary>
        void cc_Executed(object sender, EventArgs e)
        {
            if (Capturing)
            {
                // If this is changed while capturing, it could actually cause a crash.  I think it's better to just not allow it:
                return;
            }

            _previewControl.StopPreview();
            try
            {
                cameraObj.SetupDialog();
            }
            catch (Exception)
            {
                // Sometimes if the camera object is left dangling between instances of SC, clicking properties crashes SC
                // Disconnecting and Reconnecting seems to fix it, and the user has to click again to bring up the properties:
                cameraObj.Connected = false;
                cameraObj.SetupDialog();
                cameraObj.Connected = true;
            }
            _previewControl.StartPreview();
        }

        /// <summary>
        /// The order matters. The flag is cleared and the thread joined before the bitmap is
        /// touched, and the PictureBox drops its reference before the bitmap is disposed. Display
        /// calls the thread already posted then see _bitmap as null in ProcessImage and return
        /// without drawing. The panel is disposed and forgotten so GetCaptureControl rebuilds it.
        /// </summary>
        public void StopPreview()
        {
            runPreview = false;
            previewThread.Join();
            previewThread = null;
            _pictureBox.Image = null;

            if (_bitmap != null)
                _bitmap.Dispose();

            if (_captureControl != null)
            {
                _captureControl.Dispose();
                _captureControl = null;
            }
            _bitmap = null;
        }
       
        /// <summary>
        /// Returns false without starting anything when there is no camera or it is disconnected.
        /// Otherwise it sets the subframe to the whole sensor at the current binning, e.g. a 4000
        /// by 3000 sensor at BinX = BinY = 2 gives NumX = 2000 and NumY = 1500. It then sizes the
        /// bitmap to match, paints it black and starts the preview thread.
        /// </summary>
        public bool StartPreview()
        {
            CapturedFrameCount = 0;
            if (cameraObj == null)
                return false;
            if (!cameraObj.Connected)
                return false;

            // Set Max Sub Frame:
            cameraObj.NumX = cameraObj.CameraXSize / SanitizeBinningFactor(cameraObj.BinX);
            cameraObj.NumY = cameraObj.CameraYSize / SanitizeBinningFactor(cameraObj.BinY);

            var size = GetVideoSize();
            _bitmap = new Bitmap(SanitizeBitmapSize(size.Width), SanitizeBitmapSize(size.Height), PixelFormat.Format32bppRgb); //32b RGB to match the rest of RenreVia
            cameraObj.StartX = 0;
            cameraObj.StartY = 0;

            using (Graphics g = Graphics.FromImage(_bitmap))
            {
                g.FillRectangle(Brushes.Black, new Rectangle(new Point(0, 0), _bitmap.Size));
            }
            _pictureBox.Image = _bitmap;
            _pictureBox.Refresh();
            runPreview = true;
            previewThread = new Thread(PreviewThreadProc);
            previewThread.Start();
            return true;
        }

        /// <summary>
        /// A binning of 0 or less is treated as 1, so the sensor-size division never divides by
        /// zero; e.g. 0 becomes 1 and 3 stays 3.
        /// </summary>
        private int SanitizeBinningFactor(short factor)
        {
            if (factor <= 1)
                return 1;
            return factor;
        }

        /// <summary>
        /// Clamps a bitmap dimension to 1..10000, e.g. 0 becomes 1 and 12000 becomes 10000, so a
        /// zero size reported by the driver cannot make the Bitmap constructor throw.
        /// </summary>
        private int SanitizeBitmapSize(int size)
        {
            return Math.Min(10000, Math.Max(1, size));
        }

        /// <summary>
        /// Needs GetCaptureControl to have run, because the writer comes from _fileFormatChooser.
        /// The writer is sized from the current NumX and NumY and uses the colour space of the last
        /// displayed frame. It always returns true.
        /// </summary>
        internal bool PrepareToCapture(RenreVia.Base.FileNameProvider fileNameProvider)
        {
            _writer = _fileFormatChooser.GetWriter();
            _writer.Initialize(
                fileNameProvider,
                GetColourSpace(),
                cameraObj.NumX,
                cameraObj.NumY,
                GetBytesPerPixel(),
                GetBitDepth(),
                GetColourPlanes(),
                cameraObj.Description);

            return true;
        }

        /// <summary>
        /// Rounds the bit depth up to whole bytes: 8 bits gives 1, and 12 or 16 bits give 2.
        /// </summary>
        private int GetBytesPerPixel()
        {
            return (GetBitDepth() + 7) / 8;
        }

        private int GetColourPlanes()
        {
            if (GetColourSpace() == ColourSpaceId.Rgb)
                return 3;
            return 1;
        }

        /// <summary>
        /// Gives the bits needed for MaxADU as the ceiling of log2. For example, 65535 gives
        /// 15.99998, which rounds up to 16; 4095 gives 12; 256 gives 8.
        /// </summary>
        private int GetBitDepth()
        {
            return (int)Math.Ceiling(Math.Log(cameraObj.MaxADU) / Math.Log(2.0));
        }

        ColourSpaceId GetColourSpace()
        {
            return _colourSpace;
        }

        /// <summary>
        /// Only raises the flag. The preview thread starts saving with the next image it reads,
        /// which may come from an exposure begun before this call. _writer must already have been
        /// set by PrepareToCapture.
        /// </summary>
        internal bool StartCapture()
        {
            CapturedFrameCount = 0;
            _isCapturing = true;
            return true;
        }

        /// <summary>
        /// The flag is cleared and the writer finished and disposed inside _lock. The preview
        /// thread is therefore either not saving or completes its current SaveImage before the
        /// writer is closed. Expects a writer from PrepareToCapture.
        /// </summary>
        internal bool StopCapture()
        {
            ICaptureFileWriter writer;

            lock (_lock)
            {
                _isCapturing = false;
                writer = _writer;
                _writer = null;
                writer.Finish();
                writer.Dispose();
            }

            CapturedFrameCount = 0;
            return true;
        }

        /// <summary>
        /// Runs while runPreview is set. Each pass starts a light exposure of _duration and polls
        /// ImageReady every 10 ms, returning during the wait if runPreview is cleared and leaving
        /// that exposure unread. Any exception is traced and ends the thread while previewThread
        /// stays set; CaptureSingleFrame detects the dead thread through IsAlive.
        /// </summary>
        void PreviewThreadProc()
        {
            object buffer;

            try
            {
                while (runPreview)
                {
                    cameraObj.StartExposure(_duration, true);
                    while (!cameraObj.ImageReady)
                    {
                        Thread.Sleep(10);
                        if (!runPreview)
                        {
                            return;
                        }
                    }

                    buffer = cameraObj.ImageArray;

                    if (_isCapturing)
                    {
                        lock (_lock)
                        {
                            // Checked again under the lock because StopCapture may clear the flag
                            // between the unlocked check and taking the lock.
                            if (_isCapturing)
                                SaveImage(buffer);
                        }
                    }
                    // Runs for every frame, captured or not, and passes the same buffer object on
                    // to the UI thread.
                    ProcessImage(buffer);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceException("ASCOM preview thread terminated by exception", ex);
            }
        }

        /// <summary>
        /// A 2D or 3D array whose first dimension equals the bitmap width is in [x, y] order and is
        /// transposed to [y, x], so its row-major memory order becomes scanlines; e.g. int[640,
        /// 480] for a 640 by 480 bitmap becomes int[480, 640]. A 1D array is narrowed as it is, and
        /// any other type is not saved.
        /// </summary>
        private void SaveImage(object image)
        {
            if (image is int[,])
            {
                var image2d = image as int[,];
                if (image2d.GetLength(0) == _bitmap.Width)
                {
                    image2d = Transpose(image2d);
                }
                var array = Shorten(image2d);
                WriteImage2D(array);
            }
            else if (image is int[,,])
            {
                var image3d = image as int[,,];
                if (image3d.GetLength(0) == _bitmap.Width)
                {
                    image3d = Transpose(image3d);
                }
                var array = Shorten(image3d);
                WriteImage3D(array);
            }
            else if (image is int[])
            {
                var image1d = image as int[];
                var array = Shorten(image1d);
                WriteImage1D(array);
            }
        }

        /// <summary>
        /// Pins the narrowed array and passes the writer its address and its length in bytes, which
        /// is the element count times 1, 2 or 4; e.g. 1000 ushort values give 2000 bytes. Arrays of
        /// any other element type write nothing.
        /// </summary>
        unsafe private void WriteImage1D(Array data)
        {
            int count = GetElementCount(data);
            if (data is byte[])
            {
                fixed (byte* p = (byte[])data)
                {
                    _writer.WriteFrame(new IntPtr(p), count);
                }
            }
            if (data is ushort[])
            {
                fixed (ushort* p = (ushort[])data)
                {
                    _writer.WriteFrame(new IntPtr(p), count * 2);
                }
            }
            if (data is int[])
            {
                fixed (int* p = (int[])data)
                {
                    _writer.WriteFrame(new IntPtr(p), count * 4);
                }
            }
        }

        /// <summary>
        /// Multiplies all dimension lengths, e.g. [480, 640, 3] gives 921600.
        /// </summary>
        unsafe private int GetElementCount(Array data)
        {
            int product = 1;
            for(int i = 0; i <= data.Rank - 1; i++)
            {
                product *= data.GetLength(i);
            }
            return product;
        }

        /// <summary>
        /// Picks the stored sample size from GetBytesPerPixel: 1 narrows to byte, 2 narrows to
        /// ushort, and 3 or 4 keep the int array unchanged. Any other value, such as 0 when MaxADU
        /// is 1, throws NotImplementedException, which ends the preview thread.
        /// </summary>
        unsafe private Array Shorten(int[] data)
        {
            switch (GetBytesPerPixel())
            {
                case 1:
                    byte[] outbuf1 = new byte[data.GetLength(0)];
                    int count = data.GetLength(0);
                    fixed (int* srcbuf = data)
                    {
                        fixed (byte* dstbuf = outbuf1)
                        {
                            ShortenIntToByte(dstbuf, srcbuf, count);
                        }
                    }
                    return outbuf1;
                case 2:
                    ushort[] outbuf2 = new ushort[data.GetLength(0)];
                    int count2 = data.GetLength(0);
                    fixed (int* srcbuf = data)
                    {
                        fixed (ushort* dstbuf = outbuf2)
                        {
                            ShortenIntToUshort(dstbuf, srcbuf, count2);
                        }
                    }
                    return outbuf2;
                case 3:
                case 4:
                    return data;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// The unchecked cast keeps the low 16 bits, so values above 65535 wrap, e.g. 70000 becomes
        /// 4464.
        /// </summary>
        unsafe private void ShortenIntToUshort(ushort* dstbuf, int* srcbuf, int count)
        {
            for(int i=0; i< count; i++)
            {
                *dstbuf = (ushort)*srcbuf;
                dstbuf++;
                srcbuf++;
            }
        }

        /// <summary>
        /// Keeps the low 8 bits of each sample, e.g. 300 becomes 44.
        /// </summary>
        unsafe private static void ShortenIntToByte(byte* dstbuf, int* srcbuf, int count)
        {
            for (int i = 0; i < count; i++)
            {
                *dstbuf = (byte)*srcbuf;
                dstbuf++;
                srcbuf++;
            }
        }

        /// <summary>
        /// Swaps the first two indices and keeps the colour plane last, so [w, h, c] becomes [h, w,
        /// c].
        /// </summary>
        private int[, ,] Transpose(int[, ,] a)
        {
            int width = a.GetLength(0);
            int height = a.GetLength(1);
            int colours = a.GetLength(2);
            int[, ,] transposed = new int[height, width, colours];
            for(int i=0; i<width; i++)
            {
                for(int j=0; j < height; j++)
                {
                    for(int col = 0; col < colours; col++)
                    {
                        transposed[j, i, col] = a[i, j, col];
                    }
                }
            }
            return transposed;
        }

        /// <summary>
        /// Swaps the two indices, turning [w, h] into [h, w].
        /// </summary>
        private int[,] Transpose(int[,] a)
        {
            int width = a.GetLength(0);
            int height = a.GetLength(1);
            int[,] transposed = new int[height, width];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    transposed[j, i] = a[i, j];
                }
            }
            return transposed;
        }
  
        // An image frame has arrived:
        void ProcessImage(object p)
        {
            // On the preview thread, this re-posts itself to the UI thread with BeginInvoke and
            // returns at once, so the worker can start the next exposure while the frame is drawn.
            // By the time the posted call runs, StopPreview may already have released the bitmap.
            if (_pictureBox.InvokeRequired)
            {
                _pictureBox.BeginInvoke(new ParameterizedThreadStart(ProcessImage), p);
                return;
            }
            if (p == null || _bitmap == null)
            {
                return;
            }

            // Copy ASCOM array image over to system bitmap
            BitmapData bd = _bitmap.LockBits(new Rectangle(new Point(0, 0), _bitmap.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                
            // Depending on our Bitmap pixel format and the ASCOM driver type, data extraction and handling vary in complexity:
            if (p is int[,])
            {
                Handle2DArray(p, bd);
            }
            else if (p is int[, ,])
            {
                Handle3DArray(p, bd);
            }
            else if (p is int[])
            {
                Handle1DArray(p, bd);
            }

            // Record stats while we hold the data buffer before overlays are added.
            var ft = this.FrameTransform;
            // Copied to a local first so the null check and the call use the same object. It
            // receives the still-locked pixels, with a byte length of Stride times Height and 4
            // bytes per pixel.
            if(ft != null)
            {
                ft.TransformFrame(0, bd.Scan0, (bd.Stride * bd.Height), bd.Width, bd.Height, 4);
            }
            _bitmap.UnlockBits(bd);

            // Repaint PictureBox
            _pictureBox.Refresh();

            // Counts every frame handled here, including 1D frames that were skipped because their
            // size did not match.
            CapturedFrameCount++;
        }

        // RenreVia is all configured to render 32-bit RGB bitmaps. On the other hand, popular ASCOM camera drivers (Active Silicon, etc) provide
        // 8- or 16-bit arrays through ImageArray in either 1D (MONO), 2D (MONO), and 3D (COLOR) formats. Native ASCOM drivers for USB cameras seem
        // to produce 2D-array MONO formats. So, we try handle all of those cases:
        void Handle1DArray(object p, BitmapData bd)
        {
            // Find out if the incoming array is the right size for the display.
            var i16data = (int[])p;
            // A 1D array is drawn only when its length equals width times height, e.g. 307200 for
            // 640 by 480. Otherwise the bitmap keeps the previous frame and the colour space is
            // left unchanged.
            if (i16data.Length == (_bitmap.Width * _bitmap.Height))
            {
                _colourSpace = ColourSpaceId.Mono;
                UpdateMonoBitmap(bd, i16data);
            }
        }

        void Handle3DArray(object p, BitmapData bd)
        {
            // Setting the colour space here and in the other handlers is what later tells the
            // writer and format chooser how many planes to expect.
            _colourSpace = ColourSpaceId.Rgb;
			var color = p as int[,,];
			UpdateColourBitmap(bd, color);
        }

        void Handle2DArray(object p, BitmapData bd)
        {
            _colourSpace = ColourSpaceId.Mono;
            UpdateMonoBitmap(bd, p as int[,]);
        }

        /// <summary>
        /// Write a 1-dimensional data array to the bitmap
        /// </summary>
        /// <param name="bd">Bitmap data to modify</param>
        /// <param name="data">Array of pixel data, sorted as [width * y + x]</param>
        unsafe void UpdateMonoBitmap(BitmapData bd, int[] data)
        {
            // The source is read sequentially without clipping, so this relies on Handle1DArray's
            // length check. Destination rows advance by Stride because a bitmap row may be padded
            // beyond width times 4 bytes.
            var size = new Size(_bitmap.Width, _bitmap.Height);
            int max = cameraObj.MaxADU;
            
            byte* pixelBase = (byte*)bd.Scan0.ToPointer();
            
            fixed (int* start = data)
            {
                int* p = start;
                for (int y=0; y<size.Height; y++)
                {
                    var pixelPtr = (uint*)pixelBase;

                    for (int x = 0; x < size.Width; x++)
                    {
                        var value = MakeGreyValue(*p, max);
                        *pixelPtr = value;
                        pixelPtr++;
                        p++;
                    }

                    pixelBase += bd.Stride;
                }
            }
        }

        /// <summary>
        /// Write a 2-dimensional data array to the bitmap
        /// </summary>
        /// <param name="bd">Bitmap data to modify</param>
        /// <param name="data">2D array of pixel data, sorted as [width, height]</param>
        unsafe void UpdateMonoBitmap(BitmapData bd, int[,] data)
        {
            // Draws only the overlap of array and bitmap, e.g. data [800, 600] into a 640 by 480
            // bitmap draws the top-left 640 by 480. Indexing is data[x, y], the width-first order.
            var size = new Size(Math.Min(_bitmap.Width, data.GetLength(0)), Math.Min(_bitmap.Height, data.GetLength(1)));
            int max = cameraObj.MaxADU;
            byte* pixelBase = (byte*)bd.Scan0.ToPointer();

            for (int y = 0; y < size.Height; y++)
            {
                var pixelPtr = (uint*)pixelBase;

                for (int x = 0; x < size.Width; x++)
                {
                    uint value = MakeGreyValue(data[x, y], max);
                    *pixelPtr = value;
                    pixelPtr++;
                }
                pixelBase += bd.Stride;
            }
        }

        /// <summary>
        /// Write a 3-dimensional data array to the bitmap
        /// </summary>
        /// <param name="bd">Bitmap data to modify</param>
        /// <param name="data">3D array of pixel data, sorted as [width, height, colour]</param>
        unsafe void UpdateColourBitmap(BitmapData bd, int[,,] data)
        {
            // Uses the same clipping as the mono case, with planes 0, 1 and 2 read as red, green
            // and blue.
            var size = new Size(Math.Min(_bitmap.Width, data.GetLength(0)), Math.Min(_bitmap.Height, data.GetLength(1)));
            int max = cameraObj.MaxADU;
            byte* pixelBase = (byte*)bd.Scan0.ToPointer();

            for (int y = 0; y < size.Height; y++)
            {
                var pixelPtr = (uint*)pixelBase;
                for (int x = 0; x < size.Width; x++)
                {
                    uint value = MakeArgbValue(data[x, y, 0], data[x, y, 1], data[x, y, 2], max);
                    *pixelPtr = value;
                    pixelPtr++;
                }
                pixelBase += bd.Stride;
            }
        }

        /// <summary>
        /// Scales each channel to 0–255 as value times 255 divided by max, using integer division,
        /// e.g. 32768 at max 65535 gives 127. It then packs opaque alpha, red in bits 16–23, green
        /// in 8–15 and blue in 0–7.
        /// </summary>
        uint MakeArgbValue(int r, int g, int b, int max)
        {
            byte red = (byte)(r * 255 / max);
            byte grn = (byte)(g * 255 / max);
            byte blu = (byte)(b * 255 / max);
            uint value = 0xFF000000 + (uint)(red << 16) + (uint)(grn << 8) + blu;
            return value;
        }

        /// <summary>
        /// Scales like MakeArgbValue, then multiplies the byte by 0x010101 to copy it into red,
        /// green and blue, e.g. 0x80 gives 0xFF808080.
        /// </summary>
        uint MakeGreyValue(int p, int max)
        {
            int p2 = p * 0xFF / max;
            byte c = (byte)p2;
            uint value = (uint)0xFF000000 + (uint)(c * 0x00010101);
            return value;
        }

        /// <summary>
        /// Returns the current subframe size from the driver, which StartPreview sets to the full
        /// binned sensor.
        /// </summary>
        internal global::System.Drawing.Size GetVideoSize()
        {
            var size = new Size(cameraObj.NumX, cameraObj.NumY);
            return size;
        }

        /// <summary>
        /// Runs a full capture cycle for one frame and blocks the caller until the writer reports a
        /// written frame. While waiting it pumps the message loop with DoEvents so posted
        /// ProcessImage calls still run. If the preview thread is missing or has ended, it closes
        /// the writer and returns false, since nothing else would deliver a frame.
        /// </summary>
        internal bool CaptureSingleFrame(RenreVia.Base.FileNameProvider fnp)
        {
            if (!PrepareToCapture(fnp))
                return false;
            if (!StartCapture())
                return false;
            while (_writer.WrittenFrameCount == 0)
            {
                var thread = previewThread;
                if (thread == null || !thread.IsAlive)
                {
                    StopCapture();
                    return false;
                }
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
            StopCapture();
            return true;
        }
    }
}
