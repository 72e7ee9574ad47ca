// Stand-in for the loader program fh_loader, which talks to a phone in firehose mode. The device is
// simulated: one file per physical partition (lun<n>.bin) in the folder FH_LOADER_DEVICE_DIR
// (default <temp>/fh_loader_device), FH_LOADER_SECTORS sectors each (default 65536) of 4096 bytes
// where the memory name is UFS, else 512. It takes the options that FHLoaderCommandGenerater emits,
// prints what it does, and on a missing file or bad XML prints the reason and exits 1. A dry run
// (--createdigests) writes nothing and leaves the digests of the images in digest_table.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;

namespace FhLoaderStandIn
{
    public static class Program
    {
        private static Dictionary<string, string> options;
        private static string device;
        private static uint sectorSize;
        private static long sectors;
        private static List<string> metaBuildFiles = new List<string>();
        /// <summary>Where a dry run leaves the digests of the images it would program, in the working folder.</summary>
        private const string DigestTable = "digest_table.txt";

        public static int Main(string[] args)
        {
            options = new Dictionary<string, string>();
            foreach (string arg in args.Where(a => a.StartsWith("--")))
            {
                int equals = arg.IndexOf('=');
                if (equals < 0) options[arg.Substring(2)] = "";
                else options[arg.Substring(2, equals - 2)] = arg.Substring(equals + 1).Trim('"');
            }
            device = Environment.GetEnvironmentVariable("FH_LOADER_DEVICE_DIR") ?? Path.Combine(Path.GetTempPath(), "fh_loader_device");
            sectors = long.Parse(Environment.GetEnvironmentVariable("FH_LOADER_SECTORS") ?? "65536");
            sectorSize = Option("memoryname").ToUpper().Contains("UFS") ? 4096u : 512u;
            try
            {
                Directory.CreateDirectory(device);
                Act();
                Console.WriteLine("INFO: All Finished Successfully");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
                return 1;
            }
        }

        private static string Option(string name)
        {
            return options.TryGetValue(name, out string value) ? value : "";
        }

        private static bool Has(string name)
        {
            return options.ContainsKey(name);
        }

