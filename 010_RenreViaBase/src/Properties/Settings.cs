/*
 * Gives typed access to the user settings held in the string-keyed store of
 * ApplicationSettingsBase: each getter reads this[name] and casts, each setter writes this[name],
 * and the base class loads values through the provider named on the class when they are first
 * needed. All callers share the one Default instance, so a value set by one part of the program is
 * what every other part reads afterwards. A setting with nothing stored yet takes its
 * DefaultSettingValue text, converted to the property's type. Changed values stay in memory until
 * Save is called on the base.
 */
namespace RenreVia.Properties {
    
    
    /// <summary>
    /// The user settings of RenreVia and its plug-ins, in the shape the settings designer
    /// generates. They are kept in the registry by RegistrySettingsProvider. Public, because the
    /// program and the plug-ins read the same settings.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::RenreVia.Base.Utilities.RegistrySettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Built once, when the class is first used. Synchronized marks this instance so reads and
        /// writes of its values take a lock, and returns the same object, which is why the cast
        /// back to Settings holds.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// There is no setter, so every caller gets this same instance and it cannot be swapped for
        /// another.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// UserScoped makes the value per user and writable at run time; DebuggerNonUserCode lets
        /// the debugger step over these accessors. The default text is used only while the provider
        /// has nothing stored under this name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CaptureFolder {
            get {
                // The key must match the property name exactly: the base indexer looks settings up
                // by name, and an unknown name throws SettingsPropertyNotFoundException instead of
                // returning null.
                return ((string)(this["CaptureFolder"]));
            }
            set {
                // Writing through the indexer raises SettingChanging first, where a handler may
                // cancel the change, and then PropertyChanged.
                this["CaptureFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DarkFiles {
            get {
                // A cast to string lets null through, so unlike the bool, int, Point and Size
                // getters this one cannot throw on a null stored value.
                return ((string)(this["DarkFiles"]));
            }
            set {
                this["DarkFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomResolutions {
            get {
                return ((string)(this["CustomResolutions"]));
            }
            set {
                this["CustomResolutions"] = value;
            }
        }
        
        /// <summary>
        /// SerializeAs.Xml makes the settings system store this dictionary as XML text instead of
        /// through a string converter; the default is given in that XML form and is read by the
        /// dictionary type's own XML handling.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<dictionary />")]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::RenreVia.Base.Utilities.SerializableDictionary<string, string> DefaultProfilesByCamera {
            get {
                // The cast needs the stored object to be this exact dictionary type with string
                // values.
                return ((global::RenreVia.Base.Utilities.SerializableDictionary<string, string>)(this["DefaultProfilesByCamera"]));
            }
            set {
                // Only assigning a dictionary here goes through the indexer and raises the change
                // events; adding or changing entries of the dictionary already held does not.
                this["DefaultProfilesByCamera"] = value;
            }
        }
        
        /// <summary>
        /// A plain string: any text can be stored, and nothing here checks it against the file
        /// formats that exist.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("png")]
        public string PreferredStillFileFormat {
            get {
                return ((string)(this["PreferredStillFileFormat"]));
            }
            set {
                this["PreferredStillFileFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ser")]
        public string PreferredVideoFileFormat {
            // Read as text like the still-format setting above; the two are separate keys and may
            // name different formats.
            get {
                return ((string)(this["PreferredVideoFileFormat"]));
            }
            set {
                this["PreferredVideoFileFormat"] = value;
            }
        }
        
        /// <summary>
        /// The default text is converted to a bool by the settings system before it is stored, so
        /// the unboxing cast in the getter finds a bool.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DefaultToAutoOutputFormat {
            get {
                // An unboxing cast: it throws if the stored object is null or of another type, for
                // instance a string written through the indexer under this name.
                return ((bool)(this["DefaultToAutoOutputFormat"]));
            }
            set {
                this["DefaultToAutoOutputFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CreateCameraSettingsFile {
            get {
                // Defaults to true, so until something stores false a reader sees true.
                return ((bool)(this["CreateCameraSettingsFile"]));
            }
            set {
                this["CreateCameraSettingsFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseUTCInCaptureFileNames {
            // This setting and UseSortableDates are separate keys, so either can be turned off
            // without the other.
            get {
                return ((bool)(this["UseUTCInCaptureFileNames"]));
            }
            set {
                this["UseUTCInCaptureFileNames"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseSortableDates {
            get {
                return ((bool)(this["UseSortableDates"]));
            }
            set {
                this["UseSortableDates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WinJUPOSNaming {
            get {
                // The name is used as it stands, both as the property and as the storage key;
                // renaming one without the other breaks the lookup.
                return ((bool)(this["WinJUPOSNaming"]));
            }
            set {
                this["WinJUPOSNaming"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSubFolders {
            get {
                return ((bool)(this["UseSubFolders"]));
            }
            set {
                this["UseSubFolders"] = value;
            }
        }
        
        /// <summary>
        /// The text is converted by the enum's type converter, which looks it up by member name, so
        /// this default needs FolderOrganization to keep a member named None.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::RenreVia.Base.FileWriters.FolderOrganization TopLevelOrganization {
            get {
                // Unboxes to FolderOrganization; the stored object has to be that enum for the
                // cast to succeed.
                return ((global::RenreVia.Base.FileWriters.FolderOrganization)(this["TopLevelOrganization"]));
            }
            set {
                this["TopLevelOrganization"] = value;
            }
        }
        
        /// <summary>
        /// Same default and conversion as TopLevelOrganization, but stored under its own key, so
        /// each level is set on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::RenreVia.Base.FileWriters.FolderOrganization SecondLevelOrganization {
            get {
                return ((global::RenreVia.Base.FileWriters.FolderOrganization)(this["SecondLevelOrganization"]));
            }
            set {
                this["SecondLevelOrganization"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AppendFilterNameToFileName {
            get {
                // False until set; like every bool here it is read by unboxing, so a null stored
                // value would throw.
                return ((bool)(this["AppendFilterNameToFileName"]));
            }
            set {
                this["AppendFilterNameToFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TimeInSequenceFilenames {
            get {
                return ((bool)(this["TimeInSequenceFilenames"]));
            }
            set {
                this["TimeInSequenceFilenames"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CreateSubfolderForSequence {
            get {
                // Unlike the two file-name flags just above, this one defaults to true.
                return ((bool)(this["CreateSubfolderForSequence"]));
            }
            set {
                this["CreateSubfolderForSequence"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to true, so a new store reports true until something writes false and saves it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettings {
            get {
                return ((bool)(this["UpgradeSettings"]));
            }
            set {
                this["UpgradeSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstallationID {
            get {
                // Returned as stored; nothing here creates or checks the value.
                return ((string)(this["InstallationID"]));
            }
            set {
                this["InstallationID"] = value;
            }
        }
        
        /// <summary>
        /// This and the next three device settings are plain strings, each under its own name;
        /// nothing here ties one to another.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoDevice {
            get {
                return ((string)(this["VideoDevice"]));
            }
            set {
                this["VideoDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FocuserDevice {
            get {
                return ((string)(this["FocuserDevice"]));
            }
            set {
                this["FocuserDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WheelDevice {
            get {
                return ((string)(this["WheelDevice"]));
            }
            set {
                this["WheelDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MountDevice {
            get {
                return ((string)(this["MountDevice"]));
            }
            set {
                this["MountDevice"] = value;
            }
        }
        
        /// <summary>
        /// Stored as XML like DefaultProfilesByCamera, but with bool values keyed by string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<dictionary />")]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::RenreVia.Base.Utilities.SerializableDictionary<string, bool> ControlGroupsExpanded {
            get {
                // The cast needs exactly SerializableDictionary with string keys and bool values;
                // a dictionary with other type arguments fails here.
                return ((global::RenreVia.Base.Utilities.SerializableDictionary<string, bool>)(this["ControlGroupsExpanded"]));
            }
            set {
                this["ControlGroupsExpanded"] = value;
            }
        }
        
        /// <summary>
        /// Kept as text, not as an enum, so an unexpected value loads here without error and is
        /// left to the code that reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unlimited")]
        public string CaptureLimitType {
            get {
                return ((string)(this["CaptureLimitType"]));
            }
            set {
                this["CaptureLimitType"] = value;
            }
        }
        
        /// <summary>
        /// The default text is parsed to the int 1000 the first time it is needed; the getter
        /// unboxes, so the stored object must be an int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int CaptureLimitFrames {
            get {
                return ((int)(this["CaptureLimitFrames"]));
            }
            set {
                this["CaptureLimitFrames"] = value;
            }
        }
        
        /// <summary>
        /// An int with the default 60; this key and CaptureLimitFrames are stored apart, and
        /// nothing here relates them to CaptureLimitType.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int CaptureLimitTime {
            get {
                return ((int)(this["CaptureLimitTime"]));
            }
            set {
                this["CaptureLimitTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SequenceEnabled {
            get {
                return ((bool)(this["SequenceEnabled"]));
            }
            set {
                this["SequenceEnabled"] = value;
            }
        }
        
        /// <summary>
        /// Parsed from its text to the int 10 when no value is stored yet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int SequenceCount {
            get {
                return ((int)(this["SequenceCount"]));
            }
            set {
                this["SequenceCount"] = value;
            }
        }
        
        /// <summary>
        /// Default 60, read by unboxing as an int, the same as the other counts in this class.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int SequenceInterval {
            get {
                return ((int)(this["SequenceInterval"]));
            }
            set {
                this["SequenceInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QuickCapture {
            get {
                return ((string)(this["QuickCapture"]));
            }
            set {
                this["QuickCapture"] = value;
            }
        }
        
        /// <summary>
        /// Default -1, so any reader gets a negative number until a value is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int SettingsPanelWidth {
            get {
                return ((int)(this["SettingsPanelWidth"]));
            }
            set {
                this["SettingsPanelWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SettingsPanelAutoSlide {
            get {
                return ((bool)(this["SettingsPanelAutoSlide"]));
            }
            set {
                this["SettingsPanelAutoSlide"] = value;
            }
        }
        
        /// <summary>
        /// Point's type converter parses the default text "0, 0" into X = 0 and Y = 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point StartLocation {
            get {
                // Point is a struct, so unboxing returns a copy: changing X on the result leaves
                // the setting as it was until the whole Point is assigned back.
                return ((global::System.Drawing.Point)(this["StartLocation"]));
            }
            set {
                this["StartLocation"] = value;
            }
        }
        
        /// <summary>
        /// The default text "1024, 768" becomes Width = 1024 and Height = 768 through Size's type
        /// converter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024, 768")]
        public global::System.Drawing.Size DefaultSize {
            get {
                // Also a copy, as Size is a struct; assign a new Size to change the setting.
                return ((global::System.Drawing.Size)(this["DefaultSize"]));
            }
            set {
                this["DefaultSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartMaximized {
            get {
                return ((bool)(this["StartMaximized"]));
            }
            set {
                this["StartMaximized"] = value;
            }
        }
        
        /// <summary>
        /// Parsed to the int 0 when nothing is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DefaultZoom {
            get {
                return ((int)(this["DefaultZoom"]));
            }
            set {
                this["DefaultZoom"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NightMode {
            get {
                return ((bool)(this["NightMode"]));
            }
            set {
                this["NightMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowTipsAtStartup {
            get {
                return ((bool)(this["ShowTipsAtStartup"]));
            }
            set {
                this["ShowTipsAtStartup"] = value;
            }
        }
        
        /// <summary>
        /// A string alongside the ShowTipsAtStartup flag; the two are separate keys, and neither is
        /// read by the other here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastTip {
            get {
                return ((string)(this["LastTip"]));
            }
            set {
                this["LastTip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoConnect {
            get {
                return ((bool)(this["AutoConnect"]));
            }
            set {
                this["AutoConnect"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to true, so a store with no saved value reads true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ClosedCleanly {
            get {
                return ((bool)(this["ClosedCleanly"]));
            }
            set {
                this["ClosedCleanly"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StartupScripts {
            // Returned as one string exactly as stored; nothing here splits or checks it.
            get {
                return ((string)(this["StartupScripts"]));
            }
            set {
                this["StartupScripts"] = value;
            }
        }
        
        /// <summary>
        /// This and the next two LX settings are separate string keys, so each can be stored or
        /// read without the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LXControlType {
            get {
                return ((string)(this["LXControlType"]));
            }
            set {
                this["LXControlType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LXControlConfig {
            get {
                return ((string)(this["LXControlConfig"]));
            }
            set {
                this["LXControlConfig"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LXEnabledCameras {
            get {
                return ((string)(this["LXEnabledCameras"]));
            }
            set {
                // Like every setter here, this changes the value only in memory, raising the
                // change events; it is written out through the provider only when Save is called.
                this["LXEnabledCameras"] = value;
            }
        }
    }
}
