// Stand-in for Windows' storage query of which physical drive backs a volume: it answers from this
// machine's mount table, /proc/mounts (the device mounted at that drive's folder).
using System.IO;
using System.Linq;

namespace LogicalToPhysical
{
    public class LogicalToPhysicalDriveInterop
    {
        /// <summary>The device behind a mounted drive, given as its folder or as \\.\folder; throws for a drive the machine does not have.</summary>
        public string GetPhysicalDrive(string logicalDrive)
        {
            string mount = logicalDrive.StartsWith(@"\\.\") ? logicalDrive.Substring(4) : logicalDrive;
            mount = mount.Length > 1 ? mount.TrimEnd('/', '\\') : mount;
            string device = File.ReadAllLines("/proc/mounts").Select(l => l.Split(' '))
                .Where(f => f.Length > 1 && f[1] == mount).Select(f => f[0]).LastOrDefault();
            if (device == null)
                throw new IOException("No physical drive behind " + logicalDrive);
            return device;
        }
    }
}
