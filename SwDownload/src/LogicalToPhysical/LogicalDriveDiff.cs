using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LogicalToPhysical
{
    /// <summary>
    /// Marks the logical drives there are now and later names the drive that appeared since.
    /// </summary>
    public class LogicalDriveDiff
    {
        private List<string> mark = new List<string>();

        private static List<string> Drives()
        {
            return DriveInfo.GetDrives().Select(d => d.Name).ToList();
        }

        public void SetLogicalDriveMark()
        {
            mark = Drives();
        }

        /// <summary>
        /// The first drive that is not in the mark, or "" when none appeared. With
        /// checkNumOfDrives, exactly one drive more than at the mark is required.
        /// </summary>
        public void GetLogicalDriveDiff(out string newDriveLetter, bool checkNumOfDrives)
        {
            List<string> drives = Drives();
            if (checkNumOfDrives && drives.Count != mark.Count + 1)
                throw new Exception(string.Format("Expected {0} drives, found {1}", mark.Count + 1, drives.Count));
            newDriveLetter = drives.FirstOrDefault(d => !mark.Contains(d)) ?? "";
        }
    }

    /// <summary>
    /// Marks the logical drives there are now with their physical drives, and later names the
    /// logical and physical drive that appeared since. Drives in drivesToIgnore (upper case, e.g.
    /// "E:") are left out.
    /// </summary>
    public class LogicalAndPhysicalDriveDiff
    {
        public List<string> drivesToIgnore = new List<string>();

        public Dictionary<string, string> LogicalAndPhysicalDriveMark { get; private set; }

        private Dictionary<string, string> Map()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            LogicalToPhysicalDriveInterop interop = new LogicalToPhysicalDriveInterop();
            foreach (string drive in DriveInfo.GetDrives().Select(d => d.Name))
            {
                if (drivesToIgnore.Contains(drive.TrimEnd('\\').ToUpper()))
                    continue;
                try
                {
                    map[drive] = interop.GetPhysicalDrive(drive);
                }
                catch (Exception)
                {
                    // A drive with no physical drive behind it (a network or virtual drive) is left out.
                }
            }
            return map;
        }

        public void SetLogicanAndPhysicalDriveMark()
        {
            LogicalAndPhysicalDriveMark = Map();
        }

        public void GetPhysicalDriveDiff(out string logicalDrive, out string physicalDrive, out Dictionary<string, string> currentMap)
        {
            currentMap = Map();
            Dictionary<string, string> mark = LogicalAndPhysicalDriveMark ?? new Dictionary<string, string>();
            KeyValuePair<string, string> found = currentMap.FirstOrDefault(d => !mark.ContainsKey(d.Key));
            logicalDrive = found.Key ?? "";
            physicalDrive = found.Value ?? "";
        }
    }
}
