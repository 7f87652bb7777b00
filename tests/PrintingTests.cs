/*
 * Checks printing both directly and over HTTP: temporary badges and passes in both printer code
 * sets, error lines for an unknown printer, and the fallback to the Windows spooler. It also
 * covers the barcode, dithering and picture helpers. Results come from the spool files and status
 * list that ProgramFixture reads. Private members are reached by reflection. Reset_LP2844 is
 * called wherever a test expects font downloads, because fonts go to a badge printer only once
 * until reset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using Xunit;

namespace PrilaTro.Tests
{
    [Collection("Program")]
    public class PrintingTests
    {
        /// <summary>
        /// A fixed UTC instant makes the badge text repeatable. The badge shows it in local time,
        /// so the assertions convert it with ToLocalTime.
        /// </summary>
        static readonly DateTime PrintDate = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A badge as a page sends it, escaped once, with its dates in the serializer's form.
        /// </summary>
        public static string BadgeText(string studentID)
        {
            // JavaScriptSerializer writes both DateTime values, and the photo travels inside the
            // JSON as base64 PNG text.
            return Uri.EscapeDataString(new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "school", "Northwind High" }, { "StudentExtID", studentID }, { "LastName", "Doe" }, { "FirstName", "Jane" },
                { "PrintDate", PrintDate }, { "expiryDate", PrintDate.AddDays(1) },
                { "picture", Utils.ImageToBase64(ProgramFixture.Photo(), ImageFormat.Png) }
            }));
        }

        /// <summary>
        /// Lets each test vary only the printer and the last argument. That argument picks the code
        /// set: "Y" gives the badge printer's codes and "N" the pass printer's, whichever printer
        /// receives them. The integers pass one copy and 3 total entries, which is the 3 seen in
        /// the output.
        /// </summary>
        static bool PrintPass(string printer, string code)
        {
            return LateReportPrinter.PrintPass("Northwind High", "Late to class", "12345678", "Doe", "Jane", "08:15 AM", "12/13/2026",
                "Period 1", "Warning", "12/14/2026", "Lunch detention", "See the office", 1, 3, 0, 0, printer, code);
        }

        [Fact]
        public void TempBadge_PrintsOnLP2844CodesWithFontsFormAndDitheredPhoto()
        {
            ProgramFixture.ClearSpool();
            // The reset makes the six font downloads land in this test's spool, whatever earlier
            // tests already sent.
            LateReportPrinter.Reset_LP2844();
            var response = ProgramFixture.Post("printtempbadge", new Dictionary<string, string> { { "text", BadgeText("12345678") } });

            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal(new[] { "<< Font Init - Arial14Bold >>", "<< Font Init - Arial12Bold >>", "<< Font Init - Arial10Reg >>",
                "<< Font Init - Arial10Bold >>", "<< Font Init - ArialBlack11Bold >>", "<< Font Init - Arial8Reg >>",
                "<< PT TempBadge Form Init >>", "Temp Badge - Student ID 12345678" }, ProgramFixture.Documents(ProgramFixture.BadgePrinter));
            Assert.Contains("V05,40,N,\"-Exp. Date\"", ProgramFixture.Document(ProgramFixture.BadgePrinter, "<< PT TempBadge Form Init >>"));
            string badge = ProgramFixture.Document(ProgramFixture.BadgePrinter, "Temp Badge - Student ID 12345678");
            Assert.StartsWith("FR\"TempBdg\"\n", badge);
            // Only the printed text is masked; the barcode line carries the ID unchanged.
            Assert.Contains(",N,\"12345678\"\n", badge);   // the barcode keeps the whole ID
            // Fitting 40x60 into 200x300 scales by 5 to exactly 200x300. 25 is that width in bytes
            // (200 / 8), and 300 is the row count.
            Assert.Contains("GW550,90,25,300,", badge);    // 40x60 photo fitted into 200x300
            DateTime local = PrintDate.ToLocalTime();
            // The badge ends with the masked ID, the names, the print time and date, and an expiry
            // date one day later, all in local time.
            Assert.EndsWith("?\n123456**\nDoe\nJane\n" + local.ToString("hh:mm:ss tt") + "\n" + local.ToString("ddd, MMM d, yyyy") + "\n"
                + local.AddDays(1).ToString("ddd, MMM d, yyyy") + "\nP1\n", badge);
            Assert.EndsWith("Printing Temporary ID Badge for Student 12345678 on printer: BadgePrinter", ProgramFixture.StatusLines().Last());
        }

        [Fact]
        public void Pass_PrintsOnLP2844Codes()
        {
            ProgramFixture.ClearSpool();
            Assert.True(PrintPass(ProgramFixture.BadgePrinter, "Y"));

            string[] documents = ProgramFixture.Documents(ProgramFixture.BadgePrinter);
            // Font documents are filtered out because whether they appear depends on whether an
            // earlier test already loaded the fonts.
            Assert.Equal(new[] { "<< PT Pass Form Init >>", "Late Report - Student ID 12345678" }, documents.Where(d => !d.StartsWith("<< Font")).ToArray());
            Assert.Contains("FS\"LReport\"\n", ProgramFixture.Document(ProgramFixture.BadgePrinter, "<< PT Pass Form Init >>"));
            Assert.EndsWith("?\n123456**\n3\nDoe\nJane\n08:15 AM\n12/13/2026\nPeriod 1\nWarning\n12/14/2026\nP1\n",
                ProgramFixture.Document(ProgramFixture.BadgePrinter, "Late Report - Student ID 12345678"));
        }

        [Fact]
        public void TempBadge_PrintsOnPT1000Codes()
        {
            ProgramFixture.ClearSpool();
            Assert.True(LateReportPrinter.PrintTempBadge("Northwind High", "Temporary ID Badge", "987", "Doe", "Jane", PrintDate, PrintDate.AddDays(1),
                ProgramFixture.Photo(), ProgramFixture.PassPrinter, "N"));

            Assert.Equal(new[] { "<< PT1000 Buzzer Init >>", "<< PT1000 TempBadge Form Init >>", "<< PT1000 Buzzer Init >>", "TempBadge - Student ID 987" },
                ProgramFixture.Documents(ProgramFixture.PassPrinter));
            string badge = ProgramFixture.Document(ProgramFixture.PassPrinter, "TempBadge - Student ID 987");
            // 987 prints as 9** because the two-character mask replaces its last two digits. The
            // photo line again packs 200 pixels into 25 bytes across 300 rows.
            Assert.StartsWith("~S,DUMP\r\n^KTempBadge\r\n9**\r\nDoe\r\nJane\r\n", badge);
            Assert.Contains("Q450,300,25,300\r", badge);
        }

        [Fact]
        public void UnknownPrinter_FailsWithAnErrorStatusLine()
        {
            // Without a reset the fonts count as loaded, so the failure shows up when the form
            // template is sent.
            Assert.False(PrintPass("NoSuchPrinter", "N"));
            Assert.EndsWith("Printing " + Properties.Resources.strErrorLateReportTemplate, ProgramFixture.StatusLines().Last());

            LateReportPrinter.Reset_LP2844();
            // After a reset the fonts must go first, so the failure shows up at font loading and
            // the message names the printer.
            Assert.False(PrintPass("NoSuchPrinter", "Y"));
            // no form and no print once the fonts could not be sent
            Assert.EndsWith(Properties.Resources.strErrorInitializingPrinter + "- Message: Error loading Fonts in printer NoSuchPrinter", ProgramFixture.StatusLines().Last());
        }

        [Fact]
        public void WindowsSpooler_PrintsPassAndBadgeWhenPT1000CodesAreOff()
        {
            // a CUPS queue named WinPrinter (see README); the page lands as a PDF
            ProgramFixture.SetUsePT1000Code(false);
            // The finally restores the flag so the later tests in the shared collection still use
            // printer codes.
            try
            {
                // With codes off, both jobs go through the spooler, and only their success is
                // checked.
                Assert.True(PrintPass("WinPrinter", "N"));
                Assert.True(LateReportPrinter.PrintTempBadge("Northwind High", "Temporary ID Badge", "987", "Doe", "Jane", PrintDate, PrintDate.AddDays(1),
                    ProgramFixture.Photo(), "WinPrinter", "N"));
            }
            finally
            {
                ProgramFixture.SetUsePT1000Code(true);
            }
        }

        [Fact]
        public void Barcode_DrawsCode39OfTheDataWithItsCheckCharacter()
        {
            // A wide white page and a 12x scale give each narrow bar several pixels, so a single
            // scanned row can decode.
            Bitmap page = new Bitmap(1400, 200);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.ScaleTransform(12, 12);
                // PrintBarcode is private, so it is invoked by reflection with A1234 as the data
                // to encode.
                typeof(LateReportPrinter).GetMethod("PrintBarcode", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { "WinPrinter", g, 1f, 1f, 10, "A1234", false, false });
            }
            // Pixel row 60 is read as one scan line across the drawn bars, and each dark pixel
            // becomes a set bit.
            var row = new ZXing.Common.BitArray(page.Width);
            for (int x = 0; x < page.Width; x++)
                if (page.GetPixel(x, 60).GetBrightness() < 0.5f)
                    row[x] = true;

            // the reader checks the mod-43 check character and strips it
            Assert.Equal("A1234", new ZXing.OneD.Code39Reader(true).decodeRow(60, row, null).Text);
        }

        [Fact]
        public void Dither_LeavesTwoColoursAndFollowsTheThreshold()
        {
            Bitmap grey = new Bitmap(20, 20);
            using (Graphics g = Graphics.FromImage(grey))
                g.Clear(Color.FromArgb(100, 100, 100));

            Bitmap dithered = BitmapFilters.Dither(grey, 128, Color.Black, Color.White, BitmapFilters.enumDitheringAlgorithm.JarvisJudiceNinke);
            var colours = Enumerable.Range(0, 400).Select(i => dithered.GetPixel(i % 20, i / 20).ToArgb()).ToList();
            Assert.Equal(new[] { Color.Black.ToArgb(), Color.White.ToArgb() }, colours.Distinct().OrderBy(c => c).ToArray());
            // Grey 100 against threshold 128 should leave about 100/255 of the 400 pixels white:
            // 400 * 100 / 255 = 156. The allowed range is 136 to 176.
            Assert.InRange(colours.Count(c => c == Color.White.ToArgb()), 400 * 100 / 255 - 20, 400 * 100 / 255 + 20);
            // The first pixel gets no diffused error, so 100 below 128 makes it black.
            Assert.Equal(Color.Black.ToArgb(), colours[0]);
            // With threshold 90, grey 100 is above it, so the same first pixel turns white.
            Assert.Equal(Color.White.ToArgb(), BitmapFilters.Dither(grey, 90, Color.Black, Color.White, BitmapFilters.enumDitheringAlgorithm.JarvisJudiceNinke).GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void PictureHelpers_ResizeAndShrinkUnderTheLimit()
        {
            // Seeded random noise compresses poorly as JPEG, so the base64 image starts well above
            // the limit and the shrinking is actually exercised.
            Bitmap noise = new Bitmap(800, 600);
            Random random = new Random(1);
            for (int y = 0; y < 600; y++)
                for (int x = 0; x < 800; x++)
                    noise.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            string base64 = Utils.ImageToBase64(noise, ImageFormat.Jpeg);

            // A limit of 20 must bring the decoded bytes to 20000 or fewer while keeping the JPEG
            // format.
            string small = Utils.resizePictureResolution(base64, 20);
            Assert.True(Convert.FromBase64String(small).Length <= 20000);
            Assert.Equal(ImageFormat.Jpeg.Guid, Utils.Base64ToImage(small).RawFormat.Guid);

            Image resized = Utils.Base64ToImage(Utils.resizePicturePixels(Convert.FromBase64String(base64), 400, 200, true));
            // Keeping the ratio, 800x600 fits 400x200 at scale 200/600, and 800 / 3 truncates to a
            // width of 266.
            Assert.Equal(new Size(266, 200), resized.Size);
        }
    }
}
