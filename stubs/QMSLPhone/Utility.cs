// Stand-in for the phone library's Utility class (QC.QMSLPhone): hex conversions and the machine's
// drive list.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace QC.QMSLPhone
{
    public class Utility
    {
        /// <summary>One value per hex character of the first length characters, last character first.</summary>
        public byte[] ConvertStringToByteArray(string text, int length)
        {
            byte[] values = new byte[length];
            for (int i = 0; i < length; i++)
                values[i] = byte.Parse(text[length - 1 - i].ToString(), NumberStyles.HexNumber);
            return values;
        }

        public void ConvertByteArrayToHexString(byte[] data, int length, out string hex)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < length; i++)
                text.Append(data[i].ToString("X2"));
            hex = text.ToString();
        }

        public void GetLogicalDrives(out string[] drives)
        {
            drives = DriveInfo.GetDrives().Select(d => d.Name).ToArray();
        }

        /// <summary>The device that backs a mounted drive, from this machine's mount table.</summary>
        public void GetPhyscalDriveLetterThroughInterop(string logical, out string physical)
        {
            string mount = logical.TrimEnd('\\', '/');
            if (mount.Length == 0) mount = "/";
            physical = File.ReadAllLines("/proc/mounts").Select(l => l.Split(' '))
                .Where(f => f.Length > 1 && f[1] == mount).Select(f => f[0]).LastOrDefault();
            if (physical == null)
                throw new IOException("No physical drive for " + logical);
        }
    }
}
