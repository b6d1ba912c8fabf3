/*
 * Wraps one enumeration camera feature whose values are handled as entry names. The constructor
 * checks that the node exists and is an enumeration, then caches the short name of every entry
 * once. GetAvailableValues later filters that cache by asking the device whether each entry is
 * available at that moment, so the list follows camera state without rebuilding the object. Reads
 * and writes go straight to the device as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PylonC.NET;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class EnumFeature : FeatureBase, IEnumFeature
    {
        /// <summary>
        /// Short entry names collected in the constructor; it stays empty if the node was not
        /// readable then, in which case GetAvailableValues returns nothing.
        /// </summary>
        private readonly List<string> _allPossibleValues = new List<string>();

        public EnumFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, EnumFeatureIds featureId)
            : base(name, hDev, featureId.ToString())
        {
            var id = featureId.ToString();
            var hNode = GenApi.NodeMapGetNode(Pylon.DeviceGetNodeMap(hDev), id);
            // Throws a plain Exception, which FeatureFactory.BuildEnumFeature catches and turns
            // into a null result.
            if (!hNode.IsValid) throw new Exception("There is no feature named '" + id + "'.");

            //Check if node type is correct
            var nodeType = GenApi.NodeGetType(hNode);
            if (EGenApiNodeType.EnumerationNode != nodeType)
                throw new Exception("'" + id + "' is not an enumeration feature.");

            // A node that is not implemented, available and readable still builds the object, but
            // with an empty value list.
            if (GenApi.NodeIsImplemented(hNode) && GenApi.NodeIsAvailable(hNode) && GenApi.NodeIsReadable(hNode))
            {
                var cnt = GenApi.EnumerationGetNumEntries(hNode);
                for (uint i = 0; i < cnt; ++i)
                {
                    var hEntry = GenApi.EnumerationGetEntryByIndex(hNode, i);
                    var fname = GenApi.NodeGetName(hEntry);
                    var displayName = GenApi.NodeGetDisplayName(hEntry);
                    var description = GenApi.NodeGetDescription(hEntry);
                    var avail = GenApi.NodeIsAvailable(hEntry);
                    Logger.Debug("Node name:    " + fname + ", \n" +
                                 "Display name: " + displayName + ", \n" +
                                 "Available:    " + (avail ? "yes" : "no") + ", \n" +
                                 "--------------");
                    Logger.Verbose(VerboseType.Controls, () => "Node name:    " + fname + ", \n" +
                                         "Display name: " + displayName + ", \n" +
                                         "Description:  " + description + ", \n" +
                                         "Available:    " + (avail ? "yes" : "no") + ", \n" +
                                         "--------------");
                    // Keeps the text after the "EnumEntry_<feature>_" prefix, so "EnumEntry_GainAuto_Once"
                    // becomes "Once". IsEnumValAvailable rebuilds the full name from it.
                    var prefix = "EnumEntry_" + id + "_";
                    // Names without the expected prefix fall back to the text after the last
                    // underscore, so 'Foo_Bar_Baz' gives 'Baz'; a name with no underscore at all
                    // is kept whole, because LastIndexOf returns -1 and the substring starts at 0.
                    var val = fname.StartsWith(prefix, StringComparison.Ordinal)
                        ? fname.Substring(prefix.Length)
                        : fname.Substring(fname.LastIndexOf("_") + 1);
                    _allPossibleValues.Add(val);
                }
            }
            else
            {
                Logger.Info("Cannot read feature '" + id + "' - node not readable.");
            }
        }


        public string Value
        {
            get
            {
                try
                {
                    return Pylon.DeviceFeatureToString(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting enum feature : " + Id, ex);
                }
            }

            set
            {
                try
                {
                    Pylon.DeviceFeatureFromString(_hDev, Id, value);
                }
                catch (Exception ex)
                {
                    // A failed write is classified after the fact: an entry the device reports as
                    // unavailable gives InvalidOperationException, and any other failure gives
                    // ArgumentException.
                    if (!IsEnumValAvailable(value))
                        throw new InvalidOperationException("Invalid value for feature " + Id + " : " + value, ex);
                    throw new ArgumentException("Error setting enum feature : " + Id + " to " + value, "value", ex);
                }
            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            // ToList takes a snapshot, so availability is checked once per call rather than each
            // time the result is enumerated.
            return _allPossibleValues
                .Where(IsEnumValAvailable)
                .ToList();
        }


        /// <summary>
        /// Empty because values are not cached, so there is nothing to reload.
        /// </summary>
        public void Refresh()
        {
        }


        public override void ApplyValue()
        {
        }


        private bool IsEnumValAvailable(string s)
        {
            // For an entry shortened by the fallback rule, the rebuilt name may not match the
            // entry's node name.
            return Pylon.DeviceFeatureIsAvailable(_hDev, "EnumEntry_" + Id + "_" + s);
        }
    }
}
