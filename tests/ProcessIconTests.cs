/*
 * Tests the tray: its menu, the port and printer settings read from the fixture's registry values,
 * daily log rotation, the bounded status list with its reprint entries, and reprinting from the
 * menu and the status dialog. Menu items are read and clicked through ProgramFixture.OnTray, so
 * each control is touched on the thread that owns it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PrilaTro.Tests
{
    [Collection("Program")]
    public class ProcessIconTests
    {
        /// <summary>
        /// Fails early if the tray icon is not shown or has no icon, before handing back the menu
        /// items.
        /// </summary>
        static ToolStripItemCollection MenuItems()
        {
            NotifyIcon ni = ProgramFixture.TrayIcon();
            Assert.True(ni.Visible);
            Assert.NotNull(ni.Icon);
            return ni.ContextMenuStrip.Items;
        }

        static ToolStripItem ReprintItem()
        {
            // Reprint is found by its Tag, not by its text.
            return MenuItems().Cast<ToolStripItem>().Single(item => (string)item.Tag == "Reprint");
        }

        static bool ReprintEnabled()
        {
            // Enabled is read on the tray thread through Invoke, not on the test thread.
            return ProgramFixture.OnTray(() => ReprintItem().Enabled);
        }

        static void Click(string text)
        {
            // Single makes a missing or duplicated menu text fail the test.
            ProgramFixture.OnTray(() => { MenuItems().Cast<ToolStripItem>().Single(item => item.Text == text).PerformClick(); });
        }

        [Fact]
        public void Start_ShowsTheTrayMenuAndAnswersOnItsPort()
        {
            // The empty text is the menu separator.
            Assert.Equal(new[] { "Reprint", "Reset Printer Fonts", "Calibrate Printer", "", "Exit" },
                MenuItems().Cast<ToolStripItem>().Select(item => item.Text).ToArray());
            Assert.Equal("60024", ProcessIcon.PortNumber);
            // The printer name and the Y flag come from the registry values the fixture writes at
            // start.
            Assert.Equal(ProgramFixture.PassPrinter, ProcessIcon.PassPrinterName);
            Assert.Equal("Y", ProcessIcon.TempBadgeUseLP2844Code);

            var response = ProgramFixture.Get("dummy.gif");
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("image/gif", response.Content.Headers.ContentType.MediaType);
            // The body must begin with the GIF signature bytes.
            Assert.StartsWith("GIF", System.Text.Encoding.ASCII.GetString(response.Content.ReadAsByteArrayAsync().Result, 0, 3));
        }

        [Fact]
        public void DailyLog_RotatesAnEarlierDaysLogAndKeeps30HistoryFiles()
        {
            string logFile = ProcessIcon.GetLogFileName();
            string logDirectory = Path.GetDirectoryName(logFile);
            ProcessIcon.AddPrintStatus("line of today");
            // Each logged line carries " - Printing " before the message and ends with CRLF.
            Assert.Contains(" - Printing line of today\r\n", File.ReadAllText(logFile));

            // Old history is removed, then one file is written for each day from 2 to 32 days
            // back.
            foreach (string file in Directory.GetFiles(logDirectory, "PrintDispatcher.*.log"))
                File.Delete(file);
            for (int day = 2; day <= 32; day++)
                File.WriteAllText(Path.Combine(logDirectory, "PrintDispatcher." + DateTime.Today.AddDays(-day).ToString("yyyyMMdd") + ".log"), "old");
            // Backdating the current log to yesterday and clearing lastLogFileInit makes the next
            // write check the log again and rotate it.
            File.SetLastWriteTime(logFile, DateTime.Today.AddDays(-1).AddHours(9));
            typeof(ProcessIcon).GetField("lastLogFileInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);

            ProcessIcon.AddPrintStatus("first line of a new day");

            // The rotated file takes the date of its last write, yesterday.
            string yesterday = Path.Combine(logDirectory, "PrintDispatcher." + DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + ".log");
            Assert.Contains("line of today", File.ReadAllText(yesterday));
            Assert.DoesNotContain("line of today", File.ReadAllText(logFile));
            string[] history = Directory.GetFiles(logDirectory, "PrintDispatcher.*.log");
            // Yesterday's file plus 31 older ones make 32. Pruning keeps 30, so the files from 31
            // and 32 days back are gone and the one from 30 days back stays.
            Assert.Equal(30, history.Length);
            Assert.DoesNotContain(history, f => f.EndsWith(DateTime.Today.AddDays(-31).ToString("yyyyMMdd") + ".log"));
            Assert.Contains(history, f => f.EndsWith(DateTime.Today.AddDays(-30).ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void StatusList_KeepsTheNewest50AndReprintFindsTheNewestJob()
        {
            ProcessIcon.ClearPrintStatus();
            // An empty list has no job to reprint.
            Assert.Null(ProcessIcon.FindReprintLastCommand());
            var command = new BrowserPrinting.PrintPassCommand();
            // 55 job lines, every tenth carrying reprint data, then one error line make 56 lines.
            for (int i = 1; i <= 55; i++)
                ProcessIcon.AddPrintStatus("job " + i, true, i % 10 == 0 ? new ReprintDataInfo(command, "id" + i, "p" + i) : null);
            ProcessIcon.AddPrintStatus("an error line");

            string[] lines = ProgramFixture.StatusLines();
            // Trimming to ReprintListCount drops the oldest six, so the list now starts at job 7.
            Assert.Equal(ProcessIcon.ReprintListCount, lines.Length);
            Assert.EndsWith("Printing job 7", lines[0]);
            // The newest entry with reprint data is job 50, even though an error line was added
            // after it.
            Assert.Equal("p50", ProcessIcon.FindReprintLastCommand().parameter);
            Assert.True(ReprintEnabled());

            ProcessIcon.ClearPrintStatus();
            Assert.Empty(ProgramFixture.StatusLines());
            // Clearing the list also disables Reprint.
            Assert.False(ReprintEnabled());
        }

        [Fact]
        public void TrayMenu_ReprintsTheLastJobAndResetsTheFonts()
        {
            ProcessIcon.ClearPrintStatus();
            ProgramFixture.ClearSpool();
            // a print on the HTTP thread changes the menu on the tray's UI thread
            var changedOn = new System.Collections.Generic.List<Thread>();
            // The handler records which thread raises each change of Reprint's Enabled state.
            ProgramFixture.OnTray(() => { ReprintItem().EnabledChanged += (sender, e) => changedOn.Add(Thread.CurrentThread); });
            Assert.Equal(200, (int)ProgramFixture.Get("printpass?text=" + Uri.EscapeDataString(ProgramFixture.PassText("55501", 1))).StatusCode);
            Assert.True(ReprintEnabled());
            // Exactly one change was raised, and it came on the tray thread.
            Assert.Equal(new[] { ProgramFixture.TrayThread }, changedOn);

            Click("Reprint");

            // Reprint sends the same pass to the same printer, giving a second document.
            Assert.Equal(2, ProgramFixture.Documents(ProgramFixture.PassPrinter).Count(d => d == "Pass - Student ID 55501"));
            Assert.EndsWith("Reprinting Pass for Student 55501 on printer: PassPrinter", ProgramFixture.StatusLines().Last());

            // the fonts go to an LP2844 once, and again after "Reset Printer Fonts"
            ProgramFixture.Post("printtempbadge", new System.Collections.Generic.Dictionary<string, string> { { "text", PrintingTests.BadgeText("55502") } });
            // The badge post has already sent the fonts once; clearing the spool leaves only what
            // the reprint sends.
            ProgramFixture.ClearSpool();
            Click("Reprint");
            // Reprinting the badge does not resend fonts that are already loaded.
            Assert.DoesNotContain(ProgramFixture.Documents(ProgramFixture.BadgePrinter), d => d.StartsWith("<< Font Init"));
            Click("Reset Printer Fonts");
            Click("Reprint");
            // After the reset, all six font documents go out again with the reprint.
            Assert.Equal(6, ProgramFixture.Documents(ProgramFixture.BadgePrinter).Count(d => d.StartsWith("<< Font Init")));

            Click("Calibrate Printer");
            // Calibrate sends one sensor command to the pass printer.
            Assert.Equal("~S,SENSOR\r\n", ProgramFixture.Document(ProgramFixture.PassPrinter, "<< PT1000 Command >>"));
        }

        [Fact]
        public void StatusDialog_ListsTheJobsReprintsAJobAndClears()
        {
            ProcessIcon.ClearPrintStatus();
            ProgramFixture.ClearSpool();
            ProgramFixture.Get("printpass?text=" + Uri.EscapeDataString(ProgramFixture.PassText("66601", 1)));
            // The error line has no reprint data, so the dialog cannot reprint it.
            ProcessIcon.AddPrintStatus("Error printing pass for student 66602");

            using (FormPrintDispatchStatus dialog = new FormPrintDispatchStatus())
            {
                dialog.Show();
                // DoEvents lets the shown form process its pending messages before the list is
                // read.
                Application.DoEvents();
                ListBox list = (ListBox)Control(dialog, "listStatus");
                Button reprint = (Button)Control(dialog, "buttonReprint");
                Assert.Equal(ProgramFixture.StatusLines(), list.Items.Cast<string>().ToArray());

                // Index 1 is the error line and leaves Reprint disabled; index 0 is the pass job.
                list.SelectedIndex = 1;
                Assert.False(reprint.Enabled);
                list.SelectedIndex = 0;
                Assert.True(reprint.Enabled);
                reprint.PerformClick();
                // The reprint adds its own status line, making three.
                Assert.Equal(3, list.Items.Count);
                Assert.Equal(2, ProgramFixture.Documents(ProgramFixture.PassPrinter).Count(d => d == "Pass - Student ID 66601"));

                ((Button)Control(dialog, "buttonClear")).PerformClick();
                // DoEvents again lets the dialog apply the clear before the list is checked.
                Application.DoEvents();
                Assert.Empty(list.Items);
                dialog.Close();
            }
        }

        static Control Control(Form form, string name)
        {
            return form.Controls.Find(name, false).Single();
        }
    }
}
