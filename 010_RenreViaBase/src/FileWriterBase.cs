using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace RenreVia.Base
{
	//This abstract class contains data and methods common to all the filewriters. This makes it easier to keep the code
	//in sync across different filewriters and have a common interface for making a filewriter
	public abstract class FileWriterBase : ICaptureFileWriter, IDisposable
	{
		protected string _DeviceName;
        protected int _bytesPerPixel;
        protected int _colourPlanes;
        protected ColourSpaceId _colourSpaceId;
		protected FileNameProvider _fnp;
		protected int _height;
        protected int _significantBitDepth;
        protected Size _size;
        protected int _width;
		//Contract fulfilments
		#region ICaptureFileWriter Members

		public abstract void WriteFrame(IntPtr pFrameData, int iDataSize);

        public abstract void WriteFrame(IRawFrame frame);

        public abstract void Finish();

		#endregion

        #region Implementation

        /// <summary>
        /// Returns how well this writer can store the given format. Initialize rejects only
        /// NotSupported, so any other level lets the writer start.
        /// </summary>
        public abstract ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixel, int significantBitDepth, int colourPlanes);

        public abstract string Description { get; }
        public abstract string Extension { get; }
		public abstract int WrittenFrameCount { get; protected set; }

		protected abstract void Initialize();
		protected abstract void Dispose(Boolean bDisposing);

        /// <summary>
        /// This gets called when the writer is instantiated. The specific derived writer should
        ///  override this, check that the Filenameprovider is set up to give the right files and
        ///     open one or more files as required
        /// </summary>
        /// <param name="fnp"></param>
        /// <param name="colourSpaceId"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bytesPerPixel"></param>
        /// <param name="significantBitDepth"></param>
        /// <param name="colourPlanes"></param>
        /// <param name="DeviceName"></param>
        public void Initialize(
			FileNameProvider fnp, ColourSpaceId colourSpaceId, int width, int height, int bytesPerPixel, int significantBitDepth, int colourPlanes, string DeviceName)
		{
            // These fields are stored before the format check, so the derived Initialize can read
            // them. They stay set even if the check throws.
            _colourSpaceId = colourSpaceId;
			_width = width;
			_height = height;
            _bytesPerPixel = bytesPerPixel;
            _significantBitDepth = significantBitDepth;
            _colourPlanes = colourPlanes;
			_DeviceName = DeviceName;
			_size = new Size(width, height);
			_fnp = fnp;

			// On NotSupported this throws before the derived Initialize runs, so no file is
			// opened. CanSupportFormat may also throw on its own for an unknown colour space.
			if (CanSupportFormat(colourSpaceId, bytesPerPixel, significantBitDepth, colourPlanes) == ColourSpaceSupportLevel.NotSupported)
			{
                throw new InvalidOperationException("File writer does not support specified image type");				
			}

            // Must come last, because the derived writer opens its files from _fnp and the size
            // fields set above.
            Initialize();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Standard disposal pattern, override Dispose(Boolean) and add disposal code to it
		/// </summary>
		public void Dispose()
		{
			// Derived writers put their cleanup in Dispose(Boolean). Finalization is suppressed
			// after it runs.
			Dispose(true);
			GC.SuppressFinalize(this);			
		}


		#endregion

    }


}
