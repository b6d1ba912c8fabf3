using System.Collections.Generic;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Feature whose value is one string out of a list of choices.
    /// </summary>
    public interface IEnumFeature : IFeatureBase
    {
        string Value { get; set; }
        IEnumerable<string> GetAvailableValues();

        /// <summary>
        /// Re-reads the value and the list of choices from the device.
        /// </summary>
        void Refresh();
    }
}
