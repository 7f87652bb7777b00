/*
 * Shows a copy of ProcessIcon's shared status list in a list box, keeping entries parallel to the
 * box's items so a selected index finds its StatusDataInfo. The list loads when the form opens and
 * again whenever ProcessIcon raises EventPrintReceived, which the form subscribes to only while it
 * is open. Reprint is enabled only for a selected entry that has reprint data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace PrilaTro
{
    /// <summary>
    /// The status dialog: the recent jobs, reprint of the chosen one, clear and the log.
    /// </summary>
    public partial class FormPrintDispatchStatus : Form
    {
        // the entries shown, in the order of the list box
        private List<StatusDataInfo> entries = new List<StatusDataInfo>();

        public FormPrintDispatchStatus()
        {
            InitializeComponent();
        }

        private void FormPrintDispatchStatus_Load(object sender, EventArgs e)
        {
            LoadStatusList();
            ProcessIcon.EventPrintReceived += ProcessIcon_EventPrintReceived;
        }

        private void FormPrintDispatchStatus_FormClosed(object sender, FormClosedEventArgs e)
        {
            ProcessIcon.EventPrintReceived -= ProcessIcon_EventPrintReceived;
        }

        // Raised on the HTTP thread: the list is reloaded on the UI thread.
        void ProcessIcon_EventPrintReceived()
        {
            BeginInvoke(new MethodInvoker(LoadStatusList));
        }

        private void LoadStatusList()
        {
            entries.Clear();
            // The lock is held only while copying the shared list, so it cannot change during
            // enumeration; the box is then filled from the copy outside the lock.
            lock (ProcessIcon.PrintStatusList)
            {
                foreach (StatusDataInfo entry in ProcessIcon.PrintStatusList)
                    entries.Add(entry);
            }

            listStatus.BeginUpdate();
            listStatus.Items.Clear();
            foreach (StatusDataInfo entry in entries)
                listStatus.Items.Add(entry.message);
            listStatus.EndUpdate();
            // Clearing the items leaves SelectedIndex at -1, so after each reload the reprint
            // button stays off until an item is chosen again.
            UpdateReprintButton();
        }

        private void UpdateReprintButton()
        {
            int index = listStatus.SelectedIndex;
            buttonReprint.Enabled = index >= 0 && entries[index].reprintData != null;
        }

        private void listStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateReprintButton();
        }

        private void buttonReprint_Click(object sender, EventArgs e)
        {
            int index = listStatus.SelectedIndex;
            if (index >= 0)
            {
                ProcessIcon.ReprintFromCommand(entries[index].reprintData);
                // The reload shows any status entry the reprint added.
                LoadStatusList();
            }
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            ProcessIcon.ClearPrintStatus();
        }

        private void buttonViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Process.Start opens the log with the program the shell associates with its file
                // type; a missing file or association ends in the warning box.
                Process.Start(ProcessIcon.GetLogFileName());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
