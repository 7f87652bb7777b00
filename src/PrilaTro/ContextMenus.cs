using System;
using System.Windows.Forms;

namespace PrilaTro
{
    /// <summary>
    /// The tray icon's context menu.
    /// </summary>
    class ContextMenus
    {
        public ContextMenuStrip Create()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem item;

            // Reprint the last job; ProcessIcon enables it while there is one to reprint.
            item = new ToolStripMenuItem();
            item.Text = "Reprint";
            item.Tag = "Reprint";
            item.Enabled = false;
            item.Click += new EventHandler(Reprint_Click);
            menu.Items.Add(item);

            // Reset the LP2844 fonts: they are sent again with the next LP2844 job.
            item = new ToolStripMenuItem();
            item.Text = "Reset Printer Fonts";
            item.Click += new EventHandler(ResetFonts_Click);
            menu.Items.Add(item);

            // Calibrate the PT1000 pass printer.
            item = new ToolStripMenuItem();
            item.Text = "Calibrate Printer";
            item.Click += new EventHandler(Calibrate_Click);
            menu.Items.Add(item);

            menu.Items.Add(new ToolStripSeparator());

            // Exit.
            item = new ToolStripMenuItem();
            item.Text = "Exit";
            item.Click += new EventHandler(Exit_Click);
            menu.Items.Add(item);

            return menu;
        }

        void Reprint_Click(object sender, EventArgs e)
        {
            ProcessIcon.ReprintLastCommand();
        }

        void ResetFonts_Click(object sender, EventArgs e)
        {
            LateReportPrinter.Reset_LP2844();
        }

        void Calibrate_Click(object sender, EventArgs e)
        {
            LateReportPrinter.SendCalibrationCommand_PT1000(ProcessIcon.PassPrinterName);
        }

        void Exit_Click(object sender, EventArgs e)
        {
            // Ends Program's message loop; Program then disposes the tray icon.
            Application.Exit();
        }
    }
}
