// Stand-in for the phone library (QC.QMSLPhone): one simulated phone per station slot, on the COM
// port that QMSL_PHONE_PORT names (default 5). Its NV items and connection live in memory; its file
// system, storage (one file per physical partition, storage_<n>.bin) and QCN files live in the
// folder QMSL_PHONE_DIR (default <temp>/qmsl_phone). The ports that QMSL_PHONE_EMPTY_PORTS lists
// (comma-separated numbers) are there with no phone on them. Download calls check their files (and
// the build validation digests set since the last connect) and move their bytes; failures throw with
// the text that GetLastSoftwareDownloadErrorInfo returns and give error code 1 for a missing file,
// else 26. The calls that are given sleep times in milliseconds wait that long. A dry run (since
// the last connect) writes the images' digests instead of the storage.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;

namespace QC.QMSLPhone
{
    public delegate void PhoneEventHandler(object sender, string information);

    public enum LibraryModeEnum { QPHONEMS_MODE, QPST_MODE }

    public enum nv_items_enum_type { }

    public class Phone
    {
        public struct SWDL_UserPartitionHash { public string ImageFileName; public string SHA256Hash; }
        public struct SWDL_UserPartitionHashList { public SWDL_UserPartitionHash[] pFileHashList; public int iNumOfFileHashEntry; }
        public struct SWDL_eMMC_MetaBuild_SearchFileEntry { public string sSearchFileName; }
        public struct SWDL_eMMC_UserPartitionEntry { public string sRawProgramFileName; public string sPatchFileName; }
        public struct SWDL_eMMC_MetaBuild_SearchFileList { public SWDL_eMMC_MetaBuild_SearchFileEntry[] swdl_searchfileentry; public int iNumOfSearchFileEntry; }
        public struct SWDL_eMMC_UserPartitionFileList { public SWDL_eMMC_UserPartitionEntry[] swdl_eMMC_userpartitionentry; public int iNumOfPartitionEntry; }
        public class SWDL_eMMC_MetaBuild_ContentFileList
        {
            public SWDL_eMMC_MetaBuild_SearchFileList pSearchFileList;
            public SWDL_eMMC_UserPartitionFileList pUserPartitionFileList;
        }

        private static readonly Dictionary<int, Phone> phones = new Dictionary<int, Phone>();

        private readonly uint phonePort = uint.Parse(Setting("QMSL_PHONE_PORT", "5"));
        private readonly string folder = Setting("QMSL_PHONE_DIR", Path.Combine(Path.GetTempPath(), "qmsl_phone"));
        private readonly Dictionary<int, byte[]> nvItems = new Dictionary<int, byte[]>();
        private Dictionary<int, byte[]> loadedItems = new Dictionary<int, byte[]>();
        private List<int> definedItems = new List<int>();
        private readonly Dictionary<string, string> digests = new Dictionary<string, string>();
        private string connection;
        private string lastError = "";
        private uint errorCode;
        private string lastCall = "";
        private string[] skipFiles = new string[0];
        private string[] dryRunTables;
        private bool swdlCallbacks, nvCallbacks;
        private StreamWriter log;
        private event PhoneEventHandler OnNvEvent, OnSwDownloadEvent;

        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static Phone SpecificPhoneInstance(int schedulerId, out bool isNewPhone)
        {
            lock (phones)
            {
                isNewPhone = !phones.ContainsKey(schedulerId);
                if (isNewPhone)
                    phones[schedulerId] = new Phone();
                return phones[schedulerId];
            }
        }

        #region calls, errors and events
        private void Call([CallerMemberName] string name = "")
        {
            lastError = "";
            lastCall = name;
            log?.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + name);
        }

        private static Exception Fail(Phone phone, string message, uint code = 26)
        {
            phone.lastError = message;
            phone.errorCode = code;
            return new InvalidOperationException(message);
        }

        private void Connected([CallerMemberName] string name = "")
        {
            Call(name);
            if (connection == null)
                throw Fail(this, "Phone is not connected");
        }

        private uint Status(Action action)
        {
            try { action(); return 0; }
            catch (InvalidOperationException) { return errorCode; }
        }

        public void RegisterOnNvEvent(PhoneEventHandler handler, bool register)
        {
            if (register) OnNvEvent += handler; else OnNvEvent -= handler;
        }

