using System;
using System.IO;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A setting shown in the controls panel and saved in capture profiles. WriteValue and
    /// ReadValue must round-trip, so that a saved setting can be restored from its text.
    /// </summary>
    public interface IBasePropertyControl
    {
        PropertyName Name { get; }
        CommonPropertyIDs Id { get; }
        bool Available { get; }
        event EventHandler<CameraPropertyChangedEventArgs> Changed;

        void Initialize();

        /// <summary>
        /// Writes the setting as one profile line (see PropertyUtils).
        /// </summary>
        void WriteValue(TextWriter tw);

        /// <summary>
        /// Restores the setting from the value text of a profile line.
        /// </summary>
        void ReadValue(string value);

        void Refresh();
        void ApplyValue();

        /// <summary>
        /// When true, the host stops the preview before changing this value.
        /// </summary>
        bool StopPreviewWhenChanging { get; }

        string ToolTip { get; }
        bool Enabled { get; }
        void SetEnabled(bool value);

        /// <summary>
        /// True for settings that do not belong to the camera, so they can be left out of a
        /// camera's saved state.
        /// </summary>
        bool DeviceIndependent { get; }

        /// <summary>
        /// Profiles are loaded in ascending LoadOrder, so settings that depend on others load
        /// after them.
        /// </summary>
        int LoadOrder { get; }

        string ValueAsString { get; }

        /// <summary>
        /// Set on the controls that the camera itself supplies.
        /// </summary>
        bool IsFromCamera { get; set; }

        /// <summary>
        /// Null or empty when the profile may be saved, otherwise the reason it may not.
        /// </summary>
        string BlocksProfileSaving();
    }
}
