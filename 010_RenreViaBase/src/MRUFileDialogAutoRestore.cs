/*
 * Adds a recent-files list of up to ten paths to a file dialog. Each dialog type keeps its own
 * '|'-separated string under MRUList.{type}. ShowDialog puts the chosen file first after OK, and
 * GetMRUList reads a list back without needing a dialog.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class MRUFileDialogAutoRestore : FileDialogAutoRestore
    {
        readonly PersistedString _mruList;
        public MRUFileDialogAutoRestore(FileDialog fd, FileDialogType type, string defaultLocation) : base(fd, type, defaultLocation)
        {
            _mruList = MakePersistedString(type);
        }

        private static PersistedString MakePersistedString(FileDialogType type)
        {
            return new PersistedString($"MRUList.{type}");
        }

        public override DialogResult ShowDialog(IWin32Window parent)
        {
            UIBase.AssertDispatcherNotDisabled();
            var result = base.ShowDialog(parent);
            if (result == DialogResult.OK)
            {
                var mruList = new[] { _fd.FileName }.Concat(_mruList.Value.Split('|'));
                // Distinct keeps the first occurrence, so re-choosing a listed file moves it to
                // the front instead of repeating it.
                _mruList.Value = string.Join("|", mruList.Distinct().Take(10));
            }
            return result;
        }

        public static string[] GetMRUList(FileDialogType type)
        {
            // Paths that no longer exist are dropped from the result but remain in the stored
            // string.
            return MakePersistedString(type).Value.Split('|').Where(File.Exists).ToArray();
        }
    }
}
