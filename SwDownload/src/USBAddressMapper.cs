using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace SwDownload
{
    /// <summary>
    /// Identifies a physical hub and port pair; hub names are upper-cased so matching ignores case.
    /// </summary>
    class PhysicalUSBAddress : IEqualityComparer<PhysicalUSBAddress> 
    {
       
        public PhysicalUSBAddress(string hub, string port) : base() 
        {
            physicalHub = hub.ToUpper();
            portNumber = Convert.ToInt32(port);
        }

        public PhysicalUSBAddress(string hub, int port) : base() 
        {
            physicalHub = hub.ToUpper();
            portNumber = port;
        }

        public string PhysicalHub
        {
            get { return physicalHub; }
            set { physicalHub = value; }
        }

        public int PortNumber 
        {
            get { return portNumber; }
            set { portNumber = value; }
        }
        public override int GetHashCode()
        {
            return this.GetHashCode(this);
        }

        public int GetHashCode(PhysicalUSBAddress obj)
        {
            // Hash and Equals use the same two fields, so equal addresses always hash alike.
            return (obj.physicalHub.GetHashCode() ^ obj.portNumber.GetHashCode()).GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            PhysicalUSBAddress usb = obj as PhysicalUSBAddress;
            return (usb != null) && this.Equals(usb);
        }

        public bool Equals(PhysicalUSBAddress usb)
        {
            return (usb != null) && this.Equals(this, usb);
        }

        public bool Equals(PhysicalUSBAddress obj1, PhysicalUSBAddress obj2)
        {

            if (!obj1.physicalHub.Equals(obj2.physicalHub) ||
                !obj1.portNumber.Equals(obj2.portNumber))
            {
                return (false);
            }
            return true;
        }

        ////////////////////////////
        /// private data and operations
        ///////////////////////////
        private int portNumber;
        private string physicalHub = "";
    }
    /// <summary>
    /// Identifies a device by vendor ID, product ID and COM number; the IDs are upper-cased on
    /// construction.
    /// </summary>
    class VirtualUSBAddress : IEqualityComparer<VirtualUSBAddress> 
    {
       
        public VirtualUSBAddress(string vid, string pid, int port) : base()
        {
            vendorID = vid.ToUpper();
            productID = pid.ToUpper();
            comPort = port;
        }

        public string Vid
        {
            get { return vendorID; }
        }

        public string Pid
        {
            get { return productID; }
        }

        public int Comport
        {
            get { return comPort; }
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(this);
        }

        public int GetHashCode(VirtualUSBAddress obj)
        {
            return (obj.vendorID.GetHashCode() ^ obj.productID.GetHashCode() ^ obj.comPort.GetHashCode()).GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            VirtualUSBAddress usb = obj as VirtualUSBAddress;
            return (usb != null) && this.Equals(usb);
        }

        public bool Equals(VirtualUSBAddress usb)
        {
            return (usb != null) && this.Equals(this, usb);
        }

        public bool Equals(VirtualUSBAddress obj1, VirtualUSBAddress obj2)
        {

            return obj1.Pid.Equals(obj2.Pid) &&
                obj1.Vid.Equals(obj2.Vid) &&
                obj1.Comport.Equals(obj2.Comport);

        }

        ////////////////////////////
        /// private data and operations
        ///////////////////////////
        private int comPort;
        private string vendorID = "";
        private string productID = "";
    }
    class USBAddressMapper
    {
        /// <summary>
        /// Receives debug text built during the lookups; it may be null.
        /// </summary>
        public delegate void USBAddressMapperEvent(string information);

        private const string DEVICE_PARAM = "Device Parameters";
        private const string PORT_NAME = "PortName";
        private const string PARENT_ID_PREFIX = "ParentIDPrefix";

        USBAddressMapperEvent OnUSBAddressMapperEvent;

        public USBAddressMapper(USBAddressMapperEvent onUSBAddressMapperEvent)
        {
            OnUSBAddressMapperEvent = onUSBAddressMapperEvent;
        }

        public PhysicalUSBAddress GetPhysicalUSBAddress(string vid, string pid, int port)
        {
            return GetPhysicalUSBAddress(new VirtualUSBAddress(vid, pid, port));
        }

        public PhysicalUSBAddress GetPhysicalUSBAddress(VirtualUSBAddress usbInfo)
        {
            // get Device Parameter key
            RegistryKey hStart, hMI_00;
            string portName, subKeyName;
            RegistryKey key;
            string[] parts, addrParts;
            
            hStart = Registry.LocalMachine.OpenSubKey(
                string.Format(@"SYSTEM\CurrentControlSet\Enum\USB\VID_{0}&PID_{1}", usbInfo.Vid, usbInfo.Pid));

            hMI_00 = Registry.LocalMachine.OpenSubKey(
                string.Format(@"SYSTEM\CurrentControlSet\Enum\USB\VID_{0}&PID_{1}&MI_00", usbInfo.Vid, usbInfo.Pid));


            // prefer MI_00 entry
            RegistryKey hVidPid = hMI_00 ?? hStart;

            if (hVidPid == null)
                return null;

            //Parse through DeviceData to get portName
            foreach (var vidpidKeyName in hVidPid.GetSubKeyNames())
            {
                key = hVidPid.OpenSubKey(string.Format(@"{0}\{1}\", vidpidKeyName, DEVICE_PARAM));
                if (key == null) continue;
                portName = (string)key.GetValue(PORT_NAME);
                if (portName == null) continue;
                if (portName.Length <= 3)
                    continue;

                // PortName is expected as "COM" plus digits; dropping the first three characters
                // leaves the number, e.g. "COM12" gives "12", which is compared as text with the
                // requested port.
                portName = portName.Substring(3, portName.Length - 3);

                if (portName.CompareTo(usbInfo.Comport.ToString()) != 0)
                    continue;

                // With no MI_00 key the matching key is itself the physical device and its name is
                // split directly; otherwise the parent lookup below is needed.
                if (hMI_00 == null)
                {
                    // addressKeyName is the key to get hub and physical port number
                    parts = vidpidKeyName.Split('&');
                    // The key name must hold at least four '&'-separated fields, since field 1 is
                    // the hub and field 3 is the port.
                    if (parts.Length < 4)
                        continue;
                    else
                        return new PhysicalUSBAddress(parts[1], parts[3]); // hub(1) + portNumber(3)
                }

                // when already got MI_00
                // find ParentIDPrefix retrive physical usb address of parent
                foreach (var addressKeyName in hStart.GetSubKeyNames())
                {
                    RegistryKey addressKey = hStart.OpenSubKey(addressKeyName);

                    // subkey also has "&0000" postfix
                    subKeyName = vidpidKeyName.Substring(0, vidpidKeyName.Length - 5);

                    // The parent key whose ParentIDPrefix equals the child's trimmed key name is
                    // the physical device, so its key name carries the hub and port.
                    if (subKeyName.Equals(addressKey.GetValue(PARENT_ID_PREFIX))) {
                        addrParts = addressKeyName.Split('&');
                        if (addrParts.Length >= 4)
                            return new PhysicalUSBAddress(addrParts[1], addrParts[3]); // hub(1) + portNumber(3)
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Return physical USB Address by virtual comport number, return null if fail
        /// </summary>
        public PhysicalUSBAddress GetPhysicalUSBAddress(int virtualPort)
        {
            // define variables
            RegistryKey hKey;
            RegistryKey subKey, hSubKey, parentKey;
            string portName, parentIdPrefix, parentKeyName;
            string[] parts, subParts;

            // open USB Entry
            hKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");

            if (hKey == null)
                return null;

            //Parse through USB Entry
            foreach (string vidpidKeyName in hKey.GetSubKeyNames().Select(n => n.ToUpper()))
            {
                // Interface keys other than MI_00 are skipped, so only the first interface of a
                // composite device or a plain device can match.
                if (vidpidKeyName.Contains("&MI_") && !vidpidKeyName.Contains("&MI_00"))
                    continue;

                subKey = hKey.OpenSubKey(vidpidKeyName);
                foreach (string addressKeyName in subKey.GetSubKeyNames())
                {

                    // Directory: USB//Device Parameters
                    hSubKey = subKey.OpenSubKey(addressKeyName + @"\" + DEVICE_PARAM);
                    if (hSubKey == null) continue;

                    // Getting Port Number
                    portName = (string)hSubKey.GetValue(PORT_NAME);
                    if (portName == null || portName.Length <= 3) continue;

                    // Remove COM from Port Name
                    portName = portName.Substring(3, portName.Length - 3);

                    // Compare Parsed Result with the Port Number
                    if (Convert.ToInt32(portName) != virtualPort)
                        continue;

                    // Display Debug Window
                    UpdateDebugWindow(string.Format("portNum: {0}\t vidPidKeyName: {1, -23}\t addressKeyName: {2}", virtualPort, vidpidKeyName, addressKeyName));

                    // An MI_00 match is a child interface; the physical address has to come from
                    // the parent device key that names it in ParentIDPrefix.
                    if (vidpidKeyName.EndsWith("MI_00"))
                    {
                        // subkey also has "&0000" postfix
                        parentIdPrefix = addressKeyName.Replace("&0000", "");

                        // MI_00 is child, find ParentIdPrefix in its parents
                        parentKeyName = vidpidKeyName.Replace("&MI_00", "");
                        parentKey = hKey.OpenSubKey(parentKeyName);

                        if (parentKey == null) continue;

                        foreach (var subkeyName in parentKey.GetSubKeyNames())
                        {
                            var prefixVal = parentKey.OpenSubKey(subkeyName).GetValue(PARENT_ID_PREFIX);
                            if (null == prefixVal) continue;

                            UpdateDebugWindow(string.Format("{0} subKey: {1}\t parentIdPrefix: {2}\t ", parentKeyName, subkeyName, prefixVal.ToString()));
                            if (parentIdPrefix.Equals(prefixVal))
                            {
                                subParts = subkeyName.Split('&');
                                // A matching parent whose name has fewer than four fields ends the
                                // whole search with null instead of trying other keys.
                                if (subParts.Length < 4) return null;
                                else return new PhysicalUSBAddress(subParts[1], subParts[3]); // hub(1) + portNumber(3)
                            }
                        }
                    }
                    else
                    {
                        // addressKeyName is the key to get hub and physical port number
                        parts = addressKeyName.Split('&');
                        // Returns null at once when the matching key name is too short to hold a
                        // hub and port.
                        if (parts.Length < 4) return null;
                        else return new PhysicalUSBAddress(parts[1], parts[3]); // hub(1) + portNumber(3)
                    }

                }
            }

            return null;
        }

        /// <param name="strMI">Can Start with MI_xx to find specific address ex: MI_02 or MI_ or MI_0</param>
        public PhysicalUSBAddress GetPhysicalUSBAddress(int virtualPort, string strMI)
        {
            // define variables
            RegistryKey hKey;
            RegistryKey subKey, hSubKey, parentKey;
            string portName, parentIdPrefix;
            string[] parts, subParts;

            // open USB Entry
            hKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");

            if (hKey == null)
                return null;

            //Parse through USB Entry
            foreach (string vidpidKeyName in hKey.GetSubKeyNames().Select(n => n.ToUpper()))
            {
                if (vidpidKeyName.Contains("&MI_") && !vidpidKeyName.Contains(strMI))
                    continue;

                subKey = hKey.OpenSubKey(vidpidKeyName);
                foreach (string addressKeyName in subKey.GetSubKeyNames())
                {

                    // Directory: USB//Device Parameters
                    hSubKey = subKey.OpenSubKey(addressKeyName + @"\" + DEVICE_PARAM);
                    if (hSubKey == null) continue;

                    // Getting Port Number
                    portName = (string)hSubKey.GetValue(PORT_NAME);
                    if (portName == null || portName.Length <= 3) continue;

                    // Remove COM from Port Name
                    portName = portName.Substring(3, portName.Length - 3);

                    // Compare Parsed Result with the Port Number
                    if (Convert.ToInt32(portName) != virtualPort)
                        continue;

                    // EndsWith needs a full suffix, so a partial strMI such as "MI_0" lets a
                    // matching interface key pass the filter above but be split as a plain device
                    // below.
                    if (vidpidKeyName.EndsWith(strMI))
                    {
                        // subkey also has "&0000" postfix
                        parentIdPrefix = addressKeyName.Substring(0, addressKeyName.Length - 5);

                        // MI_00 is child, find ParentIdPrefix in its parents; the '&' before the tag
                        // goes with it.
                        parentKey = hKey.OpenSubKey(vidpidKeyName.Replace(strMI, "").TrimEnd('&'));

                        if (parentKey == null) continue;

                        foreach (var subkeyName in parentKey.GetSubKeyNames())
                        {
                            if (parentIdPrefix.Equals(parentKey.OpenSubKey(subkeyName).GetValue(PARENT_ID_PREFIX)))
                            {
                                subParts = subkeyName.Split('&');
                                // A key name with fewer than four '&' fields gives null, as in the
                                // overload above.
                                if (subParts.Length < 4) return null;
                                return new PhysicalUSBAddress(subParts[1], subParts[3]); // hub(1) + portNumber(3)
                            }
                        }
                    }
                    else
                    {
                        // addressKeyName is the key to get hub and physical port number
                        parts = addressKeyName.Split('&');
                        // Same as above: a short key name returns null.
                        if (parts.Length < 4) return null;
                        return new PhysicalUSBAddress(parts[1], parts[3]); // hub(1) + portNumber(3)
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Return USBAddress(vid, pid, virtual port) if success, null if fail
        /// </summary>
        public VirtualUSBAddress GetVidPidFromRegistry(int virtualPort)
        {
            // define variables
            RegistryKey hKey;
            RegistryKey subKey, hSubKey, subsubKey;
            string portName;
            string[] parts;

            // open USB Entry
            hKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");

            if (hKey == null)
                return null;

            //Parse through USB Entry
            foreach (string vidpidKeyName in hKey.GetSubKeyNames())
            {
                // Same interface filter as the port lookup, so the VID and PID found here belong
                // to the same key that lookup would use.
                if (vidpidKeyName.Contains("&MI_") && !vidpidKeyName.Contains("&MI_00"))
                    continue;

                subKey = hKey.OpenSubKey(vidpidKeyName);
                foreach (string addressKeyName in subKey.GetSubKeyNames())
                {

                    // Directory: USB//Device Parameters
                    subsubKey = subKey.OpenSubKey(addressKeyName);
                    hSubKey = subsubKey.OpenSubKey(DEVICE_PARAM);
                    if (hSubKey == null) continue;

                    // Getting Port Number
                    portName = (string)hSubKey.GetValue(PORT_NAME);
                    if (portName == null || portName.Length <= 3) continue;

                    // Remove COM from Port Name
                    portName = portName.Substring(3, portName.Length - 3);

                    // Compare Parsed Result with the Port Number
                    if (Convert.ToInt32(portName) != virtualPort)
                        continue;

                    parts = vidpidKeyName.Split('&');
                    // Each field is expected to start with a four-character tag such as "VID_" or
                    // "PID_", which is stripped, e.g. "VID_05C6" gives "05C6".
                    return new VirtualUSBAddress(parts[0].Remove(0, 4), parts[1].Remove(0, 4), virtualPort);
                }
            }

            return null;
        }

        public VirtualUSBAddress GetVidPidFromWMI(int virtualPort)
        {
            // LIKE "%COM1%" also matches COM10, COM11 and so on; the Name filter below also checks
            // the whole "(COMn)" of the friendly name.
            string query = "SELECT * FROM Win32_PnPEntity WHERE Name LIKE \""+
                "%COM" + virtualPort.ToString() + "%\"";
            var searcher = new ManagementObjectSearcher("root\\CIMV2", query);

            // Parse through the list 
            foreach (ManagementObject queryObj in searcher.Get())
            {
                string s = (string)queryObj["Name"];
                if ((s.Contains("QDLoader") || s.Contains("Diagnostics")) && s.Contains("(COM" + virtualPort + ")"))
                {
                    string deviceID = (string)queryObj["DeviceID"];
                    // DeviceID has the form "USB\VID_xxxx&PID_yyyy\...", so the second backslash
                    // field holds the VID and PID.
                    string comstr = deviceID.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[1];
                    string[] parts = comstr.Split('&');
                    return new VirtualUSBAddress(parts[0].Substring(4), parts[1].Substring(4), virtualPort);
                }
            }

            return null;
        }

        bool SetupRegistryEntry(string vid, string pid)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\UsbFlags\", true);

                if (rk == null)
                {
                    return false;
                }

                // Sets the value only when it is missing, so an existing setting is never
                // overwritten.
                if (rk.GetValue("IgnoreHWSerNum" + vid + pid) == null)
                {
                    // Writes under HKLM with write access, which needs administrator rights; any
                    // failure lands in the catch and returns false.
                    rk.SetValue("IgnoreHWSerNum" + vid + pid, new byte[] { 1 }, RegistryValueKind.Binary);
                }

                return true;

            }
            catch
            {
                return false;
            }
                    
        }

        public int GetNewVirtualPort(int oldPort)
        {
            // If the old port cannot be mapped, a null address is passed on and no port matches it.
            return GetNewVirtualPort(this.GetPhysicalUSBAddress(oldPort), oldPort);
            
        }

        public int GetNewVirtualPort(PhysicalUSBAddress physicalAddress, int oldPort = -1)
        {
            //SerialPort.GetPortNames() returns system's COM port number
            foreach (string s in SerialPort.GetPortNames())
            {
                int portNum = 0;
                try
                {    
                    // Port names that do not parse as "COM" plus a number are skipped rather than
                    // thrown.
                    portNum = Convert.ToInt32(s.Substring(3));
                    
                }
                catch { continue; }

                PhysicalUSBAddress address = GetPhysicalUSBAddress(portNum);
                // Equals returns false for a null address, so ports with no known physical address
                // never match, nor does any port when the old one had none; oldPort excludes the
                // port the device had before.
                if (physicalAddress != null && physicalAddress.Equals(address) && oldPort != portNum)
                {   
                    return portNum;
                }
            }

            // Use 0 to indicate fail to find it
            return 0;
        }

        public int GetNewVirtualPort(PhysicalUSBAddress physicalAddress, string strMI, int oldPort = -1)
        {
            //SerialPort.GetPortNames() returns system's COM port number
            foreach (string s in SerialPort.GetPortNames())
            {
                // Unlike the overload above, a port name that does not parse throws here.
                int portNum = Convert.ToInt32(s.Substring(3));
                PhysicalUSBAddress address = GetPhysicalUSBAddress(portNum, strMI);
                if (physicalAddress.Equals(address) && oldPort != portNum)
                {
                    return portNum;
                }
            }

            // Use 0 to indicate fail to find it
            return 0;
        }

        private void UpdateDebugWindow(string information)
        {
            if (this.OnUSBAddressMapperEvent != null)
                this.OnUSBAddressMapperEvent(information);
        }
    }
}
