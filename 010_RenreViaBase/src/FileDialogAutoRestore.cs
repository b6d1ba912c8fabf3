/*
 * Wraps a FileDialog so that it opens in the folder last used for the same FileDialogType, stored
 * under a persisted key per type. After a successful pick, the folder of the chosen file is saved.
 */
using System.IO;
using System.Windows.Forms;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class FileDialogAutoRestore
    {
        protected readonly FileDialog _fd;
        private readonly PersistedString _lastLocation;

        public FileDialogAutoRestore(FileDialog fd, FileDialogType type, string defaultLocation)
        {
            _fd = fd;
            _lastLocation = new PersistedString(string.Format("LastFolder.{0}", type), "");
            // The saved folder is used only when the caller set no InitialDirectory and the folder
            // still exists. Otherwise an existing default location is applied, and it replaces a
            // caller-set directory too.
            if (string.IsNullOrEmpty(fd.InitialDirectory) && !string.IsNullOrEmpty(_lastLocation.Value) && Directory.Exists(_lastLocation.Value))
            {
                fd.InitialDirectory = _lastLocation.Value;
            }
            else if (!string.IsNullOrEmpty(defaultLocation) && Directory.Exists(defaultLocation))
            {
                fd.InitialDirectory = defaultLocation;
            }
        }

        public virtual DialogResult ShowDialog(IWin32Window parent)
        {
            UIBase.AssertDispatcherNotDisabled();
            var dResult = _fd.ShowDialog(parent);
            if (dResult == DialogResult.OK && !string.IsNullOrEmpty(_fd.FileName))
            {
                // Only the folder is stored: picking any file in folder X stores X. A cancelled
                // dialog or an empty file name leaves the saved folder unchanged.
                _lastLocation.Value = new FileInfo(_fd.FileName).DirectoryName;
            }

            return dResult;
        }
    }
}
