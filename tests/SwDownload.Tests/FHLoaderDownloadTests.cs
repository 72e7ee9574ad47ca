using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace SwDownload.Tests
{
    /// <summary>FHLoaderDownload's jobs through the loader stand-ins, which run in the test's output folder.</summary>
    public class FHLoaderDownloadTests
    {
        private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string build = Station.Folder();
        /// <summary>
        /// 20000 bytes cycling through 0..250, so data shifted by a few sectors no longer matches.
        /// It needs 40 sectors of 512 (39 full sectors, which is 19968 bytes, plus 32 bytes), well
        /// inside the 128-sector modemst1 entry.
        /// </summary>
        private readonly byte[] modem = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251)).ToArray();
        /// <summary>
        /// Step lines that every test runs first; QcnRoundTripsWithItsSizeAndDigestRecord replaces
        /// the loader path in them.
        /// </summary>
        private readonly string[] start;
        /// <summary>The loaders' folder, by its path from the current folder, which is not theirs.</summary>
        private static readonly string tools = Path.GetFileName(bin.TrimEnd('/'));

        public FHLoaderDownloadTests()
        {
            // Example: for a base folder ending in bin/Debug/, tools is Debug, and from this
            // parent folder the steps reach the loader as Debug/fh_loader.exe.
            Directory.SetCurrentDirectory(Path.Combine(bin, ".."));
            Environment.SetEnvironmentVariable("FH_LOADER_DEVICE_DIR", Station.Folder());
            File.WriteAllBytes(Path.Combine(build, "modem.bin"), modem);
            File.WriteAllText(Path.Combine(build, "patch0.xml"), "<patches><patch SECTOR_SIZE_IN_BYTES=\"512\" byte_offset=\"4\" filename=\"DISK\" physical_partition_number=\"0\" size_in_bytes=\"2\" start_sector=\"500\" value=\"258\"/></patches>");
            // modemst1 at sector 40, for 128 sectors, carries modem.bin. fsg has an empty
            // filename, so nothing is programmed for it, but its label and sectors still serve
            // partition lookups.
            File.WriteAllText(Path.Combine(build, "rawprogram0.xml"), "<data>"
                + "<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"modem.bin\" label=\"modemst1\" num_partition_sectors=\"128\" physical_partition_number=\"0\" start_sector=\"40\" />"
                + "<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"\" label=\"fsg\" num_partition_sectors=\"64\" physical_partition_number=\"0\" start_sector=\"296\" /></data>");
            start = new[] { "gv BINARY_IMAGE_FOLDER_PATH " + build, "gv OUTPUT_DIR " + bin, "FHLoaderDownload.FHLoader_Initialize 7 " + Path.Combine(tools, "fh_loader.exe"),
                "FHLoaderDownload.FHLoader_Configuration No_Validation eMMC 8996 False 49152 False 100 False False False" };
        }

        private string Run(int exit, params string[] lines)
        {
            return Station.Run(exit, start.Concat(lines).ToArray());
        }

        private static string Sha256(byte[] data)
        {
            return BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "");
        }

        [Fact]
        public void ProgrammerIsSentOnlyWhenItIsAnElfImage()
        {
            // The file begins with the ELF magic 0x7F 'E' 'L' 'F'; modem.bin begins 00 01 02 03
            // and is refused.
            File.WriteAllBytes(Path.Combine(build, "prog.elf"), new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', 1 });
            string step = "FHLoaderDownload.QSaharaServer_DownloadArmPrg 7 " + Path.Combine(tools, "QSaharaServer.exe") + " " + build + " ";
            Assert.Contains("PASS", Station.Run(0, step + "prog.elf"));
            Assert.Contains("modem.bin is not an ELF programmer image", Station.Run(1, step + "modem.bin"));
        }

        [Fact]
        public void FlatBuildIsDownloadedAndReadBack()
        {
            string output = Run(1, "FHLoaderDownload.FHLoader_DownloadFlatBuild rawprogram0.xml patch0.xml 1 True 10",
                "FHLoaderDownload.FHLoader_ReadSingleImage modem.bin 0 40 1024", "FHLoaderDownload.FHLoader_ReadSingleImage patch.bin 0 500 512",
                "FHLoaderDownload.FHLoader_SendSingleImage " + Path.Combine(build, "none.bin") + " 0 0");
            // The command must carry the active partition 1, a reset, both XML files in one
            // --sendxml list, and the build folder as the search path.
            Assert.Contains("fh_loader.exe --port=\"\\\\.\\COM7\" --setactivepartition=\"1\" --sendxml=\"rawprogram0.xml,patch0.xml\" --search_path=\"" + build + "\" --reset --noprompt --showpercentagecomplete --zlpawarehost=\"1\"\n", output);
            Assert.Equal(modem, File.ReadAllBytes(Path.Combine(bin, "modem.bin")).Take(modem.Length));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 2, 1, 0 }, File.ReadAllBytes(Path.Combine(bin, "patch.bin")).Take(7));
            Assert.Contains("[Debug] ERROR: Could not find file " + Path.Combine(build, "none.bin"), output);
        }

        [Fact]
        public void ConfigurationOptionsFollowTheFunctionOptions()
        {
            string output = Run(0, "FHLoaderDownload.FHLoader_Configuration Always_SHA256_Verify_With_Disk_Image UFS 8996 True 1048576 True 50 True False True",
                "FHLoaderDownload.FHLoader_SendXmlFile rawprogram0.xml", "FHLoaderDownload.FHLoader_GetFlashInformation 0");
            Assert.Contains("--port=\"\\\\.\\COM7\" --sendxml=\"rawprogram0.xml\" --search_path=\"" + build + "\" --noprompt --showpercentagecomplete --maxpayloadsizeinbytes=\"1048576\" --testvipimpact --verbose --zlpawarehost=\"1\" --verify_programming --memoryname=\"ufs\"\n", output);
            Assert.Contains("out blockSize = 4096", output);
            Assert.Contains("out memType = UFS", output);
        }

        [Fact]
        public void PartitionsAreFoundInTheGptReadFromThePhone()
        {
            string disk = Path.Combine(build, "disk.img");
            File.WriteAllBytes(disk, new byte[1 << 20]);
            // With 8-sector alignment, modemst1 covers sectors 40..167 (64K is 128 sectors) and
            // modemst2 covers 168..295. fsg then starts at 296 and runs for 64 sectors (32K), the
            // values that the fsg entry in backup.xml must show.
            Process.Start("sgdisk", "-a 8 -n 1:40:+64K -c 1:modemst1 -n 2:0:+64K -c 2:modemst2 -n 3:0:+32K -c 3:fsg " + disk).WaitForExit();
            // Sectors 0..33 hold the protective MBR, the GPT header and 32 sectors of partition
            // entries, which make up the primary GPT that gpt.xml programs at sector 0.
            File.WriteAllBytes(Path.Combine(build, "gpt_main0.bin"), File.ReadAllBytes(disk).Take(34 * 512).ToArray());
            File.WriteAllText(Path.Combine(build, "gpt.xml"), "<data><program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"gpt_main0.bin\" label=\"PrimaryGPT\" num_partition_sectors=\"34\" physical_partition_number=\"0\" start_sector=\"0\" /></data>");
            // Partitions are named lun:label, and their data is read into files named lun_label,
            // such as 0_modemst1.
            Run(0, "FHLoaderDownload.FHLoader_DownloadFlatBuild gpt.xml,rawprogram0.xml \"\" 0 False 0", "FHLoaderDownload.FHLoader_GetPartitionsInformationFormPhone backup.xml \"0:modemst1;0:fsg\"",
                "FHLoaderDownload.FHLoader_ReadDataBlocks backup.xml", "FHLoaderDownload.FHLoader_GetPartitionsInformationFormFile rawprogram0.xml fromfile.xml 0:fsg");
            Assert.Contains("<program label=\"fsg\" filename=\"0_fsg\" physical_partition_number=\"0\" start_sector=\"296\" num_partition_sectors=\"64\" SECTOR_SIZE_IN_BYTES=\"512\" />", File.ReadAllText(Path.Combine(bin, "backup.xml")));
            Assert.Equal(modem, File.ReadAllBytes(Path.Combine(bin, "0_modemst1")).Take(modem.Length));
            Assert.Contains("<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"0_fsg\" label=\"fsg\"", File.ReadAllText(Path.Combine(bin, "fromfile.xml")));
            // boot is not in rawprogram0.xml, so the lookup from the file fails.
            Assert.Contains("Partition is not found:0:boot", Run(1, "FHLoaderDownload.FHLoader_GetPartitionsInformationFormFile rawprogram0.xml fromfile.xml 0:boot"));
        }

        [Fact]
        public void DigestsPerFileMatchTheImagesAndCheckTheDownload()
        {
            // The digest steps leave rawprogram0.digest in the build folder and modem.digest in
            // the folder given. Once a golden list is set, downloads read the images back and
            // compare their digests against it.
            string output = Run(1, "FHLoaderDownload.FHLoader_FlatBuildCreateDigestPerFile rawprogram0.xml \"\"", "FHLoaderDownload.FHLoader_SingleImageCreateDigestPerFile modem.bin 0 40 " + bin,
                "FHLoaderDownload.FHLoader_SetGoldenDigestFileList rawprogram0.digest", "FHLoaderDownload.FHLoader_DownloadFlatBuild rawprogram0.xml \"\" 0 False 0",
                "FHLoaderDownload.FHLoader_Empty EMPTY_PATTEN_ALL_0 0 40 1 512", "FHLoaderDownload.FHLoader_DownloadFlatBuildPatch patch0.xml",
                "FHLoaderDownload.FHLoader_SetGoldenDigestFileList modem.digest", "FHLoaderDownload.FHLoader_DownloadFlatBuild rawprogram0.xml \"\" 0 False 0");
            // A single line for modem.bin, because fsg has no file to hash.
            Assert.Equal("modem.bin " + Sha256(modem), File.ReadAllText(Path.Combine(build, "rawprogram0.digest")).Trim());
            Assert.Equal("modem.bin " + Sha256(modem), File.ReadAllText(Path.Combine(bin, "modem.digest")).Trim());
            Assert.Contains("Digests match", output);
            Assert.Contains("PASS FHLoaderDownload.FHLoader_Empty", output);
        }

        [Fact]
        public void EraseAndFillWithOnes()
        {
            Run(0, "FHLoaderDownload.FHLoader_DownloadFlatBuild rawprogram0.xml \"\" 0 False 0", "FHLoaderDownload.FHLoader_Empty EMPTY_PATTEN_ALL_1 0 40 2 512",
                "FHLoaderDownload.FHLoader_ReadSingleImage ones.bin 0 40 1024", "FHLoaderDownload.FHLoader_ErasePartition 0", "FHLoaderDownload.FHLoader_ReadSingleImage zeros.bin 0 40 1024");
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 1024), File.ReadAllBytes(Path.Combine(bin, "ones.bin")));
            Assert.Equal(new byte[1024], File.ReadAllBytes(Path.Combine(bin, "zeros.bin")));
            Assert.Equal(1024, new FileInfo(Path.Combine(build, "One_Out_40_2_512.bin")).Length);
        }

        [Fact]
        public void BootPartitionResetNopAndProvisioningReachTheDevice()
        {
            File.WriteAllText(Path.Combine(build, "provision.xml"), "<data><ufs bNumberLU=\"3\" /></data>");
            // Trace of commands.log: setactivepartition, reset and nop are logged as the option
            // name and its value (empty for the last two, hence the trailing space). Then each
            // non-program XML element is logged as it is sent, in the order the steps run.
            string output = Run(0, "FHLoaderDownload.FHLoader_SetBootPartition 1", "FHLoaderDownload.FHLoader_ResetPhone 10", "FHLoaderDownload.FHLoader_SendNop",
                "FHLoaderDownload.FHLoader_ResetToEDLBeforeProvision x", "FHLoaderDownload.FHLoader_Provision provision.xml");
            Assert.Equal(new[] { "setactivepartition 1", "reset ", "nop ", "<power value=\"reset_to_edl\" />", "<ufs bNumberLU=\"3\" />" },
                File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("FH_LOADER_DEVICE_DIR"), "commands.log")));
            // The reset to EDL is sent as reset_to_edl_cmd.xml from the output folder, with
            // --skipwrite and --skipstorageinit.
            Assert.Contains("--sendxml=\"reset_to_edl_cmd.xml\" --search_path=\"" + bin.TrimEnd('/') + "\" --noprompt --showpercentagecomplete --skipwrite --zlpawarehost=\"1\" --memoryname=\"UFS\" --skipstorageinit", output);
        }

        [Fact]
        public void MetaBuildIsFlattenedAndDownloaded()
        {
            Directory.CreateDirectory(Path.Combine(build, "common"));
            // rawprogram0.xml moves under common, the linux_root_path of the common build in
            // contents.xml.
            File.Move(Path.Combine(build, "rawprogram0.xml"), Path.Combine(build, "common", "rawprogram0.xml"));
            File.WriteAllText(Path.Combine(build, "contents.xml"), "<contents><product_flavors><pf><name>asic</name></pf></product_flavors><builds_flat>"
                + "<build><name>modem</name><download_file><file_name>modem.bin</file_name></download_file></build>"
                + "<build><name>common</name><linux_root_path>common</linux_root_path><partition_file><file_name>rawprogram0.xml</file_name></partition_file></build></builds_flat></contents>");
            string flat = Path.Combine(build, "flat");
            string output = Run(1, "FHLoaderDownload.FHLoader_FlattenMetaBuild " + flat + " contents.xml asic eMMC", "FHLoaderDownload.FHLoader_DownloadMetaBuild contents.xml asic",
                "FHLoaderDownload.FHLoader_ReadSingleImage modem.bin 0 40 1024", "FHLoaderDownload.FHLoader_DownloadMetaBuild contents.xml retail");
            // Flattening copies the download file and the partition file into one folder.
            Assert.Equal(new[] { "modem.bin", "rawprogram0.xml" }, Directory.GetFiles(flat).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(modem, File.ReadAllBytes(Path.Combine(bin, "modem.bin")).Take(modem.Length));
            // A flavor that product_flavors does not list is refused.
            Assert.Contains("Product flavor retail is not in the content file", output);
        }

        [Fact]
        public void QcnRoundTripsWithItsSizeAndDigestRecord()
        {
            // C:\TEMP is a folder under the current one here, which the station and the loader must then share.
            Directory.SetCurrentDirectory(bin);
            // The current folder has changed, so the loader is given by its full path.
            start[2] = "FHLoaderDownload.FHLoader_Initialize 7 " + Path.Combine(bin, "fh_loader.exe");
            // Both spellings are made because Linux paths are case-sensitive, and the two forms,
            // C:\TEMP and c:\Temp, are both in use here.
            Directory.CreateDirectory(Path.Combine(bin, "C:", "TEMP"));
            Directory.CreateDirectory(Path.Combine(bin, "c:", "Temp"));
            // Not a whole number of sectors: the last one is read back too.
            byte[] qcn = Enumerable.Range(0, 1000).Select(i => (byte)(i * 3)).ToArray();
            // 1000 bytes span two 512-byte sectors, with 488 bytes in the second.
            File.WriteAllBytes(Path.Combine(build, "unit.qcn"), qcn);
            File.WriteAllText(Path.Combine(build, "unit.digest"), "unit.qcn " + Sha256(qcn));
            File.WriteAllText(Path.Combine(build, "sn.txt"), "ABCDEFGHIJ");
            // The QCN is sent at sector 600 and its size and digest record at sector 700. The
            // record is read back as size_7.bin, GetRawQCNInfo turns it into
            // c:\Temp\qcnRawInfo_7.xml for ReadDataBlocks, and the QCN read back is named with the
            // serial number from sn.txt.
            string output = Run(0, "gv COMPORT_AT_START 7", "gv PANEL_SPECIFIC 01", "FHLoaderDownload.FHUtil_SetUnitSerialNumber " + Path.Combine(build, "sn.txt"),
                "FHLoaderDownload.FHLoader_SendSingleImage " + Path.Combine(build, "unit.qcn") + " 0 600",
                "FHLoaderDownload.FHUtil_SendImageSizeAndDigest " + Path.Combine(build, "unit.qcn") + " 0 700 " + Path.Combine(build, "unit.digest"),
                "FHLoaderDownload.FHLoader_ReadSingleImage size_7.bin 0 700 512", "FHLoaderDownload.FHUtil_GetRawQCNInfo size_7.bin 0 600 7",
                "FHLoaderDownload.FHLoader_ReadDataBlocks c:\\Temp\\qcnRawInfo_7.xml", "FHLoaderDownload.FHUtil_ValidateDigest " + Path.Combine(build, "unit.digest") + " size_7.bin",
                "FHLoaderDownload.FHUtil_UpdateDigestFilePath unit.digest " + build + " /");
            Assert.Equal(qcn, File.ReadAllBytes(Path.Combine(bin, "readQCN_ABCDEFGHIJ0192.qcn")).Take(qcn.Length));
            Assert.Contains("out QcnPath = " + Path.Combine(bin, "readQCN_ABCDEFGHIJ0192.qcn"), output);
            // UpdateDigestFilePath joins the folder and the file name with the separator it is
            // given.
            Assert.Contains("out FullDigestPath = " + build + "/unit.digest", output);
        }

        [Fact]
        public void DigestRecordOfAnotherFileDoesNotValidate()
        {
            // other.digest holds the hash of one zero byte under the name x. record.bin is 8 zero
            // bytes, then the first 6 bytes of the hash of two zero bytes, then that full 32-byte
            // hash, 46 bytes in all. same.digest holds that same hash.
            File.WriteAllText(Path.Combine(bin, "other.digest"), "x " + Sha256(new byte[1]));
            File.WriteAllBytes(Path.Combine(bin, "record.bin"), new byte[8].Concat(SHA256.Create().ComputeHash(new byte[2]).Take(6)).Concat(SHA256.Create().ComputeHash(new byte[2])).ToArray());
            File.WriteAllText(Path.Combine(bin, "same.digest"), "y " + Sha256(new byte[2]));
            string output = Station.Run(1, "gv OUTPUT_DIR " + bin, "FHLoaderDownload.FHUtil_ValidateDigest other.digest record.bin", "FHLoaderDownload.FHUtil_ValidateDigest same.digest record.bin");
            Assert.Contains("FAIL FHLoaderDownload.FHUtil_ValidateDigest\n", output);
            Assert.Contains("PASS FHLoaderDownload.FHUtil_ValidateDigest\n", output);
        }
    }
}
