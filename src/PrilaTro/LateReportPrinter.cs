/***************************************************************************
/* This file contains the code to format and print documents for 
/* the following report templates:
/*		- PassReport
/*		- TempBadgeReport
/***************************************************************************/

using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;
using System.Collections;

namespace PrilaTro
{
    /// <summary>
    /// Builds late passes and temporary badges and prints them in one of three ways: as raw command
    /// text for an LP2844 model, as raw command text for a PT1000 model, or as a Windows print job
    /// drawn through PrintDocument. PrintPass and PrintTempBadge each create a fresh instance and
    /// choose the path from their "Y" flag argument and the static usePT1000Code setting. For the
    /// raw paths they upload a stored form first and then send only the per-student values that
    /// fill its variables. The Define_* methods store Y positions in instance fields that the
    /// matching Print_* methods read later, so preparing must come before printing on the same
    /// instance.
    /// </summary>
    public class LateReportPrinter
    {
        // PT1000 printing codes
        // Set to TRUE to USE the direct printing of serial code 
        // for the PT1000 printer model
        private static bool usePT1000Code = true;

        // PT1000 Barcode Position
        private static int PT1000BarcodePosition = 280;

        // printer name to be used
        private string PrinterName = string.Empty;

        // Y positions of the report sections
        private int YPosSchool = 5;
        /// <summary>
        /// Y of the reason line on the LP2844 pass. It is set only by Define_LP2844_LateReportForm
        /// (to 45 when YPosSchool is 5) and is read by Print_LP2844_Pass, so it stays 0 unless the
        /// form was defined on this instance first.
        /// </summary>
        private int YPosReason;
        /// <summary>
        /// Y of the title line on the LP2844 and PT1000 badge forms. It is set while the form is
        /// defined: 45 on the LP2844 path and 50 on the PT1000 path when YPosSchool is 5.
        /// </summary>
        private int YPosTempBadgeHeader;
        /// <summary>
        /// Y where the detention and note lines start on a pass. Define_LP2844_LateReportForm sets
        /// it to 280 and Define_PT1000_PassReportFormat sets it to 310. The badge format sets it as
        /// well, but no badge printer reads it.
        /// </summary>
        private int YPosMessages;

        // masking character for the last N digit of the student ID
        private string MaskStudentID = string.Empty;       
        
        /// <summary>
        /// The pd_ fields carry one pass from Print_Windows_Pass to the pd_PrintPage handler, which
        /// is called back during pd.Print() and gets no arguments of its own. The student ID stored
        /// here is already masked.
        /// </summary>
        private string pd_school;
        private string pd_reason;
        private string pd_StudentID;
        private string pd_Entries;
        private string pd_LastName;
        private string pd_FirstName;
        private string pd_EntryTime;
        private string pd_EntryDate;
        private string pd_During;
        private string pd_ActionType;
        private string pd_ActionDate;
        private string pd_Detention;
        private string pd_Note;
        /// <summary>
        /// The merit pair decides whether pd_PrintPage draws the merit line. It is drawn only when
        /// at least one of the two is nonzero.
        /// </summary>
        private int pd_CurrentMerit;
        private int pd_TotalMerit;

        /// <summary>
        /// The temp fields carry one badge from PrintWindowsTempBadge to the static
        /// pd_TempPrintPage. Because they are static, they are shared by every instance, and each
        /// Windows badge print overwrites the values of the one before.
        /// </summary>
        private static string tempSchool;
        private static string tempTitle;
        private static string tempStudentID;
        private static string tempLastName;
        private static string tempFirstName;
        private static string tempPrintTime;
        private static string tempPrintDate;
        private static string tempExpiryDate;
        /// <summary>
        /// The photo is kept by reference and drawn as it is. A null photo makes the badge page
        /// skip the picture and use a fixed gap instead.
        /// </summary>
        private static Image tempPhoto;
        