        public void RegisterOnSwDownloadEvent(PhoneEventHandler handler, bool register)
        {
            if (register) OnSwDownloadEvent += handler; else OnSwDownloadEvent -= handler;
        }

        public void EnableSwDownloadMessagesCallback(bool enable) { swdlCallbacks = enable; }
        public void EnableQcnNvItemCallBacks() { nvCallbacks = true; }
        public void DisableQcnNvItemCallBacks() { nvCallbacks = false; }

        public void GetLastSoftwareDownloadErrorInfo(ref string info) { info = lastError; }

        public void StartLogging(string file)
        {
            StopLogging();
            log = new StreamWriter(file, true) { AutoFlush = true };
            Call();
        }

        public void StopLogging()
        {
            log?.Dispose();
            log = null;
        }

        public void SetLogFlags() { Call(); }
        #endregion

        #region connection
        public void SetLibraryMode(LibraryModeEnum mode) { Call(); }

        private void Connect(uint port, string kind, [CallerMemberName] string name = "")
        {
            Call(name);
            if (port != phonePort && port != uint.MaxValue)
                throw Fail(this, "No phone found on COM" + port);
            connection = kind;
            digests.Clear();
            dryRunTables = null;
        }

        /// <summary>A port that QMSL_PHONE_EMPTY_PORTS lists opens with no phone connected.</summary>
        public void connectToServerAutoDetect(uint port, uint timeout)
        {
            if (Setting("QMSL_PHONE_EMPTY_PORTS", "").Split(',').Contains(port.ToString()))
            {
                Call();
                connection = null;
            }
            else
                Connect(port, "diag");
        }

        public void ConnectToServer_Sahara(uint port, ref ulong version, int mode, ulong timeout)
        {
            Connect(port, "sahara");
            version = ulong.Parse(Setting("QMSL_PHONE_SAHARA_VERSION", "2"));
        }

        public void ConnectToServer_Sahara(uint port, ref ulong version, ref ulong serialNo, ref ulong msmId, ref string pkHash, int mode, ulong timeout)
        {
            ConnectToServer_Sahara(port, ref version, mode, timeout);
            serialNo = ulong.Parse(Setting("QMSL_PHONE_SERIAL", "305419896"));
            msmId = ulong.Parse(Setting("QMSL_PHONE_MSM_ID", "9486817"));
            pkHash = Setting("QMSL_PHONE_PK_HASH", new string('0', 96));
        }

        public void ConnectToServer_FireHose(uint port) { Connect(port, "firehose"); }
        public void ConnectToServerSimple_FireHose() { Connect(phonePort, "firehose"); }
        public bool IsPhoneConnected() { Call(); return connection != null; }
        public void DisconnectServer() { Call(); connection = null; }
        public void DisconnectAllServers() { Call(); connection = null; }
        public void DisconnectServer_Sahara() { Call(); connection = null; }
        public void DisconnectServer_FireHose() { Call(); connection = null; }

        public void CheckPhoneStatus(int timeoutMs)
        {
            Connected();
            if (connection == "diag")
                throw Fail(this, "Phone is not in download mode");
        }

        public void GetPhoneVersionInfo(ref string swVersion, ref string compileDate)
        {
            Connected();
            swVersion = Setting("QMSL_PHONE_VERSION", "SIM.1.0");
            compileDate = File.GetLastWriteTime(typeof(Phone).Assembly.Location).ToString("MMM dd yyyy");
        }

        public void ResetPhone(int waitMs) { Connected(); connection = null; }
        public void QPHONEMS_DLoad_Reset(int timeoutMs) { ResetPhone(timeoutMs); }
        public void QPHONEMS_StrmDownload_Reset(int timeoutMs) { ResetPhone(timeoutMs); }
        public void QPHONEMS_FireHosePower_WithDelay(string action, uint delaySeconds) { ResetPhone(0); }
        public void QPHONEMS_DLoad_SendNop(int timeoutMs) { Connected(); }
        public void QPHONEMS_DLoadVersionReq(int timeoutMs) { Connected(); }
        public void QPHONEMS_FireHoseNOP() { Connected(); }
        public void QPHONEMS_SwitchToEDL() { Connected(); connection = "sahara"; }
        public void QPHONEMS_SwitchToDownloadMode(int sleepMs, out uint errorCode)
        {
            errorCode = Status(() => { Connected("QPHONEMS_SwitchToDownloadMode"); connection = "dload"; });
            Thread.Sleep(sleepMs);
        }

