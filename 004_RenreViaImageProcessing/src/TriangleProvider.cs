using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// Every triangle of three points from a list, each given the first other point strictly inside
    /// it as its check point (CheckRatio stays 0 when there is none).
    /// </summary>
    public class TriangleProvider<T> where T : Positioned
    {
        private readonly List<T> _points;

        public TriangleProvider(IEnumerable<T> points)
        {
            _points = points.ToList();
        }

        public IEnumerable<Triangle<T>> GetTriangles(float minPerimeter)
        {
            for (int i = 0; i < _points.Count; i++)
                for (int j = i + 1; j < _points.Count; j++)
                    for (int k = j + 1; k < _points.Count; k++)
                    {
                        var triangle = new Triangle<T>(_points[i], _points[j], _points[k], minPerimeter);
                        if (!triangle.IsInvalid)
                            triangle.CalculateCheckPoint(_points.Where(p => p != _points[i] && p != _points[j] && p != _points[k]));
                        yield return triangle;
                    }
        }
    }
}
