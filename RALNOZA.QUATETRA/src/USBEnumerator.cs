using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace RALNOZA.QUATETRA
{
    /// <summary>
    /// Finds USB devices in the device records under HKLM\SYSTEM\CurrentControlSet\Enum\USB: each
    /// instance's FriendlyName ("... (COMn)"), its place on the hub (LocationInformation, e.g.
    /// "Port_#0003.Hub_#0001") and its Device Parameters\PortName. An interface of a composite
    /// device sits where its parent does, the instance whose ParentIDPrefix starts its name.
    /// </summary>
    public class USBEnumerator
    {
        /// <summary>
        /// Collection of USB port info: the physical address of each port number.
        /// </summary>
        public class USB_PORT_INFO_LIST : Dictionary<int, string> { }

        private const string USB_ENUM = @"SYSTEM\CurrentControlSet\Enum\USB";

        public event Action<string> UpdateUSBDetectionLogCallback;

        /// <summary>
        /// Keywords of the device names (FriendlyName) of interest; empty matches every device.
        /// </summary>
        public List<string> PortKeyWord { get; } = new List<string>();

        private void Log(string information)
        {
            UpdateUSBDetectionLogCallback?.Invoke(information);
        }

        private class Device
        {
            public string Name, Location, PortName, ParentIDPrefix, Instance;
        }

        private List<Device> Devices()
        {
            List<Device> devices = new List<Device>();
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(USB_ENUM))
            {
                if (usb == null)
                    return devices;
                foreach (string vidPid in usb.GetSubKeyNames())
                    using (RegistryKey deviceKey = usb.OpenSubKey(vidPid))
                        foreach (string instance in deviceKey.GetSubKeyNames())
                            using (RegistryKey key = deviceKey.OpenSubKey(instance))
                            using (RegistryKey parameters = key.OpenSubKey("Device Parameters"))
                                devices.Add(new Device
                                {
                                    Instance = instance,
                                    Name = key.GetValue("FriendlyName") as string ?? "",
                                    Location = key.GetValue("LocationInformation") as string,
                                    ParentIDPrefix = key.GetValue("ParentIDPrefix") as string,
                                    PortName = parameters?.GetValue("PortName") as string
                                });
            }
            foreach (Device device in devices.Where(d => d.Location == null))
                device.Location = devices.Where(p => p.ParentIDPrefix != null && device.Instance.StartsWith(p.ParentIDPrefix + "&", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Location).FirstOrDefault();
            return devices;
        }

        /// <summary>The physical addresses of the devices whose name holds the given text, e.g. "(COM12)".</summary>
        public void GetUSBDevicePhysicalAddressByName(string name, ref List<string> addresses)
        {
            foreach (Device device in Devices().Where(d => d.Name.Contains(name) && d.Location != null))
            {
                Log(string.Format("{0} is at {1}", device.Name, device.Location));
                if (!addresses.Contains(device.Location))
                    addresses.Add(device.Location);
            }
        }

        /// <summary>The COM port numbers at a physical address whose device name holds a PortKeyWord.</summary>
        public void GetPortNumberByUSBDevicePhysicalAddress(string physicalAddress, ref List<int> comPorts)
        {
            foreach (Device device in Devices())
            {
                if (device.Location != physicalAddress || device.PortName == null || !device.PortName.StartsWith("COM"))
                    continue;
                if (PortKeyWord.Count > 0 && !PortKeyWord.Any(k => device.Name.Contains(k)))
                    continue;
                Log(string.Format("{0} at {1} is {2}", device.Name, physicalAddress, device.PortName));
                int port;
                if (int.TryParse(device.PortName.Substring(3), out port) && !comPorts.Contains(port))
                    comPorts.Add(port);
            }
        }
    }
}
