/*
 * Loads the southern or northern polar star catalog from a text file beside the assembly, turns
 * each row into a projected, indexed star record, and detects stars in image frames. Each
 * hemisphere's catalog is parsed at most once, on first request, and the cached result is shared
 * by all callers. Data flows from AssemblyDirectory to ReadStars, then ReadAdqlStars, then
 * projection, indexing and a brightness sort. DetectStars retries with a different detector setup
 * when too few stars are found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RenreVia.Base.Utilities;

namespace RenreVia.ImageProcessing
{
    public class PlateSolverBase
    {
        private static readonly Lazy<List<StarInfo>> _southernStars;
        private static readonly Lazy<List<StarInfo>> _northernStars;
        public const double PixelsPerDegree = 200;
        static PlateSolverBase()
        {
            // Each Lazy defers its file read until LoadStars first asks for that hemisphere.
            _southernStars = new Lazy<List<StarInfo>>(() => LoadStarsImpl(true));
            _northernStars = new Lazy<List<StarInfo>>(()=>LoadStarsImpl(false));
        }

        public static List<StarInfo> LoadStars(bool southernHemisphere)
        {
            // Returns a new list, so callers can reorder or trim it without changing the cached
            // one.
            return (southernHemisphere ? _southernStars : _northernStars).Value.ToList();
        }

        private static List<StarInfo> LoadStarsImpl(bool southernHemisphere)
        {
            // Indexes are assigned in file order before sorting, so a star's index is its catalog
            // position, not its brightness rank.
            var result = ReadStars(Path.Combine(AssemblyDirectory, southernHemisphere ? "spolarstars.txt" : "npolarstars.txt"))
                .Select(x => x.ToXyValue(PixelsPerDegree, 10))
                .ToList()
                .Select((x, i) => x.ToStarInfo(i))
                .OrderByDescending(x => x.Brightness)
                .ToList();
            Tracer.Trace(LogLevel.Info, $"Read {result.Count} stars");
            return result;
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, and its Path is percent-escaped, so it must be unescaped to
                // get a usable file-system path.
                var codeBase = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(codeBase.Path));
            }
        }

        public static IEnumerable<StarRADecMag> ReadStars(string starsFilePath)
        {
            Tracer.Trace(LogLevel.Info, $"Reading stars from {starsFilePath}");
            // The file is read immediately, but its rows are parsed only when the result is
            // enumerated.
            var readAllLines = File.ReadAllLines(starsFilePath);
            Tracer.Trace(LogLevel.Info, $"Read {readAllLines.Length} lines of text");
            return ReadAdqlStars(readAllLines);
        }

        private static IEnumerable<StarRADecMag> ReadAdqlStars(string[] readAllLines)
        {
            // Only rows starting with a double quote are data. Field 0 is ignored. Right ascension
            // arrives in degrees and is divided by 15 to give hours, so 180 becomes 12. Any
            // unparsable field throws.
            foreach (var line in readAllLines.Where(x => x.Length > 0 && x[0] == '"'))
            {
                var split = line.Split(',');
                var mag = double.Parse(split[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                var ra = double.Parse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture) / 15D;
                var dec = double.Parse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                yield return new StarRADecMag(ra, dec, mag);
            }
        }

        private static IEnumerable<StarRADecMag> ReadSinbadStars(string[] readAllLines)
        {
            foreach (var line in readAllLines.Where(x => x.Length > 0 && char.IsDigit(x[0])))
            {
                var split = line.Split('|');
                var mag = double.Parse(split[6], NumberStyles.Any, CultureInfo.InvariantCulture);

                // Column 3 holds six space-separated numbers: three for right ascension, then
                // three for declination.
                var splitRa = split[3].Split(' ');
                var ra = ReadDMS(splitRa[0], splitRa[1], splitRa[2]);
                var dec = ReadDMS(splitRa[3], splitRa[4], splitRa[5]);
                yield return new StarRADecMag(ra, dec, mag);
            }
        }

        private static double ReadDMS(string sdeg, string smin, string ssec)
        {
            var deg = double.Parse(sdeg, NumberStyles.Any, CultureInfo.InvariantCulture);
            var min = double.Parse(smin, NumberStyles.Any, CultureInfo.InvariantCulture);
            var sec = double.Parse(ssec, NumberStyles.Any, CultureInfo.InvariantCulture);
            // The sign is also read from the text because "-0" parses to a zero that is not less
            // than 0. For example, "-0", "30", "0" gives -0.5.
            var negative = deg < 0 || sdeg.TrimStart().StartsWith("-");
            return deg + (min / 60.0 + sec / 3600.0) * (negative ? -1 : 1);
        }

        protected static List<StarInfo> DetectStars(IStarDetector starDetector, Bitmap frameBitmap, int starCountForAlignment)
        {
            var sw = Stopwatch.StartNew();
            var stars = starDetector.Detect(frameBitmap).ToList();
            Trace.WriteLine($"Star detection took {sw.ElapsedMilliseconds}ms, got {stars.Count} stars");
            // The retry uses a clone, so the caller's detector keeps its settings. The larger
            // result wins. The stopwatch is not restarted, so the second timing is cumulative.
            if (stars.Count < starCountForAlignment)
            {
                Trace.WriteLine($"Not many stars, retrying with a gamma adjustment");
                var clone = starDetector.Clone();
                clone.Gamma = 0.5f;
                clone.Threshold = 25;
                var stars2 = clone.Detect(frameBitmap).ToList();
                Trace.WriteLine($"Star detection took {sw.ElapsedMilliseconds}ms, got {stars2.Count} stars");
                if (stars2.Count > stars.Count)
                {
                    stars = stars2;
                }
            }
            return stars.ToList();
        }
    }
}
