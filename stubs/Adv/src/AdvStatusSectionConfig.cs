// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: which status values each frame records: the
// built-in ones switched on here, then the defined tags in definition order.

using System;
using System.Collections.Generic;

namespace Adv
{
    public class AdvStatusSectionConfig
    {
        private readonly List<KeyValuePair<string, Adv2TagType>> _tags = new List<KeyValuePair<string, Adv2TagType>>();

        public bool RecordGain { get; set; }
        public bool RecordSystemTime { get; set; }
        public bool RecordCameraOffset { get; set; }
        public bool RecordShutter { get; set; }
        public bool RecordFixStatus { get; set; }
        public bool RecordVideoCameraFrameId { get; set; }

        internal IReadOnlyList<KeyValuePair<string, Adv2TagType>> DefinedTags => _tags;

        public void AddDefineTag(string tagName, Adv2TagType tagType)
        {
            if (string.IsNullOrEmpty(tagName))
                throw new ArgumentException("A tag needs a name", nameof(tagName));
            _tags.Add(new KeyValuePair<string, Adv2TagType>(tagName, tagType));
        }
    }
}
