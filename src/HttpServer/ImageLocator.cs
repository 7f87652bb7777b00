using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;

namespace HttpServer
{
    /// <summary>
    /// Serves the images of a resource manager: /name.gif, /name.png or /name.jpg.
    /// </summary>
    internal class ImageLocator
    {
        private static readonly Dictionary<string, ImageFormat> formats = new Dictionary<string, ImageFormat>( StringComparer.OrdinalIgnoreCase )
        {
            { ".gif", ImageFormat.Gif },
            { ".png", ImageFormat.Png },
            { ".jpg", ImageFormat.Jpeg },
        };

        private ResourceManager resources;

        public ImageLocator(ResourceManager resources)
        {
            this.resources = resources;
        }

        /// <summary>
        /// Returns the image named by the path in the format of its extension, or null when there
        /// is none.
        /// </summary>
        public byte[] Locate(string path, out string contentType)
        {
            contentType = null;
            ImageFormat format;
            if (!formats.TryGetValue(Path.GetExtension(path), out format))
                return null;

            Image image = resources.GetObject(Path.GetFileNameWithoutExtension(path)) as Image;
            if (image == null)
                return null;

            contentType = format == ImageFormat.Jpeg ? "image/jpeg" : "image/" + format.ToString().ToLower();
            return ToBytes(image, format);
        }

        internal static byte[] ToBytes(Image image, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, format);
                return ms.ToArray();
            }
        }
    }
}
