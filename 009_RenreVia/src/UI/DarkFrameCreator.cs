/*
 * Averages a set of captured dark frames into one master dark and writes it to disk.
 * ProcessDarkFrames first fixes a target name in DarkFrame through GetDarkFileName. It then loads
 * each file and feeds it to a live stacker built from the first readable frame, and passes the
 * summed 32-bit stack to SaveDark. SaveDark divides each summed value back down to the source bit
 * depth and writes the result with an automatically chosen writer. It then replaces DarkFrame with
 * the name the writer actually used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms.LiveStacking;
using RenreVia.Models;
using RenreVia.Properties;

namespace RenreVia.UI
{
    public class DarkFrameCreator
    {
        private readonly List<FileInfo> _frameFiles;
        private readonly Application _application;

        public DarkFrameCreator(IEnumerable<FileInfo> frameFiles, Application application)
        {
            // The sequence is copied into a list once, so later changes to the caller's collection
            // do not change which files are processed.
            _frameFiles = frameFiles.ToList();
            _application = application;
        }

        public void ProcessDarkFrames(int frameCount, double? exposureMs, double? gain, double? temperature, string deviceName, string colourSpace, string resolution, bool saveToCaptureFolder)
        {
            // Take caps the count at the number of files available. A zero or negative count
            // leaves the list empty, so no stacker is built, nothing is saved and DarkFrame keeps
            // the name from GetDarkFileName.
            var filesToProcess = _frameFiles.Take(frameCount).ToList();
            // DarkFrame must be set before stacking because SaveDark reads it to derive the output
            // name; the fits extension given here is later swapped for the writer's own.
            DarkFrame = GetDarkFileName(exposureMs, gain, temperature, deviceName, colourSpace, resolution, filesToProcess.Count, "fits", saveToCaptureFolder);

            // Create a 'Live Stacker' to do the hard work of reading and combining an arbitrary number of files
            LiveStackProcessorBase stacker = null;
            FrameInfo sourceFrameInfo = null;

            foreach (var fileInfo in filesToProcess)
            {
                var capturedFrame = FrameLoader.Load(fileInfo.FullName, -1, -1, false, null);
                // Files that fail to load are skipped without creating or feeding the stacker.
                if (capturedFrame != null)
                {
                    // On first frame, create the stacker using the frame's pixel format
                    if (stacker == null)
                    {
                        // Any depth other than 8 bits, such as 12 or 16, goes to the 16-bit
                        // stacker. The first loaded frame's size, planes and colour space fix the
                        // stacker's layout and the output format.
                        if (capturedFrame.Info.BitDepth != 8)
                            stacker = new LiveStackProcessor16bpp(capturedFrame.Info.Width, capturedFrame.Info.Height,
                                capturedFrame.Info.ColorPlanes, capturedFrame.Info.BitDepth, capturedFrame.Info.ColourSpaceId);
                        else
                            stacker = new LiveStackProcessor8bpp(capturedFrame.Info.Width, capturedFrame.Info.Height,
                                capturedFrame.Info.ColorPlanes, capturedFrame.Info.ColourSpaceId);
                        sourceFrameInfo = capturedFrame.Info;
                    }
                    // Alignment, blur and filtering are switched off so each dark is added pixel
                    // for pixel, and the frame is released once it has been added.
                    stacker.Process(capturedFrame, new StackingParameters() { Align = false, Blur = false, Filter = false }, 0, null);
                    capturedFrame.Release();
                }
            }

            // Process the raw stacked data into a 'proper' dark frame with the original bit depth
            if (stacker != null)
            {
                // The stack is requested as 32-bit data because SaveDark reads its buffer as
                // unsigned 32-bit values.
                var stackFrame = stacker.GetStackAsFrame(32);
                var stackedFrames = stacker.StackedFrames;
                SaveDark(deviceName, stackedFrames, sourceFrameInfo, stackFrame);
            }
        }

        /// <summary>
        /// Builds a buffer with the source frame's layout, scales the 32-bit stack into it and
        /// writes it out.
        /// </summary>
        unsafe void SaveDark(string deviceName, int stackedFrames, FrameInfo sourceFrameInfo, ICapturedFrame stackAsFrame)
        {
            var bitsPerChannel = sourceFrameInfo.BitDepth;

            var width = sourceFrameInfo.Width;
            var height = sourceFrameInfo.Height;

            BufferFrame destFrame;

            var outputBitDepth = bitsPerChannel;
            // Bits are rounded up to whole bytes per plane: 12 bits with 1 plane gives (12 + 7) /
            // 8 * 1 = 2, and 8 bits with 3 planes gives 3.
            var outputBytesPerPixel = (bitsPerChannel + 7) / 8 * sourceFrameInfo.ColorPlanes;
            var nChannels = sourceFrameInfo.ColorPlanes;
            {
                destFrame = new BufferFrame(width, height,
                    new ColourSpaceInfo(sourceFrameInfo.ColourSpaceId, nChannels, outputBitDepth, bitsPerChannel,
                        outputBytesPerPixel, false));
            }

            // The chooser is switched to automatic and initialised with the destination layout
            // before a writer is requested from it.
            var chooser = new OutputFormatChooser(String.Empty) { Automatic = true };
            chooser.Initialize(sourceFrameInfo.ColourSpaceId, destFrame.Info.BytesPerPixelElement,
                destFrame.Info.EffectiveBitDepth, sourceFrameInfo.ColorPlanes);

            chooser.SetAppropriateFormat(true);

            using (var writer = chooser.GetWriter())
            {
                // The output name is the precomputed DarkFrame with its fits extension replaced by
                // the writer's extension.
                var fileNameProvider = new ExactFileNameProvider(DarkFrame.Replace(".fits", "." + writer.Extension));
                writer.Initialize(fileNameProvider, sourceFrameInfo.ColourSpaceId, sourceFrameInfo.Width, sourceFrameInfo.Height,
                    destFrame.Info.BytesPerPixelElement, destFrame.Info.EffectiveBitDepth, sourceFrameInfo.ColorPlanes, deviceName);
                using (var uintFrame = new DisposableFrame(stackAsFrame))
                using (var destinationFrame = new DisposableFrame(destFrame))
                {
                    // Convert this back to either 16-bit or 8-bit, dividing to account for multiple frames 
                    // At the same time, we transform raw RGB (or Bayer) data to the actual pixel format the camera is using
                    uint* sourcePtr = (uint*)uintFrame.Buffer.ToPointer();
                    var framesStacked = stackedFrames;
                    if (bitsPerChannel > 8)
                    {
                        ushort* destPtr = (ushort*)destinationFrame.Buffer.ToPointer();
                        // BufferSize / 4 is the number of 32-bit values in the stack, and each is
                        // divided by the frame count to give the mean. For example, a sum of 40000
                        // over 10 frames writes 4000.
                        for (int i = 0; i < uintFrame.BufferSize / 4; i++)
                        {
                            *destPtr++ = (ushort)(*sourcePtr++ / framesStacked);
                        }
                    }
                    else
                    {
                        byte* destPtr = (byte*)destinationFrame.Buffer.ToPointer();
                        // The 8-bit path divides by frames times 128, so a sum of 25600 over 10
                        // frames writes 25600 / 1280 = 20, and integer division drops any
                        // remainder.
                        for (int i = 0; i < uintFrame.BufferSize / 4; i++)
                        {
                            *destPtr++ = (byte)(*sourcePtr++ / (framesStacked * 128));
                        }
                    }
                    // The frame is written while both wrapped buffers are still open. After the
                    // using blocks close, DarkFrame is refreshed from the name provider's last
                    // output.
                    writer.WriteFrame(new FrameReference(destinationFrame));
                }
                // Take name before it's disposed
                DarkFrame = fileNameProvider.GetLastOutputFilename();
            }
        }

        // The internal full path to the last created Dark Frame
        public string DarkFrame { get; set; }

        /// <summary>
        /// Get the appropriate filename for a Dark Frame from the given sets of facts
        /// </summary>
        protected virtual string GetDarkFileName(double? exposureMs, double? gain, double? temperature, string deviceName, string colourSpace, string resolution, int stackedFrames, string extension, bool saveToCaptureFolder)
        {
            // A zero or missing exposure is passed as null. Gain is formatted with the invariant
            // culture, so 1.5 stays 1.5 rather than 1,5 and names do not change with the locale.
            string darkFileName = DarkFileNameProvider.GetBaseFilenameFor(stackedFrames, _application.CaptureFolder, deviceName, colourSpace, resolution,
                null, exposureMs == null || exposureMs == 0 ? null : exposureMs, gain?.ToString(System.Globalization.CultureInfo.InvariantCulture), temperature);
            darkFileName = darkFileName + "." + extension;
            if (saveToCaptureFolder)
            {
                // Initialise the global file name provider's folder names etc.
                var globalFileNameProvider = Camera.CreateFileNameProvider(_application.CaptureFolder, _application.TargetName);
                globalFileNameProvider.Initialize(FileNameProviderModes.SingleFile, extension);
                // When saving to the capture folder, the base name built above is discarded and
                // the capture folder's own provider supplies the name instead.
                darkFileName = globalFileNameProvider.GetFilename(null, true);
                // Now construct a 'darks' folder in the current target folder
                FileInfo frameFileInfo = new FileInfo(darkFileName);
                // The dark goes into a darks subfolder beside the name the provider chose and
                // keeps that file name; the folder is created only when it is missing.
                string consolidatedDarkFolder = Path.Combine(frameFileInfo.Directory.FullName, "darks");
                if (!Directory.Exists(consolidatedDarkFolder))
                    Directory.CreateDirectory(consolidatedDarkFolder);
                darkFileName = Path.Combine(consolidatedDarkFolder, frameFileInfo.Name);
            }
            return darkFileName;
        }
    }
}