        public void QPHONEMS_SwitchToDownloadMode_OptionalValidation(int sleepMs, bool withNopValidation, out uint errorCode)
        {
            QPHONEMS_SwitchToDownloadMode(sleepMs, out errorCode);
        }

        public void QPHONEMS_Sahara_SetImageTransferMode(out ulong version, int helloReadTimeoutMs)
        {
            version = 0;
            Connected();
            version = ulong.Parse(Setting("QMSL_PHONE_SAHARA_VERSION", "2"));
        }

        public void QPHONEMS_SetupStrmDlRetries(int sleepRetryHello, int maxTriesHello, int sleepRetryNop, int maxTriesNop) { Call(); }
        public void QPHONEMS_SetFactoryToken(string token) { Connected(); }
        public void QPHONEMS_SetFireHoseLibSrc(bool isQmslLib) { Call(); }
        #endregion

        #region NV items and QCN files
        public void NVWrite(nv_items_enum_type id, byte[] data, short size)
        {
            Connected();
            nvItems[(int)id] = data.Take(size).ToArray();
        }

        public void NVRead(nv_items_enum_type id, byte[] data, short size)
        {
            Connected();
            if (!nvItems.TryGetValue((int)id, out byte[] value))
                throw Fail(this, "NV item " + (int)id + " is not active");
            Array.Clear(data, 0, size);
            Array.Copy(value, data, Math.Min(value.Length, size));
        }

        public void EFS_SyncWithWait(int timeout) { Connected(); }
        public void NV_SetTargetSupportMultiSIM(bool multiSim) { Call(); }
        public void NV_SetCurrentSubscriptionIndex(int index) { Call(); }

        public void SendSPC(byte[] spc6)
        {
            Connected();
            if (spc6.Length != 6 || !spc6.SequenceEqual(Setting("QMSL_PHONE_SPC", "000000").Select(c => (byte)c)))
                throw Fail(this, "SPC rejected");
        }

        /// <summary>An NV definition file lists one item id at the start of each line.</summary>
        public void NV_LoadNVDefinitionFile(string file, ref int itemCount, ref int resultCode)
        {
            Call();
            if (!File.Exists(file))
                throw Fail(this, "NV definition file not found: " + file);
            definedItems = File.ReadAllLines(file).Select(l => l.Split(' ', '\t', ',', '=')[0])
                .Where(t => t.Length > 0 && t.All(char.IsDigit)).Select(int.Parse).ToList();
            itemCount = definedItems.Count;
            resultCode = 0;
        }

        public void NV_LoadNVsFromMobile(ref int itemCount, ref int resultCode)
        {
            Connected();
            loadedItems = nvItems.Where(i => definedItems.Contains(i.Key)).ToDictionary(i => i.Key, i => i.Value);
            itemCount = loadedItems.Count;
            resultCode = 0;
        }

        /// <summary>A QCN file holds one line "id=hex bytes" per item.</summary>
        public void NV_WriteNVsToQCN(string file, ref int resultCode)
        {
            Call();
            File.WriteAllLines(file, loadedItems.Select(i => i.Key + "=" + BitConverter.ToString(i.Value).Replace("-", "")));
            foreach (int id in loadedItems.Keys)
                NvEvent("NV item " + id + " written to " + file);
            resultCode = 0;
        }

        public void LoadNVsFromQCN(string file, ref int itemCount, ref int resultCode)
        {
            Call();
            if (!File.Exists(file))
                throw Fail(this, "QCN file not found: " + file);
            loadedItems = new Dictionary<int, byte[]>();
            foreach (string[] item in File.ReadAllLines(file).Where(l => l.Contains('=')).Select(l => l.Split('=')))
                loadedItems[int.Parse(item[0])] = Enumerable.Range(0, item[1].Length / 2)
                    .Select(i => Convert.ToByte(item[1].Substring(2 * i, 2), 16)).ToArray();
            itemCount = loadedItems.Count;
            resultCode = 0;
        }

        public void NV_WriteNVsToMobile(ref int resultCode)
        {
            Connected();
            foreach (KeyValuePair<int, byte[]> item in loadedItems)
            {
                nvItems[item.Key] = item.Value;
                NvEvent("NV item " + item.Key + " written to the phone");
            }
            resultCode = 0;
        }

