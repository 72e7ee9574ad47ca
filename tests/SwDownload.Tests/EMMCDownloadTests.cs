/*
 * Checks how EMMCDownload finds a device's physical USB port, finds its port again after a power
 * cycle, and finds its storage drive. It uses device records that the constructor writes under
 * HKEY_LOCAL_MACHINE, and xUnit builds a new instance of the class for each test. Most tests run
 * EMMCDownload steps through Station.Run and search the returned text for the out values and
 * messages the steps print; two tests call USBEnumerator and PortDriveRegistryMap directly. The
 * records are linked by instance IDs: an interface key's name begins with its parent's
 * ParentIDPrefix, and the storage interface's prefix begins the USBSTOR key that MountedDevices
 * points to.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using PortDriveRegistry;
using RALNOZA.QUATETRA;
using Xunit;

namespace SwDownload.Tests
{
    /// <summary>EMMCDownload's jobs and the unit detector, on device records written to Mono's registry.</summary>
    public class EMMCDownloadTests
    {
        /// <summary>
        /// Base of every USB device key written below; each record path adds a VID/PID key and an
        /// instance ID, as in the Windows Enum tree.
        /// </summary>
        private const string USB = @"SYSTEM\CurrentControlSet\Enum\USB\";
        private readonly string build = Station.Folder();

        /// <summary>
        /// CreateSubKey makes the key and any missing parents, then one named value is set; a
        /// byte[] value is stored as binary, which is the form the MountedDevices entries need.
        /// </summary>
        private static void Record(string key, string name, object value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }

        /// <summary>A plain device on COM12 and a composite one whose interfaces are COM13 (diagnostics) and COM14 and whose storage is drive E:.</summary>
        public EMMCDownloadTests()
        {
            // The plain 9008 device's instance 5&1a2b3c4d&0&3 carries both the address read back
            // as 1A2B3C4D and the port number 3, which LocationInformation repeats as Port_#0003.
            Record(USB + @"VID_05C6&PID_9008\5&1a2b3c4d&0&3\Device Parameters", "PortName", "COM12");
            Record(USB + @"VID_05C6&PID_9008\5&1a2b3c4d&0&3", "FriendlyName", "Talvavan HS-USB QDLoader 9008 (COM12)");
            Record(USB + @"VID_05C6&PID_9008\5&1a2b3c4d&0&3", "LocationInformation", "Port_#0003.Hub_#0001");
            // The composite 9091 parent sits at port 4; its ParentIDPrefix 6&3c4d5e6f&0 begins the
            // instance IDs of its interfaces below, which is how COM13 and COM14 lead back to this
            // key.
            Record(USB + @"VID_05C6&PID_9091\5&1a2b3c4d&0&4", "ParentIDPrefix", "6&3c4d5e6f&0");
            Record(USB + @"VID_05C6&PID_9091\5&1a2b3c4d&0&4", "LocationInformation", "Port_#0004.Hub_#0001");
            Record(USB + @"VID_05C6&PID_9091&MI_00\6&3c4d5e6f&0&0000\Device Parameters", "PortName", "COM13");
            Record(USB + @"VID_05C6&PID_9091&MI_00\6&3c4d5e6f&0&0000", "FriendlyName", "Talvavan HS-USB Diagnostics 9091 (COM13)");
            // COM14, the MI_02 interface, has a port name but no FriendlyName.
            Record(USB + @"VID_05C6&PID_9091&MI_02\6&3c4d5e6f&0&0002\Device Parameters", "PortName", "COM14");
            // The MI_14 interface has its own prefix 7&1f2e3d&0, which begins the USBSTOR instance
            // 7&1f2e3d&0&000000; this chain leads from COM13's device to its disk.
            Record(USB + @"VID_05C6&PID_9091&MI_14\6&3c4d5e6f&0&0014", "ParentIDPrefix", "7&1f2e3d&0");
            Record(@"SYSTEM\CurrentControlSet\Enum\USBSTOR\Disk&Ven_Talvavan&Prod_MMC_Storage\7&1f2e3d&0&000000", "FriendlyName", "Talvavan MMC Storage");
            // The interface path of that USBSTOR instance, with # in place of the key's
            // backslashes. Both MountedDevices values below hold it as UTF-16 bytes, so drive E:
            // and the volume name lead to the same disk.
            string disk = @"\??\USBSTOR#Disk&Ven_Talvavan&Prod_MMC_Storage#7&1f2e3d&0&000000#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}";
            Record(@"SYSTEM\MountedDevices", @"\DosDevices\E:", Encoding.Unicode.GetBytes(disk));
            Record(@"SYSTEM\MountedDevices", @"\??\Volume{0a1b2c3d-0000-0000-0000-000000000001}", Encoding.Unicode.GetBytes(disk));
        }

        [Fact]
        public void PhysicalPortOfADeviceRecord()
        {
            // COM12 resolves from its own key; COM99 has no record and gives the not-found
            // message.
            string output = Station.Run(1, "EMMCDownload.Util_GetPhysicalPortInformation 12", "EMMCDownload.Util_GetPhysicalPortInformation 99");
            Assert.Contains("PASS EMMCDownload.Util_GetPhysicalPortInformation\nout physicalPortAddress = 1A2B3C4D\nout physicalPortNumber = 3", output);
            Assert.Contains("Unable to find physical port mapping: Unable to locate physical address in registry.", output);
            // The composite device's interfaces give the address of their parent; COM14 is not its first interface.
            Assert.Contains("out physicalPortAddress = 1A2B3C4D\nout physicalPortNumber = 4", Station.Run(0, "EMMCDownload.Util_GetPhysicalPortInformation 13"));
            // A plain lookup of COM14 passes no address back, while the _MI variant below, given
            // the interface suffix, reaches the parent at port 4.
            Assert.Contains("FAIL EMMCDownload.Util_GetPhysicalPortInformation\nout physicalPortAddress = \n", Station.Run(1, "EMMCDownload.Util_GetPhysicalPortInformation 14"));
            output = Station.Run(0, "EMMCDownload.Util_GetPhysicalPortInformation_MI 14 &MI_02", "EMMCDownload.Util_GetPhysicalPortInformation_MI 13 &MI_00",
                "EMMCDownload.Util_GetPhysicalPortInformation_MI 14 MI_02");
            // All three calls must hit, so the suffix matches with or without its leading &.
            Assert.Equal(3, Regex.Matches(output, "out physicalPortAddress = 1A2B3C4D\nout physicalPortNumber = 4").Count);
            // A device whose key name is its serial number holds no hub and port.
            Record(USB + @"VID_1234&PID_5678\ABCDEF0123\Device Parameters", "PortName", "COM21");
            Assert.Contains("Unable to find physical port mapping: Unable to locate physical address in registry.", Station.Run(1, "EMMCDownload.Util_GetPhysicalPortInformation_MI 21 MI_00"));
        }

        [Fact]
        public void UsbEnumeratorFindsThePortAgainByPhysicalAddress()
        {
            // COM13's address is the LocationInformation of its parent key, since the interface
            // key holds none. On that location the keyword Diagnostics matches COM13's
            // FriendlyName, while QDLoader names only the device at Port_#0003, so that lookup
            // finds no port.
            string output = Station.Run(1, "EMMCDownload.Util_GetPhysicalPortAddress 13", "EMMCDownload.Util_GetPortAfterPowerCycleByPhysicalAddress Port_#0004.Hub_#0001 Diagnostics",
                "EMMCDownload.Util_GetPortAfterPowerCycleByPhysicalAddress Port_#0004.Hub_#0001 QDLoader");
            Assert.Contains("out physicalPortAddress = Port_#0004.Hub_#0001", output);
            Assert.Contains("out port = 13", output);
            Assert.Contains("No Port found on:Port_#0004.Hub_#0001", output);
        }

        [Fact]
        public void UsbEnumeratorMatchesNamesAndKeywords()
        {
            USBEnumerator enumerator = new USBEnumerator();
            System.Collections.Generic.List<string> addresses = new System.Collections.Generic.List<string>();
            // (COM1) is not a substring of (COM12) or (COM13), so no address comes back.
            enumerator.GetUSBDevicePhysicalAddressByName("(COM1)", ref addresses);
            Assert.Empty(addresses);
            System.Collections.Generic.List<int> ports = new System.Collections.Generic.List<int>();
            // Only the 9008 device has this LocationInformation, so its port 12 is the single
            // entry.
            enumerator.GetPortNumberByUSBDevicePhysicalAddress("Port_#0003.Hub_#0001", ref ports);
            Assert.Equal(new[] { 12 }, ports);
        }

        [Fact]
        public void DriveMapWalksToTheParentPrefix()
        {
            // The step is given vendor and product fragments; the message for COM77 shows them
            // joined with MI_00 into the interface key that was searched.
            string output = Station.Run(1, "EMMCDownload.QPHONEMS_GetDriveMap 13 VID_05C6& PID_9091&", "EMMCDownload.QPHONEMS_GetDriveMap 77 VID_05C6& PID_9091&");
            Assert.Contains("ParentPrefixID 6&3c4d5e6f&0", output);
            Assert.Contains("No device record for COM77 under VID_05C6&PID_9091&MI_00", output);
        }

        [Fact]
        public void RegistryMapFindsTheDriveOfThePort()
        {
            // Trace: GetComportKey finds COM13 under the MI_00 key, and ParentIDPrefix derives the
            // parent prefix from it. DriveParentIDPrefix finds the MI_14 key under that prefix and
            // returns its own prefix 7&1f2e3d&0, which begins the USBSTOR instance that
            // \DosDevices\E: names.
            PortDriveRegistryMap map = new PortDriveRegistryMap { PortName = "COM13", PortVidPid = "VID_05C6&PID_9091&MI_00", DriveVidPid = "VID_05C6&PID_9091&MI_14" };
            string parent = map.ParentIDPrefix(map.GetComportKey());
            Assert.Equal("7&1f2e3d&0", map.DriveParentIDPrefix(parent));
            Assert.Equal("E:", map.GetDriveLetter(map.DriveParentIDPrefix(parent)));
            // GetDriveLetter reaches E: from the interface's parent prefix as well as from the
            // storage prefix.
            Assert.Equal("E:", map.GetDriveLetter(parent));
            // The volume value name comes back with \??\ turned into \\?\ and with a trailing
            // backslash.
            Assert.Equal(@"\\?\Volume{0a1b2c3d-0000-0000-0000-000000000001}\", map.GetDriveGUIDPath(parent));
            Assert.Equal(@"\\?\Volume{0a1b2c3d-0000-0000-0000-000000000001}\", map.GetDriveGUIDPath(map.DriveParentIDPrefix_UseUSBSTOREnum(parent)));
            Assert.Equal(new[] { "7&1f2e3d&0" }, map.DriveParentIDPrefix_List(parent, out string[] keys));
            // For a prefix that no interface key starts with, GetDriveLetterEx returns false.
            Assert.False(map.GetDriveLetterEx(map.DriveParentIDPrefix("6&ffff&0"), out string none));
        }

        [Fact]
        public void NewDriveIsNamedWithItsPhysicalDrive()
        {
            // A 4 MiB image (4 << 20 = 4,194,304 bytes) is formatted as ext2 and loop-mounted by a
            // step placed between the drive queries, so the listing after the mount shows a new
            // drive.
            string image = Path.Combine(build, "disk.img"), mount = Path.Combine(build, "mnt");
            Directory.CreateDirectory(mount);
            File.WriteAllBytes(image, new byte[4 << 20]);
            // mkfs.ext2 gets 10 seconds; on a timeout WaitForExit returns false, and the assertion
            // fails with 1.
            Assert.Equal(0, Process.Start("mkfs.ext2", "-q " + image).WaitForExit(10000) ? 0 : 1);
            string mountStep = "SwDownloadTest.ExecuteContext " + build + " mount \"-o loop disk.img mnt\" console .* 10000";
            string output;
            try
            {
                output = Station.Run(1, "EMMCDownload.Util_SetDriveLetterMark", "EMMCDownload.Util_SetLogicalAndPhysicalDriveMark \"\"",
                    "EMMCDownload.Util_GetNewDriveLetter true", "EMMCDownload.Util_GetNewDriveLetter false", "EMMCDownload.GetDriveInformation",
                    mountStep, "EMMCDownload.Util_GetNewDriveLetter true", "EMMCDownload.Util_GetNewLogicalAndPhysicalDrive false");
            }
            finally
            {
                // Unmounts even when a step throws, so the image is not left mounted.
                Process.Start("umount", mount).WaitForExit();
            }
            Assert.Contains("Expected", output);
            // A call made before the mount passes with an empty letter, since no drive has been
            // added yet.
            Assert.Contains("PASS EMMCDownload.Util_GetNewDriveLetter\nout driveLetter = \n", output);
            // After the mount, the new drive is named by its mount folder, and its physical drive
            // is a /dev/loop device.
            Assert.Contains("out driveLetter = " + mount, output);
            Assert.Contains("out logicalDrive = " + mount + "\nout physicalDrive = /dev/loop", output);
        }

        [Fact]
        public void LogicalDriveNameIsCheckedBeforeItsPhysicalDriveIsAsked()
        {
            // The three calls give E: together with a drive list, E with no colon, and E:\
            // (escaped in C#). The output must hold codes 2102, 2103 and 2104, and the message
            // that names \\.\E:, the device path of that drive.
            string output = Station.Run(1, "EMMCDownload.Util_LogicalDriveToPhysicalDrive E: \"E:,F:\" 1 0", "EMMCDownload.Util_LogicalDriveToPhysicalDrive E \"\" 1 0",
                "EMMCDownload.Util_LogicalDriveToPhysicalDrive E:\\ \"\" 2 0");
            Assert.Contains("out EMMCDownloadErrCode = 2102", output);
            Assert.Contains("out EMMCDownloadErrCode = 2103", output);
            Assert.Contains("No physical drive behind \\\\.\\E:", output);
            Assert.Contains("out EMMCDownloadErrCode = 2104", output);
        }

        [Fact]
        public void EmmcImageIsWrittenThenReadBack()
        {
            // 700 bytes fill one 512-byte sector and part of a second, inside the two sectors that
            // the program entry gives at sector 8 of partition 1; the read back is compared on its
            // first 700 bytes.
            File.WriteAllBytes(Path.Combine(build, "boot.img"), Enumerable.Repeat((byte)0x5A, 700).ToArray());
            File.WriteAllText(Path.Combine(build, "patch0.xml"), "<patches/>");
            File.WriteAllText(Path.Combine(build, "rawprogram0.xml"), "<data><program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"boot.img\" num_partition_sectors=\"2\" physical_partition_number=\"1\" start_sector=\"8\" /></data>");
            // The read step's last argument, 5, becomes a subfolder of the read folder, and
            // boot.img lands there.
            string output = Station.Run(1, "gv BINARY_IMAGE_FOLDER_PATH " + build, "EMMCDownload.QPHONEMS_MassStorageSetParameters", "EMMCDownload.Utility_CaptureWindowsDialogToFormatTheDisk",
                "EMMCDownload.QPHONEMS_UploadEmmcImage rawprogram0.xml patch0.xml /dev/sdx true",
                "EMMCDownload.QPHONEMS_ReadEmmcImage rawprogram0.xml patch0.xml /dev/sdx " + Path.Combine(build, "read") + " 5",
                "EMMCDownload.QPHONEMS_UploadEmmcImage rawprogram0.xml none.xml /dev/sdx true");
            Assert.Equal(File.ReadAllBytes(Path.Combine(build, "boot.img")), File.ReadAllBytes(Path.Combine(build, "read", "5", "boot.img")).Take(700));
            // The last upload names none.xml, which is not in the build folder, and the output
            // must carry code 2107.
            Assert.Contains("out EMMCDownloadErrCode = 2107", output);
        }
    }
}
