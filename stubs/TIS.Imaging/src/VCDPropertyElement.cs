// Stands in for TIS.Imaging.VCDPropertyElement: one element of a VCD item (its value, its auto
// switch, ...), holding the typed interfaces through which it is read and written.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TIS.Imaging
{
    public class VCDPropertyElement : IEnumerable<VCDInterface>
    {
        private readonly List<VCDInterface> _interfaces = new List<VCDInterface>();

        public VCDPropertyElement(Guid elementGuid, string name, params VCDInterface[] interfaces)
        {
            ElementGUID = elementGuid;
            Name = name;
            _interfaces.AddRange(interfaces);
        }

        public Guid ElementGUID { get; }
        public string Name { get; }

        public IEnumerator<VCDInterface> GetEnumerator() => _interfaces.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
