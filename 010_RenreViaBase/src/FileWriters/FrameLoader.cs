/*
 * Loads image files into frames and lets the user pick one. Load finds the first available output
 * format that can read the file's extension, creates that format's writer and calls its LoadFrame.
 * If planes or depth still differ, it converts again and warns through an optional callback; any
 * failure is logged and gives null. BrowseForFrame shows an open-file dialog that starts in a
 * folder saved per frame type, the capture folder, or the given path, and saves the chosen file's
 * folder under that frame type.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RenreVia.Base.FileWriters
{
    public class FrameLoader
    {
        public static BufferFrame Load(string filePath, int targetColorPlanes = -1, int targetBitDepth = -1, bool flipVertical = false, Action<string> warningCallback = null)
        {
            try
            {
                // Lower-cased extension without the dot, so "B.FITS" gives "fits".
                var ext = new FileInfo(filePath).Extension.ToLower().Trim('.');
                // Files ending in .jpg are looked up as png, so the format that reads png also
                // handles them; .jpeg is not mapped.
                if (ext == "jpg") ext = "png";

                var fileType = OutputFormatChooser.GetAvailableOutputFormats().FirstOrDefault(x => x.CanReadExtension(ext));
                // Activate the image file reader type
                if (fileType != null)
                {
                    // The writer type is created with its parameterless constructor and disposed
                    // after loading; only its LoadFrame is used.
                    using (var reader = (ICaptureFileWriter)Activator.CreateInstance(fileType.GetWriterType()))
                    {
                        var frame = reader.LoadFrame(filePath, targetColorPlanes, targetBitDepth, flipVertical);
                        if (targetColorPlanes != -1 && frame.Info.ColorPlanes != targetColorPlanes)
                        {
                            // Warns only when the plane count changes by more than one, so 1 to 3
                            // warns but 3 to 4 does not.
                            if (Math.Abs(targetColorPlanes - frame.Info.ColorPlanes) > 1 && warningCallback != null)
                                warningCallback($"Changing number of colour planes from {frame.Info.ColorPlanes} to {targetColorPlanes}.");
                            var newFrame = frame.ChangeColorPlaneCount(targetColorPlanes);
                            // The old frame is released once the converted copy exists, so only
                            // the returned frame stays live.
                            frame.Release();
                            frame = newFrame;
                        }

                        if (targetBitDepth != -1 && frame.Info.BitDepth != targetBitDepth)
                        {
                            // Only increases in depth warn, such as 8 to 16 bits; reductions are
                            // silent.
                            if(targetBitDepth > frame.Info.BitDepth && warningCallback != null)
                                warningCallback($"Changing bit depth from {frame.Info.BitDepth} to {targetBitDepth}");
                            var newFrame = frame.ChangeBitDepth(targetBitDepth);
                            frame.Release();
                            frame = newFrame;
                        }

                        // A non-null frame of another type fails this cast, and the catch turns
                        // that into null.
                        return (BufferFrame)frame;
                    }
                }

                // No available format reads this extension.
                return null;
            }
            catch (Exception ex)
            {
                // Any error, including a failed read or conversion, is logged and reported to the
                // caller as null.
                RenreVia.Base.Utilities.Logger.Error(ex, "Loading frame");
                return null;
            }
        }

        public static string BrowseForFrame(IWin32Window window, string startingFileOrFolder, string frameType, bool preferSavedLocation)
        {
            var dlg = new OpenFileDialog();
            // The non-short-circuit | evaluates both sides. The saved location is used when no
            // start path is given or when it is preferred.
            if ((string.IsNullOrEmpty(startingFileOrFolder)) | preferSavedLocation)
            {
                dlg.InitialDirectory = GetInitialFolder(frameType);
            }

            if (!string.IsNullOrEmpty(startingFileOrFolder))
            {
                // The given start path is used only if the saved location gave no existing folder.
                if (string.IsNullOrEmpty(dlg.InitialDirectory) || !Directory.Exists(dlg.InitialDirectory))
                {
                    if (Directory.Exists(startingFileOrFolder))
                    {
                        dlg.InitialDirectory = startingFileOrFolder;
                    }
                    else
                    {
                        var fi = new FileInfo(startingFileOrFolder);
                        // For a file path, its folder becomes the start and its name is prefilled.
                        // If that folder is missing, the whole string goes into the file name box.
                        if(fi.Directory.Exists)
                        {
                            dlg.InitialDirectory = fi.DirectoryName;
                            dlg.FileName = fi.Name;
                        }
                        else
                        {
                            dlg.FileName = startingFileOrFolder;
                        }
                    }
                }

            }
            // The resource text labels the first filter; the extension pattern and the All Files
            // entry follow it.
            dlg.Filter = Resource.FrameLoader_BrowseForFrame_Image_Files____png____fits_+ "|*.png;*.fits;*.fit;*.jpg;*.jpeg;*.tif;*.tiff|All Files|*.*";
            var dlgw = new FileDialogAutoRestore(dlg, FileDialogType.TestImages, null);

            UIBase.AssertDispatcherNotDisabled();
            // On OK the chosen name is returned even if the file does not exist; cancel returns
            // null.
            if (dlgw.ShowDialog(window) == DialogResult.OK)
            {
                if (File.Exists(dlg.FileName))
                {
                    // Save the location of the file
                    var loc = new PersistedString("BrowseLocation." + frameType, "");
                    loc.Value = new FileInfo(dlg.FileName).DirectoryName;
                }
                return dlg.FileName;
            }
            else return null;
        }

        private static string GetInitialFolder(string frameType)
        {
            var loc = new PersistedString("BrowseLocation." + frameType, "");
            // Falls back to the capture folder setting when nothing is saved or the saved folder
            // no longer exists.
            if (string.IsNullOrEmpty(loc.Value) || !Directory.Exists(loc.Value))
            {
                return Settings.Default.CaptureFolder;
            }
            else return loc.Value;
        }

        public static string BrowseForFrame( string startingFileOrFolder, string frameType, bool preferSavedLocation)
        {
            // Overload with no owner window.
            return BrowseForFrame(null, startingFileOrFolder, frameType, preferSavedLocation);
        }

    }
}