        private static void Act()
        {
            bool read = Has("convertprogram2read"), simulate = Has("simulate");
            List<string> digests = new List<string>();
            if (Has("flattenbuildto"))
            {
                MetaBuild().FlattenMetaBuild(Option("flattenbuildto"), true, Option("flavor"), Option("memoryname"));
                Console.WriteLine("INFO: Flattened " + Option("contentsxml") + " into " + Option("flattenbuildto"));
            }
            else if (Has("contentsxml"))
                DownloadMetaBuild(digests);
            foreach (string xml in Option("sendxml").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                SendXml(Find(xml, null), read, simulate, digests);
            if (Has("sendimage"))
                SendImage(read, simulate, digests);
            if (Has("erase"))
            {
                File.Delete(Lun(uint.Parse(Option("erase"))));
                Console.WriteLine("INFO: Erased physical partition " + Option("erase"));
            }
            // The storage info here is fixed apart from the sector count and size: eight physical
            // partitions and a set manufacturer, serial and firmware, where the real loader
            // reports what the phone answers.
            if (Has("getstorageinfo"))
                Console.WriteLine("INFO: {{\"storage_info\": {{\"total_blocks\":{0}, \"block_size\":{1}, \"page_size\":{1}, \"num_physical\":8, \"manufacturer_id\":{2}, \"serial_num\":{3}, \"fw_version\":\"SIM1\", \"mem_type\":\"{4}\", \"prod_name\":\"SIMULATED\"}}}}",
                    sectors, sectorSize, 0x15, 0x1234, sectorSize == 4096 ? "UFS" : "eMMC");
            if (Has("digestsperfilename") && simulate)
                File.WriteAllLines(Option("digestsperfilename"), digests);
            if (Has("digestsperfilename") && read)
                Check(digests);
            if (Has("createdigests"))
            {
                File.WriteAllLines(DigestTable, digests);
                Console.WriteLine("INFO: Dry run: wrote nothing, digests of " + digests.Count + " images in " + Path.GetFullPath(DigestTable));
            }
            foreach (string action in new[] { "setactivepartition", "reset", "nop" }.Where(Has))
            {
                File.AppendAllText(Path.Combine(device, "commands.log"), action + " " + Option(action) + Environment.NewLine);
                Console.WriteLine("INFO: Sent " + action + " " + Option(action));
            }
        }

        /// <summary>A file of the meta build, else in the search path, else beside the XML naming it, else as given.</summary>
        private static string Find(string name, string folder)
        {
            foreach (string path in metaBuildFiles.Where(f => Path.GetFileName(f) == name).Concat(new[] { Path.Combine(Option("search_path"), name), Path.Combine(folder ?? "", name), name }))
                if (Exists(path))
                    return path;
            throw new FileNotFoundException("Could not find file " + name);
        }

        /// <summary>Opens the file to see it is there, since Mono maps Windows paths (MONO_IOMAP) when it opens a file but not in File.Exists.</summary>
        private static bool Exists(string path)
        {
            try
            {
                File.OpenRead(path).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Lun(uint lun)
        {
            return Path.Combine(device, "lun" + lun + ".bin");
        }

        /// <summary>Writes the data unless --skipwrite or a dry run (--createdigests) is on; returns whether it wrote.</summary>
        private static bool Write(uint lun, long start, byte[] data)
        {
            if (start < 0 || start * sectorSize + data.Length > sectors * sectorSize)
                throw new IOException("Write past the end of physical partition " + lun);
            if (Has("skipwrite") || Has("createdigests"))
                return false;
            using (FileStream storage = new FileStream(Lun(lun), FileMode.OpenOrCreate))
            {
                storage.Position = start * sectorSize;
                storage.Write(data, 0, data.Length);
            }
            return true;
        }

        private static byte[] Read(uint lun, long start, long count)
        {
            byte[] data = new byte[count * sectorSize];
            if (File.Exists(Lun(lun)))
                using (FileStream storage = File.OpenRead(Lun(lun)))
                {
                    storage.Position = Math.Min(start * sectorSize, storage.Length);
                    storage.Read(data, 0, data.Length);
                }
            return data;
        }

        private static string Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        /// <summary>A sector number, or NUM_DISK_SECTORS-n. for n sectors before the end of the physical partition.</summary>
        private static long Sector(string text)
        {
            text = text.TrimEnd('.');
            return text.StartsWith("NUM_DISK_SECTORS-") ? sectors - long.Parse(text.Substring(17)) : long.Parse(text);
        }

        /// <summary>Programs (or reads back, or only hashes) the program entries of a rawprogram XML, applies numeric patches, and sends other commands.</summary>
        private static void SendXml(string xml, bool read, bool simulate, List<string> digests)
        {
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.Load(xml);
            string folder = Path.GetDirectoryName(xml);
            foreach (XmlElement entry in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string name = entry.GetAttribute("filename");
                uint lun = entry.HasAttribute("physical_partition_number") ? uint.Parse(entry.GetAttribute("physical_partition_number")) : 0;
                if (entry.Name == "program" && name.Length > 0)
                {
                    long start = Sector(entry.GetAttribute("start_sector")), count = long.Parse(entry.GetAttribute("num_partition_sectors"));
                    if (read && !simulate)
                    {
                        byte[] data = Read(lun, start, count);
                        if (Has("digestsperfilename"))
                            digests.Add(name + " " + Sha256(data.Take((int)new FileInfo(Find(name, folder)).Length).ToArray()));
                        else
                            File.WriteAllBytes(Path.GetFileName(name), data);
                        Console.WriteLine("INFO: Read " + count + " sectors from " + lun + ":" + start + " into " + name);
                        continue;
                    }
                    byte[] image = File.ReadAllBytes(Find(name, folder));
                    if (simulate || Has("createdigests"))
                        digests.Add(name + " " + Sha256(image));
                    if (!simulate)
                    {
                        if (image.Length > count * sectorSize)
                            throw new IOException(name + " does not fit in " + count + " sectors");
                        if (Write(lun, start, image))
                            Console.WriteLine("INFO: Wrote " + name + " to " + lun + ":" + start);
                    }
                }
                else if (entry.Name == "patch" && name == "DISK" && !read && !simulate)
                {
                    if (!long.TryParse(entry.GetAttribute("value"), out long value))
                    {
                        Console.WriteLine("INFO: Patch value " + entry.GetAttribute("value") + " left to the device");
                        continue;
                    }
                    long start = Sector(entry.GetAttribute("start_sector"));
                    byte[] data = Read(lun, start, 1);
                    Array.Copy(BitConverter.GetBytes(value), 0, data, int.Parse(entry.GetAttribute("byte_offset")), int.Parse(entry.GetAttribute("size_in_bytes")));
                    if (Write(lun, start, data))
                        Console.WriteLine("INFO: Patched " + lun + ":" + start);
                }
                else if (entry.Name != "program" && entry.Name != "patch")
                {
                    File.AppendAllText(Path.Combine(device, "commands.log"), entry.OuterXml + Environment.NewLine);
                    Console.WriteLine("INFO: Sent <" + entry.Name + ">");
                }
            }
        }

        private static void SendImage(bool read, bool simulate, List<string> digests)
        {
            string image = Option("sendimage");
            uint lun = uint.Parse(Option("lun"));
            long start = Sector(Option("start_sector"));
            if (read)
            {
                long count = Has("num_sectors") ? long.Parse(Option("num_sectors")) : (new FileInfo(Find(image, null)).Length + sectorSize - 1) / sectorSize;
                File.WriteAllBytes(Path.GetFileName(image.Replace('\\', '/')), Read(lun, start, count));
                Console.WriteLine("INFO: Read " + count + " sectors from " + lun + ":" + start + " into " + Path.GetFileName(image));
                return;
            }
            byte[] data = File.ReadAllBytes(Find(image, null));
            if (simulate || Has("createdigests"))
                digests.Add(Path.GetFileName(image) + " " + Sha256(data));
            if (!simulate && Write(lun, start, data))
                Console.WriteLine("INFO: Wrote " + image + " to " + lun + ":" + start);
        }

        /// <summary>Each digest read back must equal the one the --digestsperfilename file gives for that file.</summary>
        private static void Check(List<string> digests)
        {
            Dictionary<string, string> golden = File.ReadAllLines(Option("digestsperfilename")).Select(l => l.Split(' '))
                .Where(f => f.Length > 1).ToDictionary(f => f[0], f => f[f.Length - 1], StringComparer.OrdinalIgnoreCase);
            foreach (string[] digest in digests.Select(d => d.Split(' ')))
                if (golden.TryGetValue(digest[0], out string expected) && !expected.Equals(digest[1], StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Digest of " + digest[0] + " read back does not match " + Option("digestsperfilename"));
            Console.WriteLine("INFO: Digests match " + Option("digestsperfilename"));
        }

        private static MetaBuildParser.MetaBuildParser MetaBuild()
        {
            MetaBuildParser.MetaBuildParser parser = new MetaBuildParser.MetaBuildParser();
            parser.OnMetaBuildParserEvent += (sender, information) => Console.WriteLine("INFO: " + information);
            parser.LoadContentFile(Option("contentsxml"));
            return parser;
        }

        /// <summary>Downloads the rawprogram and patch files that the contents.xml lists for the flavor.</summary>
        private static void DownloadMetaBuild(List<string> digests)
        {
            Dictionary<string, string> rawPrograms = new Dictionary<string, string>(), patches = new Dictionary<string, string>(), other = new Dictionary<string, string>();
            long buildId = 0;
            string storage = Option("memoryname").Length > 0 ? Option("memoryname") : "emmc";
            metaBuildFiles = MetaBuild().SearchFileForDownload(Option("flavor"), storage, ref rawPrograms, ref patches, ref other, ref other, ref other, ref other, ref buildId, true);
            foreach (string xml in rawPrograms.Keys.Concat(patches.Keys))
                SendXml(xml, false, false, digests);
        }
    }
}