        public void BackupNVFromMobileToQCN(string file, ref int resultCode)
        {
            Connected();
            loadedItems = new Dictionary<int, byte[]>(nvItems);
            NV_WriteNVsToQCN(file, ref resultCode);
        }

        private void NvEvent(string text)
        {
            if (nvCallbacks) OnNvEvent?.Invoke(this, text);
        }
        #endregion

        #region the phone's file system and storage
        private string PhoneFile(string remote)
        {
            string path = Path.Combine(folder, "fs", remote.Replace('\\', '/').TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public void FTM_AP_WriteFile(ref ushort errorCode, string remoteFile, string localFile)
        {
            Connected();
            if (!File.Exists(localFile)) { errorCode = 2; throw Fail(this, "Local file not found: " + localFile); }
            File.Copy(localFile, PhoneFile(remoteFile), true);
            errorCode = 0;
        }

        public void FTM_AP_ReadFile(ref ushort errorCode, string remoteFile, string localFile)
        {
            Connected();
            if (!File.Exists(PhoneFile(remoteFile))) { errorCode = 2; return; }
            File.Copy(PhoneFile(remoteFile), localFile, true);
            errorCode = 0;
        }

        private string Storage(uint partition)
        {
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "storage_" + partition + ".bin");
        }

        private long SectorCount { get { return long.Parse(Setting("QMSL_PHONE_SECTORS", "65536")); } }

        private void WriteSectors(uint partition, long start, uint sectorSize, byte[] data)
        {
            if (start < 0 || start * sectorSize + data.Length > SectorCount * sectorSize)
                throw Fail(this, "Write past the end of physical partition " + partition);
            using (FileStream storage = new FileStream(Storage(partition), FileMode.OpenOrCreate))
            {
                storage.Position = start * sectorSize;
                storage.Write(data, 0, data.Length);
            }
        }

        /// <summary>A start sector: a number, or NUM_DISK_SECTORS-n. for n sectors before the end of the storage.</summary>
        private long Sector(string text)
        {
            string number = text.TrimEnd('.');
            bool fromEnd = number.StartsWith("NUM_DISK_SECTORS-");
            if (!long.TryParse(fromEnd ? number.Substring(17) : number, out long sector))
                throw Fail(this, "Bad start sector " + text);
            return fromEnd ? SectorCount - sector : sector;
        }

        /// <summary>Programs an image, or in a dry run of a Firehose download adds its SHA-256 to the table to sign and writes the chained table.</summary>
        private void Store(string name, uint partition, long start, uint sectorSize, byte[] data)
        {
            if (dryRunTables == null || !lastCall.Contains("_FireHose"))
            {
                WriteSectors(partition, start, sectorSize, data);
                return;
            }
            File.AppendAllText(dryRunTables[0], Path.GetFileName(name) + " " + Sha256(data) + Environment.NewLine);
            if (dryRunTables[1].Length > 0)
                File.WriteAllText(dryRunTables[1], Sha256(File.ReadAllBytes(dryRunTables[0])) + Environment.NewLine);
        }

        private byte[] ReadSectors(uint partition, long start, long count, uint sectorSize)
        {
            byte[] data = new byte[count * sectorSize];
            if (File.Exists(Storage(partition)))
                using (FileStream storage = File.OpenRead(Storage(partition)))
                {
                    storage.Position = Math.Min(start * sectorSize, storage.Length);
                    storage.Read(data, 0, data.Length);
                }
            return data;
        }

        public void QPHONEMS_FireHoseGetStorageInfo(string physPartition, ref string info)
        {
            Connected();
            // The partition named is ignored and the sector size is always 512 in this stub, while
            // a real Firehose target reports the sector count and sector size of the storage it
            // queries, and those need not be 512.
            info = "num_partition_sectors=" + SectorCount + "\nSECTOR_SIZE_IN_BYTES=512";
        }

        public void QPHONEMS_UploadEmmcSingleImage_FireHose(uint physPartition, string startSector, uint numSectors, uint sectorSize, string file, ref float sizeMB, ref float throughput)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Connected();
            byte[] data = Read(file).Take((int)(numSectors * sectorSize)).ToArray();
            Store(file, physPartition, Sector(startSector), sectorSize, data);
            Downloaded(file, watch, data.Length, ref sizeMB, ref throughput);
        }

