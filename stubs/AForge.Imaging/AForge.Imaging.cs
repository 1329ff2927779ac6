// Stand-in for AForge.NET's imaging library, written from WorkingWithWhales' calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AForge.Imaging
{
    internal static class Pixels
    {
        // A Bitmap's pixels as values, row after row.
        internal static T[] Read<T>(Bitmap image, Func<Color, T> value) =>
            Enumerable.Range(0, image.Width * image.Height).Select(i => value(image.GetPixel(i % image.Width, i / image.Width))).ToArray();
    }

    public enum ObjectsOrder { None, Size }

    public class Blob
    {
        internal List<int> Pixels = new List<int>();
        internal Rectangle Rectangle;
        public UnmanagedImage Image;
    }

    public class UnmanagedImage
    {
        internal Bitmap Bitmap;

        public Bitmap ToManagedImage() => (Bitmap)Bitmap.Clone();
    }

    public abstract class BlobCounterBase
    {
        List<Blob> blobs;
        public bool FilterBlobs;
        public int MinWidth, MinHeight;
        public ObjectsOrder ObjectsOrder;

        // 8-connected regions of pixels not black
        public void ProcessImage(Bitmap image)
        {
            int w = image.Width;
            var seen = Pixels.Read(image, c => c.R + c.G + c.B == 0);
            blobs = new List<Blob>();
            for (int start = 0; start < seen.Length; start++)
            {
                if (seen[start]) continue;
                var blob = new Blob { Pixels = { start } };
                seen[start] = true;
                for (int k = 0; k < blob.Pixels.Count; k++)
                {
                    int i = blob.Pixels[k];
                    foreach (var j in new[] { i - w - 1, i - w, i - w + 1, i - 1, i + 1, i + w - 1, i + w, i + w + 1 })
                        if (j >= 0 && j < seen.Length && Math.Abs(j % w - i % w) <= 1 && !seen[j])
                        {
                            seen[j] = true;
                            blob.Pixels.Add(j);
                        }
                }
                var p = blob.Pixels;
                blob.Rectangle = Rectangle.FromLTRB(p.Min(i => i % w), p.Min(i => i / w), p.Max(i => i % w) + 1, p.Max(i => i / w) + 1);
                blobs.Add(blob);
            }
            if (FilterBlobs) blobs.RemoveAll(b => b.Rectangle.Width < MinWidth || b.Rectangle.Height < MinHeight);
            if (ObjectsOrder == ObjectsOrder.Size) blobs = blobs.OrderByDescending(b => b.Pixels.Count).ToList();
        }

        public Blob[] GetObjectsInformation() => blobs.ToArray();

        public void ExtractBlobsImage(Bitmap image, Blob blob, bool extractInOriginalSize)
        {
            var area = extractInOriginalSize ? new Rectangle(Point.Empty, image.Size) : blob.Rectangle;
            var part = new Bitmap(area.Width, area.Height);
            foreach (var i in blob.Pixels)
                part.SetPixel(i % image.Width - area.X, i / image.Width - area.Y, image.GetPixel(i % image.Width, i / image.Width));
            blob.Image = new UnmanagedImage { Bitmap = part };
        }
    }

    public class BlobCounter : BlobCounterBase { }
}

namespace AForge.Imaging.Filters
{
    internal static class Gray
    {
        internal static Bitmap Image(int[] levels, int width)
        {
            var image = new Bitmap(width, levels.Length / width);
            for (int i = 0; i < levels.Length; i++) image.SetPixel(i % width, i / width, Color.FromArgb(levels[i], levels[i], levels[i]));
            return image;
        }

        /// <summary>
        /// Any pixel format is read here by its red channel alone, unlike AForge's edge detectors,
        /// which accept only 8-bit grayscale images and throw on other formats.
        /// </summary>
        internal static Bitmap Apply(Bitmap image, Func<int[], int, int[]> detect) => Image(detect(Pixels.Read(image, c => (int)c.R), image.Width), image.Width);

