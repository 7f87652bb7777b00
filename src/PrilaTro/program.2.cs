using System;
using System.Linq;
using System.Windows.Forms;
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
                // Only the first argument is checked; any other arguments start the tray normally.
                if (args[0] == "-exit")
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    // Matches by process name and excludes itself, so every other running copy of
                    // this executable is ended.
                    var processList = Process.GetProcesses().Where(x => x.Id != currentProcess.Id && x.ProcessName == currentProcess.ProcessName);
                    foreach (Process thisProcess in processList)
                    {
                        thisProcess.Kill();
                    }
                    return;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Disposing removes the tray icon once Application.Run returns.
            using (ProcessIcon pi = new ProcessIcon())
            {
                pi.Display();
                // No main form: the message loop runs until Application.Exit is called elsewhere.
                Application.Run();
            }
        }


    }
}
