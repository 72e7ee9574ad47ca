/*
 * Breaks an FFU image down into rawprogram XML and image files inside the folder named by the
 * BINARY_IMAGE_FOLDER_PATH global variable. It also adds extra program entries to a rawprogram
 * file and flashes a device from such a file through the phone object. A timestamp file in that
 * folder records the last write time of each .bin and .xml file, and ValidateImageTimeStamps
 * compares against it so that a repeat breakdown is skipped while nothing has changed. Two named
 * mutexes guard the shared folder: the breakdown holds the timestamp mutex and then the rawprogram
 * mutex, while the three append methods hold only the rawprogram mutex around their
 * read-modify-write of the XML. Each bool method reports through UpdateDebugWindow and turns
 * exceptions into a false return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

using System.IO;
using QC.QMSLPhone;

using System.Collections;

namespace SwDownload
{
    public partial class SwDownloadTest : QC.QTMDotNetKernelInterface.Environment.QSPRTest
    {
        /// <summary>
        /// Input parameter stored in the rawprogramfile field; the methods below that take a
        /// parameter with the same name use their argument, which hides this field inside them.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "QPHONEMS_BreakDownFFUToRawProgram, GetImageFiles", Description = "Raw Program file name for Windows Phone ", DefaultValue = "rawprogram0.xml", NumberOfElements = 1)]
        public string RawProgramFile
        {
            get { return rawprogramfile; }
            set { rawprogramfile = value; }
        }

        /// <summary>
        /// Makes sure the image folder holds an up-to-date breakdown of the given FFU file, and
        /// returns the result of the timestamp check. With no timestamp file it always breaks the
        /// FFU down. With one, it breaks down again only when ValidateImageTimeStamps reports a
        /// change, and it deletes the stale timestamp file first. Example: for a folder broken down
        /// earlier and untouched since, the method returns true without any call to the phone.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_BreakDownFFUToRawProgram(string ffUFileName)
        {
            // These flags let the finally block release only the mutexes this call actually took,
            // since releasing a Mutex the thread does not own throws.
            bool mutexAcquired = false;
            bool rawprogramMutexAcquired = false;
            UpdateDebugWindow("------------------------QPHONEMS_BreakDownFFUToRawProgram------------------------\r\n");
            try
            {
                string imageFolder, ffuFilePath;
                string timestampFileName = "ImageTimestamp.dat";
                string comPortAtStart;
                bool timestampsValid = false;
                GetGlobalVariable("COMPORT_AT_START", out comPortAtStart);
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageFolder);
                // A missing or null folder variable fails here, because Directory.Exists returns
                // false for null.
                if (!Directory.Exists(imageFolder))
                {
                    UpdateDebugWindow("Build directory does not exists !" + imageFolder);
                    return false;
                }
                string timestampFilePath = Path.Combine(imageFolder, timestampFileName);
                // Path.Combine returns ffUFileName unchanged when it is already a rooted path, so
                // a full path to the FFU also works.
                ffuFilePath = Path.Combine(imageFolder, ffUFileName);
                if (!File.Exists(ffuFilePath))
                {
                    UpdateDebugWindow(string.Format("File {0} does not exist!", ffuFilePath));
                    return false;
                }
                UpdateDebugWindow("\r\nFFUFileName is = " + ffuFilePath);
                // Taken before the rawprogram mutex; any other code that needs both should take
                // them in this same order, or two callers could each wait on the other.
                timestampfilemutex.WaitOne();
                mutexAcquired = true;
                // The breakdown rewrites the rawprogram file, so it also holds the mutex of the
                // steps that append entries to that file.
                rawprogram_mutex.WaitOne();
                // Set straight after WaitOne returns, so an exception thrown later still leads to
                // the release in finally.
                rawprogramMutexAcquired = true;
                if (!File.Exists(timestampFilePath))
                {
                    UpdateDebugWindow("Attempting to break down FFU file first time, please wait..\n");
                    // When no timestamp file exists yet, the validation after the breakdown writes
                    // one from the current .bin and .xml files and returns true, so this call
                    // records times rather than checks them.
                    phone.QPHONEMS_FFUToRawProgram(ffuFilePath, imageFolder);
                    timestampsValid = ValidateImageTimeStamps(imageFolder);
                }
                else
                {
                    // Unchanged timestamps mean the earlier breakdown still matches the folder, so
                    // this path returns true without calling the phone.
                    timestampsValid = ValidateImageTimeStamps(imageFolder);
                    if (!timestampsValid)
                    {
                        if (File.Exists(Path.Combine(imageFolder, timestampFileName)))
                        {
                            // Removing the old log makes the validation after the new breakdown
                            // write fresh times instead of reporting the same mismatch again.
                            File.Delete(Path.Combine(imageFolder, timestampFileName));
                        }
                        UpdateDebugWindow("Breaking down the FFU file\n");
                        phone.QPHONEMS_FFUToRawProgram(ffuFilePath, imageFolder);
                        timestampsValid = ValidateImageTimeStamps(imageFolder);
                    }
                    // This branch returns here, so the success message below is written only on
                    // the first-time path.
                    return timestampsValid;
                }
                UpdateDebugWindow("\r\n FFUFile successfully broken down\n");
                return timestampsValid;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
            finally
            {
                // Released in reverse order of acquisition; a Mutex must be released on the thread
                // that took it, which holds because finally runs on the same thread.
                if (rawprogramMutexAcquired)
                {
                    rawprogram_mutex.ReleaseMutex();
                }
                if (mutexAcquired)
                {
                    UpdateDebugWindow("Releasing the timestamp mutex\n");
                    timestampfilemutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Flashes the device from a rawprogram file through the phone's FireHose upload call and
        /// hands back the image size and throughput that call reports. read_rawprogram_toptobottom
        /// is passed through unchanged.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcImage_FireHose_NoPatch(string rawprogramfile, out float imageSizeInMB, out float throughput, bool read_rawprogram_toptobottom)
        {
            // Zeroed first so both out values are defined on every failure return.
            imageSizeInMB = 0f;
            throughput = 0f;
            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcImage_FireHose_ForWindows------------------------\r\n");
            try
            {
                string imageFolder;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageFolder);
                if (!Directory.Exists(imageFolder))
                {
                    UpdateDebugWindow("Build directory does not exists !" + imageFolder);
                    return false;
                }
                // A bare file name has an empty directory part, so it is resolved inside the image
                // folder and checked for existence. A name that includes a directory is passed on
                // as given, without that check. A null name makes GetDirectoryName return null, so
                // Length throws and the catch returns false.
                string rawprogramDirectory = Path.GetDirectoryName(rawprogramfile);
                if (rawprogramDirectory.Length == 0)
                {
                    rawprogramfile = Path.Combine(imageFolder, rawprogramfile);
                    if (!File.Exists(rawprogramfile))
                    {
                        UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile));
                        return false;
                    }
                }
                // imageSizeInMB and throughput are filled by this call through ref; the values
                // logged below are whatever it left in them.
                phone.QPHONEMS_UploadEmmcImage_FireHose_NoPatch(rawprogramfile, ref imageSizeInMB, ref throughput, read_rawprogram_toptobottom);
                UpdateDebugWindow("\r\n imageSizeInMB = " + imageSizeInMB);
                UpdateDebugWindow("\r\n throughput = " + throughput);
                UpdateDebugWindow("\r\nFiles programmed successfully into the device in Firehose");
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the phone to switch into Emergency Download mode; true means only that the call
        /// returned without throwing.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SwitchToEDL()
        {
            UpdateDebugWindow("------------------------QPHONEMS_SwitchToEDL------------------------\r\n");
            try
            {
                phone.QPHONEMS_SwitchToEDL();
                UpdateDebugWindow("The device is now in Emergency Download Mode");
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a fixed DPP program entry naming dpp_filename to the rawprogram file in the image
        /// folder, unless a line already contains that exact entry text. Returns true both when the
        /// entry is added and when it was already present. Returns false when the folder, the
        /// rawprogram file or the DPP file is missing, or on any exception.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test expects a non QPST connection.")]
        public bool Append_DPP_Entry_To_RawProgramFile(string rawprogramfile, string dpp_filename)
        {
            try
            {
                // The fields agree with each other: 16384 sectors × 512 bytes = 8388608 bytes =
                // 8192 KB, and start sector 4096 × 512 = 2097152 = 0x200000.
                string rawprogram_entry = "<program SECTOR_SIZE_IN_BYTES=\"512\" file_sector_offset=\"0\" filename=\"" + dpp_filename + "\" label=\"DPP\" num_partition_sectors=\"16384\" physical_partition_number=\"0\" size_in_KB=\"8192.0\" sparse=\"false\" start_byte_hex=\"0x200000\" start_sector=\"4096\"/>";
                // Begins with a newline because the entry text is appended without one.
                string closingTag = "\n</data>";
                string imageFolder;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageFolder);
                if (!Directory.Exists(imageFolder))
                {
                    UpdateDebugWindow("The image directory does not exist \n");
                    return false;
                }
                string rawprogramPath = Path.Combine(imageFolder, rawprogramfile);
                if (!File.Exists(rawprogramPath))
                {
                    UpdateDebugWindow("The rawprogram file does not exists \n");
                    return false;
                }
                string dppPath = Path.Combine(imageFolder, dpp_filename);
                if (!File.Exists(dppPath))
                {
                    UpdateDebugWindow("The DPP file does not exists: " + dppPath + "\n");
                    return false;
                }
                try
                {
                    rawprogram_mutex.WaitOne();
                    // The duplicate test is a plain substring match on the whole entry text. An
                    // entry for the same label that differs in any attribute, order or spacing is
                    // not recognised, and a second one is added.
                    if (File.ReadLines(rawprogramPath).Any(line => line.Contains(rawprogram_entry)))
                    {
                        UpdateDebugWindow("The rawprogram file already contains the DPP programming entry!\n");
                    }
                    else
                    {
                        // Rewrites the file without its last line, then appends the entry and the
                        // closing tag, so the last line must be the closing data tag. An empty
                        // file makes GetRange(0, -1) throw, which the inner catch turns into
                        // false. WriteAllLines ends each kept line with a newline, so the entry
                        // starts on its own line. The result ends with the tag and no newline, so
                        // the next append again finds the tag as the last line.
                        List<string> lines = File.ReadAllLines(rawprogramPath).ToList();
                        File.WriteAllLines(rawprogramPath, lines.GetRange(0, lines.Count - 1));
                        File.AppendAllText(rawprogramPath, rawprogram_entry);
                        File.AppendAllText(rawprogramPath, closingTag);
                        // Editing the rawprogram .xml changes its last write time, so a later
                        // breakdown call sees it as modified and breaks the FFU down again.
                        UpdateDebugWindow("Appended the rawprogram file with the DPP programming entry\n");
                    }
                    // This release and the one in the catch are the only exits from the locked
                    // block; any new return inside it needs its own release.
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    return true;
                }
                catch (Exception ex)
                {
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    UpdateDebugWindow(ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same steps as Append_DPP_Entry_To_RawProgramFile, with a fixed MODEM_FSG entry naming
        /// qcn_filename. Returns true whether the entry is added or was already present.
        /// </summary>
        public bool Append_QCN_Entry_To_RawProgram(string rawprogramfile, string qcn_filename)
        {
            try
            {
                // 3072 sectors × 512 bytes = 1572864 bytes = 1536 KB, and start sector 20480 × 512
                // = 10485760 = 0xa00000. Unlike the DPP entry, this one also sets
                // partofsingleimage and readbackverify to false.
                string rawprogram_entry = "<program SECTOR_SIZE_IN_BYTES=\"512\" file_sector_offset=\"0\" filename=\"" + qcn_filename + "\" label=\"MODEM_FSG\" num_partition_sectors=\"3072\" partofsingleimage=\"false\" physical_partition_number=\"0\" readbackverify=\"false\" size_in_KB=\"1536.0\" sparse=\"false\" start_byte_hex=\"0xa00000\" start_sector=\"20480\"/>";
                string closingTag = "\n</data>";
                string imageFolder;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageFolder);
                if (!Directory.Exists(imageFolder))
                {
                    UpdateDebugWindow("The image directory does not exist \n");
                    return false;
                }
                string rawprogramPath = Path.Combine(imageFolder, rawprogramfile);
                if (!File.Exists(rawprogramPath))
                {
                    UpdateDebugWindow("The rawprogram file does not exists \n");
                    return false;
                }
                string qcnPath = Path.Combine(imageFolder, qcn_filename);
                if (!File.Exists(qcnPath))
                {
                    UpdateDebugWindow("The QCN file does not exists: " + qcnPath + "\n");
                    return false;
                }
                try
                {
                    rawprogram_mutex.WaitOne();
                    if (File.ReadLines(rawprogramPath).Any(line => line.Contains(rawprogram_entry)))
                    {
                        UpdateDebugWindow("The rawprogram file already contains the QCN programming entry!\n");
                    }
                    else
                    {
                        // Same tail replacement as for the DPP entry, so this also relies on the
                        // closing tag being the file's last line.
                        List<string> lines = File.ReadAllLines(rawprogramPath).ToList();
                        File.WriteAllLines(rawprogramPath, lines.GetRange(0, lines.Count - 1));
                        File.AppendAllText(rawprogramPath, rawprogram_entry);
                        File.AppendAllText(rawprogramPath, closingTag);
                        UpdateDebugWindow("Appended the rawprogram file with the QCN programming entry\n");
                    }
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    return true;
                }
                catch (Exception ex)
                {
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    UpdateDebugWindow(ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a program entry from the caller's values and adds it the same way as the
        /// fixed-entry methods. It is skipped when the exact text is already present; otherwise it
        /// is inserted before the final closing tag. The named file must exist in the image folder.
        /// The entry has no start_byte_hex attribute, and startSector is written exactly as passed.
        /// </summary>
        public bool Append_New_Entry_To_RawProgram(string rawprogramfile, uint physicalPartitionNumber, string startSector, uint numPartitionSectors, uint sectorSizeInBytes, uint offset, string sectorName, string fileName)
        {
            try
            {
                string rawprogram_entry = "<program SECTOR_SIZE_IN_BYTES=\"";
                rawprogram_entry += sectorSizeInBytes.ToString();
                rawprogram_entry += "\" file_sector_offset=\"";
                rawprogram_entry += offset.ToString();
                rawprogram_entry += "\" filename=\"";
                rawprogram_entry += fileName;
                rawprogram_entry += "\" label=\"";
                rawprogram_entry += sectorName;
                rawprogram_entry += "\" num_partition_sectors=\"";
                rawprogram_entry += numPartitionSectors.ToString();
                rawprogram_entry += "\" partofsingleimage=\"false";
                rawprogram_entry += "\" physical_partition_number=\"";
                rawprogram_entry += physicalPartitionNumber.ToString();
                rawprogram_entry += "\" readbackverify=\"false";
                rawprogram_entry += "\" size_in_KB=\"";
                // Multiplying in ulong keeps large sector counts from overflowing uint before the
                // division. Example: 3072 sectors of 512 bytes give 1572864 / 1024 = 1536, written
                // as 1536 without the .0 the fixed entries carry. The double is formatted with the
                // current culture.
                rawprogram_entry += ((double)((ulong)numPartitionSectors * sectorSizeInBytes) / 1024d).ToString();
                rawprogram_entry += "\" sparse=\"false";
                rawprogram_entry += "\" start_sector=\"";
                rawprogram_entry += startSector;
                rawprogram_entry += "\"/>";
                string closingTag = "\n</data>";
                string imageFolder;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageFolder);
                if (!Directory.Exists(imageFolder))
                {
                    UpdateDebugWindow("The image directory does not exist \n");
                    return false;
                }
                string rawprogramPath = Path.Combine(imageFolder, rawprogramfile);
                if (!File.Exists(rawprogramPath))
                {
                    UpdateDebugWindow("The rawprogram file does not exists \n");
                    return false;
                }
                string imagePath = Path.Combine(imageFolder, fileName);
                if (!File.Exists(imagePath))
                {
                    UpdateDebugWindow("The file does not exists: " + imagePath + "\n");
                    return false;
                }
                try
                {
                    rawprogram_mutex.WaitOne();
                    // Because the check compares the full generated text, changing the attribute
                    // order or formatting above makes entries written earlier look new.
                    if (File.ReadLines(rawprogramPath).Any(line => line.Contains(rawprogram_entry)))
                    {
                        UpdateDebugWindow("The rawprogram file already contains the QCN programming entry!\n");
                    }
                    else
                    {
                        List<string> lines = File.ReadAllLines(rawprogramPath).ToList();
                        File.WriteAllLines(rawprogramPath, lines.GetRange(0, lines.Count - 1));
                        File.AppendAllText(rawprogramPath, rawprogram_entry);
                        File.AppendAllText(rawprogramPath, closingTag);
                        UpdateDebugWindow("Appended the rawprogram file with the QCN programming entry\n");
                    }
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    return true;
                }
                catch (Exception ex)
                {
                    UpdateDebugWindow("Releasing the rawprogram mutex\n");
                    rawprogram_mutex.ReleaseMutex();
                    UpdateDebugWindow(ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when each name=time line in the timestamp file names a .bin or .xml file
        /// still in the folder whose last write time, as text, is unchanged. With no timestamp
        /// file, it writes one from the current files and returns true. Only logged names are
        /// checked, so a file added to the folder since does not change the result. Any exception,
        /// such as a line with no '=', returns false.
        /// </summary>
        public bool ValidateImageTimeStamps(string folder)
        {
            try
            {
                string timestampFile = "ImageTimestamp.dat";
                timestampFile = Path.Combine(folder, timestampFile);
                Hashtable fileTimes = new Hashtable();
                DirectoryInfo directory = new DirectoryInfo(folder);
                // The timestamp file ends in .dat and is never listed. The rawprogram .xml files
                // are listed, so the append methods' edits count as changes.
                FileInfo[] imageFiles = directory.GetFiles("*.bin").Union(directory.GetFiles("*.xml")).ToArray();
                foreach (FileInfo file in imageFiles)
                {
                    // Stored as text so the comparison below is string against string; the log
                    // line is written with string.Format, which formats the same DateTime with the
                    // same current-culture default.
                    fileTimes[file.Name] = file.LastWriteTime.ToString();
                }
                if (!File.Exists(timestampFile))
                {
                    using (StreamWriter writer = new StreamWriter(timestampFile))
                    {
                        foreach (FileInfo file in imageFiles)
                        {
                            string entry = string.Format("{0}={1}", file.Name, file.LastWriteTime);
                            writer.WriteLine(entry);
                        }
                    }
                    return true;
                }
                using (StreamReader reader = new StreamReader(timestampFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // parts[0] is the file name and parts[1] the recorded time text.
                        string[] parts = line.Split(new char[] { '=' });
                        if (fileTimes.ContainsKey(parts[0]))
                        {
                            if ((string)fileTimes[parts[0]] == parts[1])
                            {
                                UpdateDebugWindow("Timestamp of " + parts[0] + " has not changed\n");
                                continue;
                            }
                            UpdateDebugWindow(parts[0] + " Has been modified\n");
                            return false;
                        }
                        // Reached when a logged name is no longer among the folder's .bin and .xml
                        // files; any such line makes the whole check fail.
                        UpdateDebugWindow("The image file" + parts[0] + " has not been previously logged\n");
                        return false;
                    }
                }
                // Reached only when every logged line matched a current file and time.
                UpdateDebugWindow("The FFU has already been broken down for the FFU file\n");
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Named mutexes, so other instances and processes that open the same name share them;
        /// neither is owned at creation.
        /// </summary>
        Mutex timestampfilemutex = new Mutex(false, "TIMESTAMP_FILE_MUTEX");
        Mutex rawprogram_mutex = new Mutex(false, "RAWPROGRAM_FILE_MUTEX");
        Utility util = new Utility();
        Queue<string> callBackCache = new Queue<string>();
        AutoResetEvent m_ADBEvent = new AutoResetEvent(false);
        string fastbootOutput = "";
        /// <summary>
        /// Starts empty; the constructor calls Initialize_SwDownload_ErrorCode_Dictionary after the
        /// phone is set up.
        /// </summary>
        Dictionary<SwDownloadErrorCodes, String> error_code_message_map = new Dictionary<SwDownloadErrorCodes, String>();

        /// <summary>
        /// Gets the phone object for this scheduler ID and subscribes to both phone events before
        /// any test runs, so NV and download messages reach UpdateWindowForCallBacks.
        /// </summary>
        public SwDownloadTest(QC.QTMDotNetKernelInterface.Environment.QSPREnvironment qsprEnv)
            : base(qsprEnv)
        {
            bool isNewPhone = false;
            phone = Phone.SpecificPhoneInstance(qsprEnv.SchedulerID, out isNewPhone);
            phone.RegisterOnNvEvent(phone_OnNvEvent, true);
            phone.RegisterOnSwDownloadEvent(phone_OnSwDownloadEvent, true);
            Initialize_SwDownload_ErrorCode_Dictionary();
        }

        /// <summary>
        /// Thin wrappers over the environment's global variable store and debug message writer.
        /// </summary>
        private void SetGlobalVariable(string gvName, string gvValue)
        {
            base.Env.GlobalVariable.SetGlobalVariable(gvName, gvValue);
        }

        private void GetGlobalVariable(string gvName, out string gvValue)
        {
            base.Env.GlobalVariable.GetGlobalVariable(gvName, out gvValue);
        }

        private void WriteDebugMessage(string window, string information)
        {
            base.Env.DebugMessage.Write(window, information);
        }

        private void WriteDebugMessage(string window, string information, System.Diagnostics.TraceLevel traceLv)
        {
            base.Env.DebugMessage.Write(window, information, traceLv);
        }

        #region Events
        /// <summary>
        /// Event function triggered when a Nv Item is read/written.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="information">Nv Write/Read</param>
        void phone_OnNvEvent(object sender, string information)
        {
            UpdateWindowForCallBacks(information);
        }

        /// <summary>
        /// Download messages take the same path to the window as NV messages.
        /// </summary>
        void phone_OnSwDownloadEvent(object sender, string information)
        {
            UpdateWindowForCallBacks(information);
        }

        #endregion

        /// <summary>
        /// Output parameter backed by errorInfo.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "ConnectToServer", Description = "", DefaultValue = "", NumberOfElements = 1)]
        public string ErrorInfo
        {
            get { return errorInfo; }
            set { errorInfo = value; }
        }

        /// <summary>
        /// Write-only input parameter: the setter stores into swDirectoryName, and the value is
        /// read only through that field.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,UploadHexFile, QPHONEMS_UploadSB2MultiImage", DefaultValue = "C:\\Test\\", Description = "Directory that contains the image files", NumberOfElements = 1)]
        public string SwDirectoryName
        {
            set { swDirectoryName = value; }
        }

        /// <summary>
        /// Write-only like the other input options; the chosen SelectOption lands in
        /// calculateThroughput.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadSB1MultiImage", DefaultValue = "No", Description = "Should calculate throughput or not", NumberOfElements = 1)]
        public SelectOption CalculateThroughput
        {
            set { calculateThroughput = value; }
        }

        /// <summary>
        /// Output parameters expose their backing fields through both a getter and a setter, unlike
        /// the write-only inputs.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadSB1MultiImage", DefaultValue = "", Description = "Throughput of all .mbn files KB/Secs", NumberOfElements = 1)]
        public double SwDownloadThroughput
        {
            get { return swDownloadThroughput; }
            set { swDownloadThroughput = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadSB1MultiImage", DefaultValue = "", Description = "Total downloadtime in seconds", NumberOfElements = 1)]
        public double SwDownloadTestTime
        {
            get { return swDownloadTestTime; }
            set { swDownloadTestTime = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "QPHONEMS_UploadSB2MultiImage, QPHONEMS_UploadSB1MultiImage", Description = "Error reterived if download fails", DefaultValue = "", NumberOfElements = 1)]
        public string SwDownloadErrorInfo
        {
            get { return sSwDownloadErrorInfo; }
            set { sSwDownloadErrorInfo = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "QPHONEMS_UploadSB2MultiImage, QPHONEMS_UploadSB1MultiImage, DLoadVersionReq", Description = "Error reterived if download fails", DefaultValue = "", NumberOfElements = 1)]
        public string CallBackInfo
        {
            get { return sCallBackInfo; }
            set { sCallBackInfo = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Output, TestList = "QPHONEMS_UploadSB2MultiImage, QPHONEMS_UploadSB1MultiImage", Description = "Error Code for Failed sw download", DefaultValue = "", NumberOfElements = 1)]
        public int QMSLErrorCode
        {
            get { return iQMSLErrorCode; }
            set { iQMSLErrorCode = value; }
        }

        /// <summary>
        /// The default applies only when no value is set; the setter writes sPartitionFileName
        /// directly.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage, UploadCEFSFile", DefaultValue = "partition.mbn", NumberOfElements = 1)]
        public string PartitionFileName
        {
            set { sPartitionFileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "UploadCEFSFile,QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadSB1MultiImage", DefaultValue = "cefs_modem.mbn", NumberOfElements = 1)]
        public string CefsModemFileName
        {
            set { sCefsModemFileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "UploadCEFSFile", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption UseDirectoryPathFromQUATETRA
        {
            set { bUseDirectoryPathFromQUATETRA = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "dbl.mbn", NumberOfElements = 1)]
        public string DeviceBootLoader_FileName
        {
            set { sDeviceBootLoader_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "fsbl.mbn", NumberOfElements = 1)]
        public string QFailSafeBOotLoader_FileName
        {
            set { sQFailSafeBootLoader_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "osbl.mbn", NumberOfElements = 1)]
        public string OSBootLoader_FileName
        {
            set { sOSBootLoader_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "amss.mbn", NumberOfElements = 1)]
        public string Modem_FileName
        {
            set { sModem_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string Apps_FileName
        {
            set { sApps_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage, QPHONEMS_UploadSB1MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string AppsBootLoader_FileName
        {
            set { sAppsBootLoader_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string WinMobile_FileName
        {
            set { sWinMobile_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload", DefaultValue = "", NumberOfElements = 1)]
        public string DSP1FileName
        {
            set { sDSP1FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload", DefaultValue = "", NumberOfElements = 1)]
        public string DSP2FileName
        {
            set { sDSP2FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string MBR_FileName
        {
            set { sMBR_FileName = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string ADSP_FileName
        {
            set { sADSP_FileName = value; }
        }

        /// <summary>
        /// Stored in bUseEmergDL; the default is No.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption UseEmergDL
        {
            set { bUseEmergDL = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "Yes", NumberOfElements = 1)]
        public SelectOption OverridePrtnTable
        {
            set { bOverridePrtnTable = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadEmmcUserParitionImage", DefaultValue = "Yes", NumberOfElements = 1)]
        public SelectOption UseTrustedMode
        {
            set { bUseTrustedMode = value; }
        }

        /// <summary>
        /// Stored as text in sSPC, with the default shown.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,UploadHexFile", DefaultValue = "000000", NumberOfElements = 1)]
        public string SPC
        {
            set { sSPC = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,UploadHexFile", DefaultValue = "Yes", NumberOfElements = 1)]
        public SelectOption ClearErrorLog
        {
            set { bClearErrorLog = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload", DefaultValue = "", NumberOfElements = 1)]
        public string StorageFile
        {
            set { sStorageFile = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,UploadHexFile", DefaultValue = "Yes", NumberOfElements = 1)]
        public SelectOption OverrideModelCheck
        {
            set { bOverrideModelCheck = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,UploadHexFile", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption SkipReset
        {
            set { bSkipReset = value; }
        }

        /// <summary>
        /// Stored in armprgID.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "SB2MultiImageUpload,FactoryImageDownload", DefaultValue = "apQsc6695NAND", NumberOfElements = 1)]
        public ArmPrgID ArmprgID
        {
            set { armprgID = value; }
        }

        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "UploadHexFile", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption DoAutoRestoreBackup
        {
            set { bDoAutoRestoreBackup = value; }
        }

        /// <summary>
        /// Stored in sAutoRestoreBackupName; it pairs with DoAutoRestoreBackup in the same test
        /// list.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMParameter(QC.QTMDotNetKernelInterface.ParameterIOType.Input, TestList = "UploadHexFile", DefaultValue = "", NumberOfElements = 1)]
        public string AutoRestoreBackupName
        {
            set { sAutoRestoreBackupName = value; }
        }
    }
}
