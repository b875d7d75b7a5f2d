/*
 * Drives MainForm's flash, clear and detect actions against a bus folder in which each file is a
 * device and the bytes sent to it pile up. The tests then split those bytes into fixed-size
 * reports and check their header and data bytes, along with the text the form shows. Each test
 * gets a fresh form and a fresh random bus folder, made known to the device classes through
 * BBFLASHER_USB.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BBFlasher.Tests
{
    // One class, so that the tests, which each point BBFLASHER_USB at a bus folder of their own,
    // never run at the same time.
    public class FlasherTests
    {
        /// <summary>
        /// A new random folder under the temp directory for each test instance, so a test never
        /// sees device files left by another.
        /// </summary>
        readonly string bus = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly MainForm form = new MainForm();

        public FlasherTests()
        {
            Directory.CreateDirectory(bus);
            // This must be set before any flashUtils is made, because the device classes read
            // BBFLASHER_USB each time they look at the bus.
            Environment.SetEnvironmentVariable("BBFLASHER_USB", bus);
        }

        string Plug(string device)
        {
            string path = Path.Combine(bus, device);
            // An empty file is a plugged-in device whose sent bytes start from zero, which Reports
            // relies on.
            File.WriteAllBytes(path, new byte[0]);
            return path;
        }

        string Hex(params string[] records)
        {
            // The HEX file goes beside the bus folder, not in it, so it is never listed as a
            // device.
            string path = Path.Combine(bus, "..", Path.GetRandomFileName() + ".hex");
            File.WriteAllLines(path, records);
            return path;
        }

        string Shown(string control)
        {
            return form.Controls.Find(control, true)[0].Text;
        }

        static byte[][] Reports(string device, int size)
        {
            byte[] sent = File.ReadAllBytes(device);
            // A leftover byte count means a report of the wrong size. For example, two GP blocks
            // give 266 bytes, which split at 133 into two reports.
            Assert.Equal(0, sent.Length % size);
            return Enumerable.Range(0, sent.Length / size).Select(r => sent.Skip(r * size).Take(size).ToArray()).ToArray();
        }

        [Fact]
        public void FlashGP_SendsEach128ByteBlockAsAFeatureReport()
        {
            string gp = Plug("16C0_0A5F");
            string hex = Hex(":0400000001020304F2", ":02009000AABB09", ":00000001FF");
            form.FlashGPFile(hex);

            byte[][] reports = Reports(gp, 133);
            Assert.Equal(2, reports.Length);
            // In the first block, report byte 2 is followed by address 0x0000 low byte first, then
            // a zero, then the four data bytes; unfilled bytes are 0xff.
            Assert.Equal(new byte[] { 2, 0x00, 0x00, 0, 1, 2, 3, 4, 0xff }, reports[0].Take(9));
            Assert.Equal(new byte[] { 2, 0x80, 0x00 }, reports[1].Take(3));
            // The two bytes at 0x90 land 0x10 into the second block's data, past its four header
            // bytes.
            Assert.Equal(new byte[] { 0xff, 0xAA, 0xBB, 0xff }, reports[1].Skip(4 + 0x0f).Take(4));
            Assert.EndsWith("Done." + Environment.NewLine, Shown("textBoxgp"));

            // The button is let go during the first block, so every send fails from then on.
            form.Controls.Find("textBoxgp", true)[0].TextChanged += (sender, e) => File.Delete(gp);
            form.FlashGPFile(hex);
            Assert.Contains("Button was released prematurely", Shown("textBoxgp"));
        }

        [Fact]
        public void FlashGPA_SendsEachPageInThreeCommandsAndEndsWithCommand5()
        {
            string gpa = Plug("16C0_04FB");
            form.FlashGPAFile(Hex(":03000000010203F7", ":00000001FF"));

            // Erase, three data reports, write page, erase next page, then command 5.
            byte[][] reports = Reports(gpa, 65);
            Assert.Equal(7, reports.Length);
            // The first data report carries the image bytes 1, 2, 3 after a seven-byte header.
            // Across the three data reports, the third byte steps 0, 58, 116 and the seventh byte
            // steps 64, 64, 18.
            Assert.Equal(new byte[] { 0, 3, 0x00, 0x00, 0x01, 0x00, 64, 1, 2, 3, 0xff }, reports[1].Take(11));
            Assert.Equal(new byte[] { 0, 3, 58, 0x00, 0x01, 0x00, 64 }, reports[2].Take(7));
            Assert.Equal(new byte[] { 0, 3, 116, 0x00, 0x01, 0x00, 18 }, reports[3].Take(7));
            Assert.Equal(new byte[] { 0, 3, 0x00, 0x00, 0x05, 0x11, 7 }, reports[4].Take(7));
            Assert.Equal(new byte[] { 0, 5, 0xff }, reports[6].Take(3));
            Assert.EndsWith("Done." + Environment.NewLine, Shown("textBoxgpa"));

            // The device drops out during the first of two pages and is back for the second.
            int dots = 0;
            // The handler fires on every change of the box's text during the run. The first change
            // removes the device file, and any later change puts it back empty.
            form.Controls.Find("textBoxgpa", true)[0].TextChanged += (sender, e) =>
            {
                if (++dots == 1) File.Delete(gpa); else File.WriteAllBytes(gpa, new byte[0]);
            };
            form.FlashGPAFile(Hex(":03000000010203F7", ":01008000AAD5", ":00000001FF"));
            Assert.EndsWith("Failed to Write, lost device" + Environment.NewLine, Shown("textBoxgpa"));
        }

        [Fact]
        public void ClearEEprom_SendsOneCommand4Report()
        {
            string gpa = Plug("16C0_04FB");
            form.buttonClearEEprom_Click(null, EventArgs.Empty);

            byte[][] reports = Reports(gpa, 65);
            Assert.Single(reports);
            Assert.Equal(new byte[] { 0, 4, 0, 0, 0x41, 0, 0x41 }, reports[0].Take(7));
            Assert.EndsWith("Done." + Environment.NewLine, Shown("textBoxgpa"));
        }

        [Fact]
        public void Detect_FindsBridgeAndAirByTheirUsbNames()
        {
            form.buttonDetect_Click(null, EventArgs.Empty);
            // With an empty bus, neither device is found.
            Assert.Equal("Bridge: not found, AIR: not found", Shown("labelDetect"));

            // Devices are recognised by their file names alone.
            Plug("ATm32U4DFU");
            Plug("ATmega32U2");
            form.buttonDetect_Click(null, EventArgs.Empty);
            Assert.Equal("Bridge: found, AIR: found", Shown("labelDetect"));
        }

        [Fact]
        public void WithoutADevice_NothingIsSentAndTheUserIsTold()
        {
            string hex = Hex(":0100000001FE");
            // Plugging and unplugging at once leaves the bus folder in place but with no device in
            // it.
            File.Delete(Plug("16C0_0A5F"));
            form.FlashGPFile(hex);
            Assert.Contains("Not in Update mode", Shown("textBoxgp"));

            form.FlashGPAFile(hex);
            form.buttonClearEEprom_Click(null, EventArgs.Empty);
            Assert.Contains("Not in Update mode", Shown("textBoxgpa"));
            Assert.Contains("No GPA in Update mode found.", Shown("textBoxgpa"));
            // None of the three attempts creates a device file.
            Assert.Empty(Directory.GetFiles(bus));
        }

        [Fact]
        public void AnImageEndingAbove30720_IsRefused()
        {
            string gp = Plug("16C0_0A5F");
            string gpa = Plug("16C0_04FB");
            // The two bytes at 0x77FF put the last byte at 0x7800, which is 30720, so the end
            // address is 30721.
            string hex = Hex(":0277FF00FFFF8A", ":00000001FF");

            form.FlashGPFile(hex);
            form.FlashGPAFile(hex);
            Assert.Contains("File Too large", Shown("textBoxgp"));
            Assert.Contains("File Too large", Shown("textBoxgpa"));
            // Nothing is sent to either device once the size check fails.
            Assert.Empty(File.ReadAllBytes(gp));
            Assert.Empty(File.ReadAllBytes(gpa));
        }

        [Fact]
        public void ReadHex_KeepsDataRecordsUpToTheEndOfFileRecord()
        {
            int startAddr, endAddr;
            byte[] data = new flashUtils().ReadHex(Hex(
                ":020000040000FA",
                ":020010001122BB",
                ":0100200033AC",
                ":00000001FF",
                ":01003000448B"), out startAddr, out endAddr);

            // Start is the lowest data address and end is one past the highest, so bytes at 0x10,
            // 0x11 and 0x20 give 0x10 and 0x21.
            Assert.Equal(0x10, startAddr);
            Assert.Equal(0x21, endAddr);
            Assert.Equal(new byte[] { 0xff, 0x11, 0x22, 0xff }, data.Skip(0x0f).Take(4));
            Assert.Equal(0x33, data[0x20]);
            // The record after the end-of-file record is dropped, so 0x30 keeps the fill value
            // 0xff.
            Assert.Equal(0xff, data[0x30]);
            Assert.Equal(0xff, data[0]);
        }
    }
}
