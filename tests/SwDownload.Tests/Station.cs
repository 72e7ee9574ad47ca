using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwDownload.Tests
{
    /// <summary>Runs step lists through the station stand-in's runner and keeps what it printed.</summary>
    public static class Station
    {
        /// <summary>Mono keeps the registry in files; the tests keep theirs in a folder of their own.</summary>
        static Station()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder());
        }

        public static string Run(int expectedExit, params string[] lines)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                int exit = new global::Station.Runner(typeof(SwDownloadTest).Assembly).Run(lines);
                Assert.True(exit == expectedExit, "exit " + exit + "\n" + output);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>A fresh folder under the temp folder.</summary>
        public static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "swdl-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
