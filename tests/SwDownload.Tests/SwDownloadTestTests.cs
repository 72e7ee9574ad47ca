using System.IO;
using Xunit;

namespace SwDownload.Tests
{
    public class SwDownloadTestTests
    {
        [Fact]
        public void NvItemWrittenInHexReadsBack()
        {
            string output = Station.Run(0,
                "set SwDownloadTest.PortNumber 5",
                "SwDownloadTest.ConnectToPhone_Simple",
                "set SwDownloadTest.NV_ID 550",
                "set SwDownloadTest.NV_Type Hex",
                "set SwDownloadTest.NV_InputValue 0x1A2B",
                "SwDownloadTest.NV_WriteItem",
                "set SwDownloadTest.NV_NumBytes 2",
                "SwDownloadTest.NV_ReadItem");
            Assert.Contains("out NV_OutputValue = 0x1A2B", output);
        }
    }
}
