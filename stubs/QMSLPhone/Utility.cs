// Stand-in for the phone library's Utility class (QC.QMSLPhone): hex conversions and the machine's
// drives, with their devices from the Windows stand-in's mount-table lookup.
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

        public void GetPhyscalDriveLetterThroughInterop(string logical, out string physical)
        {
            physical = new LogicalToPhysical.LogicalToPhysicalDriveInterop().GetPhysicalDrive(logical);
        }
    }
}
