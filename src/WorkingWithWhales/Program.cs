/*
 * Loads a color image from the first argument or a built-in path, then writes several variants
 * beside it. Each name is the original file name plus a suffix, with the same extension. A
 * grayscale copy feeds four edge detectors, and the largest blob of the color image is saved. A
 * reloaded copy then has pixels whose blue value is near the first row's most common blue cleared
 * to transparent black. It is then blob-counted by size, and the biggest blob is saved.
 * ResizeBitmap, ApplyJakesWhaleFilter and getMode run in that order on that copy.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AForge.Imaging;
using AForge.Imaging.Filters;

namespace WorkingWithWhales
{
    class Program
    {
        static void Main(string[] args)
        {
            var fileName = args.Length > 0 ? args[0] : @"D:\Blog\KaggleWhales\WorkingWithWhales\theWhale.jpg";
            var path = Path.GetDirectoryName(fileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            var height = 0;
            var width = 0;
            Bitmap colorBitmap = new Bitmap(fileName);
            height = colorBitmap.Height;
            width = colorBitmap.Width;
            // These weights are the BT.709 luma coefficients for red, green and blue; the edge
            // detectors below work on this 8-bit gray image.
            Grayscale filter = new Grayscale(0.2125, 0.7154, 0.0721);
            Bitmap grayImage = filter.Apply(colorBitmap);

            // create an instance of canny edge detector
            CannyEdgeDetector edgeDetector = new CannyEdgeDetector();

            // apply the filter
            Bitmap edgesImage = edgeDetector.Apply(grayImage);

            // one more edge detector
            HomogenityEdgeDetector homogenityEdgeDetector = new HomogenityEdgeDetector();
            var homogenityEdges = homogenityEdgeDetector.Apply(grayImage);

            // and one more...
            DifferenceEdgeDetector differenceEdgeDetector = new DifferenceEdgeDetector();
            var differenceEdges = differenceEdgeDetector.Apply(grayImage);

            // and Sobel...
            SobelEdgeDetector sobelEdgeDetector = new SobelEdgeDetector();
            var sobelEdges = sobelEdgeDetector.Apply(grayImage);


            edgesImage.Save(Path.Combine(path, $"{fileNameWithoutExtension}_canny{extension}"));
            homogenityEdges.Save(Path.Combine(path, $"{fileNameWithoutExtension}_homogenity{extension}"));
            differenceEdges.Save(Path.Combine(path, $"{fileNameWithoutExtension}_difference{extension}"));
            sobelEdges.Save(Path.Combine(path, $"{fileNameWithoutExtension}_sobel{extension}"));

            var grabBiggest = new ExtractBiggestBlob();
            var grabBiggestImage = grabBiggest.Apply(colorBitmap);
            grabBiggestImage.Save(Path.Combine(path, $"{fileNameWithoutExtension}_BiggestBlob_BlobCounter{extension}"));


            // A fresh copy is loaded from disk and redrawn at the original size, giving a new
            // bitmap the filter can edit in place.
            colorBitmap = ResizeBitmap(new Bitmap(fileName), width, height);
            // Blue values within 25 of the first-row mode are cleared; for a mode of 10 the band
            // is 0 to 35 after clamping.
            ApplyJakesWhaleFilter(colorBitmap, 25);
            colorBitmap.Save(Path.Combine(path, $"{fileNameWithoutExtension}_JakesFilter{extension}"));

            BlobCounterBase bc = new BlobCounter();
            bc.FilterBlobs = true;
            bc.MinWidth = 5;
            bc.MinHeight = 5;
            // Ordering by size puts the largest remaining blob at index 0, which the next steps
            // use.
            bc.ObjectsOrder = ObjectsOrder.Size;
            bc.ProcessImage(colorBitmap);
            var blobs = bc.GetObjectsInformation();

            // allocator
            Bitmap bitmap2 = new Bitmap(colorBitmap);
            // processor
            bc.ExtractBlobsImage(bitmap2, blobs[0], true);


            Bitmap outerBitmap = blobs[0].Image.ToManagedImage();
            outerBitmap.Save(Path.Combine(path, $"{fileNameWithoutExtension}_JakesFilter_BiggestBlobExtracted{extension}"));
        }

        public static Bitmap ResizeBitmap(Bitmap bitmap, int width, int height)
        {

            // A Bitmap built from only a size is 32bpp ARGB, the format the filter locks with.
            Bitmap result = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage((System.Drawing.Image)result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, width - 1, height - 1);
            }

            return result;
        }

        public static unsafe void ApplyJakesWhaleFilter(Bitmap bitmap, int modeRange)
        {
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Pixels are four bytes in B, G, R, A order, so ptr[0] is blue.
            byte* ptr = (byte*)(void*)bitmapData.Scan0;

            // Only the first row is sampled, so the band comes from that row's colors alone.
            var blueValues = new byte[bitmap.Width];
            for (int x = 0; x < bitmap.Width; x++)
            {
                blueValues[x] = ptr[0];
                ptr += 4;
            }

            var modeValue = getMode(blueValues);

            // The band is clamped to 0 to 255 so it stays within byte values before the per-pixel
            // comparison.
            var minRange = modeValue - modeRange;
            var maxRange = modeValue + modeRange;
            minRange = minRange < 0 ? 0 : minRange;
            maxRange = maxRange > 255 ? 255 : maxRange;

            ptr = (byte*)(void*)bitmapData.Scan0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    byte red = ptr[2];
                    byte green = ptr[1];
                    byte blue = ptr[0];
                    byte alpha = ptr[3];

                    // Matching pixels become fully transparent black, which the blob counter
                    // treats as background.
                    if (blue >= minRange && blue <= maxRange)
                    {
                        ptr[0] = 0;
                        ptr[1] = 0;
                        ptr[2] = 0;
                        ptr[3] = 0;
                    }

                    ptr += 4;
                }

                // This skips any row padding, since Stride can exceed four times the width.
                ptr += bitmapData.Stride - (bitmap.Width * 4);
            }

            bitmap.UnlockBits(bitmapData);
        }

        public static int getMode(byte[] values)
        {
            byte[] bytes = values.GroupBy(i => i)
                             .OrderByDescending(g => g.Count())
                             .Select(g => g.Key)
                             .ToArray();
            // Zero is passed over in favor of the runner-up when another value exists; ties keep
            // first-seen order because GroupBy and OrderByDescending preserve it.
            var mode = bytes[0] == 0 && bytes.Length > 1 ? bytes[1] : bytes[0];
            return mode;
        }

    }
}
