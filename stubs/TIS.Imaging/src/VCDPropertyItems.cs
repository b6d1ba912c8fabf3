// Stands in for TIS.Imaging.VCDPropertyItems: the settings a device offers, found by item GUID.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TIS.Imaging
{
    public class VCDPropertyItems : IEnumerable<VCDPropertyItem>
    {
        private readonly List<VCDPropertyItem> _items;

        public VCDPropertyItems(IEnumerable<VCDPropertyItem> items)
        {
            _items = items.ToList();
        }

        public VCDPropertyItem Find(Guid itemGuid) => _items.FirstOrDefault(x => x.ItemGUID == itemGuid);

        public VCDPropertyItem FindItem(Guid itemGuid) => Find(itemGuid);

        public IEnumerator<VCDPropertyItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
