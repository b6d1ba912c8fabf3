// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.Header, the keyword cards an HDU
// carries besides its structural ones (SIMPLE, BITPIX, NAXISn ...).

using System;
using System.Collections.Generic;
using System.Globalization;

namespace nom.tam.fits
{
    public class Header
    {
        private readonly List<KeyValuePair<string, string>> _cards = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Adds a card, or replaces the value of a card with the same keyword. Booleans are written
        /// as T/F, numbers as FITS integers or reals, times as ISO-8601 strings, anything else as text.
        /// </summary>
        public void AddValue(string key, object value, string comment)
        {
            key = key.ToUpperInvariant();
            string card;
            switch (value)
            {
                case bool b:
                    card = HeaderCard.Logical(key, b, comment);
                    break;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _:
                    card = HeaderCard.Integer(key, Convert.ToInt64(value, CultureInfo.InvariantCulture), comment);
                    break;
                case float _: case double _: case decimal _:
                    card = HeaderCard.Real(key, Convert.ToDouble(value, CultureInfo.InvariantCulture), comment);
                    break;
                case DateTime t:
                    card = HeaderCard.Text(key, t.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), comment);
                    break;
                default:
                    card = HeaderCard.Text(key, Convert.ToString(value, CultureInfo.InvariantCulture) ?? "", comment);
                    break;
            }
            var index = _cards.FindIndex(c => c.Key == key);
            if (index >= 0)
                _cards[index] = new KeyValuePair<string, string>(key, card);
            else
                _cards.Add(new KeyValuePair<string, string>(key, card));
        }

        internal IEnumerable<string> Cards
        {
            get { foreach (var c in _cards) yield return c.Value; }
        }
    }
}
