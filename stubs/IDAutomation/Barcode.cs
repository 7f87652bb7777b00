// Stand-in for the IDAutomation linear barcode Windows Forms control, written from the
// program's one caller (LateReportPrinter.PrintBarcode). It draws Code 39 only; the
// encoding is handed to ZXing.Net, this class adds the check character, sizes and drawing.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZXing.OneD;

namespace IDAutomation.Windows.Forms.LinearBarCode
{
    public class Barcode : Control
    {
        public enum Resolutions { Screen }
        /// <summary>
        /// This stub knows only Code 39, and Picture draws it whatever the Code 128, CODABAR,
        /// Postnet and UPC-E properties hold; the IDAutomation control offers many more
        /// symbologies.
        /// </summary>
        public enum Symbologies { Code39 }
        public enum RotationAngles { Normal }
        public enum Code128CharacterSets { A }
        public enum HRTextPositions { Bottom }

        const string Code39Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        const float ScreenDpi = 96f;

        public Resolutions Resolution { get; set; } = Resolutions.Screen;
        public string ResolutionPrinterToUse { get; set; } = "";
        public string DataToEncode { get; set; } = "";
        public Symbologies SymbologyID { get; set; } = Symbologies.Code39;
        public bool ApplyTilde { get; set; }
        public bool FitControlToBarcode { get; set; }
        public string TopMarginCM { get; set; } = "0.2";
        public string LeftMarginCM { get; set; } = "0.2";
        public string XDimensionCM { get; set; } = "0.03";
        public RotationAngles RotationAngle { get; set; } = RotationAngles.Normal;
        public Color TextFontColor { get; set; } = Color.Black;
        public string BarHeightCM { get; set; } = "1";
        public bool CheckCharacter { get; set; }
        public bool CheckCharacterInText { get; set; }
        public string CODABARStartChar { get; set; } = "A";
        public string CODABARStopChar { get; set; } = "B";
        public Code128CharacterSets Code128Set { get; set; } = Code128CharacterSets.A;
        public string NarrowToWideRatio { get; set; } = "2";
        public string PostnetHeightShort { get; set; } = "1.27";
        public string PostnetHeightTall { get; set; } = "3.226";
        public string PostnetSpacing { get; set; } = "0.66";
        public bool ShowText { get; set; } = true;
        public HRTextPositions ShowTextLocation { get; set; } = HRTextPositions.Bottom;
        public string TextMarginCM { get; set; } = "0.1";
        public string UPCESystem { get; set; } = "";

        // A new 96 dpi bitmap of the symbol on each read; the caller owns it.
        public Bitmap Picture
        {
            get
            {
                string data = DataToEncode ?? "";
                string check = CheckCharacter ? CheckCharacterOf(data).ToString() : "";
                // ZXing adds the '*' start/stop but no check character and no quiet zone.
                bool[] modules = new Code39Writer().encode(data + check);

                int narrow = Math.Max(1, (int)Math.Round(CmToPixels(XDimensionCM)));
                int wide = Math.Max(1, (int)Math.Round(CmToPixels(XDimensionCM) * Parse(NarrowToWideRatio)));
                int barHeight = Math.Max(1, (int)Math.Round(CmToPixels(BarHeightCM)));
                int left = (int)Math.Round(CmToPixels(LeftMarginCM));
                int top = (int)Math.Round(CmToPixels(TopMarginCM));
                int textMargin = (int)Math.Round(CmToPixels(TextMarginCM));

                // Runs of equal modules: 1 module is a narrow element, 2 modules a wide one.
                var runs = new System.Collections.Generic.List<int>();
                for (int i = 0; i < modules.Length; i++)
                {
                    int start = i;
                    while (i + 1 < modules.Length && modules[i + 1] == modules[start])
                        i++;
                    runs.Add(i - start + 1 == 1 ? narrow : wide);
                }
                int barsWidth = 0;
                foreach (int run in runs)
                    barsWidth += run;

                string text = ShowText ? data + (CheckCharacterInText ? check : "") : "";
                Size textSize = Size.Empty;
                if (text.Length > 0)
                {
                    using (var probe = new Bitmap(1, 1))
                    using (Graphics pg = Graphics.FromImage(probe))
                        textSize = Size.Ceiling(pg.MeasureString(text, Font));
                }

                int contentWidth = Math.Max(barsWidth, textSize.Width);
                int height = top + barHeight + (text.Length > 0 ? textMargin + textSize.Height : 0) + top;
                var bitmap = new Bitmap(left + contentWidth + left, height);
                bitmap.SetResolution(ScreenDpi, ScreenDpi);
                using (Graphics g = Graphics.FromImage(bitmap))
                using (var back = new SolidBrush(BackColor))
                using (var fore = new SolidBrush(ForeColor))
                using (var textBrush = new SolidBrush(TextFontColor))
                {
                    g.FillRectangle(back, 0, 0, bitmap.Width, bitmap.Height);
                    int x = left + (contentWidth - barsWidth) / 2;
                    for (int r = 0; r < runs.Count; r++)
                    {
                        if (r % 2 == 0) // the pattern starts with a bar and alternates
                            g.FillRectangle(fore, x, top, runs[r], barHeight);
                        x += runs[r];
                    }
                    if (text.Length > 0)
                    {
                        var format = new StringFormat { Alignment = StringAlignment.Center };
                        var area = new RectangleF(left, top + barHeight + textMargin, contentWidth, textSize.Height);
                        g.DrawString(text, Font, textBrush, area, format);
                    }
                }
                return bitmap;
            }
        }

        static char CheckCharacterOf(string data)
        {
            // A character outside the alphabet (a mask such as '*'), which ZXing writes in its
            // full-ASCII form, adds nothing to the sum.
            int sum = 0;
            foreach (char c in data)
                sum += Math.Max(0, Code39Alphabet.IndexOf(c));
            return Code39Alphabet[sum % 43];
        }

        static float CmToPixels(string cm) => Parse(cm) / 2.54f * ScreenDpi;

        static float Parse(string value) => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
