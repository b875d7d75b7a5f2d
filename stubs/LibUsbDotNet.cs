// Stand-in for the LibUsbDotNet library, which no package registry here serves: only the members
// that flashUtils calls. The USB bus is a folder, named by BBFLASHER_USB, else "usb" in the current
// directory; each file in it is one plugged-in device, named by the file's name.
using System;
using System.Collections.Generic;
using System.IO;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class UsbDevice
    {
        public bool Close()
        {
            return true;
        }

        public static List<UsbRegistry> AllDevices
        {
            get
            {
                List<UsbRegistry> devices = new List<UsbRegistry>();
                string bus = Environment.GetEnvironmentVariable("BBFLASHER_USB") ?? "usb";
                if (Directory.Exists(bus))
                {
                    foreach (string file in Directory.GetFiles(bus))
                    {
                        devices.Add(new UsbRegistry(Path.GetFileName(file)));
                    }
                }
                return devices;
            }
        }
    }
}

namespace LibUsbDotNet.Main
{
    public class UsbRegistry
    {
        public UsbRegistry(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Open(out UsbDevice device)
        {
            device = new UsbDevice();
            return true;
        }
    }
}
