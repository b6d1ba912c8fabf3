/*
 * Finds where the sky pole and the mount's RA axis fall in a camera image, and guides the user to
 * bring them together. The constructor interpolates the pole's table position for the current year
 * and projects it into map coordinates. SolveFirstFrame and then SolveSecondFrame each plate-solve
 * a frame into an image-to-map matrix. After the second solve, the transform between the two
 * frames gives the RA axis as its center of rotation, which is accepted only when the frames
 * differ by more than 30 degrees. SolveAdjustmentFrame then solves later frames to update the pole
 * position and a reference-star target. Markup draws whatever the current State allows, and
 * CalcAltAzOffset turns the error into altitude and azimuth degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using AForge.Math;
using MoreLinq;
using RenreVia.ImageProcessing.QuadAlignment;

namespace RenreVia.ImageProcessing
{
    public class PolarAligner
    {
        /// <summary>
        /// Set only by the Solve methods and Calculate; Markup and CalcAltAzOffset use it to choose
        /// which transform and which marks to use.
        /// </summary>
        public AlignState State { get; private set; }
        /// <summary>
        /// Pole in image pixels of the latest second or adjustment frame, found by mapping the
        /// catalogue pole back through that frame's inverted transform.
        /// </summary>
        public PointF PolePos { get; private set; }
        /// <summary>
        /// Fixed point of the transform from second-frame pixels to first-frame pixels, used as the
        /// RA axis in the image; SolveAdjustmentFrame leaves it unchanged.
        /// </summary>
        public PointF CenterOfRotation { get; private set; }
        private IStarDetector _starDetector;
        private readonly bool _southernHemisphere;
        /// <summary>
        /// Image-to-map matrices from the first, second and adjustment solves; each keeps its
        /// earlier value when a later solve for the same slot fails.
        /// </summary>
        private Matrix3x3 _firstToMap;
        private Matrix3x3 _secondToMap;
        /// <summary>
        /// Catalogue pole in map coordinates as a homogeneous vector with z = 1, fixed at
        /// construction.
        /// </summary>
        private readonly Vector3 _currentPolePos;
        /// <summary>
        /// _stars, _size and _solveTime always describe the most recent SolveFrame call, whether it
        /// succeeded or not.
        /// </summary>
        private List<StarInfo> _stars;
        private Size _size;
        private long _solveTime;
        private PointF _firstPolePos;
        private Matrix3x3 _adjustToMap;
        /// <summary>
        /// Where the reference star should appear once the pole sits on CenterOfRotation: the
        /// star's current position plus RequiredOffestPixels.
        /// </summary>
        private PointF _target;

        public PolarAligner(IStarDetector starDetector, bool southernHemisphere = false, DateTime? forDateTime = null)
        {
            _starDetector = starDetector;
            _southernHemisphere = southernHemisphere;
            // Defaults to UTC now; a given forDateTime is used as it is.
            var when = forDateTime ?? DateTime.UtcNow;
            var year = when.Year;
            var spanStart = new DateTime(year, 1, 1).ToUniversalTime();
            var elapsed = (when - spanStart).TotalSeconds;
            var yearDurationSecs = TimeSpan.FromDays(365.25).TotalSeconds;
            // Fraction of the year elapsed, with a year taken as 365.25 days; halfway through the
            // year gives about 0.5, so RA values of 2.0 and 3.0 in consecutive rows interpolate to
            // 2.5.
            var yearFraction = elapsed / yearDurationSecs;
            var polarData = LoadPolarData(southernHemisphere ? "spole.txt" : "npole.txt");

            // Interpolation needs rows for both this year and next; if a year repeats,
            // FirstOrDefault takes its first row.
            var startData = polarData.FirstOrDefault(x => x.Year == year);
            var endData = polarData.FirstOrDefault(x => x.Year == year + 1);
            // The fallback is the file's last row, whichever year it holds; an empty file makes
            // Last throw.
            var polarPositions = polarData.Last();
            if (startData != null && endData != null)
            {
                polarPositions = new PolePosition
                {
                    RaDeg = startData.RaDeg + (endData.RaDeg - startData.RaDeg)*yearFraction,
                    Dec = startData.Dec + (endData.Dec - startData.Dec) * yearFraction
                };
            }
            else
            {
                Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.Warn, "No pole position data for this year - using latest data in dataset.");
            }
            // Table RA is in degrees; dividing by 15 gives the hours StarRADecMag takes.
            var polarStar = new StarRADecMag(polarPositions.RaDeg / 15, polarPositions.Dec, 0);
            var polarStarXY = polarStar.ToXyValue(PlateSolverBase.PixelsPerDegree, 10);
            _currentPolePos = new Vector3((float)polarStarXY.X, (float)polarStarXY.Y, 1);
        }

        /// <summary>
        /// Reads a table from the assembly directory with one space-separated "year RA-degrees Dec"
        /// row per line, parsed with invariant culture; a blank or short line throws.
        /// </summary>
        private static List<PolePosition> LoadPolarData(string filename)
        {
            var lines = File.ReadAllLines(Path.Combine(PlateSolverBase.AssemblyDirectory, filename));
            var result = new List<PolePosition>();
            foreach (var line in lines)
            {
                var parts = line.Split(' ');
                result.Add(new PolePosition
                {
                    Year = int.Parse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture),
                    RaDeg = double.Parse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture),
                    Dec = double.Parse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture)
                });
            }
            return result;
        }

        public double PolarError
        {
            get
            {
                // Uses the second solve's scale even in the Adjusting state, where PolePos comes
                // from the adjustment frame.
                var pixelToArcSecs = _secondToMap.GetScale() / 200;
                return RequiredOffestPixels.Length * pixelToArcSecs;
            }
        }

        /// <summary>
        /// Pixel vector from PolePos to CenterOfRotation: the image shift the pole still needs.
        /// </summary>
        public Vector2 RequiredOffestPixels
        {
            get { return CenterOfRotation.ToVector() - PolePos.ToVector(); }
        }

        /// <summary>
        /// Must succeed before SolveSecondFrame, since Calculate and DrawNCP read _firstToMap.
        /// </summary>
        public bool SolveFirstFrame(Bitmap bm)
        {
            if (SolveFrame(bm, ref _firstToMap))
            {
                var inverted = _firstToMap.Inverse();
                // The inverse maps map coordinates back into this frame, giving the pole's pixel
                // position in the first image.
                _firstPolePos = (inverted* _currentPolePos).ToPointF();
                State = AlignState.FirstSolved;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculate may raise State from SecondSolved to Calculated.
        /// </summary>
        public bool SolveSecondFrame(Bitmap bm)
        {
            if (SolveFrame(bm, ref _secondToMap))
            {
                State = AlignState.SecondSolved;
                Calculate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the pole again in a new frame and moves the target, while CenterOfRotation and the
        /// second solve stay as they were; sets Adjusting whatever the previous State was.
        /// </summary>
        public bool SolveAdjustmentFrame(Bitmap bm)
        {
            if (SolveFrame(bm, ref _adjustToMap))
            {
                State = AlignState.Adjusting;
                var inverted = _adjustToMap.Inverse();
                PolePos = (inverted * _currentPolePos).ToPointF();
                // The reference star is chosen again from this frame's stars, since _stars now
                // holds them.
                CalculateRefStarAndTarget();
                return true;
            }
            return false;
        }

        private void Calculate()
        {
            var inverted = _secondToMap.Inverse();
            PolePos = (inverted * _currentPolePos).ToPointF();
            // The first inverse times the second maps second-frame pixels to first-frame pixels;
            // the point this leaves fixed is where the mount's rotation axis meets the image.
            var diff = _firstToMap.Inverse() * _secondToMap;

            CenterOfRotation = diff.GetCenterOfRotation();
            RotationDegrees = diff.GetRotationDegrees();
            // A rotation of 30 degrees or less leaves State at SecondSolved with no target, though
            // CenterOfRotation is still stored.
            State = Math.Abs(RotationDegrees) > 30 ? AlignState.Calculated : AlignState.SecondSolved;
            if (State == AlignState.Calculated)
            {
                CalculateRefStarAndTarget();
            }
        }

        private void CalculateRefStarAndTarget()
        {
            var requiredOffset = RequiredOffestPixels;
            var refStar = ChooseReferenceStar(requiredOffset);
            var refStarPos = refStar.Position.ToPointF();
            // Example: a reference star at (400, 300) and an offset of (25, -10) give a target of
            // (425, 290).
            _target = refStarPos.Offset(requiredOffset.X, requiredOffset.Y);
        }

        /// <summary>
        /// Set by Calculate and copied into GetSecondTransformSummary.
        /// </summary>
        public float RotationDegrees { get; set; }

        private bool SolveFrame(Bitmap bm, ref Matrix3x3 result)
        {
            // Size and star list are overwritten even when solving fails, so later markup and
            // reference-star choice see this frame.
            _size = bm.Size;
            // A new QuadSolver for each frame picks up any detector set with SetStarDetector.
            IPlateSolver solver = new QuadSolver(_starDetector, _southernHemisphere);
            var solved = solver.Solve(bm);
            _solveTime = solver.SolveTime;
            _stars = solver.Stars;
            // On failure the ref matrix is left untouched, so the previous solution for that slot
            // remains.
            if (solved)
            {
                result = solver.Result;
            }
            return solved;
        }

        public void Markup(Bitmap bm, bool mono)
        {
            using (var g = Graphics.FromImage(bm))
                Markup(g, new Rectangle(0, 0, bm.Width, bm.Height), mono);
        }

        /// <summary>
        /// Marks are drawn in image pixels; rect only sets the font size, the centering of the
        /// message and the bounds for ring labels.
        /// </summary>
        public void Markup(Graphics g, Rectangle rect, bool mono)
        {
            // Mark all the solution stars
            if (_stars?.Any() == true)
            {
                // All stars are drawn first, then the 15 brightest again in yellow, matching
                // UsedStars in GetTransformSummary.
                var all = _stars.OrderByDescending(x => x.Brightness).ToList();
                StarDetectorBase.MarkupGraphics(g, all, mono ? Color.DarkOrange : Color.Red);
                StarDetectorBase.MarkupGraphics(g, 
                    all.Take(15).ToList(), Color.Yellow);
            }
                
            if (State == AlignState.None)
                return;
            
            // Font size scales with the drawing width, e.g. 16 for a 1280-pixel-wide rect.
            using (var font = new Font(FontFamily.GenericSansSerif, rect.Width / 80))
            {
                switch (State)
                {
                    case AlignState.None:
                        return;
                    // After only one solve, the pole and the brightest catalogue star come from
                    // the first frame; the RA-axis marks need the second.
                    case AlignState.FirstSolved:
                        // Draw the ncp
                        DrawNCP(rect, g, _firstPolePos, font);
                        DrawPolaris(g, _firstToMap, font);
                        return;

                    case AlignState.SecondSolved:
                    case AlignState.Calculated:
                    case AlignState.Adjusting:
                        DrawNCP(rect, g, PolePos, font);
                        // Adjusting frames use their own transform; the other two states use the
                        // second solve.
                        DrawPolaris(g, State == AlignState.Adjusting ? _adjustToMap : _secondToMap, font);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // SecondSolved here means the rotation was too small, so no axis cross or target
                // is drawn.
                if (State != AlignState.SecondSolved)
                {
                    using (var pen = new Pen(mono ? Color.DarkOrange : Color.Red, 2))
                    {
                        var cor = CenterOfRotation;
                        g.DrawLine(pen, cor.Offset(-20, -20), cor.Offset(20, 20));
                        g.DrawLine(pen, cor.Offset(20, -20), cor.Offset(-20, 20));
                        g.DrawString("RA Axis", font, mono? Brushes.DarkOrange: Brushes.Red, cor.Offset(10, -10));
                    }

                    // Calculated shows only the message; the target arrow appears only in the
                    // Adjusting state.
                    if (State == AlignState.Calculated)
                    {
                        var announce = "Press the 'Next' button before adjusting Alt/Az!";
                        var announceSize = g.MeasureString(announce, font);
                        g.DrawString(announce, font, Brushes.DarkOrange,
                            (rect.Width - announceSize.Width)/2,
                            (rect.Height - announceSize.Height)/2);
                    }
                    else
                    {
                        var alignError = RequiredOffestPixels;
                        var target = _target;

                        // Saving the graphics state lets Restore undo the translate and rotate
                        // below, so later drawing uses plain pixel coordinates.
                        var state = g.Save();
                        g.TranslateTransform(target.X, target.Y);
                        using (var pen = new Pen(Color.Yellow, 2))
                        {
                            DrawTarget(g, pen);
                            var r = RequiredOffestPixels.Length;
                            // Adding 180 degrees points the x axis along PolePos minus
                            // CenterOfRotation, the reverse of RequiredOffestPixels; an error of
                            // (0, 10) gives 90 + 180 = 270.
                            var angle = (float)(Math.Atan2(alignError.Y, alignError.X) * 180 / Math.PI) + 180;
                            g.RotateTransform(angle);

                            // Beyond 50 pixels, an arrow runs from 25 pixels out to r - 10 with
                            // its head near the target; closer in, two bars r apart bracket the
                            // remaining distance, and an arrow just past them points back toward
                            // the target.
                            if (r > 50)
                            {
                                g.DrawLine(pen, 25, 0, r - 10, 0);
                                g.DrawLine(pen, 25, 0, 37, 10);
                                g.DrawLine(pen, 25, 0, 37, -10);
                            }
                            else
                            {
                                g.DrawLine(pen, 0, 20, 0, 50);
                                g.DrawLine(pen, 0, -20, 0, -50);

                                g.DrawLine(pen, r, 8, r, 50);
                                g.DrawLine(pen, r, -8, r, -50);

                                g.TranslateTransform(r + 5, 0);

                                g.DrawLine(pen, 0, 0, 30, 0);
                                g.DrawLine(pen, 0, 0, 12, -10);
                                g.DrawLine(pen, 0, 0, 12, 10);
                            }
                        }
                        g.Restore(state);
                    }
                }
            }
        }

        /// <summary>
        /// Rings and names the brightest catalogue star for the hemisphere, mapped from map
        /// coordinates into the image through the inverse of the given solve.
        /// </summary>
        private void DrawPolaris(Graphics g, Matrix3x3 transform, Font font)
        {
            using (var pen = new Pen(Color.Yellow))
            {
                var polaris = PlateSolverBase.LoadStars(_southernHemisphere).MaxBy(x => x.Brightness).First();
                var inverted = transform.Inverse();
                var pol = polaris.Position;
                var polSky = inverted * new Vector3(pol.X, pol.Y, 1);
                var name = _southernHemisphere ? "σ Oct" : "α UMi";

                var state = g.Save();
                g.TranslateTransform(polSky.X, polSky.Y);
                g.DrawEllipse(pen, -10, -10, 20, 20);
                g.DrawString(name, font, Brushes.Yellow, 12, -8);
                g.Restore(state);
            }
        }

        /// <summary>
        /// Reticle centered on the origin, so callers translate to the target first; the black
        /// cross marks the exact center.
        /// </summary>
        private static void DrawTarget(Graphics g, Pen p)
        {
            g.DrawEllipse(p, -10, -10, 20, 20);
            g.DrawLine(p, 10, 0, 20, 0);
            g.DrawLine(p, -10, 0, -20, 0);
            g.DrawLine(p, 0, 10, 0, 20);
            g.DrawLine(p, 0, -10, 0, -20);
            using (var pen2 = new Pen(Color.Black, 1))
            {
                g.DrawLine(pen2, -10, 0, 10, 0);
                g.DrawLine(pen2, 0, -10, 0, 10);
            }
        }
        
        /// <summary>
        /// Prefers the brightest star that, after moving by offset, stays at least 50 pixels inside
        /// the image, then one that stays anywhere inside, then simply the brightest; a null or
        /// empty _stars makes it throw.
        /// </summary>
        private StarInfo ChooseReferenceStar(Vector2 offset)
        {
            // We want to choose a reference star that is bright enough
            // So found easily in later alignment steps
            var ordered = _stars.OrderByDescending(x => x.Brightness).ToList();
            var bmRect = new RectangleF(0, 0, _size.Width, _size.Height);
            // Example: a 1280×960 image gives a rectangle at (50, 50) sized 1180×860; a star at
            // (1200, 400) shifted by (60, 0) lands at x = 1260, outside it but inside the full
            // image, so only the second pass can pick it.
            bmRect.Inflate(-50, -50);
            
            // First try to get something that won't be set off the 
            // side of the image in the second frame
            var star = ordered.FirstOrDefault(x => IsInView(bmRect, x.Position.ToPointF().Offset(offset.X, offset.Y)));
            if (star == null)
            {
                // Otherwise try the whole image instead
                star = ordered.FirstOrDefault(x => 
                    IsInView(
                        new RectangleF(0, 0, _size.Width, _size.Height),
                        x.Position.ToPointF().Offset(offset.X, offset.Y)));

            }
            if (star == null)
            {
                // Otherwise just use the brightest star
                star = ordered.First();
            }

            return star;
        }

        /// <summary>
        /// Ring sizes use the first solve's scale in every state, even when ncp comes from a later
        /// frame.
        /// </summary>
        private void DrawNCP(Rectangle rect, Graphics g, PointF ncp, Font font)
        {
            // Draw the NCP
            using (var pen = new Pen(Color.Green, 2))
            {
                g.DrawLine(pen, ncp.Offset(-20, 0), ncp.Offset(20, 0));
                g.DrawLine(pen, ncp.Offset(0, -20), ncp.Offset(0, 20));
                g.DrawString("NCP", font, Brushes.Green, ncp);

                int[] positionAngles = {5, 15, 30, 45, 60, 90, 120, 150, 180};
                foreach (var position in positionAngles)
                {
                    // The radius is the arcminute value times 200, divided by the scale, then by
                    // 60; the int product becomes double once it is divided by GetScale.
                    var scale = position * 200 / _firstToMap.GetScale() /60;
                    g.DrawEllipse(pen, ncp.X - (float)scale, ncp.Y - (float)scale, (float)scale * 2, (float)scale * 2);
                    var text = $"{position}'";
                    // Labels: 45 gives 45', 120 gives 2°, and 90 gives 1°30'.
                    if (position % 60 == 0)
                    {
                        text = $"{position/ 60}°";
                    }
                    else if (position > 60)
                    {
                        text = $"{position / 60}°{position % 60}'";
                    }
                    // Four candidate label spots on the ring, tried in order: left, right, below,
                    // above.
                    DrawTextOnScreen(g, text, font, Brushes.Green, ncp, rect.Width, rect.Height,
                        new []
                        {
                            new PointF(-(float) scale, 0),
                            new PointF((float) scale, 0),
                            new PointF(0, (float) scale),
                            new PointF(0, -(float) scale)
                        });
                }
            }
        }
        /// <summary>
        /// Draws at the first offset point inside the width×height area from the origin, then
        /// stops; if no point lies inside, nothing is drawn.
        /// </summary>
        private static void DrawTextOnScreen(Graphics g, string s, Font font, Brush brush, PointF ncp, int width, int height, PointF[] offsets)
        {
            foreach (var offset in offsets.Select(offset => ncp.Offset(offset.X, offset.Y)).Where(offset => IsInView(new RectangleF(0, 0, width, height), offset)))
            {
                g.DrawString(s, font, brush, offset);
                break;
            }
        }
        /// <summary>
        /// RectangleF.Contains counts the left and top edges as inside, but not the right and
        /// bottom edges.
        /// </summary>
        private static bool IsInView(RectangleF rect, PointF point)
        {
            if (rect.Contains(point))
                return true;
            return false;
        }

        public TransformSummary GetFirstTransformSummary()
        {
            return GetTransformSummary(_firstToMap);
        }

        public TransformSummary GetSecondTransformSummary()
        {
            var result = GetTransformSummary(_secondToMap);
            result.Rotation = RotationDegrees;
            return result;
        }

        private TransformSummary GetTransformSummary(Matrix3x3 transform)
        {
            // Counts come from the most recent solve, not necessarily the one this transform
            // belongs to; UsedStars is capped at 15, like Markup's highlight.
            var result = new TransformSummary { StarCount = _stars?.Count() ?? 0, UsedStars = Math.Min(15, _stars?.Count() ?? 0), TimeMs = _solveTime };

            // Angles are skipped while the matrix is all zero, as it is before any solve fills
            // that slot.
            if (!transform.ToArray().All(x => x == 0))
            {
                var pixelToArcSecs = transform.GetScale()/200;
                var center = new Vector3(_size.Width / 2, _size.Height / 2, 1);
                // Subtracting (0, 0, 1) clears z, so Square holds only the squared distance of the
                // image center from the map origin.
                var point = transform * center - new Vector3(0,0,1);

                var totalDeg = Math.Sqrt(point.Square) / PlateSolverBase.PixelsPerDegree;
                // Atan2 returns -π..π, so RA comes out in -12..12 hours; Dec is 90 minus the
                // angular distance from the origin.
                var angleH = Math.Atan2(point.Y, point.X) * 24 / (2 * Math.PI);
                var angleV = 90 - totalDeg;

                result.DegreesPerPixel = pixelToArcSecs;
                result.RA = angleH;
                result.Dec = angleV;
                result.Solved = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the azimuth error, then the altitude error, in degrees between the catalogue
        /// pole and the sky point under the RA axis; azimuth is scaled by cos(altitude) to give an
        /// on-sky angle.
        /// </summary>
        public PointF CalcAltAzOffset(double? longitude = null, double? latitude = null, DateTime? forDateTime = null)
        {
            // Calculate time
            var when = forDateTime ?? DateTime.Now;
            var long1 = longitude ?? TimeUtils.EstimateLongitude();
            var converter = new SkyCoordConverter(latitude ?? (_southernHemisphere ? -45 : 45), long1);
            var starPosRad = SkyPointToRADec(_currentPolePos);
            var altAzPos = converter.ConvertRADecToAltAz(starPosRad, when);
            var transToUse = State == AlignState.Adjusting ? _adjustToMap : _secondToMap;
            // Maps the axis pixel into map coordinates with the adjustment transform while
            // adjusting, and with the second transform otherwise.
            var trueStarPosSky = transToUse * new Vector3(CenterOfRotation.X, CenterOfRotation.Y, 1);
            var trueStarPosRad = SkyPointToRADec(trueStarPosSky);
            var trueAltAz = converter.ConvertRADecToAltAz(trueStarPosRad, when);
            var azDiff = (float)(altAzPos.Azimuth - trueAltAz.Azimuth);
            // Wraps the difference into -180..180: a pole at 359° and an axis at 1° give 358, then
            // -2, which scales to about -1.41 at 45° altitude.
            if (azDiff > 180)
            {
                azDiff -= 360;
            }
            if (azDiff < -180)
            {
                azDiff += 360;
            }
            azDiff = (float) (azDiff*Math.Cos(altAzPos.Altitude/180*Math.PI));
            return new PointF(
                azDiff, 
                (float)(altAzPos.Altitude - trueAltAz.Altitude));
        }

        /// <summary>
        /// Treats the map origin as the pole: distance gives 90 minus Dec, and direction gives RA
        /// hours in -12..12. Example: (2 × PixelsPerDegree, 0, 1) gives RA 0 h and Dec 88, or -88
        /// in the south.
        /// </summary>
        private RADecPosition SkyPointToRADec(Vector3 skyPos)
        {
            skyPos = skyPos - new Vector3(0, 0, 1);
            var totalDeg = Math.Sqrt(skyPos.Square) / PlateSolverBase.PixelsPerDegree;
            var angleH = Math.Atan2(skyPos.Y, skyPos.X) * 24 / (2 * Math.PI);
            var angleV = 90 - totalDeg;
            if (_southernHemisphere)
                angleV = -angleV;
            return new RADecPosition(angleH, angleV);
        }

        /// <summary>
        /// Affects only solves started after the call, since SolveFrame builds a new QuadSolver
        /// each time.
        /// </summary>
        public void SetStarDetector(IStarDetector starDetector)
        {
            _starDetector = starDetector;
        }
    }

    /// <summary>
    /// One row of the pole table; RaDeg is in degrees, and the constructor divides it by 15.
    /// </summary>
    internal class PolePosition
    {
        public double Dec { get; set; }
        public double RaDeg { get; set; }
        public int Year { get; set; }
    }
}
