/*
 * Draws a 60×40 black PNG holding a 30×20 white rectangle and a 5×5 white square, runs the
 * program's entry point with that path, then reopens the images it writes beside the photo, named
 * by suffix, and checks chosen pixels. A second test calls getMode and ApplyJakesWhaleFilter
 * directly on small inputs.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace WorkingWithWhales.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WritesEdgeMapsBiggestBlobsAndJakesFilterBesideThePhoto()
        {
            var photo = Path.GetTempFileName() + ".png";
            var bitmap = new Bitmap(60, 40);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, 10, 10, 30, 20);
                g.FillRectangle(Brushes.White, 50, 5, 5, 5);
            }
            bitmap.Save(photo);

            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { photo } });

            Bitmap Output(string suffix) => new Bitmap(photo.Replace(".png", suffix + ".png"));
            foreach (var edges in new[] { "_canny", "_homogenity", "_difference", "_sobel" })
            {
                // The point (10,20) lies on the rectangle's left edge and (25,20) well inside it,
                // so each edge map must be lit at the first and dark at the second.
                Assert.NotEqual(0, Output(edges).GetPixel(10, 20).R);
                Assert.Equal(0, Output(edges).GetPixel(25, 20).R);
            }
            var biggest = Output("_BiggestBlob_BlobCounter");
            // The rectangle has 600 pixels against the square's 25, so it is the biggest blob and
            // its crop is 30×20.
            Assert.Equal(new Size(30, 20), biggest.Size);
            Assert.Equal(Color.White.ToArgb(), biggest.GetPixel(15, 10).ToArgb());
            Assert.Equal(0, Output("_JakesFilter").GetPixel(2, 35).ToArgb());
            var extracted = Output("_JakesFilter_BiggestBlobExtracted");
            Assert.Equal(Color.White.ToArgb(), extracted.GetPixel(25, 20).ToArgb());
            // The point (52,7) falls in the small square, which must not appear in the extracted
            // image.
            Assert.Equal(0, extracted.GetPixel(52, 7).ToArgb());
        }

        [Fact]
        public void JakesFilterClearsPixelsWithinRangeOfTheFirstRowsModeOtherThanZero()
        {
            // The result is expected to be 7 although 0 occurs most often, and an all-zero input
            // gives 0.
            Assert.Equal(7, Program.getMode(new byte[] { 0, 0, 7, 3 }));
            Assert.Equal(0, Program.getMode(new byte[] { 0, 0 }));

            Color sea = Color.FromArgb(40, 90, 160), near = Color.FromArgb(90, 110, 180), far = Color.FromArgb(40, 120, 190);
            var colors = new[] { far, sea, sea, near, far, sea };
            var bitmap = new Bitmap(3, 2);
            for (int i = 0; i < colors.Length; i++) bitmap.SetPixel(i % 3, i / 3, colors[i]);
            Program.ApplyJakesWhaleFilter(bitmap, 25);
            // Only the far pixels are expected to keep their colour; every other pixel must become
            // ARGB 0.
            for (int i = 0; i < colors.Length; i++) Assert.Equal(colors[i] == far ? far.ToArgb() : 0, bitmap.GetPixel(i % 3, i / 3).ToArgb());
        }
    }
}
