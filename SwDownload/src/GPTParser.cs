/*
 * Reads a GUID partition table from raw files. ParseGPTHeader unpacks the header at offset 0 and
 * checks its signature, and ParseGPTEntries walks a file of packed partition entries that also
 * starts at offset 0. Raw bytes are copied into Pack=1 sequential structs through unmanaged
 * memory, so field order and widths must match the on-disk layout exactly. Each entry's two GUIDs
 * become 32-character hex strings plus dashed printable forms, and its UTF-16 name is read from
 * the bytes after the fixed fields. The header's NumberofPartitionEntries and SizeOfPartitionEntry
 * correspond to the count and size that ParseGPTEntries takes.
 */
namespace SwDownload
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    public class GPTParser
    {
        /// <summary>
        /// 92 bytes with Pack=1, filled from the first bytes of the file, so field order and widths
        /// must follow the on-disk layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct gpt_header_t
        {
            public ulong Signature;
            public uint Revision;
            public uint HeaderSize;
            public uint HeaderCRC32;
            public uint Reserved;
            public ulong MyLBA;
            public ulong AlternateLBA;
            public ulong FirstUsableLBA;
            public ulong LastUsableLBA;
            public ulong DiskGUID_lower;
            public ulong DiskGUID_higher;
            public ulong PartitionEntryLBA;
            public uint NumberofPartitionEntries;
            public uint SizeOfPartitionEntry;
            public uint PartitionEntryArrayCRC32;
        }

        /// <summary>
        /// 56 bytes with Pack=1. Each GUID is split into 4-, 2-, 2- and 8-byte parts so the first
        /// three can be printed as numbers and the last byte by byte. The partition name is not
        /// included and is read separately from the rest of the entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct partition_entry_t
        {
            public uint PartitionTypeGUID1;
            public ushort PartitionTypeGUID2;
            public ushort PartitionTypeGUID3;
            public ulong PartitionTypeGUID4;
            public uint UniquePartitionGUID1;
            public ushort UniquePartitionGUID2;
            public ushort UniquePartitionGUID3;
            public ulong UniquePartitionGUID4;
            public ulong StartingLBA;
            public ulong EndingLBA;
            public ulong Attributes;
        }

        /// <summary>
        /// Decoded entry: the two GUID fields hold 32 hex digits without dashes, and the _Printable
        /// forms add the dashes.
        /// </summary>
        public struct partition_info_t
        {
            public string PartitionName;
            public string PartitionTypeGUID;
            public string PartitionTypeGUID_Printable;
            public string UniquePartitionGUID;
            public string UniquePartitionGUID_Printable;
            public ulong StartingLBA;
            public ulong EndingLBA;
            public ulong Attributes;
        }

        /// <summary>
        /// Prints the first three parts as hex numbers and the last part byte by byte in memory
        /// order. On a little-endian host the ulong holds those bytes reversed, so its 16 hex
        /// digits are swapped back pair by pair. Example: data4 0x0123456789ABCDEF prints as
        /// "0123456789ABCDEF" and becomes "EFCDAB8967452301". The result is always 32 characters.
        /// </summary>
        private string CreateGUIDString(uint data1, ushort data2, ushort data3, ulong data4)
        {
            string data1Hex = string.Format("{0:X8}", data1);
            string data2Hex = string.Format("{0:X4}", data2);
            string data3Hex = string.Format("{0:X4}", data3);
            string data4Hex = string.Format("{0:X16}", data4);
            string data4Bytes = "";
            data4Bytes = data4Bytes + data4Hex.Substring(14, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(12, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(10, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(8, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(6, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(4, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(2, 2);
            data4Bytes = data4Bytes + data4Hex.Substring(0, 2);
            return (data1Hex + data2Hex + data3Hex + data4Bytes);
        }

        /// <summary>
        /// Copies len bytes of buf into a new unmanaged block and marshals them into a struct of
        /// the given type; buf must hold at least len bytes. On success the block is freed and the
        /// pointer zeroed, so the finally frees it only when an exception left it allocated.
        /// </summary>
        private object HexBufferToStruct(byte[] buf, int len, Type type)
        {
            object structure = null;
            IntPtr memory = IntPtr.Zero;
            try
            {
                memory = Marshal.AllocHGlobal(len);
                Marshal.Copy(buf, 0, memory, len);
                structure = Marshal.PtrToStructure(memory, type);
                Marshal.FreeHGlobal(memory);
                memory = IntPtr.Zero;
            }
            finally
            {
                if (memory != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(memory);
                }
            }
            return structure;
        }

        /// <summary>
        /// Requires exactly 32 characters and inserts dashes in an 8-4-4-4-12 split, e.g.
        /// "00112233445566778899AABBCCDDEEFF" becomes "00112233-4455-6677-8899-AABBCCDDEEFF".
        /// </summary>
        private string GetPrintGUID(string guid)
        {
            if (guid.Length != 0x20)
            {
                throw new Exception(string.Format("@@@ERROR!: Input guid {0} is not of length 32", guid));
            }
            string str = guid.Substring(0, 8) + '-';
            str = (str + guid.Substring(8, 4) + '-') + guid.Substring(12, 4) + '-';
            str = (str + guid.Substring(0x10, 4) + '-') + guid.Substring(20);
            return str;
        }

        /// <summary>
        /// Opens the file read-only while sharing it for reading and writing, then reads up to size
        /// bytes from offset. The byte count read is not checked, so positions past the end of the
        /// file stay zero in the new array.
        /// </summary>
        private byte[] LoadBinary(string filename, long offset, int size)
        {
            FileStream input = null;
            BinaryReader reader = null;
            byte[] sourceArray = new byte[size];
            try
            {
                input = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                input.Seek(offset, SeekOrigin.Begin);
                reader = new BinaryReader(input);
                reader.Read(sourceArray, 0, size);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (input != null)
                {
                    input.Close();
                }
            }
            return sourceArray;
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 little-endian and stops at the first NUL character. An entry
        /// whose name begins with a zero character therefore gives an empty string.
        /// </summary>
        private string LoadString(string filename, long offset, int size)
        {
            FileStream input = null;
            BinaryReader reader = null;
            string str = "";
            try
            {
                input = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                input.Seek(offset, SeekOrigin.Begin);
                reader = new BinaryReader(input);
                byte[] bytes = reader.ReadBytes(size);
                char[] chars = Encoding.Unicode.GetChars(bytes);
                int index = 0;
                while ((index < chars.Length) && (chars[index] != 0))
                {
                    str = str + chars[index];
                    index++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (input != null)
                {
                    input.Close();
                }
            }
            return str;
        }

        /// <summary>
        /// Reads the first 92 bytes and throws unless Signature equals the expected constant; all
        /// other fields, CRCs included, are returned as read.
        /// </summary>
        public gpt_header_t ParseGPTHeader(string filename)
        {
            int size = Marshal.SizeOf(typeof(gpt_header_t));
            byte[] buf = this.LoadBinary(filename, 0L, size);
            gpt_header_t header = (gpt_header_t) this.HexBufferToStruct(buf, size, typeof(gpt_header_t));
            if (header.Signature != 0x5452415020494645L)
            {
                throw new Exception(string.Format("@@@ERROR: file '{0}' does not contain a valid GPT Header", filename));
            }
            return header;
        }

        /// <summary>
        /// Reads the 56 fixed bytes at offset, then treats the rest of the entry as the name. With
        /// a 128-byte entry that is 72 bytes starting at offset + 56, or up to 36 UTF-16
        /// characters. The file is opened twice for each entry.
        /// </summary>
        private partition_info_t ParseAndCheckEntry(string filename, uint offset, uint entry_size)
        {
            int size = Marshal.SizeOf(typeof(partition_entry_t));
            byte[] buf = this.LoadBinary(filename, offset, size);
            partition_entry_t entry = (partition_entry_t) this.HexBufferToStruct(buf, size, typeof(partition_entry_t));
            partition_info_t info = new partition_info_t {
                PartitionName = this.LoadString(filename, offset + size, (int) (entry_size - size))
            };
            info.PartitionTypeGUID = this.CreateGUIDString(entry.PartitionTypeGUID1, entry.PartitionTypeGUID2, entry.PartitionTypeGUID3, entry.PartitionTypeGUID4).ToUpper();
            info.PartitionTypeGUID_Printable = this.GetPrintGUID(info.PartitionTypeGUID).ToUpper();
            info.UniquePartitionGUID = this.CreateGUIDString(entry.UniquePartitionGUID1, entry.UniquePartitionGUID2, entry.UniquePartitionGUID3, entry.UniquePartitionGUID4);
            info.UniquePartitionGUID_Printable = this.GetPrintGUID(info.UniquePartitionGUID).ToUpper();
            info.StartingLBA = entry.StartingLBA;
            info.EndingLBA = entry.EndingLBA;
            info.Attributes = entry.Attributes;
            return info;
        }

        /// <summary>
        /// Entry i is read at i * size_partition_entry, e.g. entry 3 of 128-byte entries at 384,
        /// and entries with an empty name are left out of the list. Any exception is replaced by a
        /// plain Exception whose message starts with "Parse GPT:", so a list is returned only when
        /// every entry parsed.
        /// </summary>
        public List<partition_info_t> ParseGPTEntries(string filename, uint number_partition_entries, uint size_partition_entry)
        {
            List<partition_info_t> list = null;
            try
            {
                list = new List<partition_info_t>();
                for (uint i = 0; i < number_partition_entries; i++)
                {
                    partition_info_t item = this.ParseAndCheckEntry(filename, i * size_partition_entry, size_partition_entry);
                    if (item.PartitionName != "")
                    {
                        list.Add(item);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Parse GPT:" + exception.Message);
            }
            return list;
        }
    }
}
