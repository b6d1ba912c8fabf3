// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: the 80-character header cards (internal).

using System;
using System.Globalization;

namespace nom.tam.fits
{
    /// <summary>Fixed-format cards: keyword in columns 1-8, "= " in 9-10, value right-justified to column 30.</summary>
    internal static class HeaderCard
    {
        public const int Length = 80;

        public static string Logical(string keyword, bool value, string comment = null)
        {
            return Card(keyword, (value ? "T" : "F").PadLeft(20), comment);
        }

        public static string Integer(string keyword, long value, string comment = null)
        {
            return Card(keyword, value.ToString(CultureInfo.InvariantCulture).PadLeft(20), comment);
        }

        public static string Real(string keyword, double value, string comment = null)
        {
            // Non-finite values have no FITS real form; they are written as text.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return Text(keyword, value.ToString(CultureInfo.InvariantCulture), comment);
            var text = value.ToString("R", CultureInfo.InvariantCulture);
            if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
                text += ".0";
            return Card(keyword, text.PadLeft(20), comment);
        }

        public static string Text(string keyword, string value, string comment = null)
        {
            // Strings are quoted, quotes doubled, and padded to at least 8 characters inside the quotes.
            return Card(keyword, ("'" + value.Replace("'", "''").PadRight(8) + "'").PadRight(20), comment);
        }

        public static string End()
        {
            return "END".PadRight(Length);
        }

        private static string Card(string keyword, string value, string comment)
        {
            if (keyword.Length > 8)
                throw new ArgumentException("FITS keywords have at most 8 characters", nameof(keyword));
            var card = keyword.PadRight(8) + "= " + value;
            if (!string.IsNullOrEmpty(comment))
                card += " / " + comment;
            if (card.Length > Length)
                card = card.Substring(0, Length);
            return card.PadRight(Length);
        }
    }
}
