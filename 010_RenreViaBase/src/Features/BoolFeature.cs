/*
 * Provides on/off features as enum features whose two choices are the localized Off and On
 * strings, in that order. SimpleOnOffFeature stores the string itself and lets subclasses react
 * through ValueChanged. OnOffBackedByBoolFature keeps no state of its own: it translates to and
 * from a wrapped bool feature, treating the last choice as true.
 */
using RenreVia.Base.PropertyControls;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Base.Features
{
    public class SimpleOnOffFeature : FeatureBase, IEnumFeature
    {
        string _value;
        public SimpleOnOffFeature(PropertyName name, bool initialValue = false) : base(name)
        {
            _value = initialValue ? Resource.SimpleOnOffFeature_SimpleOnOffFeature_On : Resource.SimpleOnOffFeature_SimpleOnOffFeature_Off;
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                // Fires on every set, even when the new string equals the old one.
                ValueChanged();
            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return GetAvailableValueStrings();
        }

        public bool BoolValue
        {
            // Any string other than the On resource reads as false.
            get => Value == Resource.SimpleOnOffFeature_SimpleOnOffFeature_On;
            set => Value = value ? Resource.SimpleOnOffFeature_SimpleOnOffFeature_On : Resource.SimpleOnOffFeature_SimpleOnOffFeature_Off;
        }

        protected virtual void ValueChanged()
        {
            
        }

        public static IEnumerable<string> GetAvailableValueStrings()
        {
            return new[] { Resource.SimpleOnOffFeature_SimpleOnOffFeature_Off, Resource.SimpleOnOffFeature_SimpleOnOffFeature_On };
        }
    }

    public class OnOffBackedByBoolFature : FeatureBase, IEnumFeature
    {
        private readonly IBoolFeature _boolFeature;
        public OnOffBackedByBoolFature(IBoolFeature boolFeature) : base(boolFeature.Name)
        {
            _boolFeature = boolFeature;
        }

        public string Value { 
            // The last entry of the Off/On list is On and the first is Off.
            get => _boolFeature.Value ? GetAvailableValues().Last() : GetAvailableValues().First();
            // Any string other than On, including an unknown one, writes false.
            set => _boolFeature.Value = value == GetAvailableValues().Last();
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return SimpleOnOffFeature.GetAvailableValueStrings();
        }
    }
}
