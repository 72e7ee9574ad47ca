// Stand-in for the programmer loader QSaharaServer, which sends a firehose programmer to a phone
// over Sahara. No phone is attached: it checks the port and the programmer it is given (-p PORT
// -s 13:FILE, an ELF file) and exits 0, or prints why not and exits 1.
using System;
using System.IO;
using System.Linq;

namespace QSaharaServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = Array.IndexOf(args, "-p"), send = Array.IndexOf(args, "-s");
            if (port < 0 || port + 1 >= args.Length || send < 0 || send + 1 >= args.Length || !args[send + 1].Contains(':'))
            {
                Console.Error.WriteLine("ERROR: usage: QSaharaServer -p PORT -s ID:FILE");
                return 1;
            }
            string programmer = args[send + 1].Substring(args[send + 1].IndexOf(':') + 1).Trim('"');
            if (!File.Exists(programmer))
            {
                Console.Error.WriteLine("ERROR: programmer " + programmer + " not found");
                return 1;
            }
            byte[] header = File.ReadAllBytes(programmer).Take(4).ToArray();
            if (!header.SequenceEqual(new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F' }))
            {
                Console.Error.WriteLine("ERROR: " + programmer + " is not an ELF programmer image");
                return 1;
            }
            Console.WriteLine("Sent " + programmer + " to " + args[port + 1]);
            return 0;
        }
    }
}
