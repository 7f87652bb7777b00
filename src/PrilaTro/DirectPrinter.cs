/*
 * Writes bytes straight to a named Windows printer through the spooler, using the RAW data type so
 * the printer gets them unchanged. Both public methods only build the byte array, one from a
 * string through a code page and one from a file. They share one routine that opens the printer,
 * starts a document and a page, writes, and then ends and closes them in reverse order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PrilaTro
{
    /// <summary>
    /// Sends raw printer codes through the Windows spooler, one document per call.
    /// </summary>
    internal static class DirectPrinter
    {
        /// <summary>
        /// These are the level 1 document fields that StartDocPrinterA expects, in this order. A
        /// null pOutputFile sends the job to the printer's port rather than to a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        /// <summary>
        /// Sends the text, encoded with the code page, as one RAW document; false when a step fails.
        /// </summary>
        public static bool SendStringToPrinter(string docName, string printerName, string text, int codePage)
        {
            // Encoding.GetEncoding throws for a code page it does not know, so the caller gets an
            // exception rather than false.
            return SendBytesToPrinter(docName, printerName, Encoding.GetEncoding(codePage).GetBytes(text));
        }

        /// <summary>
        /// Sends the file's bytes as one RAW document; false when a step fails.
        /// </summary>
        public static bool SendFileToPrinter(string docName, string printerName, string fileName)
        {
            // The whole file is read into memory, and a missing file throws instead of returning
            // false.
            return SendBytesToPrinter(docName, printerName, File.ReadAllBytes(fileName));
        }

        private static bool SendBytesToPrinter(string docName, string printerName, byte[] bytes)
        {
            IntPtr hPrinter;
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                return false;

            bool success = false;
            DOCINFOA di = new DOCINFOA();
            di.pDocName = docName;
            di.pDataType = "RAW";
            // StartDocPrinter returns the job id, or zero when it fails.
            if (StartDocPrinter(hPrinter, 1, di) != 0)
            {
                if (StartPagePrinter(hPrinter))
                {
                    int written;
                    // Success needs both the call and a complete write; a short write still ends
                    // the page and the document.
                    success = WritePrinter(hPrinter, bytes, bytes.Length, out written) && written == bytes.Length;
                    EndPagePrinter(hPrinter);
                }
                EndDocPrinter(hPrinter);
            }
            // The handle is closed on every path once OpenPrinter has succeeded.
            ClosePrinter(hPrinter);
            return success;
        }
    }
}
