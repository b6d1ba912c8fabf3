using AForge.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing
{
	public class PlateSolver : PlateSolverBase, IPlateSolver
	{
		private readonly IStarDetector _starDetector;
		private readonly List<StarInfo> _starAtlas;

		// Instrumentation
		private int _solveAttempts;
		private double _solvedScale;
		private PointF _solvedAtOffset;

		private const float PerimiterRatio = 3;
		private int _starCountForAlignment = 15;

		public float MaxDegreesFromPole { get; set; } = 5.0f;

		public PlateSolver(IStarDetector starDetector, bool southernHemisphere)
		{
			_starDetector = starDetector;
			_starAtlas = LoadStars(southernHemisphere);
		}

		public bool Solve(Bitmap frameBitmap)
		{
			// The finally block records time and traces the result whether solving succeeds, fails
			// or throws.
			var sw = Stopwatch.StartNew();
			var solved = false;
			try
			{
				// A failed pass is retried with 5 more stars, e.g. 15 then 20.
				if(SolveImpl(frameBitmap, _starCountForAlignment))
					solved = true;
				else if(SolveImpl(frameBitmap, _starCountForAlignment+5))
					solved = true;
				return solved;
			}
			finally
			{
				sw.Stop();
				SolveTime = sw.ElapsedMilliseconds;

				string text = solved ? "Solved" : "Failed to solve";
				System.Diagnostics.Trace.WriteLine(string.Format("{0} in {1}ms, tested {2} fields, at scale {3} degrees", text, SolveTime, _solveAttempts, _solvedScale));
				if (solved)
					System.Diagnostics.Trace.WriteLine(string.Format("Solved at offset {0}", _solvedAtOffset));
			}
		}

		public long SolveTime { get; set; }

		private bool SolveImpl(Bitmap frameBitmap, int starCountForAlignment)
		{
			// Stars are detected again only when there are none or fewer than the count now asked
			// for.
			if(Stars == null || Stars.Count < starCountForAlignment)
				Stars = DetectStars(_starDetector, frameBitmap, starCountForAlignment);
			if(Stars.Count < 4)
			{
				Status = "Cannot solve frame - less than 4 stars detected";
				return false;
			}

			var trace = Stopwatch.StartNew();
			// Minimum triangle perimeter is a third of the frame height, e.g. 1200 pixels gives
			// 400.
			var perimiter = frameBitmap.Height / PerimiterRatio;
			var triangles = new TriangleProvider<StarInfo>(Stars.Take(starCountForAlignment)).GetTriangles(perimiter)
				.Where(x => !x.IsInvalid)
				.Where(x => x.CheckRatio > 0)
				.OrderBy(x => x.LargestAngle).ToList();
			System.Diagnostics.Trace.WriteLine(string.Format("Triangle calculation took {0}ms, got {1} triangles", trace.ElapsedMilliseconds, triangles.Count));

			if(SolveSingleField != null)
			{
				// Only trying to solve a single field, resuing the currently loaded
				// trianges and detected stars
				return SolveInArea(SolveSingleField.X, SolveSingleField.Y, SolveSingleField.Scale, triangles, starCountForAlignment);
			}

			// Try some different scales
			var scales = new[] {10.0, 7.0, 5.0, 3.0, 2.0, 1.5, 1.0, 0.75, 0.5}; // Scale

			// Start at default position, near pole, and don't limit initial attempt, since most of the time that will fix the frame quickly
			if (SolveWithinRadiusRange(starCountForAlignment, scales, triangles, -0.1f, 1.0f))
				return true;
			// Failing that, lets have a quick few attempts around the outside of the first field
			if (SolveWithinRadiusRange(starCountForAlignment, scales, triangles, -1, 2))
				return true;

			// Failing that, we need to go looking for the pole field, continuing out (but starting near pole again to try and save time)
			if (SolveWithinRadiusRange(starCountForAlignment, scales, triangles, 2.0f, 5.0f))
				return true;


			return false;
		}

		private bool SolveWithinRadiusRange(int starCountForAlignment, double[] scales, List<Triangle<StarInfo>> triangles, float minRadius, float maxRadius)
		{
			foreach(var scale in scales)
			{
				if(SolveAtScale(triangles, (float)scale, starCountForAlignment, minRadius, maxRadius))
					return true;
			}
			return false;
		}

		public SingleFieldInfo SolveSingleField { get; set; }

		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public List<StarInfo> Stars { get; private set; }

		private bool SolveAtScale(List<Triangle<StarInfo>> triangles, float scale, int starCountForAlignment, float minRadius, float maxRadius)
		{
			var grid = new List<PointF>();
			// Grid steps are half the scale, so neighbouring fields overlap by half; at scale 2
			// and 5 degrees that is -5, -4, ... 4.
			for(float x = MaxDegreesFromPole * -1; x < MaxDegreesFromPole; x += scale / 2.0f)
			{
				for(float y = MaxDegreesFromPole * -1; y < MaxDegreesFromPole; y += scale / 2.0f)
				{
					grid.Add(new PointF(x, y));
				}
			}

			// Search the grid starting with points that have a longer vector (from centre)
			// This biases the search towards the pole
			foreach(var gridPoint in grid.Where(x => x.ToVector().Length > minRadius && x.ToVector().Length <= maxRadius).OrderByDescending(x => x.ToVector().Length))
			{
				if (SolveInArea(gridPoint.X, gridPoint.Y, scale, triangles, starCountForAlignment))
						return true;
			}
			return false;
		}

		private bool SolveInArea(float xStart, float yStart, double scale, List<Triangle<StarInfo>> triangles, int starCountForAlignment)
		{
			_solveAttempts++;
			// Atlas units are 200 per degree here, so a field is (x..x+scale)*200 on each axis.
			var atlasStars = _starAtlas.Where(x => ShouldIncludeStar(x.Position, xStart, yStart, scale)).Take(starCountForAlignment).ToList();
			if(atlasStars.Count < 10)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("WARNING: Using  {0} stars from the atlas at ({1},{2}) @{3}", atlasStars.Count, xStart, yStart, scale));
			}

			var aligner = new Aligner(atlasStars, _starDetector, true)
			{
				StarCountForAlignment = starCountForAlignment,
				TargetMinPerimeter = (float)(scale * PixelsPerDegree / 3.0)
			};

			try
			{
				var matrix = aligner.GetAlignmentMatrix(triangles);
				// A match is accepted only when checked matches were used and more than two
				// transforms agreed.
				if(matrix != null && aligner.UsedCheckedMatches && aligner.TransformsUsed > 2)
				{
					Result = matrix.Value;
					_solvedAtOffset = new PointF(xStart, yStart);
					_solvedScale = scale;
					return true;
				}
			}
			// These can occur if there are no stars in the atlas in the area we are scanning - so try a new area/scale
			catch(Exception)
			{
				return false;
			}
			return false;
		}

		public Matrix3x3 Result { get; set; }

		private static bool ShouldIncludeStar(Vector2 position, double xStart, double yStart, double scale)
		{
			return position.X >= xStart * PixelsPerDegree && position.X <= (xStart + scale) * PixelsPerDegree && position.Y >= yStart * PixelsPerDegree && position.Y <= (yStart + scale) * PixelsPerDegree;
		}

		public string Status { get; set; }

		/// <summary>
		/// Debug function, offsets every atlas star by the given amount
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void OffsetStars(int x, int y)
		{
			for(int i = 0; i < _starAtlas.Count; i++)
			{
				// Each star is replaced by an offset copy, so the atlas changes for every later
				// solve.
				_starAtlas[i] = _starAtlas[i].Offset(x, y);
			}
		}

	}

	public class SingleFieldInfo
	{
		public float X;
		public float Y;
		public float Scale;
	}
}
