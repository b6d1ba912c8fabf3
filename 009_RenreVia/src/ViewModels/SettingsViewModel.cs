/*
 * Backs a settings dialog with a private copy of each setting. The constructor copies the values
 * out of the application's Settings into fields. The dialog binds to the properties, whose setters
 * go through Set and raise this object's PropertyChanged only on a real change. Nothing reaches
 * the settings object until Save, which assigns the copies that differ from the live values and
 * then saves. The copy is taken once, so if a setting is changed elsewhere after construction,
 * Save writes the dialog's older value over it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Application = RenreVia.Models.Application;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// The settings dialog's values: copies of the program's settings that are written back,
    /// and saved, only by Save (the dialog's OK), so Cancel leaves the settings as they were.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read again by Save rather than kept from the constructor, so Save writes to whatever
        /// object Settings returns at that moment.
        /// </summary>
        private readonly Application _application;
        private string _captureFolder;
        private bool _useSubFolders;
        private bool _useUtcInCaptureFileNames;
        private bool _useSortableDates;
        private bool _winJuposNaming;
        private bool _createCameraSettingsFile;
        private bool _autoConnect;
        private bool _showTipsAtStartup;
        private bool _nightMode;

        public SettingsViewModel(Application application)
        {
            _application = application;
            // Each field gets the live value here, so an unedited dialog holds exactly the current
            // settings and its Save assigns nothing.
            var s = _application.Settings;
            _captureFolder = s.CaptureFolder;
            _useSubFolders = s.UseSubFolders;
            _useUtcInCaptureFileNames = s.UseUTCInCaptureFileNames;
            _useSortableDates = s.UseSortableDates;
            _winJuposNaming = s.WinJUPOSNaming;
            _createCameraSettingsFile = s.CreateCameraSettingsFile;
            _autoConnect = s.AutoConnect;
            _showTipsAtStartup = s.ShowTipsAtStartup;
            _nightMode = s.NightMode;
        }

        /// <summary>
        /// Each setter passes its own field by reference, and CallerMemberName fills in the
        /// property's name, so a renamed property still raises the matching event name.
        /// </summary>
        public string CaptureFolder { get => _captureFolder; set => Set(ref _captureFolder, value); }
        public bool UseSubFolders { get => _useSubFolders; set => Set(ref _useSubFolders, value); }
        public bool UseUTCInCaptureFileNames { get => _useUtcInCaptureFileNames; set => Set(ref _useUtcInCaptureFileNames, value); }
        public bool UseSortableDates { get => _useSortableDates; set => Set(ref _useSortableDates, value); }
        public bool WinJUPOSNaming { get => _winJuposNaming; set => Set(ref _winJuposNaming, value); }
        public bool CreateCameraSettingsFile { get => _createCameraSettingsFile; set => Set(ref _createCameraSettingsFile, value); }
        public bool AutoConnect { get => _autoConnect; set => Set(ref _autoConnect, value); }
        public bool ShowTipsAtStartup { get => _showTipsAtStartup; set => Set(ref _showTipsAtStartup, value); }
        public bool NightMode { get => _nightMode; set => Set(ref _nightMode, value); }

        /// <summary>
        /// Writes the values back to the settings and saves them; a changed value raises the
        /// settings' own PropertyChanged (e.g. night mode switches at once).
        /// </summary>
        public void Save()
        {
            var s = _application.Settings;
            // Assigning only where the values differ leaves untouched settings alone, so they
            // raise no change notification.
            if (s.CaptureFolder != CaptureFolder) s.CaptureFolder = CaptureFolder;
            if (s.UseSubFolders != UseSubFolders) s.UseSubFolders = UseSubFolders;
            if (s.UseUTCInCaptureFileNames != UseUTCInCaptureFileNames) s.UseUTCInCaptureFileNames = UseUTCInCaptureFileNames;
            if (s.UseSortableDates != UseSortableDates) s.UseSortableDates = UseSortableDates;
            if (s.WinJUPOSNaming != WinJUPOSNaming) s.WinJUPOSNaming = WinJUPOSNaming;
            if (s.CreateCameraSettingsFile != CreateCameraSettingsFile) s.CreateCameraSettingsFile = CreateCameraSettingsFile;
            if (s.AutoConnect != AutoConnect) s.AutoConnect = AutoConnect;
            if (s.ShowTipsAtStartup != ShowTipsAtStartup) s.ShowTipsAtStartup = ShowTipsAtStartup;
            if (s.NightMode != NightMode) s.NightMode = NightMode;
            // Called once after all the assignments, and also when nothing changed.
            s.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the static object.Equals, so two nulls count as equal and a null compared with a
        /// string does not throw. For example, setting NightMode to true when it is already true
        /// returns before the event.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
