// Stand-in for the NBug.Enums settings values (NBug crash reporter).
namespace NBug.Enums
{
    public enum UIMode { Auto, None, Minimal, Normal, Full }

    public enum UIProvider { Auto, Console, WinForms, WPF }

    public enum StoragePath { WindowsTemp, CurrentDirectory, IsolatedStorage, Custom }

    public enum MiniDumpType { None, Tiny, Normal, Full }
}
