using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SwDownload.Tests
{
    /// <summary>SwDownloadTest's fastboot steps: the served fastboot, run through the cmd stand-in, on the device stand-in.</summary>
    public class FastbootTests
    {
        /// <summary>
        /// Static, so every test writes into one device folder, where each partition appears as its
        /// name plus .img.
        /// </summary>
        private static readonly string deviceFolder = Station.Folder();
        private static readonly string token;
        private readonly string images = Station.Folder();
        /// <summary>
        /// These are 3000 bytes of i*5 wrapped to a byte; for example, i=52 gives 260, stored as 4.
        /// boot.img holds them reversed, so the two images differ and a swapped partition shows.
        /// </summary>
        private readonly byte[] splash = Enumerable.Range(0, 3000).Select(i => (byte)(i * 5)).ToArray();

        static FastbootTests()
        {
            string cmd = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/cmd"));
            // The colon separator is the Unix form of a PATH list.
            Environment.SetEnvironmentVariable("PATH", cmd + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The device offers boot, splash, cache and userdata but no modem. Start's value
            // completes the tcp address used as the token.
            token = "tcp:127.0.0.1:" + new FastbootDevice.Device(0, deviceFolder, new[] { "boot", "splash", "cache", "userdata" }).Start();
        }

        public FastbootTests()
        {
            File.WriteAllBytes(Path.Combine(images, "splash.img"), splash);
            File.WriteAllBytes(Path.Combine(images, "boot.img"), splash.Reverse().ToArray());
        }

        private static string Run(int exit, params string[] lines)
        {
            // Each pattern spans the several lines a fastboot run prints, using [\s\S]* or \n, up
            // to Finished.
            return Station.Run(exit, new[] {
                "set SwDownloadTest.FastbootFlashRegular \"Sending .*OKAY[\\s\\S]*Writing .*OKAY[\\s\\S]*Finished.\"",
                "set SwDownloadTest.FastbootEraseRegular \"Erasing .*OKAY.*\\nFinished.\"",
                "set SwDownloadTest.FastbootRebootRegular \"Rebooting.*OKAY.*\\nFinished.\"" }.Concat(lines).ToArray());
        }

        [Fact]
        public void FlashEraseQueryAndReboot()
        {
            // cache.img starts non-empty so the erase is seen to empty it. userdata.img starts
            // absent and must be created by the erase.
            File.WriteAllText(Path.Combine(deviceFolder, "cache.img"), "old");
            string output = Run(0, "SwDownloadTest.ExecuteFastBootFlashCommand " + token + " /usr/bin \"flash splash\" " + Path.Combine(images, "splash.img") + " 20000",
                "SwDownloadTest.ExecuteFastBootEraseCommand " + token + " /usr/bin cache,userdata 20000",
                "SwDownloadTest.FastBootRawCommand " + token + " \"\" \" getvar product \" 20", "SwDownloadTest.ExecuteFastBootRebootCommand " + token + " /usr/bin");
            Assert.Equal(splash, File.ReadAllBytes(Path.Combine(deviceFolder, "splash.img")));
            Assert.Equal(0, new FileInfo(Path.Combine(deviceFolder, "cache.img")).Length);
            Assert.True(File.Exists(Path.Combine(deviceFolder, "userdata.img")));
            Assert.Contains("out RawRespString = product: simulated", output);
        }

        [Fact]
        public void FastbootThatFloodsItsOutputOrStallsMeetsTheTimeout()
        {
            string chatty = Station.Folder(), stalled = Station.Folder();
            // This tool pushes 300000 bytes through cat, which timeout ends after 20 s, then
            // prints the flash pattern's lines on standard error. It beats the 15 s bound only if
            // its output is read while the step waits.
            File.WriteAllText(Path.Combine(chatty, "fastboot"), "head -c 300000 /dev/zero | timeout 20 cat\necho \"Sending 'splash' OKAY\nWriting 'splash' OKAY\nFinished.\" >&2\n");
            File.WriteAllText(Path.Combine(stalled, "fastboot"), "sleep 20\n");
            foreach (string tool in new[] { chatty, stalled })
                Process.Start("chmod", "+x " + Path.Combine(tool, "fastboot")).WaitForExit();
            Stopwatch watch = Stopwatch.StartNew();
            Run(0, "SwDownloadTest.ExecuteFastBootFlashCommand " + token + " " + chatty + " \"flash splash\" x 10000");
            Assert.Contains("out SwDownloadErrCode = 1158", Run(1, "SwDownloadTest.ExecuteFastBootFlashCommand " + token + " " + stalled + " \"flash splash\" x 1000"));
            Assert.True(watch.Elapsed.TotalSeconds < 15, watch.Elapsed.ToString());
        }

        [Fact]
        public void TokenDirectoryAndPartitionListAreChecked()
        {
            // These are six failing steps: empty token, missing fastboot folder, empty partition
            // list, a partition the device lacks, raw command from a missing folder and reboot
            // without a token.
            string output = Run(1, "SwDownloadTest.ExecuteFastBootFlashCommand \"\" /usr/bin \"flash splash\" x 1000", "SwDownloadTest.ExecuteFastBootFlashCommand " + token + " /none \"flash splash\" x 1000",
                "SwDownloadTest.ExecuteFastBootEraseCommand " + token + " /usr/bin \"\" 1000", "SwDownloadTest.ExecuteFastBootEraseCommand " + token + " /usr/bin cache,modem 20000",
                "SwDownloadTest.FastBootRawCommand " + token + " /none reboot 1", "SwDownloadTest.ExecuteFastBootRebootCommand \"\" /usr/bin");
            // Only each code's presence is checked, not which step printed it.
            foreach (int code in new[] { 1144, 1145, 1152, 1154, 1150, 1146 })
                Assert.Contains("out SwDownloadErrCode = " + code, output);
            Assert.Contains("partition modem does not exist", output);
        }

        [Fact]
        public void ApImagesAreFlashedToThePartitionsTheirNamesGive()
        {
            // The partition comes from each image's name, so boot.img goes to boot. The
            // asynchronous step sends the images in the other order.
            string output = Run(0, "SwDownloadTest.UploadAPImageUsingFastBoot " + token + " /usr/bin " + images + " boot.img,splash.img 20",
                "SwDownloadTest.UploadAPImageUsingFastBoot_Asynch " + token + " /usr/bin " + images + " splash.img,boot.img 20 20");
            Assert.Equal(splash.Reverse(), File.ReadAllBytes(Path.Combine(deviceFolder, "boot.img")));
            Assert.Equal(splash, File.ReadAllBytes(Path.Combine(deviceFolder, "splash.img")));
            // There is one Finished line per image, optionally prefixed by [Debug], so the two
            // uploads of two images give four times.
            double[] times = Regex.Matches(output, @"^(?:\[Debug\] )?Finished\. Total time: ([\d.]+)s", RegexOptions.Multiline).Cast<Match>().Select(m => double.Parse(m.Groups[1].Value)).ToArray();
            double[] totals = Regex.Matches(output, @"out TotalTimeInSecs = (\S+)").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(4, times.Length);
            // Each step's TotalTimeInSecs is the sum of its own two image times, compared to 9
            // places.
            Assert.Equal(times[0] + times[1], totals[0], 9);
            Assert.Equal(times[2] + times[3], totals[1], 9);
            // Both steps report 3000 + 3000 bytes as 6000 / 1048576, about 0.0057 MB.
            Assert.Equal(2, Regex.Matches(output, "out TotalFileSizeMB = " + 6000 / 1048576.0).Count);
            Assert.Contains("Failed to locate the file", Run(1, "SwDownloadTest.UploadAPImageUsingFastBoot_Asynch " + token + " /usr/bin " + images + " recovery.img 20 20"));
        }
    }
}