        public void QPHONEMS_ReadEmmcDataBlock_FireHose(uint physPartition, string startSector, uint numSectors, uint sectorSize, string file, ref float percentComplete, ref float secondsRemaining)
        {
            Connected();
            File.WriteAllBytes(file, ReadSectors(physPartition, Sector(startSector), numSectors, sectorSize));
            percentComplete = 100;
            secondsRemaining = 0;
        }

        public void EraseEMMCSectors(int timeoutMs, int sector, int numSectors)
        {
            Connected();
            WriteSectors(0, sector, 512, new byte[numSectors * 512L]);
        }

        public void QPHONEMS_FireHoseErase(string drive, uint timeout)
        {
            Connected();
            File.Delete(Storage(uint.Parse(drive)));
        }

        public void QPHONEMS_FireHoseSetBootableStorageDrive(string drive) { Connected(); uint.Parse(drive); }
        #endregion

        #region downloads
        private byte[] Read(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw Fail(this, "File not found: " + file, 1);
            return File.ReadAllBytes(file);
        }

        private void Downloaded(string file, Stopwatch watch, long bytes, ref float sizeMB, ref float throughput)
        {
            if (swdlCallbacks || lastCall.StartsWith("QPHONEMS_"))
                OnSwDownloadEvent?.Invoke(this, "Downloaded " + file + " in " + Math.Max(1, watch.ElapsedMilliseconds) + "ms");
            sizeMB = bytes / 1048576f;
            throughput = sizeMB / (float)Math.Max(watch.Elapsed.TotalSeconds, 0.001);
        }

        /// <summary>Sends files found in a folder; empty names are not sent. Returns the bytes sent.</summary>
        private long Send(string dir, string[] files, [CallerMemberName] string caller = "")
        {
            Connected(caller);
            long bytes = 0;
            float size = 0, throughput = 0;
            foreach (string name in files.Where(f => !string.IsNullOrEmpty(f)))
            {
                Stopwatch watch = Stopwatch.StartNew();
                string file = Path.Combine(dir ?? "", name);
                long length = Read(file).Length;
                Downloaded(file, watch, length, ref size, ref throughput);
                bytes += length;
            }
            return bytes;
        }

        private IEnumerable<XmlElement> Entries(string rawProgram)
        {
            XmlDocument xml = new XmlDocument();
            try { xml.LoadXml(System.Text.Encoding.UTF8.GetString(Read(rawProgram))); }
            catch (XmlException e) { throw Fail(this, "Bad rawprogram " + rawProgram + ": " + e.Message); }
            return xml.GetElementsByTagName("program").Cast<XmlElement>().ToList();
        }

        /// <summary>Programs the images that a rawprogram XML names, but those in skip, then checks its patch file.</summary>
        private long Program(string rawProgram, string patch, Func<string, string> find, string[] skip = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            long bytes = 0;
            foreach (XmlElement entry in Entries(rawProgram))
            {
                string name = entry.GetAttribute("filename");
                if (name.Length == 0 || (skip != null && skip.Contains(name)))
                    continue;
                byte[] data = Read(find(name));
                string expected;
                if (digests.TryGetValue(name, out expected) && !expected.Equals(Sha256(data), StringComparison.OrdinalIgnoreCase))
                    throw Fail(this, "Digest of " + name + " does not match the build validation digest");
                Store(name, uint.Parse(entry.GetAttribute("physical_partition_number")), Sector(entry.GetAttribute("start_sector")), uint.Parse(entry.GetAttribute("SECTOR_SIZE_IN_BYTES")), data);
                bytes += data.Length;
                float s = 0, t = 0;
                Downloaded(find(name), watch, data.Length, ref s, ref t);
            }
            if (patch != null)
                Read(patch);
            return bytes;
        }

        private void Program(string rawProgram, string patch, ref float sizeMB, ref float throughput, [CallerMemberName] string caller = "")
        {
            Stopwatch watch = Stopwatch.StartNew();
            Connected(caller);
            string dir = Path.GetDirectoryName(rawProgram);
            long bytes = Program(rawProgram, patch, n => Path.Combine(dir, n));
            Downloaded(rawProgram, watch, bytes, ref sizeMB, ref throughput);
        }

        public void QPHONEMS_UploadEmmcImage_FireHose(string rawProgram, string patch, out float sizeMB, out float throughput)
        {
            sizeMB = throughput = 0;
            Program(rawProgram, patch, ref sizeMB, ref throughput);
        }

