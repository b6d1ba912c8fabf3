using RenreVia.Base.PropertyControls;
namespace RenreVia.Base.Interfaces
{
    /// <summary>
    /// Starts and stops preview, taking a reason for stopping, and reports startup errors naming
    /// the property and its old and new values.
    /// </summary>
    public interface IPreviewControl
    {
        bool Previewing { get; }
        void StopPreview(string reason);
        void StartPreview();
        void ReportStartupError(PropertyName name, string oldValue, string newValue, System.Exception exception);
    }
}
