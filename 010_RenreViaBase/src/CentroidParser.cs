/*
 * Turns a semicolon-separated text record that begins with "Centroids" into an array of points.
 * Parse checks the prefix, ParseCentroids splits on ';' and drops the first field, and ParsePoint
 * reads each remaining "x,y" pair as invariant-culture floats.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System;

namespace RenreVia.Base
{
    internal class CentroidParser : IParseResult<string, PointF[]>
    {
        public PointF[] Parse(string sData)
        {
            if(sData.StartsWith("Centroids"))
            {
                return ParseCentroids(sData);
            }
            // Input without the "Centroids" prefix is refused with an exception rather than given
            // an empty array.
            throw new InvalidOperationException();
        }

        private static PointF[] ParseCentroids(string sData)
        {
            // Example: "Centroids;1.5,2;3,4;" yields (1.5,2) and (3,4); the empty field after the
            // trailing ';' is removed before Skip(1) drops the header.
            return sData
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(ParsePoint)
                .ToArray();
        }

        private static PointF ParsePoint(string s)
        {
            var points = s.Split(',');
            var x = float.Parse(points[0], CultureInfo.InvariantCulture);
            var y = float.Parse(points[1], CultureInfo.InvariantCulture);
            return new PointF(x,y);
        }
    }
}
