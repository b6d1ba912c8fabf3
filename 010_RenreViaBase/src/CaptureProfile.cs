using System;
using RenreVia.Base.Utilities;
using System.Windows;

namespace RenreVia.Base
{
    /// <summary>
    /// A stored configuration of camera properties
    /// </summary>
    [Serializable]
    public class CaptureProfile
    {
        /// <summary>
        /// My name
        /// </summary>
        public string Name;

        /// <summary index="CAMERA">
        /// Camera Properties
        /// </summary>
        public SerializableDictionary<string, int> CameraProperties = new SerializableDictionary<string, int>();

        /// <summary index="PIN">
        /// Pin properties as strings
        /// </summary>
        public SerializableDictionary<string, string> PinProperties = new SerializableDictionary<string, string>();

        /// <summary index="VIDEO">
        /// Video amp properties
        /// </summary>
        public SerializableDictionary<string, int> VideoProcProperties = new SerializableDictionary<string, int>();
    }

    /// <summary>
    /// Describes basic information about a capture profile
    /// </summary>
    public class CaptureProfileInfo
    {
        /// <summary>
        /// Create a CaptureProfileInfo object
        /// </summary>
        /// <param name="profileName">A display name for the profile</param>
        /// <param name="cameraName">The name of the camera this profile is for</param>
        /// <param name="profileFullName">The full name of the profile as store on disk</param>
        /// <param name="bold">Set this to a true to display the profile in bold</param>
        public CaptureProfileInfo(string profileName, string cameraName, string profileFullName, bool bold)
        {
            // Both names are trimmed because the bracket parser leaves a space before "(", e.g.
            // "Default (ASI120MC)" gives the profile name "Default". A null name throws here.
            this.CameraName = cameraName.Trim();
            this.ProfileName = profileName.Trim();
            this.ProfileFullName = profileFullName;
            // DisplayName starts as the full on-disk name and is settable so the list can show
            // other text.
            this.DisplayName = ProfileFullName;
            // The bold flag is fixed when the object is created, because FontWeight has no setter.
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
        }

        /// <summary>
        /// True if this is the auto-saved profile for the current device
        /// </summary>
        public bool IsAutosave => ProfileName == CaptureProfilesModel.AutoSaveProfileName;

        /// <summary>
        /// The name of the camera that this profile is for
        /// </summary>
        public string CameraName { get; set; }
        
        /// <summary>
        /// The nickname of this profile
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// The name of the profile including some data about the camera
        /// </summary>
        public string ProfileFullName { get; set; }

        /// <summary>
        /// Some XAML binding which displays the profile name and the camera name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Whether to display this in bold
        /// </summary>
        public FontWeight FontWeight { get; }

        /// <summary>
        /// Returns DisplayName so list controls without a template show the same text.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