        // f of each (2r+1)² window and its centre; nearer the border 0, or with keep the level
        internal static int[] Window(int[] g, int w, int r, Func<int[], int, int> f, bool keep = false) =>
            g.Select((v, i) => i % w < r || i % w >= w - r || i < r * w || i >= g.Length - r * w ? (keep ? v : 0)
                : f(Enumerable.Range(0, (2 * r + 1) * (2 * r + 1)).Select(k => g[i + (k / (2 * r + 1) - r) * w + k % (2 * r + 1) - r]).ToArray(), i)).ToArray();

        internal static int Gx(int[] n, int i) => n[2] + 2 * n[5] + n[8] - n[0] - 2 * n[3] - n[6];
        internal static int Gy(int[] n, int i) => n[6] + 2 * n[7] + n[8] - n[0] - 2 * n[1] - n[2];
    }

    public class Grayscale
    {
        readonly Func<Color, int> level;

        public Grayscale(double cr, double cg, double cb) => level = c => (int)(cr * c.R + cg * c.G + cb * c.B);

        /// <summary>
        /// The result here is a 32-bit colour bitmap with R, G and B equal, unlike AForge, whose
        /// Grayscale returns an 8-bit indexed image.
        /// </summary>
        public Bitmap Apply(Bitmap image) => Gray.Image(Pixels.Read(image, level), image.Width);
    }

    public class SobelEdgeDetector
    {
        /// <summary>
        /// Sums above 255 are cut to 255 here, while AForge's Sobel detector by default scales the
        /// whole result so its largest value becomes 255.
        /// </summary>
        public Bitmap Apply(Bitmap image) => Gray.Apply(image, (g, w) => Gray.Window(g, w, 1, (n, i) => Math.Min(255, Math.Abs(Gray.Gx(n, i)) + Math.Abs(Gray.Gy(n, i)))));
    }

    public class DifferenceEdgeDetector
    {
        public Bitmap Apply(Bitmap image) => Gray.Apply(image, (g, w) => Gray.Window(g, w, 1, (n, i) => Enumerable.Range(0, 4).Max(k => Math.Abs(n[k] - n[8 - k]))));
    }

    public class HomogenityEdgeDetector
    {
        public Bitmap Apply(Bitmap image) => Gray.Apply(image, (g, w) => Gray.Window(g, w, 1, (n, i) => n.Max(v => Math.Abs(n[4] - v))));
    }

    public class CannyEdgeDetector
    {
        // 5×5, σ 1.4
        static readonly int[] Gauss = { 2, 4, 5, 4, 2, 4, 9, 12, 9, 4, 5, 12, 15, 12, 5, 4, 9, 12, 9, 4, 2, 4, 5, 4, 2 };

        public Bitmap Apply(Bitmap image) => Gray.Apply(image, (g, w) =>
        {
            var smooth = Gray.Window(g, w, 2, (n, i) => (n.Select((v, k) => v * Gauss[k]).Sum() + 79) / 159, true);
            var gx = Gray.Window(smooth, w, 1, Gray.Gx);
            var gy = Gray.Window(smooth, w, 1, Gray.Gy);
            // non-maximum suppression across the edge
            var thin = Gray.Window(gx.Select((x, i) => Math.Abs(x) + Math.Abs(gy[i])).ToArray(), w, 1, (n, i) =>
            {
                int a = new[] { 3, 8, 7, 6 }[(int)Math.Round((Math.Atan2(gy[i], gx[i]) / Math.PI + 1) * 4) % 4];
                return n[4] >= n[a] && n[4] >= n[8 - a] ? n[4] : 0;
            });
            // hysteresis
            return Gray.Window(thin, w, 1, (n, i) => n[4] >= 100 || n[4] >= 20 && n.Max() >= 100 ? 255 : 0);
        });
    }

    public class ExtractBiggestBlob
    {
        public Bitmap Apply(Bitmap image)
        {
            var counter = new BlobCounter { ObjectsOrder = ObjectsOrder.Size };
            counter.ProcessImage(image);
            var biggest = counter.GetObjectsInformation()[0];
            counter.ExtractBlobsImage(image, biggest, false);
            return biggest.Image.ToManagedImage();
        }
    }
}
