// Stands in for ASCOM.Utilities.KeyValuePair (ASCOM.Utilities.dll): one profile entry, e.g. a
// driver's ProgID (Key) and its display name (Value).
namespace ASCOM.Utilities
{
    public class KeyValuePair
    {
        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
