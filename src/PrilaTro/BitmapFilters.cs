using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PrilaTro
{
    /// <summary>
    /// Bitmap helpers for the printer photos and the picture resizing.
    /// </summary>
    internal static class BitmapFilters
    {
        public enum enumDitheringAlgorithm
        {
            JarvisJudiceNinke
        }

        // Jarvis-Judice-Ninke error diffusion: { dx, dy, weight } over 48
        private static readonly int[,] JarvisJudiceNinkeMatrix = new int[,]
        {
                                                   { 1, 0, 7 }, { 2, 0, 5 },
            { -2, 1, 3 }, { -1, 1, 5 }, { 0, 1, 7 }, { 1, 1, 5 }, { 2, 1, 3 },
            { -2, 2, 1 }, { -1, 2, 3 }, { 0, 2, 5 }, { 1, 2, 3 }, { 2, 2, 1 }
        };

        /// <summary>
        /// The image drawn scaled into a new bitmap of the given size.
        /// </summary>
        public static Bitmap ResizeBitmapPixels(Image image, Size size)
        {
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height));
            }
            return result;
        }

        /// <summary>
        /// A new bitmap of only the dark and light colours: each pixel's grey level against the
        /// threshold, the error spread to the pixels not yet visited.
        /// </summary>
        public static Bitmap Dither(Bitmap image, int threshold, Color dark, Color light, enumDitheringAlgorithm algorithm)
        {
            int width = image.Width;
            int height = image.Height;
            float[,] grey = new float[width, height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color pixel = image.GetPixel(x, y);
                    grey[x, y] = 0.299f * pixel.R + 0.587f * pixel.G + 0.114f * pixel.B;
                }

            Bitmap result = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float value = grey[x, y] < threshold ? 0 : 255;
                    float error = grey[x, y] - value;
                    result.SetPixel(x, y, value == 0 ? dark : light);

                    for (int i = 0; i < JarvisJudiceNinkeMatrix.GetLength(0); i++)
                    {
                        int nx = x + JarvisJudiceNinkeMatrix[i, 0];
                        int ny = y + JarvisJudiceNinkeMatrix[i, 1];
                        if (nx >= 0 && nx < width && ny < height)
                            grey[nx, ny] += error * JarvisJudiceNinkeMatrix[i, 2] / 48f;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The picture made smaller until its JPEG is no larger than sizeInKs * 1000 bytes, as its
        /// caller saves it.
        /// </summary>
        public static Image ReduceJpegSize(Image image, int sizeInKs)
        {
            Image picture = image;
            while (JpegSize(picture) > sizeInKs * 1000L && (picture.Width > 1 || picture.Height > 1))
            {
                Image smaller = ResizeBitmapPixels(picture, new Size(Math.Max(1, picture.Width * 9 / 10), Math.Max(1, picture.Height * 9 / 10)));
                // each step's picture is released once the next one is made; the caller's stays
                if (picture != image)
                    picture.Dispose();
                picture = smaller;
            }
            return picture;
        }

        private static long JpegSize(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);
                return ms.Length;
            }
        }
    }
}
