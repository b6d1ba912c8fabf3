// Stands in for AForge.Imaging.BlobCounter (AForge.Imaging.dll): labels 8-connected groups of
// pixels brighter than BackgroundThreshold and reports each group as a Blob.
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Imaging
{
    public class BlobCounter
    {
        /// <summary>
        /// Before any ProcessImage call, this stub reports ObjectsCount 0 and its getters return
        /// empty arrays; AForge's BlobCounter instead throws from GetObjectsInformation and
        /// GetObjectsRectangles until an image has been processed.
        /// </summary>
        private Blob[] _blobs = new Blob[0];

        public BlobCounter()
        {
            MinWidth = 1;
            MinHeight = 1;
            MaxWidth = int.MaxValue;
            MaxHeight = int.MaxValue;
            BackgroundThreshold = Color.Black;
        }

        public BlobCounter(Bitmap image) : this()
        {
            ProcessImage(image);
        }

        /// <summary>When set, blobs outside Min/Max Width/Height are dropped.</summary>
        public bool FilterBlobs { get; set; }
        public int MinWidth { get; set; }
        public int MinHeight { get; set; }
        public int MaxWidth { get; set; }
        public int MaxHeight { get; set; }

        /// <summary>
        /// A pixel is background when no channel is above this colour's channel (a grey image is
        /// tested against the red value).
        /// </summary>
        public Color BackgroundThreshold { get; set; }

        public int ObjectsCount => _blobs.Length;

        public void ProcessImage(Bitmap image)
        {
            var pb = PixelBuffer.FromBitmap(image);
            int w = pb.Width, h = pb.Height, ch = pb.Channels;
            var d = pb.Data;
            var thR = BackgroundThreshold.R;
            var thG = BackgroundThreshold.G;
            var thB = BackgroundThreshold.B;

            var fg = new bool[w * h];
            for (int i = 0; i < w * h; i++)
            {
                if (ch == 1)
                    fg[i] = d[i] > thR;
                else
                {
                    int o = i * ch;
                    fg[i] = d[o + 2] > thR || d[o + 1] > thG || d[o] > thB;
                }
            }

            var labels = new int[w * h];
            var blobs = new List<Blob>();
            var stack = new Stack<int>();
            int next = 0;
            for (int start = 0; start < w * h; start++)
            {
                if (!fg[start] || labels[start] != 0)
                    continue;
                next++;
                int area = 0, minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
                double sx = 0, sy = 0, sr = 0, sg = 0, sb = 0;
                labels[start] = next;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int p = stack.Pop();
                    int x = p % w, y = p / w;
                    area++;
                    sx += x;
                    sy += y;
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                    if (ch == 1)
                    {
                        sr += d[p]; sg += d[p]; sb += d[p];
                    }
                    else
                    {
                        int o = p * ch;
                        sb += d[o]; sg += d[o + 1]; sr += d[o + 2];
                    }
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int ny = y + dy;
                        if (ny < 0 || ny >= h) continue;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int nx = x + dx;
                            if (nx < 0 || nx >= w) continue;
                            int q = ny * w + nx;
                            if (fg[q] && labels[q] == 0)
                            {
                                labels[q] = next;
                                stack.Push(q);
                            }
                        }
                    }
                }

                var rect = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
                if (FilterBlobs && (rect.Width < MinWidth || rect.Height < MinHeight || rect.Width > MaxWidth || rect.Height > MaxHeight))
                    continue;
                var mean = Color.FromArgb((int)(sr / area), (int)(sg / area), (int)(sb / area));
                blobs.Add(new Blob(blobs.Count + 1, rect, area, new AForge.Point((float)(sx / area), (float)(sy / area)), mean));
            }
            _blobs = blobs.ToArray();
        }

        public Blob[] GetObjectsInformation()
        {
            return (Blob[])_blobs.Clone();
        }

        public Rectangle[] GetObjectsRectangles()
        {
            var r = new Rectangle[_blobs.Length];
            for (int i = 0; i < r.Length; i++)
                r[i] = _blobs[i].Rectangle;
            return r;
        }
    }
}
