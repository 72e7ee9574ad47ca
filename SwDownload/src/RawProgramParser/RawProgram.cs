using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RawProgramParser
{
    /// <summary>
    /// Reads a firehose rawprogram XML (<data><program filename= SECTOR_SIZE_IN_BYTES= .../></data>):
    /// which storage it is made for and which image files its program entries name.
    /// </summary>
    public class RawProgram
    {
        public enum PARTITION_TYPE
        {
            PARTITION_TYPE_NULL,
            PARTITION_TYPE_EMMC,
            PARTITION_TYPE_UFS,
            PARTITION_TYPE_NAND
        }

        public string RawProgramFile { get; set; }

        private List<XmlElement> ProgramEntries()
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(RawProgramFile);
            return xml.GetElementsByTagName("program").Cast<XmlElement>().ToList();
        }

        /// <summary>
        /// NAND entries carry PAGES_PER_BLOCK; otherwise 4096-byte sectors mean UFS and 512-byte
        /// sectors eMMC. A file without program entries, with mixed entries or that cannot be read
        /// is PARTITION_TYPE_NULL.
        /// </summary>
        public PARTITION_TYPE GetPartitionType()
        {
            try
            {
                List<PARTITION_TYPE> types = ProgramEntries().Select(EntryType).Distinct().ToList();
                return types.Count == 1 ? types[0] : PARTITION_TYPE.PARTITION_TYPE_NULL;
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException)
            {
                return PARTITION_TYPE.PARTITION_TYPE_NULL;
            }
        }

        private static PARTITION_TYPE EntryType(XmlElement entry)
        {
            if (entry.HasAttribute("PAGES_PER_BLOCK"))
                return PARTITION_TYPE.PARTITION_TYPE_NAND;
            switch (entry.GetAttribute("SECTOR_SIZE_IN_BYTES"))
            {
                case "4096": return PARTITION_TYPE.PARTITION_TYPE_UFS;
                case "512": return PARTITION_TYPE.PARTITION_TYPE_EMMC;
                default: return PARTITION_TYPE.PARTITION_TYPE_NULL;
            }
        }

        /// <summary>The image files that a UFS rawprogram names, each once, in file order.</summary>
        public void GetFileNames(out List<string> files)
        {
            GetNANDFileNames(out files, PARTITION_TYPE.PARTITION_TYPE_UFS);
        }

        /// <summary>The image files that the entries of the given storage type name, each once.</summary>
        public void GetNANDFileNames(out List<string> files, PARTITION_TYPE type)
        {
            files = ProgramEntries().Where(e => EntryType(e) == type).Select(e => e.GetAttribute("filename"))
                .Where(name => name.Length > 0).Distinct().ToList();
        }
    }
}
