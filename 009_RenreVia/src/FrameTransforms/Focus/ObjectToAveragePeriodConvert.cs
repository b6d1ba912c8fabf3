/*
 * A one-way WPF converter that turns a sequence of periods into labels. TimeSpan items become
 * seconds such as "2.5s", int items become labels such as "10 frames", and other items are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;



namespace RenreVia.FrameTransforms.Focus
{
    public class ObjectToAveragePeriodConvert : IValueConverter
    {
        public object Convert(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding target must be exactly IEnumerable; any other target type throws.
            if (targetType != typeof(System.Collections.IEnumerable)) { throw new InvalidOperationException(); }
            var retval = new List<string>();
            foreach (var item in (System.Collections.IEnumerable)value)
            {
                if (item is TimeSpan) { retval.Add(string.Format("{0}s", ((TimeSpan)item).TotalSeconds)); }
                if (item is int) { retval.Add(string.Format("{0} frames", item)); }
            }
            // Returns a new list of strings on each call.
            return retval;
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
