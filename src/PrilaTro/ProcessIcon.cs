/*
 * Runs a system-tray utility that hosts a localhost HTTP command dispatcher for print commands,
 * and keeps a log plus a capped list of recent print statuses. The constructor reads the port from
 * app settings, loads printer settings from the current user's registry into static fields, and
 * then starts the dispatcher with the pass, temp-badge and buffer-text commands. Commands report
 * through AddPrintStatus, which writes to a daily-rotated log file, appends to PrintStatusList
 * under a lock and raises EventPrintReceived. Display sets up the tray icon and subscribes the
 * handler that enables the Reprint menu item. ReprintLastCommand finds the newest entry that has
 * reprint data and runs that command's Print again.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using HttpServer;
using IDAutomation;
using BrowserPrinting;

namespace PrilaTro
{
    class ProcessIcon : IDisposable
    {
        public static string PassPrinterName = string.Empty;
        public static string PassUseLP2844Code = string.Empty;
        public static string TempBadgePrinterName = string.Empty;
        public static string TempBadgeUseLP2844Code = string.Empty;
        /// <summary>
        /// Default port, replaced in the constructor by the PortNumber app setting when that
        /// setting is present.
        /// </summary>
        public static string PortNumber = "60024";
        static NotifyIcon ni;
        HttpCommandDispatcher mCmdDispatcher = new HttpCommandDispatcher(Properties.Resources.dummy);
        /// <summary>
        /// Holds StatusDataInfo entries with the oldest first; it is written from HTTP threads and
        /// the UI, and writers lock on the list itself.
        /// </summary>
        public static ArrayList PrintStatusList = new ArrayList();
        /// <summary>
        /// Cap on PrintStatusList: when a 51st entry is added, index 0 is removed.
        /// </summary>
        public const int ReprintListCount = 50;

        public ProcessIcon()
        {
            // Instantiate the NotifyIcon object.
            ni = new NotifyIcon();

            // AppSettings returns null for a missing key, and the next line falls back to the
            // default.
            PortNumber = System.Configuration.ConfigurationSettings.AppSettings["PortNumber"];
            PortNumber = string.IsNullOrEmpty(PortNumber) ? "60024" : PortNumber;

            // Settings are loaded before the dispatcher starts, so the first request already sees
            // the printer names.
            LoadPrinterNamesFromRegistry();

            StartHttpCommandDispatcher();
        }
        
        public void Dispose()
        {
            ni.Dispose();
        }


        #region Logging

        /// <summary>
        /// logFileName stays null until InitLogFile runs; the MinValue date makes the first call do
        /// the full setup.
        /// </summary>
        private static string logFileName = null;
        private static DateTime lastLogFileInit = DateTime.MinValue;

        /// <summary>
        /// Any error from setup or the write is swallowed, so logging can never fail a print;
        /// callers supply their own line endings.
        /// </summary>
        public static void LogFileMessage(string msg)
        {
            try
            {
                InitLogFile();
                File.AppendAllText(logFileName, msg);
            }
            catch (Exception)
            {

            }
        }

        public static string GetLogFileName()
        {
            InitLogFile();
            return logFileName;
        }
        #endregion


        public void Display()
        {
            // Put the icon in the system tray and allow it react to mouse clicks.			
            ni.MouseClick += new MouseEventHandler(ni_MouseClick);
            ni.Icon = PrilaTro.Properties.Resources.PrilaTro;
            ni.Text = "Hero Print Dispatcher System Tray Utility";
            ni.Visible = true;

            // Attach a context menu.
            ni.ContextMenuStrip = new ContextMenus().Create();
            // The menu's window is made here, on the UI thread, so that a print on an HTTP thread
            // can hand the menu's update to this thread.
            IntPtr menuHandle = ni.ContextMenuStrip.Handle;

            ProcessIcon.EventPrintReceived += ProcessIcon_EventPrintReceived;
        }

        //Reprint Options - disable the menu if needed
        void ProcessIcon_EventPrintReceived()
        {
            // Raised on the HTTP thread too; the menu is only read and changed on the UI thread.
            if (ni.ContextMenuStrip.InvokeRequired)
            {
                // Re-runs this handler asynchronously on the UI thread, so the HTTP thread that
                // raised the event does not wait.
                ni.ContextMenuStrip.BeginInvoke(new DelegateNoArgument(ProcessIcon_EventPrintReceived));
                return;
            }

            // Enables the first item tagged "Reprint" only when some status entry still carries
            // reprint data.
            foreach (ToolStripItem item in ni.ContextMenuStrip.Items)
            {
                if (item.Tag != null)
                {
                    if ((string)item.Tag == "Reprint")
                    {
                        item.Enabled = (FindReprintLastCommand() == null) ? false : true;
                        break;
                    }
                }
            }
        }

        void LoadPrinterNamesFromRegistry()
        {
            // If the key is missing, all four settings stay empty, and PrintTempBadgeCommand then
            // skips printing.
            Microsoft.Win32.RegistryKey _regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Lorvirix ID\SelbeLor6");
            if (_regKey != null)
            {
                //Printers
                string _stringRegValue = (string)_regKey.GetValue("DispatcherPassPrinter");
                if (_stringRegValue != null)
                    PassPrinterName = _stringRegValue;

                _stringRegValue = (string)_regKey.GetValue("DispatcherPassUseLP2844Code");
                if (_stringRegValue != null)
                    PassUseLP2844Code = _stringRegValue;

                _stringRegValue = (string)_regKey.GetValue("DispatcherTempBadgePrinter");
                if (_stringRegValue != null)
                    TempBadgePrinterName = _stringRegValue;

                _stringRegValue = (string)_regKey.GetValue("DispatcherTempBadgeUseLP2844Code");
                if (_stringRegValue != null)
                    TempBadgeUseLP2844Code = _stringRegValue;
                _regKey.Close();
            }
        }

        void StartHttpCommandDispatcher()
        {
            mCmdDispatcher.AddResourceLocator(new ImageLocator(PrilaTro.Properties.Resources.ResourceManager));

            mCmdDispatcher.AddCommand(new BrowserPrinting.PrintPassCommand());
            mCmdDispatcher.AddCommand(new BrowserPrinting.PrintTempBadgeCommand());
            mCmdDispatcher.AddCommand(new BufferTextCommand());
            // Commands are added before Start so they are all registered before the first request
            // arrives.
            mCmdDispatcher.Start("http://localhost:" + PortNumber + "/");
        }


        /// <summary>
        /// ShowDialog still pumps messages, so tray clicks arrive while the status form is open;
        /// this flag keeps a second form from opening.
        /// </summary>
        private bool isPrintDispatchStatusLoaded = false;
        void ni_MouseClick(object sender, MouseEventArgs e)
        {
            // Handle mouse button clicks.
            if (e.Button == MouseButtons.Left)
            {
                if (!isPrintDispatchStatusLoaded)
                {
                    isPrintDispatchStatusLoaded = true;
                    FormPrintDispatchStatus _state = new FormPrintDispatchStatus();
                    _state.ShowDialog();
                    _state.Dispose();
                    isPrintDispatchStatusLoaded = false;
                }
            }
        }

        //Log file management
        private static void InitLogFile()
        {
            //Only check disk files once per day.  If it's the same date, it's been call and done.
            if (lastLogFileInit.Date == DateTime.Today.Date)
                return;
            // The stamp is set before the disk work, so only the first call on each new day does
            // the rotation.
            lastLogFileInit = DateTime.Now;
            int maxNumHistoryFiles = 30;

            string logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelbeLor");
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            logFileName = Path.Combine(logDirectory, "PrintDispatcher.log");

            if (File.Exists(logFileName))
            {
                //rename any previous history
                DateTime lastWriteTime = File.GetLastWriteTime(logFileName);
                // A log last written on an earlier day is renamed to PrintDispatcher.yyyyMMdd.log
                // using that day's date; if that name already exists, the current file stays in
                // place and keeps growing.
                if (lastWriteTime.Date < DateTime.Today)
                {
                    string newHistoryFileName = "PrintDispatcher." + lastWriteTime.ToString("yyyyMMdd") + ".log";
                    if (!File.Exists(Path.Combine(logDirectory, newHistoryFileName)))
                    {
                        File.Move(logFileName, Path.Combine(logDirectory, newHistoryFileName));
                    }

                    //Clean up old history files
                    string wildcardHistoryLogFiles = "PrintDispatcher.????????.log";
                    // The yyyyMMdd part makes a plain string sort put the oldest files first.
                    string[] filesArray = Directory.GetFiles(logDirectory, wildcardHistoryLogFiles);
                    if (filesArray.Length > 0)
                    {
                        //Sort to guarantee oldest files are first.
                        Array.Sort(filesArray);

                        //Leave requested number of newest files in history
                        int loopend = filesArray.Length - maxNumHistoryFiles;
                        for (int index = 0; index < loopend; index++)
                        {
                            File.Delete(filesArray[index]);
                        }
                    }
                }
            }
        }

        #region Reprint Options

        //Clear Print Status
        public static void ClearPrintStatus()
        {
            lock (PrintStatusList)
            {
                PrintStatusList.Clear();
            }
            // Raised after clearing so the menu handler disables Reprint.
            FireEventPrintReceived();
        }

        //Add Print Status
        public static void AddPrintStatus(string message)
        {
            AddPrintStatus(message, true, null);
        }

        public static void AddPrintStatus(string printMessage, bool isPrinting, ReprintDataInfo reprintData)
        {
            // Builds a line of date, 12-hour time, "Printing" or "Reprinting", then the caller's
            // message; the same text goes to the log and to the list.
            string msg = DateTime.Now.ToString("MM/dd/yyyy") + " " + DateTime.Now.ToString("hh:mm:ss tt") + " - " + (isPrinting ? "Printing" : "Reprinting") + " " + printMessage;
            LogFileMessage(msg + "\r\n");

            //add to list
            lock (PrintStatusList)
            {
                PrintStatusList.Add(new StatusDataInfo(msg, reprintData));

                while (PrintStatusList.Count > ReprintListCount)
                    PrintStatusList.RemoveAt(0);
            }

            // Reprints do not raise the event here; ReprintLastCommand raises it itself after the
            // reprint.
            if (isPrinting)
                FireEventPrintReceived();
        }

        //...EventPrintReceived
        public delegate void DelegateNoArgument();
        private static DelegateNoArgument mEventPrintReceived;
        /// <summary>
        /// Lock-free subscribe and unsubscribe: each accessor builds the new delegate and retries
        /// CompareExchange until no other thread changed the field in between.
        /// </summary>
        public static event DelegateNoArgument EventPrintReceived
        {
            add
            {
                DelegateNoArgument previousEventHandler, currentEventHandler;
                do
                {
                    previousEventHandler = mEventPrintReceived;
                    DelegateNoArgument newEventHandler = (DelegateNoArgument)Delegate.Combine(previousEventHandler, value);
                    currentEventHandler = System.Threading.Interlocked.CompareExchange<DelegateNoArgument>(ref mEventPrintReceived, newEventHandler, previousEventHandler);
                } while (currentEventHandler != previousEventHandler);
            }
            remove
            {
                DelegateNoArgument previousEventHandler, currentEventHandler;
                do
                {
                    previousEventHandler = mEventPrintReceived;
                    DelegateNoArgument newEventHandler = (DelegateNoArgument)Delegate.Remove(previousEventHandler, value);
                    currentEventHandler = System.Threading.Interlocked.CompareExchange<DelegateNoArgument>(ref mEventPrintReceived, newEventHandler, previousEventHandler);
                } while (currentEventHandler != previousEventHandler);
            }
        }
        /// <summary>
        /// Handlers run synchronously on the caller's thread, which can be an HTTP thread; this is
        /// why the menu handler marshals to the UI thread.
        /// </summary>
        private static void FireEventPrintReceived()
        {
            if (mEventPrintReceived != null)
                mEventPrintReceived();
        }
        /////EventPrintReceived

        //Reprint From Command
        public static bool ReprintFromCommand(ReprintDataInfo reprintData)
        {
            if (reprintData != null)
            {
                // Passing false makes the status line say "Reprinting"; any exception from Print
                // propagates to the caller.
                reprintData.command.Print(reprintData.parameter, false);
                return true;
            }
            else
                return false;
        }


        //reprint from last command
        public static ReprintDataInfo FindReprintLastCommand()
        {
            // Scans from newest to oldest and returns the first non-null reprint data, or null
            // when the list is empty or no entry has any.
            ReprintDataInfo reprintData = null;
            //find last command to be reprinted
            if(PrintStatusList.Count > 0)
            {
                lock (PrintStatusList)
                {
                    for (int index = PrintStatusList.Count - 1; index >= 0; index--)
                    {
                        reprintData = ((StatusDataInfo)PrintStatusList[index]).reprintData;
                        if (reprintData != null)
                        {
                            break;
                        }
                    }
                }
            }
            return reprintData;
        }


        public static bool ReprintLastCommand()
        {
            bool success = false;
            ReprintDataInfo reprintData = FindReprintLastCommand();

            if (reprintData != null)
            {
                 success = ReprintFromCommand(reprintData);
            }

            // Raised whether or not anything was printed, so the Reprint menu state is refreshed
            // either way.
            FireEventPrintReceived();

            return success;
        }

        #endregion
    }
}