        /// <summary>
        /// Besides storing the printer name, the constructor overwrites two static settings from
        /// the application configuration: usePT1000Code and PT1000BarcodePosition. Every new
        /// instance therefore refreshes the values that all instances and the static entry points
        /// read.
        /// </summary>
        public LateReportPrinter( string printerName )
        {
            //
            // Save the printer name to be used
            //
            PrinterName = printerName;

            // Reads the appSettings section of the application configuration file. The keys are
            // checked below.
            System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
            string strSetting;

            // use the direct PT1000 printing codes
            strSetting = appSettings["UsePT1000Code"];
            // A missing or empty UsePT1000Code key leaves usePT1000Code at its current value. That
            // is true the first time, or whatever an earlier instance set.
            if ( ( strSetting != null ) && ( strSetting.Length > 0 ) )
            {
                // The check ignores case. "yes", "TRUE" and "True" enable the PT1000 codes, and
                // any other non-empty value such as "no" or "1" disables them.
                usePT1000Code = ( string.Compare( strSetting, "YES", true ) == 0 ) || ( string.Compare( strSetting, "TRUE", true ) == 0 );
            }

            // pt1000 barcode position settings
            PT1000BarcodePosition = 280;
            // The barcode position has just been reset to 280, so a missing, empty or non-numeric
            // setting always gives 280. It never keeps an older configured value.
            strSetting = appSettings["PT1000BarcodePosition"];
            if ( ( strSetting != null ) && ( strSetting.Length > 0 ) )
            {
                try
                {
                    int value;
                    // TryParse accepts any integer, including a negative number or zero. The value
                    // is used without a range check as the X of the PT1000 barcode in
                    // Define_PT1000_PassReportFormat.
                    if ( int.TryParse( strSetting, out value ) )
                    {
                        PT1000BarcodePosition = value;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Prints a late pass; passUseLP2844Code = "Y" selects the LP2844 printer codes.
        /// </summary>
        public static bool PrintPass( string school, string reason, string StudentExtID, string LastName, string FirstName, string EntryTime, string EntryDate, string During, string ActionType, string ActionDate, string Detention, string Note, int nCopies, int totEntries, int curMerit, int totMerit, string printerName, string passUseLP2844Code )
        {            
            // Each call makes its own instance, so the Y positions and the mask read from the
            // registry start fresh, while the static settings are reloaded by the constructor.
            LateReportPrinter printer = new LateReportPrinter( printerName );

            //
            // validate the printer 
            if ( ( printer == null ) || string.IsNullOrEmpty( printer.PrinterName ) )
            {
                // A null or empty printerName ends the call here with false before anything is
                // sent to a device, and no status is reported.
                return false;
            }

            // Check if is using LP2844 printer port; otherwise, PT1000 port is used. 
            if ( passUseLP2844Code == "Y" )
            {
                //
                // load the device's fonts
                if ( printer.LoadFonts_LP2844_Printer() )
                {
                    // Prepare only runs when the font load succeeds. If the load fails, the status
                    // is reported there and nothing is printed.
                    if ( !printer.Prepare_LP2844_PassReport() )
                    {
                        // Only a failed form upload reports the template error text. A failed font
                        // load has already reported its own status inside LoadFonts_LP2844_Printer
                        // and returns false at the else branch below.
                        ProcessIcon.AddPrintStatus( Properties.Resources.strErrorLateReportTemplate );
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // When the flag is not "Y" and usePT1000Code is false, nothing is prepared. The
                // loop below then prints through Print_Windows_Pass, which needs no form upload.
                if ( usePT1000Code )
                {
                    // turn off the buzzer just in case it is active
                    BuzzerControl_PT1000( printer.PrinterName, false );

                    // Direct serial printer port
                    if ( printer.Prepare_PT1000_PassReport() )
                    {
                        // turn on the buzzer
                        BuzzerControl_PT1000( printer.PrinterName, true );
                    }
                    else
                    {
                        // On a failed form upload the buzzer is left in the off state sent just
                        // before. It is switched back on only after the form is sent successfully.
                        ProcessIcon.AddPrintStatus( Properties.Resources.strErrorLateReportTemplate );
                        // Returning here means no copy is printed. The caller only sees false, and
                        // the status text says which template failed.
                        return false;
                    }
                }
            }

            //
            // actually print the pass
            for ( int i = 0; i < nCopies; i++ )
            {
                // is using LP2844 printer codes
                if ( passUseLP2844Code == "Y" )
                {
                    //
                    // print
                    if ( !printer.Print_LP2844_Pass( school, reason, StudentExtID, LastName, FirstName, EntryTime, EntryDate, During, ActionType, ActionDate, Detention, Note, totEntries, curMerit, totMerit ) )
                    {
                        // Each copy is its own print job. The first copy that fails stops the
                        // loop, so with nCopies 3 a failure on the second copy leaves one printed
                        // copy and returns false. An nCopies of 0 or less skips the loop and
                        // returns true, even though the form may already have been sent.
                        ProcessIcon.AddPrintStatus( "Error printing pass for student " + StudentExtID );
                        return false;
                    }
                }
                else if ( usePT1000Code )
                {
                    //
                    // print pass
                    if ( !printer.Print_PT1000_Pass( school, reason, StudentExtID, LastName, FirstName, EntryTime, EntryDate, During, ActionType, ActionDate, Detention, Note, totEntries, curMerit, totMerit ) )
                    {
                        // The PT1000 branch sends the values and static text each time. The form
                        // uploaded by Prepare_PT1000_PassReport stays on the device and is
                        // recalled by name.
                        ProcessIcon.AddPrintStatus( "Error printing pass for student " + StudentExtID );
                        return false;
                    }                    
                }
                else
                {
                    //
                    // print

                    if ( !printer.Print_Windows_Pass( school, reason, StudentExtID, LastName, FirstName, EntryTime, EntryDate, During, ActionType, ActionDate, Detention, Note, totEntries, curMerit, totMerit ) )
                    {
                        // The Windows branch builds a new PrintDocument for every copy. It reads
                        // no form and no Y position fields.
                        ProcessIcon.AddPrintStatus( "Error printing pass for student " + StudentExtID );
                        return false;
                    }
                }
            }

            //
            // No errors
            return true;        
        }

        /// <summary>
        /// Prints a temporary badge; tempBadgeUseLP2844Code = "Y" selects the LP2844 printer codes.
        /// </summary>
        public static bool PrintTempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, DateTime PrintDate, DateTime ExpiryDate, Image photo, string printerName, string tempBadgeUseLP2844Code )
        {            
            // The badge follows the same printer choice as PrintPass. It always prints exactly one
            // badge because there is no copy count.
            LateReportPrinter printer = new LateReportPrinter( printerName );

            //
            // validate the printer 
            if ( ( printer == null ) || string.IsNullOrEmpty( printer.PrinterName ) )
            {
                return false;
            }

            // check if we ar using LP2844 printer port; otherwise, PT1000 port is used.
            if ( tempBadgeUseLP2844Code == "Y" )
            {
                //
                // load the device's fonts
                if ( printer.LoadFonts_LP2844_Printer() )
                {
                    // The badge form is defined and uploaded on every call.
                    // Define_LP2844_TempBadgeForm also sets YPosTempBadgeHeader, which
                    // Compute_LP2844_TempBadge needs for the title line.
                    if ( !printer.Prepare_LP2844_TempBadgeReport() )
                    {
                        ProcessIcon.AddPrintStatus( Properties.Resources.strErrorTempBadgeReportTemplate );
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if ( usePT1000Code )
                {
                    // turn off the buzzer just in case it is active
                    BuzzerControl_PT1000( printer.PrinterName, false );

                    // Direct serial printer port
                    if ( printer.Prepare_PT1000_TempBadgeReport() )
                    {
                        // turn on the buzzer
                        BuzzerControl_PT1000( printer.PrinterName, true );
                    }
                    else
                    {
                        ProcessIcon.AddPrintStatus( Properties.Resources.strErrorTempBadgeReportTemplate );
                        return false;
                    }
                }
            }

            // check if we ar using LP2844 printer port; otherwise, PT1000 port is used.
            if ( tempBadgeUseLP2844Code == "Y" )
            {
                //
                // actually print the temp badge
                if ( !printer.Print_LP2844_TempBadge( school, title, StudentExtID, LastName, FirstName, PrintDate, ExpiryDate, photo ) )
                {
                    ProcessIcon.AddPrintStatus( "Error printing temp badge for student " + StudentExtID );
                    return false;
                }
            }
            else
            {
                if ( usePT1000Code )
                {
                    //
                    // print pass
                    if ( !printer.Print_PT1000_TempBadge( school, title, StudentExtID, LastName, FirstName, PrintDate, ExpiryDate, photo ) )
                    {
                        ProcessIcon.AddPrintStatus( "Error printing temp badge for student " + StudentExtID );
                        return false;
                    }
                }
                else
                {
                    // This is the Windows path. It is used when the flag is not "Y" and
                    // usePT1000Code is false, and no form was prepared for it.
                    if ( !printer.PrintWindowsTempBadge( school, title, StudentExtID, LastName, FirstName, PrintDate, ExpiryDate, photo ) )
                    {
                        ProcessIcon.AddPrintStatus( "Error printing temp badge for student " + StudentExtID );
                        return false;
                    }
                }
            }

            //
            // No errors
            return true;        
        }

        #region LP2844 Printing

        //
        // use in Pass report or TempBadge report
        //
        static bool Initialized_LP2844_FontLoading = false;

        /// <summary>
        /// Call this method to reset the state of font loading. Called by external classes.
        /// </summary>
        public static void Reset_LP2844()
        {
            // Clearing the flag makes the next LoadFonts_LP2844_Printer call send all six font
            // files again. It affects every instance because the flag is static.
            Initialized_LP2844_FontLoading = false;
        }

        /// <summary>
        /// Builds one job made of a short header followed by the pass form definition, and sends it
        /// through DirectPrinter using code page 850. The 812 after q is the same width that
        /// Calc_LP2844_CenterOffset centers against. The call also sets YPosReason and YPosMessages
        /// as a side effect of building the form.
        /// </summary>
        private bool Prepare_LP2844_PassReport()
        {
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( "\n" );
            sbPrinter.Append( "N\n" );
            sbPrinter.Append( "q812\n" );
            // Define_LP2844_LateReportForm has to run here, before any Print_LP2844_Pass call,
            // because it is the only code that sets YPosReason and YPosMessages for the LP2844
            // pass.
            sbPrinter.Append( Define_LP2844_LateReportForm() );

            // send the code
            return DirectPrinter.SendStringToPrinter( "<< PT Pass Form Init >>", PrinterName, sbPrinter.ToString(), 850 );
        }

        /// <summary>
        /// The same header as the pass form, followed by the badge form definition. Building the
        /// form stores YPosTempBadgeHeader for Compute_LP2844_TempBadge.
        /// </summary>
        private bool Prepare_LP2844_TempBadgeReport()
        {
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( "\n" );
            sbPrinter.Append( "N\n" );
            sbPrinter.Append( "q812\n" );
            sbPrinter.Append( Define_LP2844_TempBadgeForm() );

            //
            // send the code
            return DirectPrinter.SendStringToPrinter( "<< PT TempBadge Form Init >>", PrinterName, sbPrinter.ToString(), 850 );
        }

        #region Form and Font Loading

        /// <summary>
        /// BASE_FONT is the family used for every text measurement and for every font drawn on the
        /// Windows path.
        /// </summary>
        const string BASE_FONT = "Arial";
        /// <summary>
        /// 203 dots per inch is used to turn widths measured on screen into printer dots for both
        /// raw printer models. The scale factor is 203 divided by the DPI of the screen Graphics.
        /// </summary>
        const float PT1000_DPI = 203f;

        /// <summary>
        /// The fonts are sent once per process and then skipped until Reset_LP2844 clears the flag.
        /// The six files go in a fixed order. If any send throws, the flag stays false, the error
        /// is reported, and the next call starts again from the first font.
        /// </summary>
        private bool LoadFonts_LP2844_Printer()
        {
            //
            // only once, load the fonts
            if ( !Initialized_LP2844_FontLoading )
            {
                //
                // load the new fonts
                try
                {
                    // SendFontToPrinter turns any failed or throwing send into an
                    // ApplicationException. The catch below reports that exception's message and
                    // returns false.
                    SendFontToPrinter( "Arial14Bold" );
                    SendFontToPrinter( "Arial12Bold" );
                    SendFontToPrinter( "Arial10Reg" );
                    SendFontToPrinter( "Arial10Bold" );
                    SendFontToPrinter( "ArialBlack11Bold" );
                    SendFontToPrinter( "Arial8Reg" );

                    //
                    // initialized
                    Initialized_LP2844_FontLoading = true;
                }
                catch ( Exception ex )
                {
                    ProcessIcon.AddPrintStatus( Properties.Resources.strErrorInitializingPrinter + "- Message: " + ex.Message );
                    return false;
                }
            }

            // Reached when the fonts were already loaded or all six sends succeeded.
            return true;
        }

        /// <summary>
        /// Centers text on a width of 812 dots. The text is measured on a screen Graphics with a
        /// Font in pixel units, scaled by 203 / DpiX, and then moved 20 dots to the left. For
        /// example, a 200-pixel-wide string at 96 DPI is 200 * 203 / 96 = 422.9 dots, so (812 -
        /// 422.9) / 2 - 20 = 174.5 and the result is 174. Text wider than 772 dots gives 0.
        /// </summary>
        private int Calc_LP2844_CenterOffset( string inText, string fontName, float fontSize, FontStyle fontStyle )
        {
            // Measuring needs some Graphics. One is created from the process main window handle
            // and disposed below, together with the font.
            Graphics g = Graphics.FromHwnd( System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle );
            Font textFont = new Font( fontName, fontSize, fontStyle, GraphicsUnit.Pixel );

            int lp2844_width = 812;
            
            // Casting to int truncates toward zero. Any negative value is clamped to 0 just below.
            int xPos = (int)( ( lp2844_width - g.MeasureString( inText, textFont ).Width * PT1000_DPI / g.DpiX ) / 2f - 20f );

            g.Dispose();
            textFont.Dispose();

            if ( xPos < 0 )
                return 0;

            return xPos;
        }

        /// <summary>
        /// Splits input into chunks of at most maxLength characters. It prefers to break at the
        /// last space found searching from index maxLength down to index 1, and drops that space.
        /// For example, "hello world foo" with maxLength 8 gives "hello", "world", "foo". A chunk
        /// with no space in that range is cut at exactly maxLength. An empty input or a maxLength
        /// of 0 or less gives an empty array.
        /// </summary>
        private void Calc_LP2844_WrapString( string input, int maxLength, out string[] output )
        {
            string remainder = input;
            ArrayList lines = new ArrayList();

            while ( remainder.Length > 0 && maxLength > 0 )
            {
                if ( remainder.Length <= maxLength )
                {
                    lines.Add( remainder );
                    remainder = string.Empty;
                }
                else
                {
                    //
                    // try to wrap at blank space
                    int blankPosition = remainder.LastIndexOf( ' ', maxLength, maxLength );
                    if ( blankPosition >= 0 )
                    {
                        lines.Add( remainder.Substring( 0, blankPosition ) );
                        remainder = remainder.Substring( blankPosition + 1 );
                    }
                    else
                    {
                        //
                        // cut it in two
                        lines.Add( remainder.Substring( 0, maxLength ) );
                        remainder = remainder.Substring( maxLength );
                    }
                }
            }

            output = (string[])lines.ToArray( typeof( string ) );
        }

        /// <summary>
        /// Wraps text into lines no wider than 4 inches at 203 DPI, which is 812 dots, using the
        /// same screen-to-printer scaling as Calc_LP2844_CenterOffset. Line breaks are normalized
        /// to '\r', which also ends a line. For example, "Go to office\nNow", if it fits the width,
        /// becomes "Go to office" and "Now". An empty input gives an empty array, and the callers
        /// check for that. Input must not be null.
        /// </summary>
        private string[] Calc_LP2844_WrapText( string input, string fontName, float fontSize, FontStyle fontStyle )
        {
            Graphics g = Graphics.FromHwnd( System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle );
            Font textFont = new Font( fontName, fontSize, fontStyle, GraphicsUnit.Pixel );

            float dpi = PT1000_DPI;
            float maxDeviceWidth = (4 * dpi);   // 4"

            string remainder = input;

            ArrayList lines = new ArrayList();
            char[] breakChars = new char[] { ' ', '\r', '\t' };

            // normalize line breaks to \r
            remainder = remainder.Replace( "\r\n", "\r" );
            remainder = remainder.Replace( "\n", "\r" );

            while ( remainder.Length > 0 )
            {
                //
                // test the length 
                string testString = remainder;
                // While the candidate is too wide, it is cut back to its last space, tab or '\r'
                // and trimmed. If there is none, one character is dropped at a time, so a single
                // long word is split by width.
                while ( testString.Length > 0 && ( ( g.MeasureString( testString, textFont ).Width * dpi / g.DpiX ) > maxDeviceWidth ) )
                {
                    //
                    // try to wrap at blank space
                    int blankPosition = testString.LastIndexOfAny( breakChars );
                    if ( blankPosition >= 0 )
                        testString = testString.Substring( 0, blankPosition ).TrimEnd( breakChars );
                    else
                        testString = testString.Substring( 0, testString.Length - 1 );
                }

                //
                // handle return as terminator character
                int termPosition = testString.IndexOf( '\r' );
                // Only a '\r' after the first character ends the line here. The TrimStart below
                // removes the break characters between lines, so they never start the next line.
                if ( termPosition > 0 )
                    testString = testString.Substring( 0, termPosition );

                lines.Add( testString );
                // The remainder always moves forward by the length of the emitted line, and then
                // loses any leading spaces, tabs and '\r' characters, including the one that ended
                // this line.
                remainder = remainder.Substring( testString.Length ).TrimStart( breakChars );
            }

            g.Dispose();
            textFont.Dispose();
            return (string[])lines.ToArray( typeof( string ) );
        }

        /// <summary>
        /// Builds a field that shows only variable varIndex. For example, (180, 210, "e", 7) gives
        /// "A180,210,0,e,1,1,N,V07\n".
        /// </summary>
        private string Get_LP2844_ACommand( int xPos, int yPos, string fontCode, int varIndex )
        {
            return Get_LP2844_ACommand( xPos, yPos, fontCode, string.Empty, varIndex );
        }

        /// <summary>
        /// Builds a field that shows only fixed text. Passing -1 as the index means no variable
        /// reference is added.
        /// </summary>
        private string Get_LP2844_ACommand( int xPos, int yPos, string fontCode, string inText )
        {
            return Get_LP2844_ACommand( xPos, yPos, fontCode, inText, -1 );
        }

        /// <summary>
        /// Builds one text command in the form A{x},{y},0,{font},1,1,N,{data}. The data is the
        /// quoted text, then V plus a two-digit index when varIndex is 0 or more. With both parts
        /// present it reads "\"text\"V03". inText must not be null, because its Length is read.
        /// </summary>
        private string Get_LP2844_ACommand( int xPos, int yPos, string fontCode, string inText, int varIndex )
        {
            string data = string.Empty;

            if ( inText.Length > 0 )
            {
                data = "\"" + inText + "\"";
            }

            if ( varIndex >= 0 )
            {
                // The format "00" gives two digits, so index 7 becomes "V07". That matches the V00
                // to V08 names declared in the form headers.
                data = data + "V" + varIndex.ToString( "00" );
            }

            string cmd = "A" + xPos.ToString() + "," + yPos.ToString() + ",0," + fontCode + ",1,1,N," + data + "\n";

            return cmd;
        }

        /// <summary>
        /// Writes a label and its value on the same row. The label is quoted text in font c at
        /// xPos, and the value is variable varIndex in font d at xPos + deltaData. For example,
        /// xPos 400 with delta 140 puts the value at X 540.
        /// </summary>
        private string Get_LP2844_ADataCommand( int xPos, int yPos, int deltaData, string inText, int varIndex )
        {
            int dataXPos = xPos + deltaData;

            string cmd = "A" + xPos.ToString() + "," + yPos.ToString() + ",0,c,1,1,N,\"" + inText + "\"\n";
            cmd += "A" + dataXPos.ToString() + "," + yPos.ToString() + ",0,d,1,1,N,V" + varIndex.ToString( "00" ) + "\n";

            return cmd;
        }

        /// <summary>
        /// Same as the other overload, but one fontCode is used for both label and value. The badge
        /// form uses it with "b" for the expiry row.
        /// </summary>
        private string Get_LP2844_ADataCommand( int xPos, int yPos, string fontCode, int deltaData, string inText, int varIndex )
        {
            int dataXPos = xPos + deltaData;

            string cmd = "A" + xPos.ToString() + "," + yPos.ToString() + ",0," + fontCode + ",1,1,N,\"" + inText + "\"\n";
            cmd += "A" + dataXPos.ToString() + "," + yPos.ToString() + ",0," + fontCode + ",1,1,N,V" + varIndex.ToString( "00" ) + "\n";

            return cmd;
        }

        /// <summary>
        /// Scales the photo to fit inside rect while keeping its aspect ratio, dithers it to black
        /// and white, and packs it one bit per pixel into a GW command at rect.X, rect.Y. For
        /// example, a 640x480 photo in a 200x300 box gives width min(200, 300 * 640 / 480 = 400) =
        /// 200 and height min(300, 200 * 480 / 640 = 150) = 150. A photo with zero width or height
        /// causes an integer division by zero.
        /// </summary>
        private string Get_LP2844_Image( Image photo, Rectangle rect )
        {
            //
            // resize image inside rect
            Size imageSize = photo.Size;
            Size resizeImageSize = new Size();
            resizeImageSize.Width = Math.Min( rect.Width, rect.Height * imageSize.Width / imageSize.Height );
            resizeImageSize.Height = Math.Min( rect.Height, rect.Width * imageSize.Height / imageSize.Width );

            Bitmap resizedPhoto = BitmapFilters.ResizeBitmapPixels( photo, resizeImageSize );
            // The image is resized first and dithered second, so the dithering works at the final
            // printed size. BitmapFilters.Dither gets 128 together with black and white as its
            // colors.
            Bitmap ditheringPhoto = BitmapFilters.Dither( resizedPhoto, 128, Color.Black, Color.White, BitmapFilters.enumDitheringAlgorithm.JarvisJudiceNinke );

            //
            // generate the raw output
            int width = ditheringPhoto.Width;
            int height = ditheringPhoto.Height;
            // Each row is padded to a whole number of bytes. A width of 200 gives 25 bytes per
            // row, and a width of 201 gives 26.
            int blockWidth = ( width + 7 ) / 8;
            int blockHeight = height;
            int blockByteCount = blockWidth * blockHeight;

            // The new array starts at zero, so a padding bit past the image width stays 0.
            byte[] img_data = new byte[blockByteCount];
            for ( int y = 0; y < height; y++ )
            {
                for ( int x = 0; x < width; x++ )
                {
                    Color pixel = ditheringPhoto.GetPixel( x, y );

                    //
                    // compute the coords
                    int xx = x / 8;
                    // Bit xi of byte xx counts from the high bit. For x = 13, xx = 1 and the mask
                    // is 128 >> 5 = 4.
                    int xi = x % 8;

                    //
                    // evaluate pixel
                    if ( pixel == Color.FromArgb(0, 0, 0) )   
                    {
                        // A pure black pixel (0,0,0) clears its bit and every other color sets it.
                        // The comparison is on the color's components, so it holds only for
                        // exactly black.
                        img_data[y * blockWidth + xx] &= (byte)~( 128 >> xi );
                    }
                    else
                        img_data[y * blockWidth + xx] |= (byte)( 128 >> xi );
                }
            }
            resizedPhoto.Dispose();
            ditheringPhoto.Dispose();

            //
            // send to printer
            string cmd = string.Format( "GW{0},{1},{2},{3},{4}\n", rect.X, rect.Y, blockWidth, blockHeight, Encoding.GetEncoding( 850 ).GetString( img_data ) );
            return cmd;
        }

        #endregion

        #region Report Forms

        /// <summary>
        /// Builds the stored pass form. It declares nine variables, V00 to V08, places labels and
        /// variable fields, and returns the text with no I/O. The rows start from YPosSchool 5:
        /// reason at 45, then rows at 85, 115, 150, 180, 210 and 240. YPosMessages ends at 280. The
        /// V order declared here is the order Print_LP2844_Pass must send values in.
        /// </summary>
        private string Define_LP2844_LateReportForm()
        {
            int xPos = 40;
            const int DELTA_X_DATA = 140;           
            const int DELTA_Y = 30;

            //
            // Start composing the code from the 1st line
            //
            StringBuilder code = new StringBuilder();

            // define the form
            code.Append( "FK\"LReport\"\n" );

            // start the form
            code.Append( "FS\"LReport\"\n" );

            // Each declaration has a two-digit index, 40, N and a quoted prompt. Only the index
            // matters to the rest of this file, since later code refers to V00 to V08 by number.
            code.Append( "V00,40,N,\"-StudentID\"\n" );
            code.Append( "V01,40,N,\"-Entries\"\n" );
            code.Append( "V02,40,N,\"-Last Name\"\n" );
            code.Append( "V03,40,N,\"-First Name\"\n" );
            code.Append( "V04,40,N,\"-Entry Time\"\n" );
            code.Append( "V05,40,N,\"-Entry Date\"\n" );
            code.Append( "V06,40,N,\"-During\"\n" );
            code.Append( "V07,40,N,\"-Action Type\"\n" );
            code.Append( "V08,40,N,\"-Action Date\"\n" );

            //
            // ==========================================================================
            // form body starting here
            //
            int yPos = YPosSchool;
            // The reason line itself is not part of the form. Print_LP2844_Pass draws it at
            // YPosReason because its text is centered by measuring each time.
            yPos += 40;            
            YPosReason = yPos;
            yPos += 40;

            //
            // student ID
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassStudentIDNo, 0 ) );
            
            // The second column is 360 dots to the right of the first, and its value is 140
            // further, at 40 + 360 + 140 = 540.
            code.Append( Get_LP2844_ADataCommand( xPos + 360, yPos, DELTA_X_DATA,
                Properties.Resources.strPassEntries, 1 ) );
            
            //
            // last/first name
            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassLastName, 2 ) );

            code.Append( Get_LP2844_ADataCommand( xPos + 360, yPos, DELTA_X_DATA,
                Properties.Resources.strPassFirstName, 3 ) );

            //
            // entry time/date
            yPos += DELTA_Y + 5;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassEntryTime, 4 ) );

            code.Append( Get_LP2844_ADataCommand( xPos + 360, yPos, DELTA_X_DATA,
                Properties.Resources.strPassEntryDate, 5 ) );

            //
            // during
            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassDuring, 6 ) );

