/*
 * Drop-down property control listing image files, whose properties action browses for a new file
 * and adds it to the list. The list lives in a MutableEnumFeature that holds the caller's List
 * directly, so additions are visible to both.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    class FileDropDownDiscreteValuePropertyControl : DiscreteValuePropertyControl
    {

        /// <summary>
        /// If value is set to something that isn't in the list, it'll be added.
        /// </summary>
        public FileDropDownDiscreteValuePropertyControl(PropertyName name, List<string> initialOptions, IPreviewControl previewControl) : base(new MutableEnumFeature(initialOptions, name), previewControl, true)
        {
        }

        public override bool HasProperties => true;

        /// <summary>
        /// An empty or cancelled browse changes nothing; a path already in the list is not added
        /// twice but is still selected.
        /// </summary>
        public override void ShowProperties()
        {
            var newFilePath = FrameLoader.BrowseForFrame(this.Value);
            if (!string.IsNullOrEmpty(newFilePath))
            {
                var list = ((MutableEnumFeature)this.MainFeature).Values;
                if (!list.Contains(newFilePath))
                {
                    list.Add(newFilePath);
                }
                this.Value = newFilePath;

            }
        }
    }


    /// <summary>
    /// Enum feature whose Values list can grow after creation; GetAvailableValues returns the live
    /// list.
    /// </summary>
    class MutableEnumFeature : FeatureBase, IEnumFeature
    {
        public List<string> Values { get; set; }

        public MutableEnumFeature(List<string> initialOptions, PropertyName name) : base(name)
        {
            this.Values = initialOptions;
        }

        public string Value { get; set; }

        public IEnumerable<string> GetAvailableValues()
        {
            return this.Values;
        }
    }
}
