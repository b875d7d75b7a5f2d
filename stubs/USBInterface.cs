// Stand-in for the USBInterface HID library, which no package registry here serves: only the
// members that flashUtils calls. The USB bus is a folder, named by BBFLASHER_USB, else "usb" in the
// current directory; the device VVVV:PPPP is the file VVVV_PPPP there (upper-case hex), and all
// that is sent to the device is appended to that file.
using System;
using System.IO;

namespace USBInterface
{
    public class USBDevice : IDisposable
    {
        FileStream file;

        /// <summary>
        /// Throws when the bus has no such device.
        /// </summary>
        public USBDevice(ushort vendorId, ushort productId, string serialNumber, bool hasReportIds, int readTimeout)
        {
            string bus = Environment.GetEnvironmentVariable("BBFLASHER_USB") ?? "usb";
            file = new FileStream(Path.Combine(bus, vendorId.ToString("X4") + "_" + productId.ToString("X4")), FileMode.Open, FileAccess.Write);
            file.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Sends the first length bytes of buffer; returns true when the transfer failed.
        /// </summary>
        public bool SendFeatureReport(byte[] buffer, int length, bool wait)
        {
            file.Write(buffer, 0, length);
            file.Flush();
            return false;
        }

        /// <summary>
        /// Sends the whole report; returns true when the transfer failed.
        /// </summary>
        public bool Write(byte[] report)
        {
            return SendFeatureReport(report, report.Length, false);
        }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}
