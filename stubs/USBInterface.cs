// Stand-in for the USBInterface HID library, which no package registry here serves: only the
// members that flashUtils calls. The USB bus is a folder, named by BBFLASHER_USB, else "usb" in the
// current directory; the device VVVV:PPPP is the file VVVV_PPPP there (upper-case hex), and all
// that is sent to the device is appended to that file. Deleting the file unplugs the device: sends
// to it fail until a file of that name is back.
using System;
using System.IO;

namespace USBInterface
{
    public class USBDevice : IDisposable
    {
        string path;

        /// <summary>
        /// Throws when the bus has no such device.
        /// </summary>
        public USBDevice(ushort vendorId, ushort productId, string serialNumber, bool hasReportIds, int readTimeout)
        {
            string bus = Environment.GetEnvironmentVariable("BBFLASHER_USB") ?? "usb";
            path = Path.Combine(bus, vendorId.ToString("X4") + "_" + productId.ToString("X4"));
            if (!File.Exists(path))
                throw new FileNotFoundException("No such device", path);
        }

        /// <summary>
        /// Sends the first length bytes of buffer; returns true when the transfer failed.
        /// </summary>
        public bool SendFeatureReport(byte[] buffer, int length, bool wait)
        {
            if (!File.Exists(path))
                return true;
            using (FileStream file = new FileStream(path, FileMode.Append))
                file.Write(buffer, 0, length);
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
        }
    }
}
