/*
 * Turns a URL-escaped JSON pass description into a printed pass. Print unescapes and parses the
 * text, reads the named fields, and hands them to LateReportPrinter.PrintPass only when both a
 * pass printer name and an LP2844 code are configured in ProcessIcon. A successful print is logged
 * through ProcessIcon.AddPrintStatus together with reprint data. Execute and TextAvailable do
 * nothing here.
 */
using System;
using HttpServer;

using System.Web;
using System.Web.Script;
using System.Collections.Specialized;
using System.Net;
using PrilaTro;
using System.Web.Script.Serialization;

namespace BrowserPrinting
{
    class PrintPassCommand : TextCommand
    {
        /// <summary>
        /// Registers the command under the key "printpass" through the TextCommand base
        /// constructor.
        /// </summary>
        public PrintPassCommand()
            : base("printpass")
        {
        }
        public override void Execute(NameValueCollection parameters, HttpListenerContext context)
        {
        }
        public override void Print(string parameter, bool isPrinting)
        {
            //  print type, if it has an error, it won't print
            if (!string.IsNullOrEmpty(parameter))
            {
                try
                {
                    // The parameter arrives percent-encoded, so "%7B" must become "{" before JSON
                    // parsing can succeed.
                    string passData = Uri.UnescapeDataString(parameter);
                    JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                    // Indexing a missing key or assigning a value of the wrong type throws, and
                    // the catch rethrows it, so no pass prints.
                    dynamic dyn = json_serializer.Deserialize<dynamic>(passData);
                    string passSchoolName = dyn["school"];
                    string passReason = dyn["reason"];
                    string passStudentExtID = dyn["StudentExtID"];
                    string passStudentLastName = dyn["LastName"];
                    string passStudentFirstName = dyn["FirstName"];
                    string passEntryTime = dyn["EntryTime"];
                    string passEntryDate = dyn["EntryDate"];
                    string passDuring = dyn["During"];
                    string passActionType = dyn["ActionType"];
                    string passActionDate = dyn["ActionDate"];
                    string passDetention = dyn["Detention"];
                    string passNote = dyn["Note"];
                    // These four values must be JSON whole numbers to convert to int.
                    int nCopies = dyn["nCopies"];
                    int totEntries = dyn["totEntries"];
                    int curMerit = dyn["curMerit"];
                    int totMerit = dyn["totMerit"];
                    bool printed = false;
                    // If either setting is empty, the method returns without printing or recording
                    // status.
                    if (ProcessIcon.PassPrinterName.Length > 0)
                    {
                        if (ProcessIcon.PassUseLP2844Code.Length > 0)
                        {
                            printed = LateReportPrinter.PrintPass(
                                passSchoolName, passReason, passStudentExtID, passStudentLastName, passStudentFirstName, passEntryTime, passEntryDate, passDuring, passActionType, passActionDate, 
                                passDetention, passNote, nCopies, totEntries, curMerit, totMerit,ProcessIcon.PassPrinterName, ProcessIcon.PassUseLP2844Code
                            );
                            if (printed)
                            {
                                // The reprint data keeps the original escaped parameter, so a
                                // reprint can pass it straight back into Print.
                                string recText = "Pass for Student " + passStudentExtID + " on printer: " + ProcessIcon.PassPrinterName;
                                ProcessIcon.AddPrintStatus(recText, isPrinting, new ReprintDataInfo(this, passStudentExtID, parameter));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                // An empty or null parameter prints nothing and only sets WaitingForText.
                WaitingForText = true;
            }
        }
        protected override void TextAvailable()
        {
        }

    }
    }
