using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PrilaTro.Tests
{
    /// <summary>
    /// The program's tray, started once as Program starts it, with a pass printer on PT1000 codes
    /// and a badge printer on LP2844 codes at the printer stand-in (test.runsettings sets its
    /// folder, WINSPOOL_DIR, and the home that holds the registry and the log).
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const string PassPrinter = "PassPrinter";
        public const string BadgePrinter = "BadgePrinter";
        public static readonly string SpoolDir = Environment.GetEnvironmentVariable("WINSPOOL_DIR");

        internal ProcessIcon Icon;
        /// <summary>
        /// The tray's UI thread, which runs the message loop as Program's main thread does.
        /// </summary>
        public static Thread TrayThread;

        public ProgramFixture()
        {
            foreach (string printer in new[] { PassPrinter, BadgePrinter })
                Directory.CreateDirectory(Path.Combine(SpoolDir, printer));

            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Lorvirix ID\SelbeLor6");
            key.SetValue("DispatcherPassPrinter", PassPrinter);
            key.SetValue("DispatcherPassUseLP2844Code", "N");
            key.SetValue("DispatcherTempBadgePrinter", BadgePrinter);
            key.SetValue("DispatcherTempBadgeUseLP2844Code", "Y");
            key.SetValue("MaskStudentID", "**");
            key.Close();

            // The fonts are read beside the running exe, which for tests is the test host.
            string fonts = Path.Combine(Application.StartupPath, "Fonts");
            Directory.CreateDirectory(fonts);
            foreach (string font in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts")))
                File.Copy(font, Path.Combine(fonts, Path.GetFileName(font)), true);

            ManualResetEvent shown = new ManualResetEvent(false);
            TrayThread = new Thread(() =>
            {
                Icon = new ProcessIcon();
                Icon.Display();
                shown.Set();
                Application.Run();
                Icon.Dispose();
            });
            TrayThread.SetApartmentState(ApartmentState.STA);
            TrayThread.Start();
            shown.WaitOne();
        }

        public void Dispose()
        {
            OnTray(Application.ExitThread);
            TrayThread.Join();
        }

        /// <summary>
        /// Runs on the tray's UI thread, after what was handed to that thread before.
        /// </summary>
        public static T OnTray<T>(Func<T> action)
        {
            return (T)TrayIcon().ContextMenuStrip.Invoke(action);
        }

        public static void OnTray(MethodInvoker action)
        {
            TrayIcon().ContextMenuStrip.Invoke(action);
        }

        public static NotifyIcon TrayIcon()
        {
            return (NotifyIcon)typeof(ProcessIcon).GetField("ni", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// The app setting UsePT1000Code as LateReportPrinter holds it; the tests have no config
        /// file, so the code's defaults hold and this stands for the setting.
        /// </summary>
        public static void SetUsePT1000Code(bool value)
        {
            typeof(LateReportPrinter).GetField("usePT1000Code", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        public static void ClearSpool()
        {
            foreach (string file in Directory.GetFiles(SpoolDir, "*", SearchOption.AllDirectories))
                File.Delete(file);
        }

        /// <summary>
        /// The names of the documents that reached the printer, in order, without their number.
        /// </summary>
        public static string[] Documents(string printer)
        {
            return Directory.GetFiles(Path.Combine(SpoolDir, printer)).OrderBy(f => f)
                .Select(f => Path.GetFileName(f).Substring(5)).ToArray();
        }

        public static string Document(string printer, string name)
        {
            string file = Directory.GetFiles(Path.Combine(SpoolDir, printer)).OrderBy(f => f).Last(f => f.EndsWith(" " + name));
            return Encoding.GetEncoding(850).GetString(File.ReadAllBytes(file));
        }

        public static string[] StatusLines()
        {
            lock (ProcessIcon.PrintStatusList)
                return ProcessIcon.PrintStatusList.Cast<StatusDataInfo>().Select(s => s.message).ToArray();
        }

        public static HttpResponseMessage Get(string pathAndQuery)
        {
            using (HttpClient client = new HttpClient())
                return client.GetAsync("http://localhost:" + ProcessIcon.PortNumber + "/" + pathAndQuery).Result;
        }

        public static HttpResponseMessage Post(string command, Dictionary<string, string> form)
        {
            using (HttpClient client = new HttpClient())
                return client.PostAsync("http://localhost:" + ProcessIcon.PortNumber + "/" + command, new FormUrlEncodedContent(form)).Result;
        }

        /// <summary>
        /// A pass as a page sends it, and its text parameter: the JSON escaped once.
        /// </summary>
        public static string PassText(string studentID, int copies)
        {
            return Uri.EscapeDataString(new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "school", "Northwind High" }, { "reason", "Late to class" }, { "StudentExtID", studentID },
                { "LastName", "Doe" }, { "FirstName", "Jane" }, { "EntryTime", "08:15 AM" }, { "EntryDate", "12/13/2026" },
                { "During", "Period 1" }, { "ActionType", "Warning" }, { "ActionDate", "12/14/2026" },
                { "Detention", "Lunch detention" }, { "Note", "See the office" },
                { "nCopies", copies }, { "totEntries", 3 }, { "curMerit", -1 }, { "totMerit", 5 }
            }));
        }

        public static System.Drawing.Bitmap Photo()
        {
            System.Drawing.Bitmap photo = new System.Drawing.Bitmap(40, 60);
            for (int y = 0; y < 60; y++)
                for (int x = 0; x < 40; x++)
                    photo.SetPixel(x, y, System.Drawing.Color.FromArgb(x * 6, x * 6, y * 4));
            return photo;
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
