/*
 * Checks how a meta build is read: contents.xml names download files and, per storage type,
 * partition and patch files under each build's root, and a product flavor can swap a file's path.
 * Each test instance lays out its own tree in a fresh folder through the constructor, with Write
 * placing files and Program building raw program entries. Search calls the parser directly, while
 * the other tests run steps through Station.Run and read back the files those steps leave.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RawProgramParser;
using Xunit;

namespace SwDownload.Tests
{
    /// <summary>The build descriptions: a meta build's contents.xml and rawprogram files.</summary>
    public class MetaBuildTests
    {
        private readonly string build = Station.Folder();

        private string Write(string name, string text)
        {
            string path = Path.Combine(build, name);
            // Parent folders are created first, so nested names such as apps/out/debug/boot.img
            // need one call. The full path is returned for callers that pass it on.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string Program(string file, int sectorSize, int start)
        {
            // This is one 8-sector entry. Its label is p plus the start sector, so entries at
            // different starts get different labels, and an empty file name gives an entry with no
            // image.
            return "<program SECTOR_SIZE_IN_BYTES=\"" + sectorSize + "\" filename=\"" + file + "\" label=\"p" + start + "\" num_partition_sectors=\"8\" physical_partition_number=\"0\" start_sector=\"" + start + "\" />";
        }

        /// <summary>Two builds: the apps build holds images, the common build the eMMC and UFS partition files.</summary>
        public MetaBuildTests()
        {
            Write("apps/out/boot.img", "BOOT");
            // The flavored copy holds DEBUG and the default holds BOOT, so any read-back shows
            // which path was taken.
            Write("apps/out/debug/boot.img", "DEBUG");
            // eMMC places boot.img at sector 40 with 512-byte sectors, and the entry at 80 has no
            // file. UFS uses 4096-byte sectors at sector 6 and declares no patch file.
            Write("common/emmc/rawprogram0.xml", "<data>" + Program("boot.img", 512, 40) + Program("", 512, 80) + "</data>");
            Write("common/emmc/patch0.xml", "<patches/>");
            Write("common/ufs/rawprogram0.xml", "<data>" + Program("boot.img", 4096, 6) + "</data>");
            Write("contents.xml", @"<contents>
  <product_flavors><pf><name>asic</name></pf><pf><name>debug</name></pf></product_flavors>
  <builds_flat>
    <build><name>apps</name><linux_root_path>apps</linux_root_path>
      <download_file><file_name>boot.img</file_name><file_path>out</file_path><file_path flavor=""debug"">out/debug</file_path></download_file>
    </build>
    <build><name>common</name><linux_root_path>common</linux_root_path>
      <partition_file storage_type=""emmc""><file_name>rawprogram0.xml</file_name><file_path>emmc</file_path></partition_file>
      <partition_patch_file storage_type=""emmc""><file_name>patch0.xml</file_name><file_path>emmc</file_path></partition_patch_file>
      <partition_file storage_type=""ufs""><file_name>rawprogram0.xml</file_name><file_path>ufs</file_path></partition_file>
    </build>
  </builds_flat>
</contents>");
        }

        private List<string> Search(string flavor, string storage, out Dictionary<string, string> rawPrograms, out Dictionary<string, string> patches)
        {
            // The content file is loaded before searching. The test reads only the raw program and
            // patch maps, so the other four ref arguments share one dictionary.
            MetaBuildParser.MetaBuildParser parser = new MetaBuildParser.MetaBuildParser();
            parser.LoadContentFile(Path.Combine(build, "contents.xml"));
            rawPrograms = new Dictionary<string, string>();
            patches = new Dictionary<string, string>();
            Dictionary<string, string> other = new Dictionary<string, string>();
            long buildId = 0;
            return parser.SearchFileForDownload(flavor, storage, ref rawPrograms, ref patches, ref other, ref other, ref other, ref other, ref buildId, false);
        }

        [Fact]
        public void MetaBuildContentIsDownloadedForTheFlavorAndStorage()
        {
            // Exit 1 is expected because the last step names a flavor contents.xml lacks. The
            // first upload must still pass.
            string output = Station.Run(1, "gv BINARY_IMAGE_FOLDER_PATH " + build, "set SwDownloadTest.PortNumber 5", "SwDownloadTest.ConnectToPhone_Simple",
                "SwDownloadTest.QPHONEMS_UploadEmmcMetaBuildContent_FireHose contents.xml debug eMMC",
                "SwDownloadTest.QPHONEMS_BackupEmmcDataBlock_FireHose 0 40 1 512 back.bin false \"\"",
                "SwDownloadTest.QPHONEMS_UploadEmmcMetaBuildContent_FireHose contents.xml retail eMMC");
            Assert.Contains("PASS SwDownloadTest.QPHONEMS_UploadEmmcMetaBuildContent_FireHose", output);
            // The backup reads one 512-byte sector at sector 40, where boot.img was programmed, so
            // DEBUG proves the debug path's file was sent.
            Assert.StartsWith("DEBUG", File.ReadAllText(Path.Combine(build, "back.bin")));
            Assert.Contains("Product flavor retail is not in the content file", output);
        }

        [Fact]
        public void SearchPicksTheStorageTypeAndTheFlavorsPath()
        {
            // eMMC and UFS are passed in a different case than contents.xml's storage_type values,
            // yet they still match.
            List<string> files = Search("asic", "eMMC", out Dictionary<string, string> rawPrograms, out Dictionary<string, string> patches);
            // The order is download file, partition file, then patch file, each joined to its
            // build root and file_path. asic takes the unflavored out path.
            Assert.Equal(new[] { "apps/out/boot.img", "common/emmc/rawprogram0.xml", "common/emmc/patch0.xml" }.Select(f => Path.Combine(build, f)), files);
            // The raw program map's values are bare file names; its keys are full paths, as the
            // UFS check below shows.
            Assert.Equal(new[] { "rawprogram0.xml" }, rawPrograms.Values);
            Assert.Equal(new[] { "patch0.xml" }, patches.Values);
            Assert.Equal(Path.Combine(build, "apps/out/debug/boot.img"), Search("debug", "UFS", out rawPrograms, out patches)[0]);
            Assert.Equal(Path.Combine(build, "common/ufs/rawprogram0.xml"), rawPrograms.Keys.Single());
            // UFS declares no patch file, so the patch map stays empty.
            Assert.Empty(patches);
        }

        [Fact]
        public void FlattenCopiesTheFilesAndOverwritesOnlyWhenTold()
        {
            string flat = Path.Combine(build, "flat");
            Write("flat/boot.img", "OLD");
            // The last argument decides overwriting: False keeps the stale OLD file, and True
            // replaces it with asic's BOOT.
            Assert.Contains("PASS", Station.Run(0, "EMMCDownload.Utility_FlattenMetaBuild " + Path.Combine(build, "contents.xml") + " " + flat + " asic eMMC False"));
            Assert.Equal("OLD", File.ReadAllText(Path.Combine(flat, "boot.img")));
            Assert.Contains("PASS", Station.Run(0, "EMMCDownload.Utility_FlattenMetaBuild " + Path.Combine(build, "contents.xml") + " " + flat + " asic eMMC True"));
            Assert.Equal("BOOT", File.ReadAllText(Path.Combine(flat, "boot.img")));
            // Files land directly in the flat folder, without their build subfolders.
            Assert.True(File.Exists(Path.Combine(flat, "patch0.xml")));
        }

        [Fact]
        public void RawProgramTypeAndFileNames()
        {
            RawProgram rawProgram = new RawProgram { RawProgramFile = Path.Combine(build, "common/emmc/rawprogram0.xml") };
            // All sectors are 512 bytes, so the type is eMMC. GetNANDFileNames then lists only
            // boot.img and leaves out the entry with an empty file name.
            Assert.Equal(RawProgram.PARTITION_TYPE.PARTITION_TYPE_EMMC, rawProgram.GetPartitionType());
            rawProgram.GetNANDFileNames(out List<string> files, RawProgram.PARTITION_TYPE.PARTITION_TYPE_EMMC);
            Assert.Equal(new[] { "boot.img" }, files);
            rawProgram.RawProgramFile = Path.Combine(build, "common/ufs/rawprogram0.xml");
            Assert.Equal(RawProgram.PARTITION_TYPE.PARTITION_TYPE_UFS, rawProgram.GetPartitionType());
            // Mixing 512- and 4096-byte sectors gives PARTITION_TYPE_NULL, and the digest step
            // then fails on that file with exit 1.
            rawProgram.RawProgramFile = Write("mixed.xml", "<data>" + Program("a", 512, 1) + Program("b", 4096, 2) + "</data>");
            Assert.Equal(RawProgram.PARTITION_TYPE.PARTITION_TYPE_NULL, rawProgram.GetPartitionType());
            Assert.Contains("Invalid Partition Type", Station.Run(1, "gv BINARY_IMAGE_FOLDER_PATH " + build, "SwDownloadTest.QPHONEMS_FireHoseCreateDigestXmlForFlatBuild mixed.xml"));
        }
    }
}
