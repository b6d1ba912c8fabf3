/*
 * Keeps a most-recent-first list of file paths behind a fixed first entry that means "none",
 * holding at most 11 entries: the none entry and ten files.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class FileListFeature : FeatureBase, IEnumFeature
    {
        private readonly List<string> _values = new List<string>();

        public FileListFeature(PropertyName name) : base(name)
        {
            // The none entry goes in at index 0 at construction, and every later insert goes after
            // it.
            _values.Add(Resource.DarkSelectionControl_ReloadFrame_None);
        }

        public string Value { get; set; }
        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        public void AddValue(string value)
        {
            // New paths go in at index 1, so the newest file comes right after none. Entries past
            // index 10 are cut off, which drops the oldest files. Duplicates are not checked here;
            // UpdateList checks before adding.
            _values.Insert(1, value);

            while(_values.Count > 11)
            {
                _values.RemoveAt(11);
            }
        }

        public void RemoveValue(string value)
        {
            // The entry at index 0 can never be removed; List.Remove takes only the first match.
            if (_values.Contains(value) && _values[0] != value)
                _values.Remove(value);
        }
    }
}
