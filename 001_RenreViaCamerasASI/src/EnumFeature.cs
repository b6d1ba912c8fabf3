/*
 * Holds a fixed list of string choices as a feature, with the current choice in Value. The
 * explicit IFeatureBase members forward to the inherited FeatureBase members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Interfaces;
using AlvaRa.ASISDK;

namespace RenreVia.Cameras.ASI
{
    public class EnumFeature : FeatureBase, IEnumFeature
    {
        private readonly List<string> _availableValues;

        public EnumFeature(string name, List<string> values) : base(name)
        {
            // The caller's list is stored without copying, so GetAvailableValues returns that same
            // instance and changes to it show up here.
            _availableValues = values;
            // A single value leaves nothing to choose, so the feature counts as available only
            // with two or more; an empty list gives false and a null Value, and a null list makes
            // Count throw.
            IsAvailable = values.Count() > 1;
            Value = values.FirstOrDefault();
        }

        public string Value { get; set; }

        public List<string> GetAvailableValues()
        {
            return _availableValues;
        }

        string IFeatureBase.Name
        {
            get { return Name; }
        }

        string IFeatureBase.Id
        {
            get { return Id; }
        }

        bool IFeatureBase.IsImplemented
        {
            get { return IsImplemented; }
        }

        bool IFeatureBase.IsAvailable
        {
            get { return IsAvailable; }
        }

        bool IFeatureBase.IsReadable
        {
            get { return IsReadable; }
        }

        bool IFeatureBase.IsWritable
        {
            get { return IsWritable; }
        }
    }
}
