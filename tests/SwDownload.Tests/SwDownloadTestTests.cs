/*
 * Exercises SwDownloadTest's phone steps through Station.Run. Each test gets its own build folder
 * holding boot.img, a 3-byte programmer, an empty patch file and a raw program that places
 * boot.img at sector 64. The Run helper first points BINARY_IMAGE_FOLDER_PATH at that folder and
 * connects to port 5, so relative file names in later steps resolve there; tests needing no phone
 * call Station.Run directly. Each test runs a short step list, then checks printed out values,
 * PASS or FAIL lines, the exit code and files left behind. Tests do not run in parallel, which
 * matters where one sets a process-wide environment variable.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace SwDownload.Tests
{
    /// <summary>One step list per job of SwDownloadTest, run through the station stand-in.</summary>
    public class SwDownloadTestTests
    {
        private readonly string build = Station.Folder();
        /// <summary>
        /// These are 5000 bytes of i*7 wrapped to a byte. The sizes checked below derive from this
        /// 5000 and the programmer's 3.
        /// </summary>
        private readonly byte[] boot = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();

        public SwDownloadTestTests()
        {
            File.WriteAllBytes(Path.Combine(build, "boot.img"), boot);
            File.WriteAllBytes(Path.Combine(build, "prog_firehose.mbn"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(build, "patch0.xml"), "<patches/>");
            // boot has 16 sectors of 512 bytes, which is 8192 bytes of room for the 5000-byte
            // image. userdata names no file, so it has nothing to send or hash.
            File.WriteAllText(Path.Combine(build, "rawprogram0.xml"), "<?xml version=\"1.0\" ?>\n<data>\n"
                + "<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"boot.img\" label=\"boot\" num_partition_sectors=\"16\" physical_partition_number=\"0\" start_sector=\"64\" />\n"
                + "<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\"\" label=\"userdata\" num_partition_sectors=\"8\" physical_partition_number=\"0\" start_sector=\"256\" />\n</data>");
        }

        private string Run(int exit, params string[] lines)
        {
            return Station.Run(exit, new[] { "gv BINARY_IMAGE_FOLDER_PATH " + build, "set SwDownloadTest.PortNumber 5", "SwDownloadTest.ConnectToPhone_Simple" }.Concat(lines).ToArray());
        }

        [Fact]
        public void ConnectToAPortWithoutThePhoneFails()
        {
            // The prefix has already connected on port 5. Switching to 7, where no phone answers,
            // makes the second connect fail and the run exit 1.
            string output = Run(1, "set SwDownloadTest.PortNumber 7", "SwDownloadTest.ConnectToPhone_Simple");
            Assert.Contains("FAIL SwDownloadTest.ConnectToPhone_Simple", output);
            Assert.Contains("out SwDownloadErrorInfo = No phone found on COM7", output);
        }

        [Fact]
        public void IdentifyDevicePortRejectsMissingPortInformation()
        {
            // An empty port list gives code 1106, while a trailing comma in "5," is accepted and
            // yields port 5.
            Assert.Contains("out SwDownloadErrCode = 1106", Run(1, "SwDownloadTest.IdentifyDevicePort \"\""));
            Assert.Contains("out portInfo = 5", Run(0, "SwDownloadTest.IdentifyDevicePort \"5,\""));
        }

        [Fact]
        public void IdentifyDevicePortSkipsAPortWithoutThePhone()
        {
            // This marks port 8 as having no phone for the whole process. The finally block clears
            // it so the setting does not reach later tests.
            System.Environment.SetEnvironmentVariable("QMSL_PHONE_EMPTY_PORTS", "8");
            try
            {
                // With ComportTimeOut 0, the step reports port 8 as not connected and goes on to
                // port 5.
                string output = Run(0, "set SwDownloadTest.ComportTimeOut 0", "SwDownloadTest.IdentifyDevicePort \"8,5\"");
                Assert.Contains("Phone is not connected to: 8", output);
                Assert.Contains("out portInfo = 5", output);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("QMSL_PHONE_EMPTY_PORTS", null);
            }
        }

        [Fact]
        public void MultiImageThroughputComesFromTheFilesSent()
        {
            string output = Run(0, "set SwDownloadTest.SwDirectoryName " + build, "set SwDownloadTest.ARMPRGFileName prog_firehose.mbn", "set SwDownloadTest.Modem_FileName boot.img",
                "set SwDownloadTest.CalculateThroughput Yes", "SwDownloadTest.QPHONEMS_UploadSB1MultiImage");
            Assert.Contains("TotalNumOfFiles: 2", output);
            // Two files totalling 3 + 5000 = 5003 bytes are reported as 5003 / 1024, about 4.886
            // KB.
            Assert.Contains("TotalFilesSizeBytesKB: " + 5003 / 1024.0, output);
            double seconds = double.Parse(Regex.Match(output, @"TotalTimeSpentInSecs: (\S+)").Groups[1].Value);
            // Throughput is the KB divided by the printed seconds, checked to 6 places; for
            // example, 4.886 KB in 0.5 s reads about 9.77.
            Assert.Equal(5003 / 1024.0 / seconds, double.Parse(Regex.Match(output, @"Throughput KB/Secs: ([\d.]+)").Groups[1].Value), 6);
        }

        [Fact]
        public void SleepTimesStayInSecondsFromRunToRun()
        {
            // Running on a task lets the test give up after 30 s instead of blocking on a run
            // whose delays have grown.
            Task<string> runs = Task.Run(() => Run(0, "set SwDownloadTest.SleepTimeToDOWNLOADmode 1", "set SwDownloadTest.SwDirectoryName " + build,
                "set SwDownloadTest.ARMPRGFileName prog_firehose.mbn", "set SwDownloadTest.Modem_FileName boot.img",
                "SwDownloadTest.QPHONEMS_UploadSB1MultiImage", "SwDownloadTest.QPHONEMS_UploadSB1MultiImage",
                "SwDownloadTest.QPHONEMS_UploadEmmcUserParitionImage boot.img", "SwDownloadTest.QPHONEMS_UploadEmmcUserParitionImage boot.img"));
            // Four runs of one second each; a time multiplied again on a later run waits far longer.
            Assert.True(runs.Wait(30000));
        }

        [Fact]
        public void SaharaChipValidationComparesTheMsmId()
        {
            // With validation on, the id the phone reports, 9486817, is printed, and expecting 1
            // instead makes the step fail.
            Assert.Contains("out MSM_ID = 9486817", Run(0, "SwDownloadTest.QPHONEMS_SaharaOpenPortWithChipValidation 5 Yes 9486817 Download 1000"));
            Assert.Contains("is not matched with MSM_ID", Run(1, "SwDownloadTest.QPHONEMS_SaharaOpenPortWithChipValidation 5 Yes 1 Download 1000"));
        }

        [Fact]
        public void DownloadModeSwitchAndReset()
        {
            // The status check fails before the switch and passes after it. After Reset 0 the
            // phone no longer counts as connected, so the run exits 1.
            string output = Run(1, "SwDownloadTest.CheckDeviceStatus 100", "SwDownloadTest.QPHONEMS_SwitchToDownloadMode",
                "SwDownloadTest.CheckDeviceStatus 100", "SwDownloadTest.Reset 0", "SwDownloadTest.IsPhoneConnected");
            // Each out line directly follows its step's verdict line.
            Assert.Contains("FAIL SwDownloadTest.CheckDeviceStatus\nout iMode = Not in e Download Mode", output);
            Assert.Contains("PASS SwDownloadTest.CheckDeviceStatus\nout iMode = In e Download Mode", output);
            Assert.Contains("FAIL SwDownloadTest.IsPhoneConnected", output);
        }

        [Fact]
        public void MultiImageUploadReportsAMissingImage()
        {
            Assert.Contains("PASS SwDownloadTest.QPHONEMS_UploadSB2MultiImage", Run(0, "set SwDownloadTest.SwDirectoryName " + build,
                "set SwDownloadTest.ARMPRGFileName prog_firehose.mbn", "set SwDownloadTest.Modem_FileName boot.img", "SwDownloadTest.QPHONEMS_UploadSB2MultiImage"));
            // Without the modem image the step fails, and its error gives the full path under
            // SwDirectoryName.
            string output = Run(1, "set SwDownloadTest.SwDirectoryName " + build, "set SwDownloadTest.Modem_FileName none.img", "SwDownloadTest.QPHONEMS_UploadSB2MultiImage");
            Assert.Contains("out SwDownloadErrorInfo = File not found: " + Path.Combine(build, "none.img"), output);
        }

        [Fact]
        public void UserPartitionImageNeedsItsProgrammer()
        {
            // An existing programmer lets the upload pass, and a missing one fails with code 1121.
            Assert.Contains("PASS", Run(0, "set SwDownloadTest.ARMPRGFileName prog_firehose.mbn", "SwDownloadTest.QPHONEMS_UploadEmmcUserParitionImage boot.img"));
            Assert.Contains("out SwDownloadErrCode = 1121", Run(1, "set SwDownloadTest.ARMPRGFileName none.mbn", "SwDownloadTest.QPHONEMS_UploadEmmcUserParitionImage boot.img"));
        }

        [Fact]
        public void FirehoseDownloadThenBackupGivesTheImageBack()
        {
            // The backup reads 16 sectors of 512 bytes from sector 64 of partition 0, where the
            // raw program put boot.img. true with S1 names the file back.bin_S1.
            string output = Run(0, "SwDownloadTest.QPHONEMS_UploadEmmcImage_FireHose rawprogram0.xml patch0.xml",
                "SwDownloadTest.QPHONEMS_BackupEmmcDataBlock_FireHose 0 64 16 512 back.bin true S1");
            // This is 5000 / 1048576 computed as a float and printed in invariant culture, about
            // 0.00477.
            Assert.Contains("out imageSizeInMB = " + (5000 / 1048576f).ToString(System.Globalization.CultureInfo.InvariantCulture), output);
            // Only the first 5000 of the 8192 bytes read back are compared, since the image fills
            // just that much.
            Assert.Equal(boot, File.ReadAllBytes(Path.Combine(build, "back.bin_S1")).Take(5000));
        }

        [Fact]
        public void DigestXmlHoldsEachImageHashAndIsReadBack()
        {
            // The digest is created as rawprogram0.digest beside the raw program, then loaded, and
            // the following upload must pass against it.
            Run(0, "SwDownloadTest.QPHONEMS_FireHoseCreateDigestXmlForFlatBuild rawprogram0.xml", "SwDownloadTest.QPHONEMS_FireHoseSetDigestFromXml rawprogram0.digest",
                "SwDownloadTest.QPHONEMS_UploadEmmcImage_FireHose rawprogram0.xml patch0.xml");
            // Once boot.img changes, the loaded digest no longer matches and the upload fails with
            // exit 1.
            File.WriteAllText(Path.Combine(build, "boot.img"), "changed");
            Assert.Contains("Digest of boot.img does not match", Run(1, "SwDownloadTest.QPHONEMS_FireHoseSetDigestFromXml rawprogram0.digest", "SwDownloadTest.QPHONEMS_UploadEmmcImage_FireHose rawprogram0.xml patch0.xml"));
            // The hash is lower-case hex SHA-256 of the original bytes. Only boot.img is listed
            // because userdata has no file, and carriage returns are stripped so either line
            // ending passes.
            string hash = string.Concat(SHA256.Create().ComputeHash(boot).Select(b => b.ToString("x2")));
            Assert.Equal("<data>\n  <getsha256digest filename=\"boot.img\" digest=\"" + hash + "\" />\n</data>",
                File.ReadAllText(Path.Combine(build, "rawprogram0.digest")).Replace("\r", ""));
        }

        [Fact]
        public void DryRunWithoutAChainedTableListsTheImagesToSign()
        {
            string output = Run(0, "SwDownloadTest.QPHONEMS_EnableDryRun 8192 sign.txt \"\"", "SwDownloadTest.QPHONEMS_UploadEmmcImage_FireHose rawprogram0.xml patch0.xml");
            Assert.Contains("Chained Digest Table is not required", output);
            string hash = string.Concat(SHA256.Create().ComputeHash(boot).Select(b => b.ToString("x2")));
            // sign.txt holds one line of image name and SHA-256, again only for boot.img.
            Assert.Equal("boot.img " + hash, File.ReadAllText(Path.Combine(build, "sign.txt")).Trim());
        }

        [Fact]
        public void BuildPathIsChosenByStorageSize()
        {
            File.WriteAllText(Path.Combine(build, "dpp.bin"), "dpp");
            string append = "SwDownloadTest.Append_DPP_Entry_To_RawProgramFile rawprogram0.xml dpp.bin";
            // The size decides which of the two folders later steps use. Only build holds
            // rawprogram0.xml and dpp.bin, so Append fails after 99999999999 and passes after 100.
            Assert.Contains("FAIL " + append.Split(' ')[0], Run(1, "SwDownloadTest.QPHONEMS_SelectBuildPathByStorageSize_FireHose 0 99999999999 " + build + " " + Station.Folder(), append));
            Assert.Contains("PASS " + append.Split(' ')[0], Run(0, "SwDownloadTest.QPHONEMS_SelectBuildPathByStorageSize_FireHose 0 100 " + build + " " + Station.Folder(), append));
        }

        [Fact]
        public void DppEntryIsAppendedOnce()
        {
            File.WriteAllText(Path.Combine(build, "dpp.bin"), "dpp");
            // Appending twice still leaves one DPP line, and the closing data tag stays last.
            Run(0, "SwDownloadTest.Append_DPP_Entry_To_RawProgramFile rawprogram0.xml dpp.bin", "SwDownloadTest.Append_DPP_Entry_To_RawProgramFile rawprogram0.xml dpp.bin");
            string[] lines = File.ReadAllLines(Path.Combine(build, "rawprogram0.xml"));
            Assert.Equal(1, lines.Count(l => l.Contains("filename=\"dpp.bin\" label=\"DPP\"")));
            Assert.Equal("</data>", lines.Last());
            // A DPP file that does not exist fails the step.
            Assert.Contains("FAIL", Run(1, "SwDownloadTest.Append_DPP_Entry_To_RawProgramFile rawprogram0.xml none.bin"));
        }

        [Fact]
        public void FfuIsBrokenDownOnceWhileItsImagesKeepTheirTimestamps()
        {
            File.WriteAllBytes(Path.Combine(build, "image.ffu"), boot);
            // The first run produces image.bin from the FFU, and the second reports the work as
            // already done.
            string output = Run(0, "SwDownloadTest.QPHONEMS_BreakDownFFUToRawProgram image.ffu", "SwDownloadTest.QPHONEMS_BreakDownFFUToRawProgram image.ffu");
            Assert.Contains("The FFU has already been broken down", output);
            // Changing image.bin's write time makes the next run break the FFU down again, so the
            // check depends on the produced files' timestamps.
            File.SetLastWriteTime(Path.Combine(build, "image.bin"), new System.DateTime(2020, 1, 1));
            Assert.Contains("Breaking down the FFU file", Run(0, "SwDownloadTest.QPHONEMS_BreakDownFFUToRawProgram image.ffu"));
        }

        [Fact]
        public void NvItemWrittenInHexOrCharReadsBack()
        {
            // Item 550 is written in hex and read back as 2 bytes, and item 551 is written as
            // characters; both values must come back as written.
            string output = Run(0, "set SwDownloadTest.NV_ID 550", "set SwDownloadTest.NV_Type Hex", "set SwDownloadTest.NV_InputValue 0x1A2B",
                "SwDownloadTest.NV_WriteItem", "set SwDownloadTest.NV_NumBytes 2", "SwDownloadTest.NV_ReadItem",
                "set SwDownloadTest.NV_ID 551", "set SwDownloadTest.NV_Type Char", "set SwDownloadTest.NV_InputValue abc",
                "SwDownloadTest.NV_WriteItem", "SwDownloadTest.NV_ReadItem");
            Assert.Contains("out NV_OutputValue = 0x1A2B", output);
            Assert.Contains("out NV_OutputValue = abc", output);
        }

        [Fact]
        public void QcnBackupIsFoundByTheRestore()
        {
            string qcn = Path.Combine(build, "qcn", "nv.qcn");
            // The backup does not write nv.qcn itself but a name extended from it, nv52ABC.qcn
            // with these globals, and the restore given the plain path still finds it.
            string output = Run(0, "gv SN ABC", "gv DUT_INDEX 2", "set SwDownloadTest.NV_ID 552", "set SwDownloadTest.NV_InputValue 0x77", "SwDownloadTest.NV_WriteItem",
                "SwDownloadTest.QPHONEMS_BackupNVFromMobileToQCN " + qcn + " false Yes Yes No Yes",
                "SwDownloadTest.QPHONEMS_UploadQcnFileToPhone " + qcn + " false Yes Yes No Yes");
            Assert.True(File.Exists(Path.Combine(build, "qcn", "nv52ABC.qcn")));
            Assert.Contains("Done uploading the QCN file", output);
        }

        [Fact]
        public void FileRoundTripsThroughTheTarget()
        {
            File.WriteAllText(Path.Combine(build, "cal.txt"), "");
            // The last argument names a global whose value goes before the extension. SN X turns
            // cal.txt into calX.txt, so calibration is sent, and PANEL Y turns got.txt into
            // gotY.txt.
            File.WriteAllText(Path.Combine(build, "calX.txt"), "calibration");
            // The download's host file does not exist yet.
            Run(0, "gv SN X", "SwDownloadTest.WP8_Upload_File_To_Target /cal/c.txt " + Path.Combine(build, "cal.txt") + " SN",
                "gv PANEL Y", "SwDownloadTest.WP8_Download_File_From_Target /cal/c.txt " + Path.Combine(build, "got.txt") + " Panel");
            Assert.Equal("calibration", File.ReadAllText(Path.Combine(build, "gotY.txt")));
        }

        [Fact]
        public void ExecuteContextMatchesTheCommandOutput()
        {
            // The arguments are working folder, command, its arguments, console, a pattern and a
            // timeout in ms. h.llo matches hello as a regular expression, but bye does not.
            Assert.Contains("PASS", Station.Run(0, "SwDownloadTest.ExecuteContext " + build + " echo hello console h.llo 5000"));
            Assert.Contains("FAIL", Station.Run(1, "SwDownloadTest.ExecuteContext " + build + " echo hello console bye 5000"));
            // A child that fills its standard error pipe still finishes; one that hangs meets the timeout.
            File.WriteAllText(Path.Combine(build, "flood.sh"), "head -c 300000 /dev/zero >&2; echo done");
            Stopwatch watch = Stopwatch.StartNew();
            // timeout 20 bounds the flood script, and done must still appear within the 10000 ms
            // limit.
            Assert.Contains("PASS", Station.Run(0, "SwDownloadTest.ExecuteContext " + build + " timeout \"20 sh flood.sh\" console done 10000"));
            Assert.Contains("FAIL", Station.Run(1, "SwDownloadTest.ExecuteContext " + build + " sleep 20 console x 1000"));
            // The 15 s bound is below the 20 s that either child would take on its own.
            Assert.True(watch.Elapsed.TotalSeconds < 15, watch.Elapsed.ToString());
        }

        [Fact]
        public void QmslLogRecordsTheCallsMade()
        {
            // Logging goes to qmsl.txt in build. The third step turns it off, with x and y filling
            // its folder and file arguments.
            Run(0, "SwDownloadTest.QPHONE_StartLog true " + build + " qmsl.txt", "SwDownloadTest.DisplayVersion", "SwDownloadTest.QPHONE_StartLog false x y");
            Assert.Contains("GetPhoneVersionInfo", File.ReadAllText(Path.Combine(build, "qmsl.txt")));
        }

        [Fact]
        public void TestRunProcessFileIsNamedByTheGlobalVariable()
        {
            Station.Run(0, "gv RUN 3", "SwDownloadTest.UpdateTestRunProcess " + Path.Combine(build, "run_") + " RUN done", "SwDownloadTest.DelayBasedOnPanel 1 1");
            // The file name is the prefix plus RUN's value 3 plus .txt.
            Assert.Equal("done", File.ReadAllText(Path.Combine(build, "run_3.txt")).Trim());
        }
    }
}
