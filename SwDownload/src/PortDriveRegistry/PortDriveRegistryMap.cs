using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace PortDriveRegistry
{
    /// <summary>
    /// Walks the device records under HKLM\SYSTEM\CurrentControlSet\Enum from a COM port to the
    /// mass-storage interface of the same composite device and on to its drive. An interface
    /// instance is named by its device's ParentIDPrefix plus "&amp;" and the interface number; the
    /// storage interface's own ParentIDPrefix starts the name of the disk under Enum\USBSTOR, and
    /// HKLM\SYSTEM\MountedDevices maps "\DosDevices\X:" and "\??\Volume{GUID}" to the device path
    /// of that disk. PortVidPid and DriveVidPid name the interfaces' keys under Enum\USB.
    /// </summary>
    public class PortDriveRegistryMap
    {
        private const string ENUM = @"SYSTEM\CurrentControlSet\Enum\";

        public string PortName { get; set; }
        public string PortVidPid { get; set; }
        public string DriveVidPid { get; set; }

        private string logFile;

        public void EnableLog(bool enable, string logFile)
        {
            this.logFile = enable ? logFile : null;
        }

        private void Log(string text)
        {
            if (logFile != null)
                File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine);
        }

        /// <summary>Instance names with their ParentIDPrefix values under Enum\{key}.</summary>
        private static List<KeyValuePair<string, string>> Instances(string key)
        {
            List<KeyValuePair<string, string>> instances = new List<KeyValuePair<string, string>>();
            using (RegistryKey device = Registry.LocalMachine.OpenSubKey(ENUM + key))
                if (device != null)
                    foreach (string name in device.GetSubKeyNames())
                        using (RegistryKey instance = device.OpenSubKey(name))
                            instances.Add(new KeyValuePair<string, string>(name, instance.GetValue("ParentIDPrefix") as string));
            return instances;
        }

        private static bool StartsWith(string name, string prefix)
        {
            return prefix != null && name.StartsWith(prefix + "&", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The port interface's instance key (USB\PortVidPid\instance) whose PortName is PortName.</summary>
        public string GetComportKey()
        {
            foreach (KeyValuePair<string, string> instance in Instances(@"USB\" + PortVidPid))
            {
                string key = @"USB\" + PortVidPid + @"\" + instance.Key;
                using (RegistryKey parameters = Registry.LocalMachine.OpenSubKey(ENUM + key + @"\Device Parameters"))
                    if (parameters != null && string.Equals(parameters.GetValue("PortName") as string, PortName, StringComparison.OrdinalIgnoreCase))
                    {
                        Log(PortName + " is " + key);
                        return key;
                    }
            }
            throw new Exception("No device record for " + PortName + " under " + PortVidPid);
        }

        /// <summary>The composite device's prefix: the port interface's instance name without its interface number.</summary>
        public string ParentIDPrefix(string comportKey)
        {
            string instance = comportKey.Substring(comportKey.LastIndexOf('\\') + 1);
            int last = instance.LastIndexOf('&');
            if (last < 0)
                throw new Exception("No parent prefix in " + comportKey);
            Log(comportKey + " has parent prefix " + instance.Substring(0, last));
            return instance.Substring(0, last);
        }

        /// <summary>The ParentIDPrefix of the storage interface of the composite device.</summary>
        public string DriveParentIDPrefix(string parentPrefix)
        {
            string prefix = Instances(@"USB\" + DriveVidPid).Where(i => StartsWith(i.Key, parentPrefix)).Select(i => i.Value).FirstOrDefault(v => v != null);
            Log(parentPrefix + " storage interface prefix " + prefix);
            return prefix ?? "";
        }

        /// <summary>The disk's instance name under Enum\USBSTOR\{USBSTOR class}.</summary>
        private string Disk(string parentPrefix, Func<string, bool> storageClass)
        {
            string drivePrefix = DriveParentIDPrefix(parentPrefix);
            using (RegistryKey usbstor = Registry.LocalMachine.OpenSubKey(ENUM + "USBSTOR"))
                if (usbstor != null)
                    foreach (string disk in usbstor.GetSubKeyNames().Where(storageClass))
                        foreach (KeyValuePair<string, string> instance in Instances(@"USBSTOR\" + disk))
                            if (StartsWith(instance.Key, drivePrefix))
                            {
                                Log(parentPrefix + " disk " + disk + @"\" + instance.Key);
                                return instance.Key;
                            }
            return "";
        }

        public string DriveParentIDPrefix_UseUSBSTOREnum(string parentPrefix)
        {
            return Disk(parentPrefix, disk => true);
        }

        public string DriveParentIDPrefix_UseDiskEnum(string parentPrefix)
        {
            return Disk(parentPrefix, disk => disk.StartsWith("Disk&", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The ParentIDPrefix of each storage interface instance of the composite device, with the instance names.</summary>
        public string[] DriveParentIDPrefix_List(string parentPrefix, out string[] subkeyNames)
        {
            List<KeyValuePair<string, string>> instances = Instances(@"USB\" + DriveVidPid).Where(i => StartsWith(i.Key, parentPrefix) && i.Value != null).ToList();
            subkeyNames = instances.Select(i => i.Key).ToArray();
            return instances.Select(i => i.Value).ToArray();
        }

        /// <summary>The MountedDevices value names whose device path holds the prefix.</summary>
        private IEnumerable<string> Mounted(string prefix)
        {
            using (RegistryKey mounted = Registry.LocalMachine.OpenSubKey(@"SYSTEM\MountedDevices"))
                if (mounted != null && prefix.Length > 0)
                    foreach (string name in mounted.GetValueNames())
                    {
                        byte[] data = mounted.GetValue(name) as byte[];
                        if (data != null && Encoding.Unicode.GetString(data).IndexOf("#" + prefix, StringComparison.OrdinalIgnoreCase) >= 0)
                            yield return name;
                    }
        }

        /// <summary>
        /// The mounted names for a prefix. A composite device's parent prefix is in no disk's
        /// device path, so a prefix that matches none is followed on to its storage interface's
        /// prefix and looked up again.
        /// </summary>
        private List<string> MountedOrStorage(string prefix)
        {
            List<string> names = Mounted(prefix).ToList();
            return names.Count > 0 || prefix.Length == 0 ? names : Mounted(DriveParentIDPrefix(prefix)).ToList();
        }

        public bool GetDriveLetterEx(string prefix, out string driveLetter)
        {
            driveLetter = MountedOrStorage(prefix).Where(n => n.StartsWith(@"\DosDevices\")).Select(n => n.Substring(12)).FirstOrDefault() ?? "";
            Log(prefix + " drive letter " + driveLetter);
            return driveLetter.Length > 0;
        }

        public string GetDriveLetter(string prefix)
        {
            string driveLetter;
            GetDriveLetterEx(prefix, out driveLetter);
            return driveLetter;
        }

        public string GetDriveGUIDPath(string prefix)
        {
            string volume = MountedOrStorage(prefix).FirstOrDefault(n => n.StartsWith(@"\??\Volume{"));
            Log(prefix + " volume " + volume);
            return volume == null ? "" : @"\\?\" + volume.Substring(4) + @"\";
        }
    }
}
