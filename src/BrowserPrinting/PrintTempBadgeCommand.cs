/*
 * Prints a temporary ID badge from a URL-escaped JSON request. Print unescapes and deserializes
 * the parameter, reads the student fields, dates and base64 picture, and passes them to
 * PrilaTro.LateReportPrinter.PrintTempBadge along with the temp-badge printer settings held in
 * ProcessIcon. A successful print adds a status line through ProcessIcon.AddPrintStatus that keeps
 * this command and the original parameter, so a later reprint calls Print again with the same
 * text.
 */
using System;
using System.Web.Script.Serialization;
using System.Drawing;

using HttpServer;

namespace BrowserPrinting
{
    class PrintTempBadgeCommand : TextCommand
    {
        public PrintTempBadgeCommand() : base("printtempbadge") { }


        public override void Execute(System.Collections.Specialized.NameValueCollection parameters, System.Net.HttpListenerContext context)
        {
        }


        /// <summary>
        /// isPrinting is true for a first print and false when ProcessIcon.ReprintFromCommand
        /// replays a stored parameter; it only changes the status wording and whether the print
        /// event is raised.
        /// </summary>
        public override void Print(string parameter, bool isPrinting) 
        {
            Image image = null;
            try
            {
                string decoded_data = Uri.UnescapeDataString(parameter);
                var serializer = new JavaScriptSerializer();
                // Deserialize<dynamic> yields a string-keyed dictionary, so a missing key throws
                // here and the exception leaves through the catch below.
                dynamic json_post_data = serializer.Deserialize<dynamic>(decoded_data);

                string school = json_post_data["school"];
                string badgeTitle = "Temporary ID Badge";
                string studentID = json_post_data["StudentExtID"];
                string lastName = json_post_data["LastName"];
                string firstName = json_post_data["FirstName"];
                // The dynamic conversion works only if the deserialized value is already a
                // DateTime; otherwise a runtime binder exception is thrown.
                DateTime printDate = json_post_data["PrintDate"];
                DateTime expiryDate = json_post_data["expiryDate"];
                string picture = Convert.ToString(json_post_data["picture"]);
                // image is declared outside the try so the finally block can dispose it whatever
                // happens.
                image = PrilaTro.Utils.Base64ToImage(picture);

                bool isSuccess = false;

                // Both settings are filled from the registry at startup; if either is empty,
                // nothing is printed, no status is recorded and no error is raised.
                if (PrilaTro.ProcessIcon.TempBadgePrinterName.Length > 0 && 
                    PrilaTro.ProcessIcon.TempBadgeUseLP2844Code.Length > 0)
                {
                    isSuccess = PrilaTro.LateReportPrinter.
                        PrintTempBadge(school, badgeTitle, studentID, lastName, firstName, printDate, expiryDate,image, 
                            PrilaTro.ProcessIcon.TempBadgePrinterName, 
                            PrilaTro.ProcessIcon.TempBadgeUseLP2844Code);

                    if (isSuccess)
                    {
                        string recText = "Temporary ID Badge for Student " + studentID + " on printer: " + PrilaTro.ProcessIcon.TempBadgePrinterName;
                        // Storing the raw escaped parameter rather than the parsed fields lets a
                        // reprint repeat the whole decode and print path.
                        PrilaTro.ProcessIcon.AddPrintStatus(recText, isPrinting,
                            new PrilaTro.ReprintDataInfo(this, studentID, parameter));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The picture is released after the print, and after a failure too.
                if (image != null)
                    image.Dispose();
            }

        }

        protected override void TextAvailable() 
        {
        }
    }
}
