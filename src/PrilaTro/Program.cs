/*
 * Main either ends other running copies of this executable, found by process name, when the first
 * argument is -exit, or shows a ProcessIcon and runs a Windows Forms message loop with no main
 * form. The Utils helpers move pictures between Base64 text and GDI+ images, re-encoding them as
 * JPEG either shrunk toward a byte budget or scaled to fit a width and height box. StatusDataInfo
 * and ReprintDataInfo only carry values: a status pairs a message with an optional reprint
 * request.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Printing;
using System.Web;
using System.Drawing.Imaging;
using System.Linq;
using System.Diagnostics;



namespace PrilaTro
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            //the -exit argument closes the other running instances of the application and exits.
            if (args.Length > 0)
            {
                // Only the first argument is checked; any further arguments are ignored, and
                // without -exit the arguments play no part at all.
                if (args[0] == "-exit")
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    // Matching is by process name alone, so any process sharing this executable's
                    // name is included, whatever its path; the current process is left out by id
                    // so it does not kill itself before returning.
                    var processList = Process.GetProcesses().Where(x => x.Id != currentProcess.Id && x.ProcessName == currentProcess.ProcessName);
                    foreach (Process thisProcess in processList)
                    {
                        thisProcess.Kill();
                    }
                    // Returns before visual styles or the icon are set up, so an -exit run shows
                    // nothing.
                    return;
                }
            }
            // Both calls must come before any window is created, which is why they precede
            // constructing the ProcessIcon.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run() without a form blocks until the message loop is ended; only then
            // does the using block dispose the icon object.
            using (ProcessIcon pi = new ProcessIcon())
            {
                pi.Display();
                Application.Run();
            }
        }


    }
    /// <summary>
    ///  During reprint, these paramters are used to communicate the message between the main thread and background thread
    /// </summary>
    internal class StatusDataInfo
    {
        public ReprintDataInfo reprintData = null;
        public string message = string.Empty;

        public StatusDataInfo(string message, ReprintDataInfo reprintData)
        {
            this.message = message;
            this.reprintData = reprintData;
        }

        /// <summary>
        /// For messages with no reprint request attached; reprintData stays null, which readers of
        /// a status must allow for.
        /// </summary>
        public StatusDataInfo(string message)
        {
            this.message = message;
            this.reprintData = null;
        }
    }
    internal static class Utils
    {
        /// <summary>
        /// Re-encodes the picture as JPEG once just to measure it; sizeInKs counts thousands of
        /// bytes, so 50 means 50000. A picture already within budget is still returned re-encoded
        /// as JPEG, not as its original bytes.
        /// </summary>
        public static string resizePictureResolution(string base64Picture, int sizeInKs)
        {
            Image decodedPicture = Base64ToImage(base64Picture);
            Image resizedPicture = decodedPicture;

            long sizeInBytes = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                resizedPicture.Save(ms, ImageFormat.Jpeg);

                sizeInBytes = ms.Length;
            }

            if (sizeInBytes > (sizeInKs * 1000))
            {
                // Only pictures over the budget go through ReduceJpegSize; with sizeInKs 50, a
                // 72000-byte encoding is passed on and a 48000-byte one is not.
                resizedPicture = BitmapFilters.ReduceJpegSize(resizedPicture, sizeInKs);
            }

            string base64Result = ImageToBase64(resizedPicture, ImageFormat.Jpeg);
            // The reduced picture, when there is one, and the decoded one are both released.
            resizedPicture.Dispose();
            decodedPicture.Dispose();
            return base64Result;
        }

        /// <summary>
        /// Scales to newWidth keeping the aspect ratio, then caps the height. E.g. 1600x1200 with
        /// newWidth 800 and maxHeight 500: height 1200*800/1600 = 600 exceeds 500, so width becomes
        /// 1600*500/1200 = 666 by integer division, and height 500.
        /// </summary>
        public static string resizePicturePixels(Byte[] byteArrayPicture, int newWidth, int maxHeight, bool onlyResizeIfWider)
        {

            MemoryStream ms = new MemoryStream(byteArrayPicture);
            System.Drawing.Image FullsizeImage = System.Drawing.Image.FromStream(ms);
            // Two half turns leave the pixels as they were; the rotation makes GDI+ drop any
            // thumbnail embedded in the file, so GetThumbnailImage scales the full picture instead
            // of enlarging that small embedded one.
            FullsizeImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
            FullsizeImage.RotateFlip(RotateFlipType.Rotate180FlipNone);

            // With onlyResizeIfWider, a picture narrower than newWidth keeps its own width, so it
            // is never enlarged; the height cap below can still shrink it.
            if (onlyResizeIfWider)
            {
                if (FullsizeImage.Width <= newWidth)
                {
                    newWidth = FullsizeImage.Width;
                }
            }

            int newHeight = FullsizeImage.Height * newWidth / FullsizeImage.Width;
            if (newHeight > maxHeight)
            {
                // Resize with height instead
                newWidth = FullsizeImage.Width * maxHeight / FullsizeImage.Height;
                newHeight = maxHeight;
            }

            System.Drawing.Image resizedImage = FullsizeImage.GetThumbnailImage(newWidth, newHeight,
                null, IntPtr.Zero);

            // Clear handle to original file so that we can overwrite it if necessary
            FullsizeImage.Dispose();

            string base64Result = ImageToBase64(resizedImage, ImageFormat.Jpeg);
            resizedImage.Dispose();
            return base64Result;
        }

        /// <summary>
        /// The stream is not disposed because GDI+ reads from it for the life of the returned
        /// image; the caller owns that image and must dispose it.
        /// </summary>
        public static Image Base64ToImage(string base64String)
        {
            // Convert Base64 String to byte[]
            byte[] imageBytes = Convert.FromBase64String(base64String);
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

            // Convert byte[] to Image
            ms.Write(imageBytes, 0, imageBytes.Length);
            Image image = Image.FromStream(ms, true);
            return image;
        }

        /// <summary>
        /// Saves in the given format, whatever the image's own format was, and returns the encoded
        /// bytes as Base64.
        /// </summary>
        public static string ImageToBase64(Image image, System.Drawing.Imaging.ImageFormat format)
        {

            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                string base64String = Convert.ToBase64String(imageBytes);
                return base64String;
            }
        }

    }


    /// <summary>
    /// Holds one reprint request exactly as given: the command, an external student id and a
    /// parameter, with no checks on any of them.
    /// </summary>
    public class ReprintDataInfo
    {
        public ReprintDataInfo(HttpServer.HttpCommand command, string studentExtID, string parameter)
        {
            this.command = command;
            this.studentExtID = studentExtID;
            this.parameter = parameter;
        }

        public HttpServer.HttpCommand command = null;
        public string studentExtID = string.Empty;
        public string parameter = string.Empty;
    }
}
