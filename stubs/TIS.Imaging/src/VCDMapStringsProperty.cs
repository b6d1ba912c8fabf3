// Stands in for TIS.Imaging.VCDMapStringsProperty: a setting chosen from a list of names.
using System;
using System.Linq;

namespace TIS.Imaging
{
    public class VCDMapStringsProperty : VCDInterface
    {
        private string _string;

        public VCDMapStringsProperty(string[] strings, string value)
        {
            Strings = strings;
            _string = value;
        }

        public string[] Strings { get; }

        public string String
        {
            get => _string;
            set
            {
                CheckWritable();
                if (!Strings.Contains(value))
                    throw new ArgumentOutOfRangeException(nameof(value));
                _string = value;
            }
        }
    }
}