        public void QPHONEMS_UploadEmmcImage_FireHose_NoPatch(string rawProgram, ref float sizeMB, ref float throughput, bool readTopToBottom)
        {
            Program(rawProgram, null, ref sizeMB, ref throughput);
        }

        public void QPHONEMS_UploadEmmcImages_FireHose(string raw1, string patch1, string raw2, string patch2, string raw3, string patch3, string raw4, string patch4, string raw5, string patch5,
            string raw6, string patch6, string raw7, string patch7, string raw8, string patch8, string raw9, string patch9, string raw10, string patch10, ref float sizeMB, ref float throughput, int numberOfFiles)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Connected();
            string[] raws = { raw1, raw2, raw3, raw4, raw5, raw6, raw7, raw8, raw9, raw10 };
            string[] patches = { patch1, patch2, patch3, patch4, patch5, patch6, patch7, patch8, patch9, patch10 };
            long bytes = 0;
            for (int i = 0; i < numberOfFiles; i++)
            {
                string dir = Path.GetDirectoryName(raws[i]);
                bytes += Program(raws[i], patches[i], n => Path.Combine(dir, n));
            }
            Downloaded(raws[0], watch, bytes, ref sizeMB, ref throughput);
        }

        public void QPHONEMS_UploadEmmcMetaBuildContent_FireHose(SWDL_eMMC_MetaBuild_ContentFileList list, ref float sizeMB, ref float throughput)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Connected();
            string[] search = list.pSearchFileList.swdl_searchfileentry.Take(list.pSearchFileList.iNumOfSearchFileEntry).Select(e => e.sSearchFileName).ToArray();
            Func<string, string> find = n => search.FirstOrDefault(f => Path.GetFileName(f) == Path.GetFileName(n)) ?? n;
            long bytes = 0;
            foreach (SWDL_eMMC_UserPartitionEntry entry in list.pUserPartitionFileList.swdl_eMMC_userpartitionentry.Take(list.pUserPartitionFileList.iNumOfPartitionEntry))
                bytes += Program(find(entry.sRawProgramFileName), find(entry.sPatchFileName), find);
            Downloaded(search.FirstOrDefault(), watch, bytes, ref sizeMB, ref throughput);
        }

        private static string Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        public void QPHONEMS_HashFileSHA256(string file, int blockSize, int offset, int length, out string sha256)
        {
            Call();
            sha256 = Sha256(Read(file));
        }

        public void QPHONEMS_FireHoseSetBuildValidationDigest(SWDL_UserPartitionHashList list)
        {
            Call();
            foreach (SWDL_UserPartitionHash hash in list.pFileHashList.Take(list.iNumOfFileHashEntry))
            {
                if (hash.ImageFileName == null || hash.SHA256Hash == null || hash.SHA256Hash.Length != 64)
                    throw Fail(this, "Bad digest entry " + hash.ImageFileName);
                digests[hash.ImageFileName] = hash.SHA256Hash;
            }
        }

        public void QPHONEMS_FireHoseConfigure(string maxPayload, string memoryName, string targetName, string ackPacketNumber, bool ackRawData, bool skipWrite, bool alwaysValidate, bool verbose, bool ackRawDataEveryNumPackets)
        {
            Connected();
            // skipWrite and the other flags are ignored, so later downloads still write storage in
            // this stub, while a real Firehose target told to skip writes takes the data but does
            // not write it.
            uint.Parse(maxPayload);
            uint.Parse(ackPacketNumber);
        }

        public void QPHONEMS_EnableSkipStorageInit_FireHose(bool enable) { Call(); }
        public void QPHONEMS_FirehoseSetConfig_CommaDelimitedSkipFiles(string files) { Call(); }
        public void QPHONEMS_EnableReadDataValidation_FireHose(byte mode) { Call(); }
        public void QPHONEMS_EnableDataLogToFile_FireHose(bool enable) { Call(); }
        public void QPHONEMS_SetSendDataDelay_FireHose(int ms) { Call(); }
        /// <summary>The chained table is optional: an empty name is none.</summary>
        public void QPHONEMS_EnableVIP_FireHose(uint maxDigestTableSize, string digestTableToSign, string chainedDigestTable)
        {
            Call();
            // This stub only checks that the tables can be read and turns nothing on, while real
            // validated image programming makes the target check each later packet against the
            // signed digest tables.
            Read(digestTableToSign);
            if (chainedDigestTable.Length > 0)
                Read(chainedDigestTable);
        }

        /// <summary>Starts a dry run that lasts until the next connect; the tables are made anew by the downloads in it. The chained table is optional: an empty name is none.</summary>
        public void QPHONEMS_EnableDryRun_FireHose(uint maxDigestTableSize, string digestTableToSign, string chainedDigestTable)
        {
            Call();
            File.Delete(digestTableToSign);
            if (chainedDigestTable.Length > 0)
                File.Delete(chainedDigestTable);
            dryRunTables = new[] { digestTableToSign, chainedDigestTable };
        }

        public void QPHONEMS_ExecuteCommandXML_FireHose(string xml)
        {
            Connected();
            Read(xml);
            try { new XmlDocument().Load(xml); }
            catch (XmlException e) { throw Fail(this, "Bad command XML: " + e.Message); }
        }

        /// <summary>Writes the whole FFU file as one image and a rawprogram0.xml that programs it at sector 0.</summary>
        public void QPHONEMS_FFUToRawProgram(string ffuFile, string outputFolder)
        {
            Call();
            byte[] data = Read(ffuFile);
            string image = Path.GetFileNameWithoutExtension(ffuFile) + ".bin";
            File.WriteAllBytes(Path.Combine(outputFolder, image), data);
            File.WriteAllText(Path.Combine(outputFolder, "rawprogram0.xml"), "<?xml version=\"1.0\" ?>\n<data>\n<program SECTOR_SIZE_IN_BYTES=\"512\" filename=\""
                + image + "\" label=\"ffu\" num_partition_sectors=\"" + (data.Length + 511) / 512 + "\" physical_partition_number=\"0\" start_sector=\"0\" />\n</data>");
        }

        public void UploadSB2MultiImage(string dir, string partition, string dbl, string fsbl, string osbl, string modem, string apps, string appsBootLoader, string winMobile, string dsp1, string dsp2, string mbr, string adsp,
            byte useEmergDL, byte overridePrtnTable, byte useTrustedMode, string spc, byte clearErrorLog, string storageFile, byte overrideModelCheck, byte skipReset, byte useCustomArmProg, int armPrgId)
        {
            Send(dir, new[] { partition, dbl, fsbl, osbl, modem, apps, appsBootLoader, winMobile, dsp1, dsp2, mbr, adsp });
        }

        public void QPHONEMS_UploadSB1MultiImage(string folder, string armprg, string partition, string pbl, string qcsbl, string qcsblhd, string oemsbl, string oemsblhd, string modem, string modemhd,
            string apps, string appshd, string appsbl, string appsblhd, string winmobile, string dsp1, string mbr, string adsp, string cefs,
            byte overridePrtnTable, byte useTrustedMode, byte skipGoToDownload, int sleepToDownloadModeMs, int sleepToGoMs, ref uint errorCode)
        {
            errorCode = Status(() => Send(folder, new[] { armprg, partition, pbl, qcsbl, qcsblhd, oemsbl, oemsblhd, modem, modemhd, apps, appshd, appsbl, appsblhd, winmobile, dsp1, mbr, adsp, cefs }));
            Thread.Sleep(sleepToDownloadModeMs + sleepToGoMs);
        }

        public void QPHONEMS_UploadSB2MultiImage(string folder, string armprg, string partition, string dbl, string fsbl, string osbl, string modem, string apps, string appsbl, string winmobile,
            string dsp1, string dsp2, string mbr, string adsp, string trustZone, string rofs1, string rofs2, string rofs3, string cefsModem,
            byte overridePrtnTable, byte useTrustedMode, byte skipGoToDownload, int sleepToDownloadModeMs, int sleepToGoMs, out uint errorCode)
        {
            errorCode = Status(() => Send(folder, new[] { armprg, partition, dbl, fsbl, osbl, modem, apps, appsbl, winmobile, dsp1, dsp2, mbr, adsp, trustZone, rofs1, rofs2, rofs3, cefsModem }));
            Thread.Sleep(sleepToDownloadModeMs + sleepToGoMs);
        }

        public void QPHONEMS_UploadEmmcUserParitionImage(string armPrg, string image, byte useTrustedMode, byte skipGoToDownload, int sleepDlMs, int sleepGoMs, ref uint errorCode)
        {
            errorCode = Status(() => { Send(null, new[] { armPrg, image }); WriteSectors(0, 0, 512, Read(image)); });
            Thread.Sleep(sleepDlMs + sleepGoMs);
        }

        public void QPHONEMS_UploadNORImage(string armPrg, string mbn, byte skipGoToDownload, byte downloadReset, int sleepDlMs, int sleepGoMs, ref uint errorCode)
        {
            errorCode = Status(() => Send(null, new[] { armPrg, mbn }));
            Thread.Sleep(sleepDlMs + sleepGoMs);
        }

        public void QPHONEMS_UploadEmmcUserParitionImageWithCDT(string armPrg, string rawProgram, string patch, string image, byte useTrustedMode, int sleepDlMs, int sleepGoMs, ref uint errorCode)
        {
            errorCode = Status(() =>
            {
                Send(null, new[] { armPrg, rawProgram, patch, image });
                if (!string.IsNullOrEmpty(image))
                    WriteSectors(0, 0, 512, Read(image));
                Program(rawProgram, patch, n => Path.Combine(Path.GetDirectoryName(rawProgram), n));
            });
            Thread.Sleep(sleepDlMs + sleepGoMs);
        }

        public void QPHONEMS_DownloadUserPartitions(string armPrg, string partitionTable, string name1, string file1, string name2, string file2, string name3, string file3, string name4, string file4,
            string name5, string file5, string name6, string file6, string name7, string file7, string name8, string file8, string name9, string file9, string name10, string file10, int numberOfPartitionFiles)
        {
            string[] names = { name1, name2, name3, name4, name5, name6, name7, name8, name9, name10 };
            string[] files = { file1, file2, file3, file4, file5, file6, file7, file8, file9, file10 };
            Send(null, new[] { armPrg, partitionTable }.Concat(files.Take(numberOfPartitionFiles)).ToArray());
            for (int i = 0; i < numberOfPartitionFiles; i++)
                File.Copy(files[i], Path.Combine(folder, names[i]), true);
        }

        public void UploadHexFile(string dir, string hexFile, string spc, byte clearErrorLog, byte overrideModelCheck, byte skipReset, byte useCustomArmProg, byte uploadArmProg, byte doAutoRestoreBackup, string autoRestoreBackupName)
        {
            Send(dir, new[] { hexFile });
        }

        private string CefsFile { get { return Path.Combine(folder, "cefs.bin"); } }

        public void DownloadCEFSFile(string localFile)
        {
            Connected();
            File.WriteAllBytes(localFile, Read(CefsFile));
        }

        public void UploadCEFSFile(string cefsModemFile, string partitionFile)
        {
            Send(null, new[] { cefsModemFile, partitionFile });
            File.Copy(cefsModemFile, CefsFile, true);
        }
        public void StartFactoryImageDownload(string file, byte useCustomArmProg, uint armPrgId) { Send(null, new[] { file }); }
        public void QPHONEMS_SaharaArmPrgDownload(string file) { Send(null, new[] { file }); connection = "firehose"; }

        public void QPHONEMS_MassStorageSetParameters(int validationMethod, string skipFiles)
        {
            Call();
            this.skipFiles = (skipFiles ?? "").Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToArray();
        }

        public void QPHONEMS_UploadEmmcImage(string rawProgram, string patch, string dir, string physicalDrive, bool enableValidation, ref uint status)
        {
            status = Status(() => { Call("QPHONEMS_UploadEmmcImage"); Program(Path.Combine(dir, rawProgram), Path.Combine(dir, patch), n => Path.Combine(dir, n), skipFiles); });
        }

        public void QPHONEMS_ReadEmmcImage(string rawProgram, string patch, string dir, string physicalDrive, string targetFolder, ref uint status)
        {
            status = Status(() =>
            {
                Call("QPHONEMS_ReadEmmcImage");
                Read(Path.Combine(dir, patch));
                foreach (XmlElement entry in Entries(Path.Combine(dir, rawProgram)))
                    if (entry.GetAttribute("filename").Length > 0)
                        File.WriteAllBytes(Path.Combine(targetFolder, entry.GetAttribute("filename")), ReadSectors(uint.Parse(entry.GetAttribute("physical_partition_number")),
                            Sector(entry.GetAttribute("start_sector")), long.Parse(entry.GetAttribute("num_partition_sectors")), uint.Parse(entry.GetAttribute("SECTOR_SIZE_IN_BYTES"))));
            });
        }
        #endregion
    }
}
