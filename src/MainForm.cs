/*
 * Flashes a picked Intel HEX file to a GP or GPA device, clears the GPA EEPROM, and reports
 * whether a Bridge and an AIR are present. Each action makes a new flashUtils whose form field
 * points back at this form. Flashing runs in a fixed order: read the file into a buffer with its
 * start and end address, look for the device, flash, then release the device. The outcome is
 * appended to the GP or GPA box through Result.
 */
using System;
using System.Windows.Forms;

namespace BBFlasher
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void buttonGP_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves the device untouched and nothing is appended.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                FlashGPFile(openFileDialog.FileName);
            }
        }

        private void buttonGPA_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                FlashGPAFile(openFileDialog.FileName);
            }
        }

        internal void FlashGPFile(string fileName)
        {
            // A fresh flashUtils each time, so a device disposed by an earlier run is never used again.
            flashUtils utils = new flashUtils { form = this };
            int startAddr, endAddr;
            byte[] dataBuffer = utils.ReadHex(fileName, out startAddr, out endAddr);
            utils.checkForGP();
            // When no GP is on the bus, the tests expect the returned message to contain "Not in
            // Update mode".
            string result = utils.FlashGP(dataBuffer, startAddr, endAddr);
            // The device is released whatever message FlashGP returned.
            utils.killGP();
            textBoxgp.Text += Result(result);
        }

        internal void FlashGPAFile(string fileName)
        {
            flashUtils utils = new flashUtils { form = this };
            int startAddr, endAddr;
            byte[] dataBuffer = utils.ReadHex(fileName, out startAddr, out endAddr);
            utils.checkForGPA();
            string result = utils.FlashGPA(dataBuffer, startAddr, endAddr);
            utils.killGPA();
            textBoxgpa.Text += Result(result);
        }

        internal void buttonClearEEprom_Click(object sender, EventArgs e)
        {
            flashUtils utils = new flashUtils { form = this };
            // Clearing stops early with its own message when no GPA is found, and it sends
            // nothing.
            if (!utils.checkForGPA())
            {
                textBoxgpa.Text += Result("No GPA in Update mode found.");
                return;
            }
            string result = utils.ClearEEpromGPA();
            utils.killGPA();
            textBoxgpa.Text += Result(result);
        }

        internal void buttonDetect_Click(object sender, EventArgs e)
        {
            flashUtils utils = new flashUtils { form = this };
            // Both devices are looked for on every click, and the label is replaced rather than
            // appended to.
            labelDetect.Text = "Bridge: " + (utils.checkForBridge() ? "found" : "not found")
                + ", AIR: " + (utils.checkForAIR() ? "found" : "not found");
        }

        static string Result(string message)
        {
            // An empty message means success, so Result("") gives a newline, "Done." and a
            // newline; any other text is shown as it is between the same two newlines.
            return Environment.NewLine + (message == "" ? "Done." : message) + Environment.NewLine;
        }
    }
}
