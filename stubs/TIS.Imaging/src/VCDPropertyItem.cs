// Stands in for TIS.Imaging.VCDPropertyItem: one device setting (gain, exposure, white balance ...)
// with its elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TIS.Imaging
{
    public class VCDPropertyItem
    {
        public VCDPropertyItem(Guid itemGuid, string name, params VCDPropertyElement[] elements)
        {
            ItemGUID = itemGuid;
            Name = name;
            Elements = elements.ToList();
        }

        public Guid ItemGUID { get; }
        public string Name { get; }
        public List<VCDPropertyElement> Elements { get; }

        public VCDPropertyElement FindElement(Guid elementGuid) => Elements.FirstOrDefault(x => x.ElementGUID == elementGuid);
    }
}