            // 
            // action type/date
            yPos += DELTA_Y;
            // The action type row uses plain text commands instead of Get_LP2844_ADataCommand, so
            // its value can be drawn in font e. The value starts at 40 + 140 = 180.
            code.Append( Get_LP2844_ACommand( xPos, yPos, "c", 
                Properties.Resources.strPassActionType ) );
            code.Append( Get_LP2844_ACommand( xPos + DELTA_X_DATA, yPos, "e", 7 ) );

            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassActionDate, 8 ) );

            // 
            // account for detention/note under this value
            yPos += DELTA_Y + 10;
            // The 40-dot gap after the action date leaves room before the detention and note
            // lines. Print_LP2844_Pass writes those lines at run time from this Y.
            YPosMessages = yPos;

            //
            // FE = "Field End" definition statement
            //
            code.Append( "FE\n" );

            // Send report Template to printer
            return code.ToString();
        }

        /// <summary>
        /// Builds the stored badge form with six variables, V00 to V05. Rows are placed at 85, 120,
        /// 155, 190, 225 and 260, each 35 dots apart, below a title line at 45 that is saved in
        /// YPosTempBadgeHeader. Compute_LP2844_TempBadge must send six values in this V order.
        /// </summary>
        private string Define_LP2844_TempBadgeForm()
        {
            int xPos = 40;
            const int DELTA_X_DATA = 140;
            const int DELTA_Y = 35;

            //
            // Start composing the code from the 1st line
            //
            StringBuilder code = new StringBuilder();

            // define the form
            code.Append( "FK\"TempBdg\"\n" );

            // start the form
            code.Append( "FS\"TempBdg\"\n" );

            code.Append( "V00,40,N,\"-StudentID\"\n" );
            code.Append( "V01,40,N,\"-Last Name\"\n" );
            code.Append( "V02,40,N,\"-First Name\"\n" );
            code.Append( "V03,40,N,\"-Issue Time\"\n" );
            code.Append( "V04,40,N,\"-Issue Date\"\n" );
            code.Append( "V05,40,N,\"-Exp. Date\"\n" );

            //
            // ==========================================================================
            // form body starting here
            //
            int yPos = YPosSchool;
            yPos += 40;
            YPosTempBadgeHeader = yPos;

            yPos += 40;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassStudentIDNo, 0 ) );

            //
            // last name
            yPos += DELTA_Y;            
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassLastName, 1 ) );

            // 
            // first name
            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassFirstName, 2 ) );

            //
            // print time
            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassIssueTime, 3 ) );

            //
            // print date
            yPos += DELTA_Y;
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, DELTA_X_DATA,
                Properties.Resources.strPassIssueDate, 4 ) );

            //
            // exp date
            yPos += DELTA_Y;
            // Only the expiry row uses this overload, so its label and value share font b instead
            // of fonts c and d.
            code.Append( Get_LP2844_ADataCommand( xPos, yPos, "b", DELTA_X_DATA,
                Properties.Resources.strPassExpires, 5 ) );

            //
            // FE = "Field End" definition statement
            //
            code.Append( "FE\n" );


            // send the report template to printer
            return code.ToString();
        }

        /// <summary>
        /// Recalls the stored pass form, adds centered text and a barcode, then sends the nine
        /// values after "?" and ends with P1. It needs YPosReason and YPosMessages from
        /// Define_LP2844_LateReportForm on this instance. At most two detention lines and four note
        /// lines are printed. With YPosMessages 280 they land at 280, 300, 330, 350, 370 and 390,
        /// the merits at 420 and the barcode at 465.
        /// </summary>
        private bool Print_LP2844_Pass( string school, string reason, string StudentExtID, string LastName, string FirstName, string EntryTime, string EntryDate, string During, string ActionType, string ActionDate, string Detention, string Note, int totEntries, int curMerit, int totMerit )
        {
            int xPos;

            const int DELTA_Y = 30;

            //
            // Start composing the code from the 1st line
            //
            StringBuilder code = new StringBuilder();
            
            // start the form
            code.Append( "FR\"LReport\"\n" );

            // School
            xPos = Calc_LP2844_CenterOffset( school, BASE_FONT, 14, FontStyle.Bold );
            // School and reason are measured at 14 and 12 pixels bold for centering. Font letters
            // a and b carry the printed style.
            code.Append( Get_LP2844_ACommand( xPos, YPosSchool, "a", school ) );

            //
            // reason
            xPos = Calc_LP2844_CenterOffset( reason, BASE_FONT, 12, FontStyle.Bold );
            code.Append( Get_LP2844_ACommand( xPos, YPosReason, "b", reason ) );

            //
            // <<-- field values -->>
            //
            // content
            //
            // calc the text offset & wrap
            //
            string[] detentionLines = Calc_LP2844_WrapText( Detention, BASE_FONT, 10, FontStyle.Regular );
            string[] noteLines = Calc_LP2844_WrapText( Note, BASE_FONT, 10, FontStyle.Regular );

            //
            // detention
            int yPos = YPosMessages;
            // Each line is printed only if it exists and is non-empty. A missing line still
            // advances yPos, so every later line keeps its fixed position.
            if ( ( detentionLines.Length > 0 ) && ( detentionLines[0] != null ) && ( detentionLines[0].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( detentionLines[0], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", detentionLines[0] ) );
            }

            yPos += ( DELTA_Y - 10 );

            if ( ( detentionLines.Length > 1 ) && ( detentionLines[1] != null ) && ( detentionLines[1].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( detentionLines[1], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", detentionLines[1] ) );
            }

            yPos += DELTA_Y;
            if ( ( noteLines.Length > 0 ) && ( noteLines[0] != null ) && ( noteLines[0].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( noteLines[0], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", noteLines[0] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 1 ) && ( noteLines[1] != null ) && ( noteLines[1].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( noteLines[1], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", noteLines[1] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 2 ) && ( noteLines[2] != null ) && ( noteLines[2].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( noteLines[2], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", noteLines[2] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 3 ) && ( noteLines[3] != null ) && ( noteLines[3].Length > 0 ) )
            {
                xPos = Calc_LP2844_CenterOffset( noteLines[3], BASE_FONT, 8, FontStyle.Regular );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "f", noteLines[3] ) );
            }

            yPos += DELTA_Y;

            // merits (if not zero)
            if ( ( curMerit != 0 ) || ( totMerit != 0 ) )
            {
                // For example, curMerit 3 gives "+3", -2 gives "-2" and 0 gives "0". The whole
                // line is skipped only when both merit values are 0, but yPos has already moved on
                // either way.
                string curMeritStr = (curMerit == 0 ? "0" : ( curMerit > 0 ? "+" : string.Empty ) + curMerit.ToString());
                string merit = Properties.Resources.strPassCurrentMerit + " " + curMeritStr + "    " + Properties.Resources.strPassTotalMerit + " " + totMerit.ToString();
                xPos = Calc_LP2844_CenterOffset( merit, BASE_FONT, 12, FontStyle.Bold );
                code.Append( Get_LP2844_ACommand( xPos, yPos, "b", merit ) );
            }

            //
            // add the barcode of the student ID
            yPos += DELTA_Y + 15;
            // The barcode is centered by measuring "B" plus the ID in 24-pixel Arial and taking
            // that width as the bar width. The same measured text sets the X for the B command
            // that encodes the unmasked ID.
            xPos = Calc_LP2844_CenterOffset( "B" + StudentExtID, BASE_FONT, 24, FontStyle.Regular );
            code.Append( "B" + xPos.ToString() + "," + yPos.ToString() + ",0,3,2,5,70,N,\"" + StudentExtID + "\"\n" );

            //
            // Send all field values (MUST be in the same order as defined in the header)
            //
            code.Append( "?\n" );

            // The values follow the V00 to V08 declaration order, one per line. The printed ID is
            // masked, while the barcode above keeps the full ID. A value that contains a newline
            // would shift every later field.
            code.Append( GetMaskedStudentID( StudentExtID ) + "\n" );
            code.Append( totEntries.ToString() + "\n" );
            code.Append( LastName + "\n" );
            code.Append( FirstName + "\n" );
            code.Append( EntryTime + "\n" );
            code.Append( EntryDate + "\n" );
            code.Append( During + "\n" );
            code.Append( ActionType + "\n" );
            code.Append( ActionDate + "\n" );

            // print one ticket
            code.Append( "P1\n" );

            // Each copy is sent as a separate job named with the unmasked student ID.
            return DirectPrinter.SendStringToPrinter( "Late Report - Student ID " + StudentExtID, PrinterName, code.ToString(), 850 );
        }

        //
        bool Print_LP2844_TempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, DateTime PrintDate, DateTime ExpiryDate, Image photo )
        {
            //
            // get report body
            string body = Compute_LP2844_TempBadge( school, title, StudentExtID, LastName, FirstName, PrintDate, ExpiryDate, photo );

            // The body is built separately in Compute_LP2844_TempBadge so that the composed text
            // is kept apart from sending it.
            return DirectPrinter.SendStringToPrinter( "Temp Badge - Student ID " + StudentExtID, PrinterName, body, 850 );
        }

        /// <summary>
        /// Recalls the badge form and writes the school and title lines, then a barcode at Y 315 +
        /// 35 + 10 = 360 and an optional photo box of 200x300 dots at (550, 90). It then sends the
        /// six V00 to V05 values. The title uses YPosTempBadgeHeader, so
        /// Define_LP2844_TempBadgeForm must have run on this instance.
        /// </summary>
        private string Compute_LP2844_TempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, DateTime PrintDate, DateTime ExpiryDate, Image photo )
        {
            //
            // calculate some vars before composing the report

            int xPos;
            const int DELTA_Y = 35;

            //
            // Start composing the code from the 1st line
            //
            StringBuilder code = new StringBuilder();

            //
            // start the form
            code.Append( "FR\"TempBdg\"\n" );

            //
            // School
            xPos = Calc_LP2844_CenterOffset( school, BASE_FONT, 14, FontStyle.Bold );
            code.Append( Get_LP2844_ACommand( xPos, YPosSchool, "a", school ) );

            //
            // Temp Badge
            xPos = Calc_LP2844_CenterOffset( title, BASE_FONT, 12, FontStyle.Bold );
            code.Append( Get_LP2844_ACommand( xPos, YPosTempBadgeHeader, "b", title ) );

            //
            //barcode
            int yPos = 315;
            yPos += DELTA_Y + 10;
            xPos = Calc_LP2844_CenterOffset( "B" + StudentExtID, BASE_FONT, 24, FontStyle.Regular );
            // use narrower bars for longer IDs
            string barWidthHigh = ( StudentExtID.Length > 8 ) ? "2,3" : "2,5";
            code.Append( "B" + xPos.ToString() + "," + yPos.ToString() + ",0,3,"+barWidthHigh+",70,N,\"" + StudentExtID + "\"\n" );

            if ( photo != null )
            {
                // The photo is converted on every badge with Get_LP2844_Image. A photo that is 200
                // by 300 or smaller keeps its shape and fills the box in at least one direction.
                code.Append( Get_LP2844_Image( photo, new Rectangle( 550, 90, 200, 300 ) ) );
            }

            //
            // Send all field values (MUST be in the same order as defined in the header)
            //
            code.Append( "?\n" );

            code.Append( GetMaskedStudentID( StudentExtID ) + "\n" );
            code.Append( LastName + "\n" );
            code.Append( FirstName + "\n" );
            // "hh:mm:ss tt" is a 12-hour time with an AM/PM marker. Both date lines use the same
            // long format, and the formats follow the current culture.
            code.Append( PrintDate.ToString( "hh:mm:ss tt" ) + "\n" );
            code.Append( PrintDate.ToString( "ddd, MMM d, yyyy" ) + "\n" );
            code.Append( ExpiryDate.ToString( "ddd, MMM d, yyyy" ) + "\n" );

            //
            // print one ticket
            code.Append( "P1\n" );

            //
            // return the composed report
            return code.ToString();
        }

        #endregion

        #endregion

        #region PT1000 Printing

        /// <summary>
        /// Returns true without sending anything to the printer.
        /// </summary>
        private bool Initialize_PT1000_Printer()
        {
            return true;
        }

        /// <summary>
        /// Sends four setup lines and then the stored pass form, all in one job. Building the form
        /// also sets YPosMessages to 310, which Print_PT1000_Pass reads for its detention and note
        /// lines.
        /// </summary>
        private bool Prepare_PT1000_PassReport()
        {
            //
            // Send the pass form definition
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( Get_PT1000_ACommand( "^W102" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^R0" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^E18" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^D0" ) );

            sbPrinter.Append( Define_PT1000_PassReportFormat() );
            
            // send the code
            return DirectPrinter.SendStringToPrinter( "<< PT1000 Pass Form Init >>", PrinterName, sbPrinter.ToString(), 850 );
        }

        /// <summary>
        /// Same setup lines as the pass, followed by the badge form. It sets YPosTempBadgeHeader to
        /// 50 and YPosMessages to 290, and the PT1000 badge body reads neither.
        /// </summary>
        private bool Prepare_PT1000_TempBadgeReport()
        {
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( Get_PT1000_ACommand( "^W102" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^R0" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^E18" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^D0" ) );

            sbPrinter.Append( Define_PT1000_TempBadgeReportFormat() );

            // send the code
            return DirectPrinter.SendStringToPrinter( "<< PT1000 TempBadge Form Init >>", PrinterName, sbPrinter.ToString(), 850 );
        }

        /// <summary>
        /// PrintPass and PrintTempBadge send 0 before uploading a PT1000 form and 1 after it
        /// succeeds. The result of the send is not checked by either caller.
        /// </summary>
        private static bool BuzzerControl_PT1000( string printerName, bool isBuzzerOn )
        {
            return DirectPrinter.SendStringToPrinter( "<< PT1000 Buzzer Init >>", printerName, "^XSET,BUZZER," + ( isBuzzerOn ? "1" : "0" ) + "\r\n", 850 );
        }

        /// <summary>
        /// Public static command for PT1000 sensor calibration. It is sent to the named printer as
        /// a single line, independent of any instance.
        /// </summary>
        public static bool SendCalibrationCommand_PT1000( string printerName )
        {
            return DirectPrinter.SendStringToPrinter( "<< PT1000 Command >>", printerName, "~S,SENSOR\r\n", 850 );
        }
        #endregion

        #region PT1000 Report Template Definition

        /// <summary>
        /// Builds the stored PT1000 pass form with variables V00 to V08, labels in the first column
        /// at X 48 and in the second at X 408, and values 135 dots to the right. Rows run at 120,
        /// 150, 180, 210, 240 and 270, and YPosMessages becomes 310. The barcode of V00 sits at a
        /// fixed Y of 510, at the configured X.
        /// </summary>
        string Define_PT1000_PassReportFormat()
        {
            int xPos = 48;
            int xWidth2nd = 360;
            int xWidthValue = 135;

            // compose the Get_PT1000_ACommand buffer (define fixed prompts and variables)
            StringBuilder sbPrinter = new StringBuilder();

            // The form is first deleted by name and then defined again, so uploading it on every
            // print replaces any older copy instead of adding to it.
            sbPrinter.Append( Get_PT1000_ACommand( "~MDELF,PassReport" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^FPassReport" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^L" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V00,40,-StudentID" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V01,40,-Entries" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V02,40,-Last Name" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V03,40,-First Name" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V04,40,-Entry Time" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V05,40,-Entry Date" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V06,40,-During" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V07,40,-Action Type" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V08,40,-Action Date" ) );

            int yPos = YPosSchool;
            // The first data row starts 115 below YPosSchool, at 120. That leaves room for the
            // school and reason lines, which Print_PT1000_Pass draws at 20 and 75.
            yPos += 75;
            yPos += 40;
            int fontSize = 26;

            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassStudentIDNo, 0 ) );
            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos + xWidth2nd, yPos, xWidthValue, Properties.Resources.strPassEntries, 1 ) );
            yPos += 30;

            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassLastName, 2 ) );
            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos + xWidth2nd, yPos, xWidthValue, Properties.Resources.strPassFirstName, 3 ) );
            yPos += 30;

            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassEntryTime, 4 ) );
            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos + xWidth2nd, yPos, xWidthValue, Properties.Resources.strPassEntryDate, 5 ) );
            yPos += 30;

            sbPrinter.Append( Get_PT1000_ATDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassDuring, 6 ) );
            yPos += 30;

            // The action rows use the ATB variant, whose only difference is "0B" in place of one
            // "0" field. They are the only emphasized rows on this form.
            sbPrinter.Append( Get_PT1000_ATBDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassActionType, 7 ) );
            yPos += 30;

            sbPrinter.Append( Get_PT1000_ATBDataCommand( fontSize, xPos, yPos, xWidthValue, Properties.Resources.strPassActionDate, 8 ) );
            yPos += 30 + ( 10 );
            
            YPosMessages = yPos;

            //
            // add the barcode at a fix yPos at bottom of the ticket
            sbPrinter.Append( Get_PT1000_ACommand( "BA," + PT1000BarcodePosition.ToString() + ",510,2,5,45,0,0,^V00" ) );

            sbPrinter.Append( Get_PT1000_ACommand( "E" ) );

            return sbPrinter.ToString();
        }

        /// <summary>
        /// Builds the stored PT1000 badge form with six variables. Labels are at X 48 and values at
        /// X 248, in font C, at rows 90, 120, 150, 180 and 210, with the expiry row at 250 in
        /// 35-point ATB text. The barcode of V00 is fixed at (48, 380).
        /// </summary>
        string Define_PT1000_TempBadgeReportFormat()
        {
            // compose the Get_PT1000_ACommand buffer (define fixed prompts and variables)
            int xPos = 48;
            int xWidthValue = 200;
            int lineSpacing = 30;

            //
            // Start composing the code from the 1st line
            //
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( Get_PT1000_ACommand( "~MDELF,TempBadge" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^FTempBadge" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^L" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V00,40,-StudentID" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V01,40,-Last Name" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V02,40,-First Name" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V03,40,-Issue Time" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V04,40,-Issue Date" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "V05,40,-Expiration Date" ) );

            int yPos = YPosSchool;
            yPos += 45;
            // YPosTempBadgeHeader is stored here. Compute_PT1000_TempBadge draws the title at its
            // own fixed Y of 57 instead.
            YPosTempBadgeHeader = yPos;
            yPos += 40;

            //
            // Student ID
            //
            sbPrinter.Append( Get_PT1000_ADataCommand( "C", xPos, yPos, xWidthValue, Properties.Resources.strPassStudentIDNo, 0 ) );
            yPos += lineSpacing;

            //
            // Last Name
            //
            sbPrinter.Append( Get_PT1000_ADataCommand( "C", xPos, yPos, xWidthValue, Properties.Resources.strPassLastName, 1 ) );
            yPos += lineSpacing;

            //
            // First Name
            //
            sbPrinter.Append( Get_PT1000_ADataCommand( "C", xPos, yPos, xWidthValue, Properties.Resources.strPassFirstName, 2 ) );
            yPos += lineSpacing;

            //
            // Issue Time
            //
            sbPrinter.Append( Get_PT1000_ADataCommand( "C", xPos, yPos, xWidthValue, Properties.Resources.strPassIssueTime, 3 ) );
            yPos += lineSpacing;

            //
            // Issue Date
            //
            sbPrinter.Append( Get_PT1000_ADataCommand( "C", xPos, yPos, xWidthValue, Properties.Resources.strPassIssueDate, 4 ) );
            yPos += lineSpacing + 10;

            //
            // Expiration Date
            //
            sbPrinter.Append( Get_PT1000_ATBDataCommand( 35, xPos, yPos, xWidthValue, Properties.Resources.strPassExpires, 5 ) );
            yPos += lineSpacing + 10;
            
            YPosMessages = yPos;

            //
            // add the barcode at a fix yPos at bottom of the ticket
            sbPrinter.Append( Get_PT1000_ACommand( "BA,48,380,2,5,70,0,0,^V00" ) );

            sbPrinter.Append( Get_PT1000_ACommand( "E" ) );

            return sbPrinter.ToString();
        }
        #endregion

        #region PT1000

        /// <summary>
        /// Recalls the stored PassReport form, sends the nine values in V00 to V08 order, then the
        /// centered text lines, E and ~P1. Each value goes on its own line, and an empty value is
        /// sent as one space so that later values keep their positions. With YPosMessages 310,
        /// detention lines print at 310 and 330, notes at 360 to 420 and merits at 450.
        /// </summary>
        private bool Print_PT1000_Pass( string school, string reason, string StudentExtID, string LastName, string FirstName, string EntryTime, string EntryDate, string During, string ActionType, string ActionDate, string Detention, string Note, int totEntries, int curMerit, int totMerit )
        {
            //
            // Start send the report
            //
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( Get_PT1000_ACommand( "~S,DUMP" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^KPassReport" ) ); 

            // fill the variable fields with values
            sbPrinter.Append( Get_PT1000_ACommand( GetMaskedStudentID( StudentExtID ) ) );
            sbPrinter.Append( Get_PT1000_ACommand( totEntries.ToString() ) );
            sbPrinter.Append( Get_PT1000_ACommand( LastName ) );
            sbPrinter.Append( Get_PT1000_ACommand( FirstName ) );
            sbPrinter.Append( Get_PT1000_ACommand( EntryTime ) );
            sbPrinter.Append( Get_PT1000_ACommand( EntryDate ) );
            sbPrinter.Append( Get_PT1000_ACommand( During ) );
            sbPrinter.Append( Get_PT1000_ACommand( ActionType ) );
            sbPrinter.Append( Get_PT1000_ACommand( ActionDate ) );

            //
            // define static content for printing
            int xPos = 200;
            const int DELTA_Y = 30;
            const int Y_START = 20;
            int yPos = Y_START;

            // The school and reason lines are skipped when empty, but yPos still moves 55 dots, so
            // the reason always sits at Y 75.
            if ( school.Length > 0 )
            {
                xPos = Calc_PT1000_CenterOffset( school, BASE_FONT, 18, FontStyle.Bold, 0 );
                sbPrinter.Append( Get_PT1000_ATCommand( 56, xPos, yPos, "B", school ) );
            }
            yPos += ( DELTA_Y + 25 );

            if ( reason.Length > 0 )
            {
                xPos = Calc_PT1000_CenterOffset( reason, BASE_FONT, 12, FontStyle.Regular, 0 );
                sbPrinter.Append( Get_PT1000_ATCommand( 36, xPos, yPos, "", reason ) );
            }

            // wrap the messages
            string[] detentionLines = Calc_PT1000_WrapText( Detention, BASE_FONT, 10, FontStyle.Regular );
            string[] noteLines = Calc_PT1000_WrapText( Note, BASE_FONT, 10, FontStyle.Regular );

            yPos = YPosMessages;
            if ( ( detentionLines.Length > 0 ) && ( detentionLines[0] != null ) && ( detentionLines[0].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( detentionLines[0], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, detentionLines[0] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( detentionLines.Length > 1 ) && ( detentionLines[1] != null ) && ( detentionLines[1].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( detentionLines[1], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, detentionLines[1] ) );
            }

            yPos += DELTA_Y;
            if ( ( noteLines.Length > 0 ) && ( noteLines[0] != null ) && ( noteLines[0].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( noteLines[0], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, noteLines[0] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 1 ) && ( noteLines[1] != null ) && ( noteLines[1].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( noteLines[1], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, noteLines[1] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 2 ) && ( noteLines[2] != null ) && ( noteLines[2].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( noteLines[2], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, noteLines[2] ) );
            }

            yPos += ( DELTA_Y - 10 );
            if ( ( noteLines.Length > 3 ) && ( noteLines[3] != null ) && ( noteLines[3].Length > 0 ) )
            {
                xPos = Calc_PT1000_CenterOffset( noteLines[3], BASE_FONT, 8, FontStyle.Regular, -20 );
                sbPrinter.Append( Get_PT1000_ACommand( "B", xPos, yPos, noteLines[3] ) );
            }

            yPos += DELTA_Y;

            // merits
            if ( ( curMerit != 0 ) || ( totMerit != 0 ) )
            {
                string curMeritStr = ( curMerit == 0 ? "0" : ( curMerit > 0 ? "+" : string.Empty ) + curMerit.ToString() );
                string merit = Properties.Resources.strPassCurrentMerit + " " + curMeritStr + "    " + Properties.Resources.strPassTotalMerit + " " + totMerit.ToString();
                xPos = Calc_PT1000_CenterOffset( merit, BASE_FONT, 12, FontStyle.Bold, 0 );
                // The merit line is centered as 12-pixel bold text and drawn with font D. It is
                // omitted when both merit values are 0.
                sbPrinter.Append( Get_PT1000_ACommand( "D", xPos, yPos, merit ) );
            }

            //
            // End composing the code
            //
            sbPrinter.Append( Get_PT1000_ACommand( "E" ) );

            //
            // send the report
            sbPrinter.Append( Get_PT1000_ACommand( "~P1" ) );
            
            return DirectPrinter.SendStringToPrinter( "Pass - Student ID " + StudentExtID, PrinterName, sbPrinter.ToString(), 850 );
        }

        /// <summary>
        /// Formats the dates the same way as the LP2844 and Windows badges, builds the body, and
        /// sends it as one job named with the unmasked ID.
        /// </summary>
        private bool Print_PT1000_TempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, DateTime PrintDate, DateTime ExpiryDate, Image photo )
        {
            string printTime = PrintDate.ToString( "hh:mm:ss tt" );
            string printDate = PrintDate.ToString( "ddd, MMM d, yyyy" );
            string expiryDate = ExpiryDate.ToString( "ddd, MMM d, yyyy" );

            string body = Compute_PT1000_TempBadge( school, title, StudentExtID, LastName, FirstName, printTime, printDate, expiryDate, photo );

            return DirectPrinter.SendStringToPrinter( "TempBadge - Student ID " + StudentExtID, PrinterName, body, 850 );
        }

        /// <summary>
        /// Recalls the TempBadge form and sends six values in V00 to V05 order. It then adds the
        /// school at Y 15 and the title at Y 57, both centered, and an optional photo in a 200x300
        /// box at (450, 300). The job ends with E and ~P1.
        /// </summary>
        private string Compute_PT1000_TempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, string PrintTime, string PrintDate, string ExpiryDate, Image photo )
        {
            //
            // Start composing the code
            //
            //
            // presetting the variable fields, to be able to print multiple copies
            // of the tickets without resending
            //
            StringBuilder sbPrinter = new StringBuilder();

            sbPrinter.Append( Get_PT1000_ACommand( "~S,DUMP" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "^KTempBadge" ) );

            // fill the variable fields with values
            sbPrinter.Append( Get_PT1000_ACommand( GetMaskedStudentID( StudentExtID ) ) );
            sbPrinter.Append( Get_PT1000_ACommand( LastName ) );
            sbPrinter.Append( Get_PT1000_ACommand( FirstName ) );
            sbPrinter.Append( Get_PT1000_ACommand( PrintTime ) );
            sbPrinter.Append( Get_PT1000_ACommand( PrintDate ) );
            sbPrinter.Append( Get_PT1000_ACommand( ExpiryDate ) );
            //
            // define static content for printing
            int xPos = 200;
            const int DELTA_Y = 30;
            const int Y_START = 15;
            int yPos = Y_START;

            if ( school.Length > 0 )
            {
                // The school is centered as 14-pixel regular text and drawn in font E. The title
                // below is centered as 10-pixel text and drawn in font C.
                xPos = Calc_PT1000_CenterOffset( school, BASE_FONT, 14, FontStyle.Regular, 0 );
                sbPrinter.Append( Get_PT1000_ACommand( "E", xPos, yPos, school ) );
            }
            yPos += ( DELTA_Y + 12 );

            if ( title.Length > 0 )
            {
                xPos = Calc_PT1000_CenterOffset( title, BASE_FONT, 10, FontStyle.Regular, 0 );
                sbPrinter.Append( Get_PT1000_ACommand( "C", xPos, yPos, title ) );
            }

            if ( photo != null )
            {
                sbPrinter.Append( Get_PT1000_Image( photo, new Rectangle( 450, 300, 200, 300 ) ) );
            }

            //
            // End composing the code
            //
            sbPrinter.Append( Get_PT1000_ACommand( "E" ) );
            sbPrinter.Append( Get_PT1000_ACommand( "~P1" ) );

            //
            // return the report
            return sbPrinter.ToString();
        }

        /// <summary>
        /// Same algorithm as Calc_LP2844_WrapText, but the width limit is 761.25 dots, the same
        /// width Calc_PT1000_CenterOffset uses. The same text can therefore wrap to more lines here
        /// than on the LP2844.
        /// </summary>
        private string[] Calc_PT1000_WrapText( string input, string fontName, float fontSize, FontStyle fontStyle )
        {
            Graphics g = Graphics.FromHwnd( System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle );
            Font textFont = new Font( fontName, fontSize, fontStyle, GraphicsUnit.Pixel );

            float dpi = PT1000_DPI;
            float maxDeviceWidth = 761.25f;

            string remainder = input;

            ArrayList lines = new ArrayList();
            char[] breakChars = new char[] { ' ', '\r', '\t' };

            // normalize line breaks to \r
            remainder = remainder.Replace( "\r\n", "\r" );
            remainder = remainder.Replace( "\n", "\r" );

            while ( remainder.Length > 0 )
            {
                //
                // test the length 
                string testString = remainder;
                while ( testString.Length > 0 && ( ( g.MeasureString( testString, textFont ).Width * dpi / g.DpiX ) > maxDeviceWidth ) )
                {
                    //
                    // try to wrap at blank space
                    int blankPosition = testString.LastIndexOfAny( breakChars );
                    if ( blankPosition >= 0 )
                        testString = testString.Substring( 0, blankPosition ).TrimEnd(breakChars);
                    else
                        testString = testString.Substring( 0, testString.Length - 1 );
                }

                //
                // handle return as terminator character
                int termPosition = testString.IndexOf( '\r' );
                if ( termPosition > 0 )
                    testString = testString.Substring( 0, termPosition );

                lines.Add( testString );
                remainder = remainder.Substring( testString.Length ).TrimStart( breakChars );
            }

            g.Dispose();
            textFont.Dispose();
            return (string[])lines.ToArray( typeof( string ) );
        }

        /// <summary>
        /// Same resize and bit packing as Get_LP2844_Image, with two differences: pure white
        /// (255,255,255) clears a bit while every other color sets it, and the height is derived
        /// from the computed width instead of rect.Width. The result is a Q header line followed by
        /// the raw bytes in code page 850, ending in \r\n.
        /// </summary>
        string Get_PT1000_Image( Image photo, Rectangle rect )
        {
            //
            // resize image inside rect
            Size imageSize = photo.Size;
            Size resizeImageSize = new Size();
            resizeImageSize.Width = Math.Min( rect.Width, rect.Height * imageSize.Width / imageSize.Height );
            // Using the computed width keeps the aspect ratio. For a 640x480 photo in a 200x300
            // box, the width is 200 and the height is min(300, 200 * 480 / 640 = 150) = 150.
            resizeImageSize.Height = Math.Min( rect.Height, resizeImageSize.Width * imageSize.Height / imageSize.Width );

            Bitmap resizedPhoto = BitmapFilters.ResizeBitmapPixels( photo, resizeImageSize );
            Bitmap ditheringPhoto = BitmapFilters.Dither( resizedPhoto, 128, Color.Black, Color.White, BitmapFilters.enumDitheringAlgorithm.JarvisJudiceNinke );

            //
            // generate the raw output
            int width = ditheringPhoto.Width;
            int height = ditheringPhoto.Height;
            int blockWidth = ( width + 7 ) / 8;
            int blockHeight = height;
            int blockByteCount = blockWidth * blockHeight;

            byte[] img_data = new byte[blockByteCount];
            for ( int y = 0; y < height; y++ )
            {
                for ( int x = 0; x < width; x++ )
                {
                    Color pixel = ditheringPhoto.GetPixel( x, y );

                    //
                    // compute the coords
                    int xx = x / 8;
                    int xi = x % 8;

                    //
                    // evaluate pixel
                    if ( pixel == Color.FromArgb( 255, 255, 255 ) )
                    {
                        img_data[y * blockWidth + xx] &= (byte)~( 128 >> xi );
                    }
                    else
                        img_data[y * blockWidth + xx] |= (byte)( 128 >> xi );
                }
            }
            resizedPhoto.Dispose();
            ditheringPhoto.Dispose();

            //
            // send to printer
            string cmd = string.Format( "Q{0},{1},{2},{3}\r", rect.X, rect.Y, blockWidth, blockHeight );
            cmd += string.Format( "{0}\r\n", Encoding.GetEncoding(850).GetString( img_data ) );
            return cmd;
        }

        /// <summary>
        /// Centers text on 761.25 dots and then adds offset. For example, 150 pixels at 96 DPI is
        /// 317.2 dots, so (761.25 - 317.2) / 2 - 20 = 202.0 and the result is 202. Negative results
        /// become 0.
        /// </summary>
        private int Calc_PT1000_CenterOffset( string inText, string fontName, float fontSize, FontStyle fontStyle, float offset )
        {
            float pt1000_width = 761.25f;

            Graphics g = Graphics.FromHwnd( System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle );
            Font textFont = new Font( fontName, fontSize, fontStyle, GraphicsUnit.Pixel );
            int xPos = (int)( ( pt1000_width - g.MeasureString( inText, textFont ).Width * PT1000_DPI / g.DpiX ) / 2f + offset );
            g.Dispose();
            textFont.Dispose();
            if ( xPos < 0 )
                return 0;

            return xPos;
        }

        /// <summary>
        /// Every PT1000 line ends in \r\n. A null or empty command becomes one space, so a blank
        /// field value still takes its own line in the sequence.
        /// </summary>
        private string Get_PT1000_ACommand( string command )
        {
            string cmd = ( string.IsNullOrEmpty( command ) ? " " : command );
            return cmd + "\r\n";
        }

        private string Get_PT1000_ACommand( string fontType, int xPos, int yPos, int varIndex )
        {
            // Produces A{font},{x},{y},1,1,0,0,^V{nn}, a field that shows a stored variable.
            string cmd = "A" + fontType + "," + xPos.ToString() + "," + yPos.ToString() + ",1,1,0,0,^V" + varIndex.ToString( "00" ) + "\r\n";
            return cmd;
        }

        private string Get_PT1000_ADataCommand( string fontType, int xPos, int yPos, int deltaData, string inText, int varIndex )
        {
            int dataXPos = xPos + deltaData;
            
            // Writes a label and variable pair in font fontType. The value goes deltaData dots to
            // the right, for example 48 + 200 = 248 on the badge form.
            string cmd = "A" + fontType + "," + xPos.ToString() + "," + yPos.ToString() + ",1,1,0,0," + inText + "\r\n";
            cmd += "A" + fontType + "," + dataXPos.ToString() + "," + yPos.ToString() + ",1,1,0,0,^V" + varIndex.ToString( "00" ) + "\r\n";
            return cmd;
        }

        private string Get_PT1000_ATDataCommand( int fontSize, int xPos, int yPos, int deltaData, string inText, int varIndex )
        {
            int dataXPos = xPos + deltaData;
            // The AT form repeats fontSize twice, for example 26,26 on the pass form. The value
            // follows at xPos + deltaData, such as 48 + 135 = 183.
            string cmd = "AT," + xPos.ToString() + "," + yPos.ToString() + "," + fontSize.ToString() + "," + fontSize.ToString() + ",0,0,0,0," + inText + "\r\n";
            cmd += "AT," + dataXPos.ToString() + "," + yPos.ToString() + "," + fontSize.ToString() + "," + fontSize.ToString() + ",0,0,0,0,^V" + varIndex.ToString( "00" ) + "\r\n";
            return cmd;
        }

        private string Get_PT1000_ATBDataCommand( int fontSize, int xPos, int yPos, int deltaData, string inText, int varIndex )
        {
            int dataXPos = xPos + deltaData;
            // Identical to Get_PT1000_ATDataCommand except that one field reads "0B" instead of
            // "0".
            string cmd = "AT," + xPos.ToString() + "," + yPos.ToString() + "," + fontSize.ToString() + "," + fontSize.ToString() + ",0,0B,0,0," + inText + "\r\n";
            cmd += "AT," + dataXPos.ToString() + "," + yPos.ToString() + "," + fontSize.ToString() + "," + fontSize.ToString() + ",0,0B,0,0,^V" + varIndex.ToString( "00" ) + "\r\n";
            return cmd;
        }

        string Get_PT1000_ACommand( string fontType, int xPos, int yPos, string inText )
        {
            // Writes fixed text at a position in a named font. The text is placed on the command
            // line with no quotes or escaping.
            string cmd = "A" + fontType + "," + xPos.ToString() + "," + yPos.ToString() + ",1,1,0,0," + inText + "\r\n";
            return cmd;
        }

        string Get_PT1000_ATCommand( int fontSize, int xPos, int yPos, string optionalSetting, string inText )
        {
            // optionalSetting is appended after "0,0". Passing "B", as the pass school line does,
            // gives the same "0B" field as Get_PT1000_ATBDataCommand, and passing "" gives the
            // plain AT form.
            string cmd = "AT," + xPos.ToString() + "," + yPos.ToString() + "," + fontSize.ToString() + "," + fontSize.ToString() + ",0,0" + optionalSetting + ",0,0," + inText + "\r\n";
            return cmd;
        }
        #endregion

        #region Windows Printing
                
        /// <summary>
        /// Copies the pass into the pd_ fields, masking the ID, and prints one page through
        /// PrintDocument with 10-unit margins and pd_PrintPage as the handler. Any exception from
        /// Print, such as an unknown printer name, becomes false. An empty PrinterName returns
        /// false without printing.
        /// </summary>
        private bool Print_Windows_Pass( string school, string reason, string StudentExtID, string LastName, string FirstName, string EntryTime, string EntryDate, string During, string ActionType, string ActionDate, string Detention, string Note, int totEntries, int curMerit, int totMerit )
        {
            //
            // save values to be printed by the page handler
            //
            this.pd_school = school;
            this.pd_reason = reason;
            this.pd_StudentID = GetMaskedStudentID(StudentExtID);
            this.pd_Entries = totEntries.ToString();
            this.pd_LastName = LastName;
            this.pd_FirstName = FirstName;
            this.pd_EntryTime = EntryTime;
            this.pd_EntryDate = EntryDate;
            this.pd_During = During;
            this.pd_ActionType = ActionType;
            this.pd_ActionDate = ActionDate;
            this.pd_Detention = Detention;
            this.pd_Note = Note;
            this.pd_CurrentMerit = curMerit;
            this.pd_TotalMerit = totMerit;

            //
            // print the late report
            PrintDocument pd = new PrintDocument();
            if ( !string.IsNullOrEmpty( PrinterName ) )
            {
                pd.PrinterSettings.PrinterName = PrinterName;
                pd.DefaultPageSettings.Margins = new Margins( 10, 10, 10, 10 );
                // The handler has to be attached before Print, because Print raises PrintPage on
                // this instance and the handler reads the pd_ fields that were just set.
                pd.PrintPage += new PrintPageEventHandler( pd_PrintPage );
                try
                {
                    pd.Print();
                }
                catch
                {
                    return false;
                }                
            }
            else
            {
                return false;
            }

            //
            // assume all is OK
            return true;
        }

        /// <summary>
        /// prints the late report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pd_PrintPage( object sender, PrintPageEventArgs e )
        {
            //
            // set the fonts
            //
            Font fontMSLabels = new Font( BASE_FONT, 9 );
            // These fonts are in points, while the raw printer paths use pixel-unit fonts only for
            // measuring.
            Font fontMSLabelsSmall = new Font( BASE_FONT, 7 );
            Font fontMSData = new Font( BASE_FONT, 16, FontStyle.Bold );
            Font fontMSDataS = new Font( BASE_FONT, 9, FontStyle.Bold );

            //
            // total width of the paper
            int pw = 400;

            //
            // total width of the paper within margins
            int mw = pw - e.PageSettings.Margins.Right - e.PageSettings.Margins.Left;

            //
            // left boundary line where the text is drawn
            int lb = e.MarginBounds.Left;

            //
            // left boundary for the multi-line text
            int lb1 = lb + lb/8;

            //
            // left boundary for the data text in the paper
            int lbd = lb + lb/4;

            //
            // right boundary line for the data
            int rb = mw/2;

            //
            // right boundary for the data text in the paper
            int rbd = rb + 5;

            //
            // yPos on the paper
            int yp = 20;

            //
            // spacing used in the Windows version
            const int dwLabel = 80;

            //
            // reusable pen, lines drawn between sections
            Pen pen = new Pen( Brushes.Black, 1 );

            //
            // first section - school title
            //
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            // The school and reason are centered within a box from lb to mw. Each row then moves
            // down by one font height.
            e.Graphics.DrawString( this.pd_school, fontMSData, Brushes.Black,
                new RectangleF( lb, yp, mw - lb, fontMSData.Height ), sf );

            yp += fontMSData.Height;
            e.Graphics.DrawString( this.pd_reason, fontMSDataS, Brushes.Black,
                new RectangleF( lb, yp, mw - lb, fontMSDataS.Height ), sf );

            yp += fontMSDataS.Height + 5;

            e.Graphics.DrawLine( pen, lb, yp, mw, yp );

            yp += 5;

            // Rows use two columns. Labels are at lb and rbd, and each value sits 80 units to the
            // right of its label.
            e.Graphics.DrawString( Properties.Resources.strPassStudentIDNo, fontMSLabels, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_StudentID, fontMSLabels, Brushes.Black, lb + dwLabel, yp );
            e.Graphics.DrawString( Properties.Resources.strPassEntries, fontMSLabels, Brushes.Black, rbd, yp );
            e.Graphics.DrawString( pd_Entries, fontMSLabels, Brushes.Black, rbd + dwLabel, yp );
            
            yp += fontMSDataS.Height;

            e.Graphics.DrawString( Properties.Resources.strPassLastName, fontMSLabels, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_LastName, fontMSLabels, Brushes.Black, lb + dwLabel, yp );

            e.Graphics.DrawString( Properties.Resources.strPassFirstName, fontMSLabels, Brushes.Black, rbd, yp );
            e.Graphics.DrawString( pd_FirstName, fontMSLabels, Brushes.Black, rbd + dwLabel, yp );

            yp += fontMSDataS.Height;

            e.Graphics.DrawString( Properties.Resources.strPassEntryTime, fontMSLabels, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_EntryTime, fontMSLabels, Brushes.Black, lb + dwLabel, yp );
            e.Graphics.DrawString( Properties.Resources.strPassEntryDate, fontMSLabels, Brushes.Black, rbd, yp );
            e.Graphics.DrawString( pd_EntryDate, fontMSLabels, Brushes.Black, rbd + dwLabel, yp );

            yp += fontMSDataS.Height;

            e.Graphics.DrawString( Properties.Resources.strPassDuring, fontMSLabels, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_During, fontMSLabels, Brushes.Black, lb + dwLabel, yp );

            yp += fontMSDataS.Height + 4;
            
            e.Graphics.DrawString( Properties.Resources.strPassActionType, fontMSDataS, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_ActionType, fontMSDataS, Brushes.Black, lb + dwLabel, yp );

            yp += fontMSDataS.Height + 2;

            e.Graphics.DrawString( Properties.Resources.strPassActionDate, fontMSDataS, Brushes.Black, lb, yp );
            e.Graphics.DrawString( pd_ActionDate, fontMSDataS, Brushes.Black, lb + dwLabel, yp );

            yp += fontMSDataS.Height + 3;
            
            //
            // second section - custom data
            //
            e.Graphics.DrawString( this.pd_Detention, fontMSLabelsSmall, Brushes.Black,
                new RectangleF( lb1, yp, mw - lbd, fontMSLabelsSmall.Height * 2 ), sf );

            yp += (2 * fontMSLabelsSmall.Height) + 5;

            // The note box is five lines tall, but yp moves down only four lines, so a fifth note
            // line can overlap the merit text.
            e.Graphics.DrawString( this.pd_Note, fontMSLabelsSmall, Brushes.Black,
                new RectangleF( lb1, yp, mw - lbd, fontMSLabelsSmall.Height * 5 ), sf );

            yp += (4 * fontMSLabelsSmall.Height) + 3;

            //
            // merits
            Font fontMerit14 = new Font( BASE_FONT, 14, FontStyle.Bold );
            if ( ( pd_CurrentMerit != 0 ) || ( pd_TotalMerit != 0 ) )
            {
                string curMeritStr = ( pd_CurrentMerit == 0 ? "0" : ( pd_CurrentMerit > 0 ? "+" : string.Empty ) + pd_CurrentMerit.ToString() );
                string merit = Properties.Resources.strPassCurrentMerit + " " + curMeritStr + "    " + Properties.Resources.strPassTotalMerit + " " + pd_TotalMerit.ToString();

                e.Graphics.DrawString( merit, fontMerit14, Brushes.Black,
                    new RectangleF( lb1, yp, mw - lbd, fontMSDataS.Height * 5 ), sf );
            }

            // yp moves down by the merit font height even when the merit line is not drawn, so the
            // barcode position does not depend on the merit values.
            yp += fontMerit14.Height;

            //
            // draw the barcode
            //
            const int barcodeHeight = 30;
            // The barcode is centered on rb, the middle of the printable width, and encodes the
            // masked ID. Its drawn height is fixed at 30.
            PrintBarcode( e.PageSettings.PrinterSettings.PrinterName, e.Graphics, rb, yp, barcodeHeight, pd_StudentID, false, true );
            yp += barcodeHeight + fontMSDataS.Height;

            fontMSLabels.Dispose();
            fontMSLabelsSmall.Dispose();
            fontMSData.Dispose();
            fontMSDataS.Dispose();
            fontMerit14.Dispose();
            pen.Dispose();
            sf.Dispose();

            // The pass always fits one page, so no more pages are requested.
            e.HasMorePages = false;
        }

        /// <summary>
        /// prints the temporary badge on a Windows printer
        /// </summary>
        private bool PrintWindowsTempBadge( string school, string title, string StudentExtID, string LastName, string FirstName, DateTime PrintDate, DateTime ExpiryDate, Image photo )
        {
            // The fields are static because pd_TempPrintPage is static. They must all be set
            // before pd.Print(), which calls the handler right away.
            tempSchool = school;
            tempTitle = title;
            tempStudentID = GetMaskedStudentID(StudentExtID);
            tempLastName = LastName;
            tempFirstName = FirstName;
            tempPrintTime = PrintDate.ToString( "hh:mm:ss tt" );
            tempPrintDate = PrintDate.ToString( "ddd, MMM d, yyyy" );
            tempExpiryDate = ExpiryDate.ToString( "ddd, MMM d, yyyy" );
            tempPhoto = photo;

            PrintDocument pd = new PrintDocument();
            if ( !string.IsNullOrEmpty( PrinterName ) )
            {
                // No margins are set here, unlike the pass. The badge handler places everything
                // from fixed page coordinates instead.
                pd.PrinterSettings.PrinterName = PrinterName;

                pd.PrintPage += new PrintPageEventHandler( pd_TempPrintPage );
                try
                {
                    pd.Print();
                }
                catch
                {
                    return false;
                }                                
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// prints the temporary badge page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void pd_TempPrintPage( object sender, PrintPageEventArgs e )
        {
            // PaperSize.Width is in hundredths of an inch, so paper 2.5 inches wide or narrower
            // uses the narrow layout. For example, a width of 250 is narrow and 400 is wide.
            bool isNarrow = e.PageSettings.PaperSize.Width <= 250;

            RectangleF bounds = new RectangleF( new PointF( 0, 0 ), isNarrow ? new SizeF( 194, 281 ) : new SizeF( 400, 300 ) );
            // Inflate by -8, -2 moves the box in on each side. Narrow becomes X 8, Y 2, 178x277,
            // and wide becomes 384x296, then moves down to Y 42.
            bounds.Inflate( new SizeF( -8, -2 ) );            
            if ( !isNarrow ) bounds.Y += 40;
            
            // School ID
            StringFormat sf1 = new StringFormat();
            sf1.Alignment = StringAlignment.Center;
            sf1.LineAlignment = StringAlignment.Near;

            float ftSize = 10;
            Font fontSchool = new Font( BASE_FONT, ftSize, FontStyle.Bold );
            // The school font starts at 10 points and shrinks by 0.5 until the text is narrower
            // than the box. For example, text that measures too wide at 10 is tried again at 9.5,
            // then 9, and so on.
            while ( true )
            {
                SizeF sz = e.Graphics.MeasureString( tempSchool, fontSchool );
                if ( sz.Width < bounds.Width )
                    break;

                ftSize -= 0.5f;
                // After the first shrink, fonts are created without the Bold style.
                fontSchool = new Font( BASE_FONT, ftSize );
            }

            e.Graphics.DrawString( tempSchool, fontSchool, Brushes.Black, bounds, sf1 );
            
            //
            // Pass Title
            Font fontTitle = new Font( BASE_FONT, 9, FontStyle.Bold );
            int lefX = 12;
            int rightX = 60;

            // Every following row is 12 units (lefX) lower than the one before. The label box
            // starts 12 in from the left, and its data box is 60 (rightX) further right.
            bounds = new RectangleF( bounds.X, bounds.Y + 15, bounds.Width, bounds.Height - 15 );
            e.Graphics.DrawString( tempTitle, fontTitle, Brushes.Black, bounds, sf1 );

            //
            // change right column position
            if ( !isNarrow )
                bounds.X += 60;
            
            fontTitle = new Font( BASE_FONT, 7 );
            Font fontTitleData = new Font( BASE_FONT, 7, FontStyle.Bold );

            bounds = new RectangleF( bounds.X + lefX, bounds.Y + 18, bounds.Width - lefX, bounds.Height - 18 );
            RectangleF boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX,  bounds.Height );
            sf1.Alignment = StringAlignment.Near;
            sf1.LineAlignment = StringAlignment.Near;

            // drawing ID No.
            e.Graphics.DrawString( Properties.Resources.strPassStudentIDNo, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempStudentID, fontTitleData, Brushes.Black, boundsData, sf1 );

            // drawing L Name
            bounds = new RectangleF( bounds.X, bounds.Y + lefX, bounds.Width, bounds.Height - lefX );
            boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX, bounds.Height );
            e.Graphics.DrawString( Properties.Resources.strPassLastName, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempLastName, fontTitleData, Brushes.Black, boundsData, sf1 );

            // drawing F Name
            bounds = new RectangleF( bounds.X, bounds.Y + lefX, bounds.Width, bounds.Height - lefX );
            boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX, bounds.Height );
            e.Graphics.DrawString( Properties.Resources.strPassFirstName, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempFirstName, fontTitleData, Brushes.Black, boundsData, sf1 );

            // drawing Print Time
            bounds = new RectangleF( bounds.X, bounds.Y + lefX, bounds.Width, bounds.Height - lefX );
            boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX, bounds.Height );
            e.Graphics.DrawString( Properties.Resources.strPassIssueTime, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempPrintTime, fontTitleData, Brushes.Black, boundsData, sf1 );

            // drawing Print Date
            bounds = new RectangleF( bounds.X, bounds.Y + lefX, bounds.Width, bounds.Height - lefX );
            boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX, bounds.Height );
            e.Graphics.DrawString( Properties.Resources.strPassIssueDate, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempPrintDate, fontTitleData, Brushes.Black, boundsData, sf1 );

            float imgBoxCenter = 0;

            //
            // Student Photo
            if ( tempPhoto != null )
            {
                // The photo is drawn 100 units tall with its width scaled to keep the aspect
                // ratio, and it is centered in the box. For example, a 300x400 photo becomes 75
                // wide.
                bounds = new RectangleF( bounds.X, bounds.Y + (1.5f * lefX), bounds.Width, bounds.Height - ( 1.5f * lefX ) );

                float imgHeight = 100;
                float imgWidth = tempPhoto.Width * imgHeight / tempPhoto.Height;
                float imgX = bounds.X + (bounds.Width - imgWidth) / 2;
                float imgY = bounds.Y;

                RectangleF imgBox = new RectangleF( imgX, imgY, imgWidth, imgHeight );
                e.Graphics.DrawImage( tempPhoto, imgBox );

                if ( !isNarrow )
                {
                    // imgBoxCenter is used only by the wide layout, to center the barcode
                    // vertically on the photo.
                    imgBoxCenter = bounds.Y + imgHeight / 2;
                }

                bounds = new RectangleF( bounds.X, imgBox.Bottom + ( 0.5f * lefX ), bounds.Width, bounds.Height - imgBox.Height - ( 0.5f * lefX ) );
            }
            else
            {
                // Without a photo, the wide barcode is centered on the middle of the remaining box
                // and the expiry row moves down by 24.
                if ( !isNarrow )
                    imgBoxCenter = bounds.Y + bounds.Height / 2;
            
                bounds = new RectangleF( bounds.X, bounds.Y + (2 * lefX), bounds.Width, bounds.Height - (2 * lefX) );
            }

            //
            // Temp Badge Expiry Date
            fontTitle = new Font( BASE_FONT, 8 );
            fontTitleData = new Font( fontTitle, FontStyle.Bold );
            boundsData = new RectangleF( bounds.X + rightX, bounds.Y, bounds.Width - rightX, bounds.Height );

            e.Graphics.DrawString( Properties.Resources.strPassExpires, fontTitle, Brushes.Black, bounds, sf1 );
            e.Graphics.DrawString( tempExpiryDate, fontTitleData, Brushes.Black, boundsData, sf1 );
           
            //
            // add 12 px between last text and barcode,
            // assuming top to bottom
            //
            bounds = new RectangleF( bounds.X, bounds.Y + lefX, bounds.Width, bounds.Height );

            sf1.Alignment = StringAlignment.Center;
            sf1.LineAlignment = StringAlignment.Near;

            //
            // print the barcode
            bounds.Height = Math.Max(bounds.Height, 15);
            int barCodeHeight = isNarrow ? 30 : 50;
            // Narrow badges center a 30-unit barcode under the expiry row. Wide badges draw a
            // 50-unit barcode from X bounds.X + 12, vertically centered on imgBoxCenter.
            float barCodeX = isNarrow ? ( bounds.X + bounds.Width / 2 ) : ( bounds.X + lefX );
            float barCodeY = isNarrow ? bounds.Y : ( imgBoxCenter - barCodeHeight / 2 );
            PrintBarcode( e.PageSettings.PrinterSettings.PrinterName, e.Graphics, barCodeX, barCodeY, barCodeHeight, tempStudentID, false, isNarrow );
      
            e.HasMorePages = false;
        }

        //
        // sends a font file to the printer
        private void SendFontToPrinter( string fontFileName )
        {
            try
            {
                if ( !DirectPrinter.SendFileToPrinter( "<< Font Init - " + fontFileName + " >>",
                    PrinterName, System.Windows.Forms.Application.StartupPath + @"\Fonts\" + fontFileName + ".bin" ) )
                {
                    throw new ApplicationException( "Error loading Fonts in printer " + PrinterName );
                }
            }
            catch
            {
                throw new ApplicationException( "Error loading Fonts in printer " + PrinterName );
            }
        }
        
        #region Barcoding interface calls

        // get the default printer name
        private static string DefaultPrinterName()
        {
            string printerName = null;
            PrinterSettings settings = new PrinterSettings();
            try
            {
                try
                {
                    printerName = settings.PrinterName;
                }
                catch
                {
                    printerName = string.Empty;
                }
            }
            finally
            {
                settings = null;
            }

            return printerName;
        }

        //
        // draws the barcode, optionally centered
        private static void PrintBarcode( string printerName, Graphics g, float x, float y, int height, string data, bool showText, bool isCentered )
        {
            IDAutomation.Windows.Forms.LinearBarCode.Barcode barcode = new IDAutomation.Windows.Forms.LinearBarCode.Barcode();
             
            //
            // to picture object
            barcode.Resolution = IDAutomation.Windows.Forms.LinearBarCode.Barcode.Resolutions.Screen;
            barcode.ResolutionPrinterToUse = printerName;
            barcode.DataToEncode = data;
            barcode.SymbologyID = IDAutomation.Windows.Forms.LinearBarCode.Barcode.Symbologies.Code39;
            barcode.ApplyTilde = false;
            barcode.FitControlToBarcode = false;
            barcode.TopMarginCM = "1";
            barcode.LeftMarginCM = "2";
            barcode.XDimensionCM = "0.3";
            barcode.Font = new System.Drawing.Font( BASE_FONT, 48 );
            barcode.BackColor = System.Drawing.Color.White;
            barcode.ForeColor = System.Drawing.Color.Black;
            barcode.RotationAngle = IDAutomation.Windows.Forms.LinearBarCode.Barcode.RotationAngles.Normal;
            barcode.TextFontColor = System.Drawing.Color.Black;
            barcode.BarHeightCM = "3";
            barcode.CheckCharacter = true;
            barcode.CheckCharacterInText = false;
            barcode.CODABARStartChar = "A";
            barcode.CODABARStopChar = "B";
            barcode.Code128Set = IDAutomation.Windows.Forms.LinearBarCode.Barcode.Code128CharacterSets.A;
            barcode.NarrowToWideRatio = "2";
            barcode.PostnetHeightShort = "1.27";
            barcode.PostnetHeightTall = "3.226";
            barcode.PostnetSpacing = "0.66";
            barcode.ShowText = showText;
            barcode.ShowTextLocation = IDAutomation.Windows.Forms.LinearBarCode.Barcode.HRTextPositions.Bottom;
            barcode.TextMarginCM = "1";
            barcode.UPCESystem = "1";

            //
            // print to graphics object
            int width = (int)((barcode.Picture.Width * 100) / barcode.Picture.HorizontalResolution / 12);
            // width / 2 uses integer division, so a width of 105 shifts the image 52 to the left.
            float xPos = isCentered ? x - width/2 : x;
            g.DrawImage( barcode.Picture, xPos, y, width, height );

            // The barcode is disposed after drawing. Its Font property is never disposed here.
            barcode.Dispose();
        }
        #endregion
        #endregion
        /// <summary>
        /// Replaces the last characters of id with the mask. For example, id "123456" with mask
        /// "**" gives "1234**". When the mask is longer than the id, only the mask's last id.Length
        /// characters are kept, so "ABCDE" over "123" gives "CDE". An empty mask returns id
        /// unchanged. id must not be null.
        /// </summary>
        private string GetMaskedStudentID( string id )
        {
            //Replaces the last chars of id with the contents of MaskStudentID
            //read from the CurrentUser registry key
            //
            string studentID = id;

            //
            // read from registry current selection
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Lorvirix ID\\SelbeLor6");
            string mask;

            if (key != null)
            {
                // The cast needs a string value. A value of any other registry type would make the
                // cast throw.
                mask = (string)key.GetValue("MaskStudentID");
                if (mask != null)
                {
                    MaskStudentID = mask;
                }
                key.Close();
            }

            mask = MaskStudentID;
            int maskLen = Math.Min(mask.Length, id.Length);
            if (maskLen > 0)
            {
                if (mask.Length > maskLen)
                    mask = mask.Remove(0, mask.Length - maskLen);

                studentID = id.Substring(0, id.Length - maskLen) + mask;
            }

            return studentID;
        }
    }
}
