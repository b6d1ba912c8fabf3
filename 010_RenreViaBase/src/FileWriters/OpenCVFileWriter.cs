/*
 * Saves frames through an OpenCV helper into a temporary file carrying the writer's extension,
 * checks that it is non-empty, and copies it over the name from FileNameProvider. The temporary
 * file is then removed with delayed retries. Loading goes through the same helper, via a temporary
 * copy when the path has characters outside 32–127. Subclasses supply a compression value passed
 * to the save call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
    public abstract class OpenCvFileWriter : FileWriterBase
	{
        protected abstract int GetCompressionSettings();
   
        protected OpenCvFileWriter(IFileWriterInfo info) : base(info)
        {}

        protected override void WriteFrameImpl(FrameReference frameRef)
        {
            using (frameRef)
            {
                var filename = FileNameProvider.GetFilename(frameRef.Frame.Info, true);

                // https://github.com/opencv/opencv/issues/15854
                string tempFile = Path.GetTempFileName();
                // GetTempFileName creates an empty file; it is deleted and the writer's extension
                // appended, so the save targets a fresh path ending in, for example, '.tif'.
                File.Delete(tempFile);
                tempFile = tempFile + "." + Extension;

                // A failed save goes to LogFailToSaveViaOpenCV, which always ends by throwing.
                if (!OpenCVFrameExtensions.SaveImage(frameRef.Frame, tempFile, GetCompressionSettings()))
                {
                    LogFailToSaveViaOpenCV(tempFile);
                }

                var outFile = new FileInfo(tempFile);
                if (outFile.Length == 0)
                    throw new InvalidOperationException("Zero byte file created - this probably means the disk is full");

                // Overwrites any existing file at the target name.
                File.Copy(tempFile, filename, true);

                DeleteWithRetry(tempFile, 3);
            }
        }

        /// <summary>
        /// Deletes the file if present. On an exception with retries left, it schedules another
        /// attempt one second later on a background task and returns without waiting. With 3
        /// retries there are at most four attempts, at about 0, 1, 2 and 3 seconds, and only the
        /// last failure is logged.
        /// </summary>
        private static void DeleteWithRetry(string tempFileName, int retries)
        {
            try
            {
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
            }
            catch (Exception ex)
            {
                if (retries > 0)
                {
                    // I don't why this might fail the first time, 
                    // but it does quite often. Give it 3 retries spaced 
                    // 1s apart.
                    Task.Run(async () => await DeleteAfterDelay(tempFileName, retries));
                }
                else
                {
                    Logger.Warn(ex, "Failed to delete temp file");
                }
            }
        }

        private static async Task DeleteAfterDelay(string fileName, int retries)
        {
            await Task.Delay(1000);
            DeleteWithRetry(fileName, retries - 1);
        }

        /// <summary>
        /// Logs the frame size, whether the temporary file exists, and the free space on its drive,
        /// found by matching the root folder name. It then tests writing 1 MB to the same path and
        /// deletes it. It always throws afterwards, so the write is reported as failed.
        /// </summary>
        private void LogFailToSaveViaOpenCV(string tempFileName)
        {

            Logger.Error("Failed to save file via OpenCV : ");
            Logger.Info($"Failed to write image {_width}x{_height}x{_colourPlanes}x{_bytesPerPixelElement * 8} to {tempFileName}");            
            Logger.Info($"{tempFileName} {(File.Exists(tempFileName) ? "exists" : "does not exist")}");
            var outFile = new FileInfo(tempFileName);
            var rootDir = outFile.Directory.Root;
            var driveName = rootDir.Name;
            var drive = System.IO.DriveInfo.GetDrives().FirstOrDefault(x => x.Name == driveName);
            if (drive != null)
            {
                Logger.Info($"Drive free space for {driveName} is {(drive.AvailableFreeSpace/1024.0/1024.0):F3} Mb");
            }
            try
            {
                File.WriteAllBytes(tempFileName, new byte[1024 * 1024]);
                Logger.Info($"Wrote 1Mb to {tempFileName} and all was OK");
                System.Threading.Thread.Sleep(500);
                File.Delete(tempFileName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Tested writing 1Mb to {tempFileName} and got an error");
            }

            throw new InvalidOperationException("Failed to save file via OpenCV ");
        }
       
		protected override void FinishImpl()
        {
		}
       
		/// <summary>
		/// A path with any character below 32 or above 127 is loaded from a temporary copy that is
		/// deleted after reading.
		/// </summary>
		protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
		{
            // https://stackoverflow.com/a/25134460
            if (filePath.Any(x => ((x > 127 || x < 32))))
            {
                string tempFile = Path.GetTempFileName();
                File.Copy(filePath, tempFile, true);
                var frame = LoadViaOpenCVImpl(tempFile);
                File.Delete(tempFile);
                return frame;
            }
            else
            {
                return LoadViaOpenCVImpl(filePath);
            }

        }

        private static BufferFrame LoadViaOpenCVImpl(string filePath)
        {
            return OpenCVFrameExtensions.LoadImageViaOpenCV(filePath);
        }

        /// <inheritdoc />
        public override int WrittenFrameCount { get; protected set; }

        protected override void Initialize()
        {
            // Output is a numbered sequence named with this writer's extension.
            FileNameProvider.Initialize(FileNameProviderModes.Sequence, Extension);
        }

        protected override void Dispose(bool bDisposing)
        {
        }
    }
}
