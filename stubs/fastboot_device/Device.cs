// Stand-in for a phone in fastboot mode. It listens on 127.0.0.1 at FASTBOOT_DEVICE_PORT (default
// 5554) and answers the fastboot protocol over TCP as a device does: the "FB01" handshake, then
// packets of an 8-byte big-endian length and data, with getvar, download, flash, erase and reboot.
// Flashed partitions are kept as <partition>.img in FASTBOOT_DEVICE_DIR (default
// <temp>/fastboot_device); the partitions it has are FASTBOOT_DEVICE_PARTITIONS (comma list).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FastbootDevice
{
    public class Device
    {
        private readonly string folder;
        private readonly string[] partitions;
        private readonly TcpListener listener;

        public Device(int port, string folder, string[] partitions)
        {
            this.folder = folder;
            this.partitions = partitions;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static int Main()
        {
            Device device = new Device(int.Parse(Setting("FASTBOOT_DEVICE_PORT", "5554")), Setting("FASTBOOT_DEVICE_DIR", Path.Combine(Path.GetTempPath(), "fastboot_device")),
                Setting("FASTBOOT_DEVICE_PARTITIONS", "boot,system,userdata,persist,recovery,splash,cache").Split(','));
            device.listener.Start();
            Console.WriteLine("fastboot device on tcp:127.0.0.1:" + ((IPEndPoint)device.listener.LocalEndpoint).Port);
            device.Serve();
            return 0;
        }

        /// <summary>Starts listening and serves connections on a background thread; returns the port.</summary>
        public int Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Serve()
        {
            while (true)
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        Session(stream);
                    }
                    catch (IOException)
                    {
                        // The host closed the connection.
                    }
                }
        }

        private static byte[] ReadExactly(Stream stream, long count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, (int)(count - read))) == 0)
                    throw new IOException("connection closed");
            return data;
        }

        private static byte[] ReadPacket(Stream stream)
        {
            byte[] header = ReadExactly(stream, 8);
            return ReadExactly(stream, header.Aggregate(0L, (length, b) => (length << 8) | b));
        }

        private static void Send(Stream stream, string message)
        {
            byte[] data = Encoding.ASCII.GetBytes(message);
            byte[] header = Enumerable.Range(0, 8).Select(i => (byte)((long)data.Length >> (8 * (7 - i)))).ToArray();
            stream.Write(header, 0, 8);
            stream.Write(data, 0, data.Length);
        }

        private void Session(Stream stream)
        {
            if (Encoding.ASCII.GetString(ReadExactly(stream, 4)) != "FB01")
                return;
            stream.Write(Encoding.ASCII.GetBytes("FB01"), 0, 4);
            byte[] downloaded = new byte[0];
            while (true)
            {
                string command = Encoding.ASCII.GetString(ReadPacket(stream));
                string argument = command.Contains(':') ? command.Substring(command.IndexOf(':') + 1) : "";
                string verb = command.Contains(':') ? command.Substring(0, command.IndexOf(':')) : command;
                switch (verb)
                {
                    case "getvar":
                        Send(stream, GetVar(argument));
                        break;
                    case "download":
                        long size = Convert.ToInt64(argument, 16);
                        Send(stream, "DATA" + size.ToString("x8"));
                        using (MemoryStream data = new MemoryStream())
                        {
                            while (data.Length < size)
                            {
                                byte[] packet = ReadPacket(stream);
                                data.Write(packet, 0, packet.Length);
                            }
                            downloaded = data.ToArray();
                        }
                        Send(stream, "OKAY");
                        break;
                    case "flash":
                    case "erase":
                        if (!partitions.Contains(argument))
                        {
                            Send(stream, "FAILpartition " + argument + " does not exist");
                            break;
                        }
                        // Erase stores an empty image here, so a later partition-size query
                        // answers 0x0 for that partition. On a real device, erase clears the
                        // partition's contents and the partition keeps its size.
                        File.WriteAllBytes(Path.Combine(folder, argument + ".img"), verb == "flash" ? downloaded : new byte[0]);
                        Send(stream, "OKAY");
                        break;
                    case "reboot":
                        // Reboot only answers OKAY and ends this session, and Serve goes on to
                        // accept the next connection, so the host can reconnect at once. A real
                        // device drops the connection while it restarts.
                        Send(stream, "OKAY");
                        return;
                    default:
                        Send(stream, "FAILunknown command " + verb);
                        break;
                }
            }
        }

        private string GetVar(string name)
        {
            if (name == "product")
                return "OKAY" + Setting("FASTBOOT_DEVICE_PRODUCT", "simulated");
            // This is a fixed limit of 0x10000000 bytes (256 MiB). A real device reports its own
            // limit.
            if (name == "max-download-size")
                return "OKAY0x10000000";
            // The size reported here is the length of the image last stored for that partition, or
            // 0 if none has been stored. A real device reports the size of the partition itself.
            if (name.StartsWith("partition-size:") && partitions.Contains(name.Substring(15)))
                return "OKAY0x" + (File.Exists(Path.Combine(folder, name.Substring(15) + ".img")) ? new FileInfo(Path.Combine(folder, name.Substring(15) + ".img")).Length : 0).ToString("x");
            return "FAILVariable not found";
        }
    }
}
