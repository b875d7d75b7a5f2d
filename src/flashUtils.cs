/*
 * Uploads firmware from Intel HEX files to two kinds of USB HID device and checks which USB
 * devices are present. ReadHex fills a 0xff-padded buffer and reports the address range it used.
 * FlashGP or FlashGPA then takes that buffer and range, rounds the range to whole 128-byte pages
 * and sends it page by page, adding a dot to a named TextBox on form for each page. Before an
 * upload the caller must run checkForGP or checkForGPA so that deviceGP or deviceGPA is set, and
 * must give form a text box named textBoxgp or textBoxgpa.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using USBInterface;

namespace BBFlasher
{
    class flashUtils
    {
        /// <summary>
        /// FlashGP reuses this buffer for every page and sends 133 of its 516 bytes. Byte 3 and
        /// byte 132 are never written, so they stay 0.
        /// </summary>
        byte[] outputReportBuffer = new byte[516];

        public USBDevice deviceGP;
        public USBDevice deviceGPA;
        public bool sendGP(int length, bool continues = true)
        {
            // Sends length + 1 + 4 bytes, so a 128-byte block goes out as a 133-byte feature
            // report. A failed send is tried once more through the call with continues set, which
            // returns true when its send fails as well.
            if(deviceGP.SendFeatureReport(outputReportBuffer, (length + 1 + 4), false))
            {
                // With continues false, the outcome rests only on this second call's own send.
                // With continues true, no second send happens.
                return continues || sendGP(length, true);
            }

            return false;
        }


        public void killGP()
        {
            // Dispose leaves deviceGP non-null, so FlashGP's null check still passes afterwards.
            if(deviceGP != null)
                deviceGP.Dispose();
        }

        public void killGPA()
        {
            if(deviceGPA != null)
                deviceGPA.Dispose();
        }


        public bool checkForGP()
        {
            try
            {
                // The device counts as present only when the constructor does not throw. On a
                // throw the assignment never happens, so deviceGP keeps any device set by an
                // earlier check.
                deviceGP = new USBDevice(
                              0x16C0,
                              0x0A5F,
                              null,
                              true,
                              16);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        public bool checkForGPA()
        {
            try
            {
                // As in checkForGP, only a throw from the constructor reports absence, and a throw
                // leaves deviceGPA unchanged.
                deviceGPA = new USBDevice(0x16C0,
                              0x04FB,
                              null,
                              false,
                              8);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        public bool checkForBridge()
        {
            // Iterate deviceList
            foreach (UsbRegistry regDevice in UsbDevice.AllDevices)
            {
                UsbDevice devHandle;
                // Each registered device is opened and closed at once before its name is compared.
                // A device that fails to open is still matched by name.
                if (regDevice.Open(out devHandle))
                    devHandle.Close();

                // Either name returns true at the first registered device that matches.
                if (regDevice.Name == "ATmega32U4")
                {
                    return true;
                }
                else if (regDevice.Name == "ATm32U4DFU")
                {
                    return true;
                }
            }

            return false;
        }

        public bool checkForAIR()
        {
            // Iterate deviceList
            foreach (UsbRegistry regDevice in UsbDevice.AllDevices)
            {
                UsbDevice devHandle;
                if (regDevice.Open(out devHandle))
                    devHandle.Close();

                // Three names are accepted here: the plain name and two DFU spellings.
                if (regDevice.Name == "ATmega32U2")
                {
                    return true;
                }
                else if (regDevice.Name == "ATm32U2DFU")
                {
                    return true;
                }
                else if (regDevice.Name == "ATmega32U2 DFU")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a 65-byte report with byte 0 set to 0 and command 3 in byte 1. Unused bytes stay
        /// 0xff.
        /// </summary>
        private string GPA_CMD(byte addressLow, byte addressHigh, byte action1, byte action2, byte count, byte[] dataBuffer, int startAddr)
        {
            byte[] write = new byte[65];
            for (int q = 0; q < 65; q++)
            {
                write[q] = 0xff;
            }
            write[0] = 0x00;
            write[1] = 0x03;
            write[2] = addressLow;
            write[3] = addressHigh;
            write[4] = action1;
            write[5] = action2;
            write[6] = count;

            // The loop runs while i < count + 1. So count 64 copies write[7..64] (58 bytes), count
            // 18 copies 12 bytes, and count 7 copies only dataBuffer[startAddr] into write[7].
            for (int i = 7; i < count + 1; i++)
            {
                write[i] = dataBuffer[startAddr + i - 7];
            }

            // A true result from Write becomes the error text. The empty string is the only
            // success value callers test for.
            if (deviceGPA.Write(write))
            {
                return "Failed to Write, lost device";
            }

            return "";
        }

        /// <summary>
        /// The caller must replace this with a form that holds textBoxgp or textBoxgpa, because
        /// Controls.Find(...)[0] throws IndexOutOfRangeException when the box is missing.
        /// </summary>
        public Form form = new Form();

        public string FlashGPA(byte[] dataBuffer, int startAddr, int endAddr)
        {
            if(deviceGPA == null)
            {
                return "Not in Update mode. Was the button released? Please keep the button down until it is finished.";
            }
            int flash_end = 32768;
            
            // The limit is tested before rounding: endAddr 30720 passes and 30721 fails, so
            // nothing is written in the top 2048 of the 32768 bytes.
            if (endAddr > flash_end - 2048)
            {
                return "File Too large, make sure you selected the correct HEX file.";
            }

            startAddr &= ~0x7f; // align to 128 bytes
            // Example: startAddr 0x1234 becomes 0x1200 and endAddr 0x1301 becomes 0x1380. The loop
            // then covers whole pages, padded with 0xff from ReadHex.
            endAddr = (endAddr + 127) & ~0x7f;  // align to 128 bytes

            Console.WriteLine("Uploading " + (endAddr-startAddr) + " (0x" + (endAddr - startAddr).ToString("X") + ") bytes starting at " + startAddr + " (0x" + startAddr.ToString("X") + ")\n");
            TextBox tboxgpa = (TextBox)form.Controls.Find("textBoxgpa", true)[0];

            int index = 0;
            // Command 3 with action 0x11 at address 0 is sent once, before any page data.
            string error = GPA_CMD(0, 0, 3, 0x11, 7, dataBuffer, startAddr);
            if (error != "")
                return error;
            while (startAddr < endAddr)
            {
                // Update text element with progress
                tboxgpa.Text += ".";
                
                form.Update();

                // Each pass sends one 128-byte page as 58 + 58 + 12 bytes; the first failed command
                // ends the upload.
                error = GPA_CMD((byte)(startAddr & 0xFF), (byte)((startAddr >> 8) & 0xFF), 0x01, 0x00, 64, dataBuffer, startAddr);
                if (error != "")
                    return error;
                startAddr += 58;

                error = GPA_CMD((byte)(startAddr & 0xFF), (byte)((startAddr >> 8) & 0xFF), 0x01, 0x00, 64, dataBuffer, startAddr);
                if (error != "")
                    return error;
                startAddr += 58;
                error = GPA_CMD((byte)(startAddr & 0xFF), (byte)((startAddr >> 8) & 0xFF), 0x01, 0x00, 18, dataBuffer, startAddr);
                if (error != "")
                    return error;
                startAddr += 12;
                
                // After the 128 data bytes, index goes out with action 5, then index + 128 with
                // action 3. Index counts pages from 0, not from startAddr. With count 7, each of
                // these commands also carries the byte at the next page's start.
                error = GPA_CMD((byte)(index & 0xFF), (byte)((index >> 8) & 0xFF), 0x05, 0x11, 7, dataBuffer, startAddr);
                if (error != "")
                    return error;
                index += 128;
                error = GPA_CMD((byte)(index & 0xFF), (byte)((index >> 8) & 0xFF), 0x03, 0x11, 7, dataBuffer, startAddr);
                if (error != "")
                    return error;
            }


            // The closing report has byte 1 set to 5 and bytes 2 to 64 set to 0xff, with no
            // address or data.
            byte[] response = new byte[65];

            response[0] = 0;
            response[1] = 5;

            for (int q = 2; q < 65; q++)
            {
                response[q] = 0xff;
            }

            if (deviceGPA.Write(response))
            {
                return "Failed to Write, lost device";
            }


            return "";
        }

        public string ClearEEpromGPA()
        {
            // Unlike in GPA_CMD, unused bytes are filled with 0x0f. The report carries command 4,
            // with 0x41 in bytes 4 and 6.
            byte[] write = new byte[65];
            for (int q = 0; q < 65; q++)
            {
                write[q] = 0x0f;
            }
            write[0] = 0x00;
            write[1] = 0x04;
            write[2] = 0x00;
            write[3] = 0x00;
            write[4] = 0x41;
            write[5] = 0x00;
            write[6] = 0x41;

            if (deviceGPA.Write(write))
            {
                return "Failed to Write, lost device";
            }

            return "";
        }

        /// <summary>
        /// Reads an Intel HEX file into a buffer of 0xff that covers every address a record can reach.
        /// Data records (00) are stored, the end-of-file record (01) ends the file and other records are
        /// skipped. startAddr is the lowest data address and endAddr the highest plus one.
        /// </summary>
        public byte[] ReadHex(string fileName, out int startAddr, out int endAddr)
        {
            // The extra 0xff bytes let a record at address 0xFFFF with the largest count, 0xFF,
            // fit without running past the end.
            byte[] dataBuffer = new byte[0x10000 + 0xff];
            for (int q = 0; q < dataBuffer.Length; q++)
            {
                dataBuffer[q] = 0xff;
            }
            // When there are no data records, startAddr stays at the buffer length, 65791, and
            // endAddr stays at 0.
            startAddr = dataBuffer.Length;
            endAddr = 0;

            foreach (string line in File.ReadAllLines(fileName))
            {
                if (!line.StartsWith(":"))
                    continue;

                // Fields sit in fixed columns: count at 1, address at 3, type at 7 and data from
                // 9. A non-hex field makes Convert throw, and a line shorter than its count makes
                // Substring throw.
                int count = Convert.ToInt32(line.Substring(1, 2), 16);
                int addr = Convert.ToInt32(line.Substring(3, 4), 16);
                int type = Convert.ToInt32(line.Substring(7, 2), 16);
                if (type == 1)
                    break;
                if (type != 0)
                    continue;

                for (int i = 0; i < count; i++)
                {
                    dataBuffer[addr + i] = Convert.ToByte(line.Substring(9 + i * 2, 2), 16);
                }
                startAddr = Math.Min(startAddr, addr);
                // Example: a single 16-byte record at 0x0100 gives startAddr 0x0100 and endAddr
                // 0x0110.
                endAddr = Math.Max(endAddr, addr + count);
            }

            return dataBuffer;
        }

        public string FlashGP(byte[] dataBuffer, int startAddr, int endAddr)
        {
            if(deviceGP == null)
            {
                return "Not in Update mode. Was the button released? Please keep the button down until it is finished.";
            }
            int flash_end = 32768;
            if (endAddr > flash_end - 2048)
            {
                return "File Too large, make sure you selected the correct HEX file.";
            }

            // This uses the same 128-byte rounding and the same size limit as FlashGPA.
            startAddr &= ~0x7f;
            endAddr = (endAddr + 127) & ~0x7f;

            Console.WriteLine("Uploading " + (endAddr - startAddr) + " (0x" + (endAddr - startAddr).ToString("X") + ") bytes starting at " + startAddr + " (0x" + startAddr.ToString("X") + ")\n");
            TextBox tboxgp = (TextBox)form.Controls.Find("textBoxgp", true)[0];

            while (startAddr < endAddr)
            {   
                tboxgp.Text += ".";

                form.Update();

                // Each page report holds 2 in byte 0, the page address low byte first in bytes 1
                // and 2, and 128 data bytes starting at byte 4.
                outputReportBuffer[0] = 2;
                outputReportBuffer[1] = (byte)(startAddr);
                outputReportBuffer[2] = (byte)(startAddr >> 8);

                for (int i = 0; i < 128; i++)
                {
                    outputReportBuffer[4 + i] = dataBuffer[startAddr + i];
                }
                // A true from sendGP ends the upload after a 2-second wait, leaving the pages
                // already sent in place.
                if (sendGP(128, false))
                {
                    Thread.Sleep(2000);
                    return "Button was released prematurely, You may need to attempt flashing again. If no device shows up use safe mode flashing.";
                }
                startAddr += 128;
            }

            return "";
        }
    }
}
