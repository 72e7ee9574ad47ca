/*
 * Finds which USB storage drive and COM ports belong to a connected phone on a Windows host, then
 * writes an image to that drive, or reads one back from it, through the phone library. The drive
 * can be found in two ways. One records the drives present, lets a device appear, and diffs
 * against that record. The other walks registry entries from a COM port and USB IDs to a drive
 * letter or volume path. Util_LogicalDriveToPhysicalDrive turns that result into a physical drive
 * path, which the upload and read steps pass on with raw-program and patch files taken from the
 * folder named by a global variable. State shared between calls lives on this instance: each
 * drive-diff object keeps the mark that its matching "get new" call compares against, so the Set
 * call must come first. Failures are logged and returned as false, with EMMCDownloadErrCode
 * holding a local code that Verify_Error_Codes explains unless the phone library reports its own
 * last error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QC.QMSLPhone;
using System.Management;
using System.Threading;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using RALNOZA.QUATETRA;
using System.Net.NetworkInformation;
using LogicalToPhysical;
using PortDriveRegistry;


namespace SwDownload
{
    /// <summary>
    /// Test class whose public bool methods run as individual steps; one instance owns the phone
    /// handle, the drive-diff state and the current error code for its scheduler slot.
    /// </summary>
    [QTMTestClass]
    class EMMCDownload : QSPRTest
    {
        /// <summary>
        /// Root of the log tree; CreateDefaultFolderStructure creates it, and the registry lookups
        /// look for a per-port subfolder beneath it.
        /// </summary>
        private const string Log_FOLDER = @"C:\Talvavan\SWDL\";
        /// <summary>
        /// Named mutex, so every instance and process on the machine that opens this name shares
        /// one lock; Utility_FlattenMetaBuild holds it while a build is being flattened.
        /// </summary>
        Mutex buildFlatten_mutex = new Mutex(false, "BUILD_FLATTEN_MUTEX");
        /// <summary>
        /// Phone library handle for this scheduler slot, used for uploads, reads, mass-storage
        /// parameters and the last download error text.
        /// </summary>
        private Phone phone;
        private Utility util = new Utility();
        /// <summary>
        /// Logical-drive-only diff: Util_SetDriveLetterMark records its mark and
        /// Util_GetNewDriveLetter compares against it.
        /// </summary>
        private LogicalDriveDiff logicalDriveDiff = new LogicalDriveDiff();
        /// <summary>
        /// Diff object that pairs logical drives with physical drives;
        /// Util_SetLogicalAndPhysicalDriveMark stores the mark and drive ignore list on it, and
        /// Util_GetNewLogicalAndPhysicalDrive reads them back.
        /// </summary>
        private LogicalAndPhysicalDriveDiff logicalAndPhysicalDriveDiff = new LogicalAndPhysicalDriveDiff();
        /// <summary>
        /// Message text for each error code, filled once by the constructor and looked up by
        /// Verify_Error_Codes.
        /// </summary>
        private Dictionary<EMMCDownloadErrorCodes, string> EMMCerror_code_message_map = new Dictionary<EMMCDownloadErrorCodes, string>();
        /// <summary>
        /// Gets the phone object for this environment's scheduler ID and fills the error-message
        /// map; because the map is filled with Add, it must happen exactly once per instance.
        /// </summary>
        public EMMCDownload(QSPREnvironment qsprEnv)
            : base(qsprEnv)
        {
            bool isNewPhone;
            phone = Phone.SpecificPhoneInstance(qsprEnv.SchedulerID, out isNewPhone);
            Initialize_EMMCDownload_errorcode_dictionary();

        }

        /// <summary>
        /// Thin wrappers over the environment's global variables and debug output, so the rest of
        /// the class uses one call shape.
        /// </summary>
        private void SetGlobalVariable(string gvName, string gvValue)
        {
            Env.GlobalVariable.SetGlobalVariable(gvName, gvValue);
        }

        /// <summary>
        /// Used by the upload and read steps to get the binary image folder.
        /// </summary>
        private void GetGlobalVariable(string gvName, out string gvValue)
        {
            Env.GlobalVariable.GetGlobalVariable(gvName, out gvValue);
        }

        private void WriteDebugMessage(string window, string information)
        {
            Env.DebugMessage.Write(window, information);
        }

        #region Definitions

        /// <summary>
        /// Local failure codes, numbered 2100 to 2109. Each one has a message in
        /// Initialize_EMMCDownload_errorcode_dictionary and a printable name in
        /// DisplayInfoOnErrorCodes, so a new code needs an entry in both.
        /// </summary>
        private enum EMMCDownloadErrorCodes
        {
            EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY1 = 2100,
            EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY2 = 2101,
            EMMCDOWNLOAD_FAIL_DRIVES_TO_AVOID = 2102,
            EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT = 2103,
            EMMCDOWNLOAD_FAIL_GETPHYSICALDRIVE_FUNCTION = 2104,
            EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS = 2105,
            EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS = 2106,
            EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS = 2107,
            EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER = 2108,
            EMMCDOWNLOAD_FAIL_CAPTUREWINDOWSDIALOGTOFORMATTHEDISK = 2109
        }

        /// <summary>
        /// Cast to int and passed to the phone library by QPHONEMS_MassStorageSetParameters, so the
        /// numeric values 0 and 1 are what the library receives.
        /// </summary>
        public enum ValidationMethodOption
        {
            ValidateDuringDownload = 0,
            ValidateAfterDownload = 1
        }

        /// <summary>
        /// Error code reported after each listed step. Every step that sets it first resets it to
        /// 0, so a value read after a step belongs to that step alone.
        /// </summary>
        [QTMParameter(ParameterIOType.Output,
            TestList=
                "CreateDefaultFolderStructure, "+
                "Util_LogicalDriveToPhysicalDrive, " +
                "Util_LogicalDriveToPhysicalDrive, " +
                "QPHONEMS_UploadEmmcImage, "+
                "QPHONEMS_ReadEmmcImage",
            Description = "EMMC Download Error Code",
            DefaultValue = "",
            NumberOfElements = 1
            )]
        public int EMMCDownloadErrCode { get; set; }

        /// <summary>
        /// Write-only input; the value is stored in validationMethod and only used when
        /// QPHONEMS_MassStorageSetParameters runs.
        /// </summary>
        [QTMParameter(ParameterIOType.Input,
            Description = "It works only if enableValidation is true",
            DefaultValue = "ValidateAfterDownload",
            NumberOfElements = 1,
            TestList = "QPHONEMS_MassStorageSetParameters"
            )]
        public ValidationMethodOption ValidationMethod
        {
            set
            {
                validationMethod = value;
            }
        }
        /// <summary>
        /// Defaults to ValidateDuringDownload (0) if the parameter is never set, since an enum
        /// field starts at zero.
        /// </summary>
        ValidationMethodOption validationMethod;

        /// <summary>
        /// Write-only input holding a comma-separated list, passed to the phone library exactly as
        /// given.
        /// </summary>
        [QTMParameter(ParameterIOType.Input,
                  Description = "Fill the filenames that needs to be skipped, spearated by comma",
                  DefaultValue = "",
                  NumberOfElements = 1,
                  TestList = "QPHONEMS_MassStorageSetParameters"
                  )]
        public string SkipFiles
        {
            set
            {
                skipFiles = value;
            }
        }
        /// <summary>
        /// Starts as an empty string, so QPHONEMS_MassStorageSetParameters passes "" when no skip
        /// list was set.
        /// </summary>
        string skipFiles = "";

        #endregion

        #region test cycle methods

        /// <summary>
        /// Logs each logical drive with the physical drive that the interop lookup gives for it;
        /// purely diagnostic, it returns true whatever the lookups find.
        /// </summary>
        public bool GetDriveInformation()
        {


            string[] logicalDrives;
            util.GetLogicalDrives(out logicalDrives);
            // One variable is reused across all drives, so it is overwritten by each lookup in
            // turn.
            string physicalDrive = "";
            UpdateDebugWindow("-------------------GetDriveInformation---------------");
            foreach (string letter in logicalDrives)
            {
                util.GetPhyscalDriveLetterThroughInterop(letter, out physicalDrive);
                UpdateDebugWindow(string.Format("Disk letter: {0}, PhysicalDrive {1}", letter, physicalDrive));
            }
            return true;

        }

        /// <summary>
        /// Logs the current logical drive letters; it always returns true and is used as a debug
        /// listing before marks are taken.
        /// </summary>
        public bool DisplayLogicalDrives()
        {
            string[] logicalDrives;
            util.GetLogicalDrives(out logicalDrives);
            foreach (string letter in logicalDrives)
            {
                UpdateDebugWindow(string.Format("Disk letter: {0}", letter));
            }
            return true;
        }
        #endregion

        #region Common_Methods

        /// <summary>
        /// Finds the COM port now present at a physical hub address and port number. On failure the
        /// exception text is logged, virtualPort stays "" and false is returned.
        /// </summary>
        public bool Util_GetComportFromPhysicalInformation(string physicalPortAddress, string physicalPortNumber,
                                                           out string virtualPort)
        {
            virtualPort = "";
            try
            {
                var usbAddressMapper = new USBAddressMapper(UpdateUsbAddressMappingLog);
                // Passes -1 as the previous port, where Util_GetPortAfterPowerCycle passes a real
                // earlier port number.
                virtualPort = usbAddressMapper.GetNewVirtualPort(new PhysicalUSBAddress(physicalPortAddress, physicalPortNumber), -1).ToString();
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(string.Format("Unable to find device plugged in on Physical Hub {0}&{1}: {2}", physicalPortAddress, physicalPortNumber, ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Log callback handed to each USBAddressMapper so its messages reach the debug window.
        /// </summary>
        private void UpdateUsbAddressMappingLog(string information)
        {
            WriteDebugMessage("Debug", information);
        }

        /// <summary>
        /// Finds the physical USB address of a COM port by device name. Exactly one match is
        /// accepted: zero or several matches are reported as an error and give false with an empty
        /// address.
        /// </summary>
        public bool Util_GetPhysicalPortAddress(string virtualPort, out string physicalPortAddress)
        {
            physicalPortAddress = "";

            try
            {
                UpdateDebugWindow("-------------------------------Util_GetPhysicalPortAddress-------------------------------");

                // The port is wrapped the way it appears in a device name, e.g. virtualPort "5"
                // gives "(COM5)".
                var portName = "(COM" + virtualPort + ")";

                var physicalAddresses = new List<string>();
                if (physicalAddresses == null)
                {
                    throw new Exception("out of memory");
                }

                var usbEnumerator = new USBEnumerator();
                // Routes the enumerator's detection messages into the debug window.
                usbEnumerator.UpdateUSBDetectionLogCallback += UpdateDebugWindow;

                usbEnumerator.GetUSBDevicePhysicalAddressByName(portName, ref physicalAddresses);

                if (physicalAddresses.Count == 0)
                {
                    throw new Exception("Unable to locate physical address.");
                }

                if (physicalAddresses.Count > 1)
                {
                    throw new Exception("Should not contains more than 1 physical address.");
                }

                // Safe to index here because the count checks above leave exactly one entry.
                physicalPortAddress = physicalAddresses[0];

                return true;

            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find physical port mapping: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Looks up the hub and port number recorded for a COM port. A non-numeric virtualPort
        /// makes Convert.ToInt32 throw, which is caught and returns false with both outputs "".
        /// </summary>
        public bool Util_GetPhysicalPortInformation(string virtualPort, out string physicalPortAddress,
                                                    out string physicalPortNumber)
        {
            physicalPortAddress = physicalPortNumber = "";

            try
            {
                UpdateDebugWindow("-------------------------------Util_GetPhysicalPortInformation-------------------------------");

                var comPort = Convert.ToInt32(virtualPort);

                var usbAddressMapper = new USBAddressMapper(UpdateUsbAddressMappingLog);
                // A null result means no address was found for this port, and is turned into an
                // exception so that it takes the same logging and false-return path.
                var info = usbAddressMapper.GetPhysicalUSBAddress(comPort);

                if (info == null)
                {
                    throw new Exception("Unable to locate physical address in registry.");
                }

                physicalPortAddress = info.PhysicalHub;
                physicalPortNumber = info.PortNumber.ToString();

                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find physical port mapping: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Same lookup as Util_GetPhysicalPortInformation, but strMI is passed through to the
        /// mapper so the lookup can be narrowed by that value.
        /// </summary>
        public bool Util_GetPhysicalPortInformation_MI(string virtualPort, string strMI, out string physicalPortAddress,
                                            out string physicalPortNumber)
        {
            physicalPortAddress = physicalPortNumber = "";

            try
            {
                UpdateDebugWindow("-------------------------------Util_GetPhysicalPortInformation_MI-------------------------------");

                var comPort = Convert.ToInt32(virtualPort);

                var usbAddressMapper = new USBAddressMapper(UpdateUsbAddressMappingLog);
                var info = usbAddressMapper.GetPhysicalUSBAddress(comPort, strMI);

                if (info == null)
                {
                    throw new Exception("Unable to locate physical address in registry.");
                }

                physicalPortAddress = info.PhysicalHub;
                physicalPortNumber = info.PortNumber.ToString();

                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find physical port mapping: " + ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Finds the single COM port on a physical address whose description contains
        /// portDescription, as used after a power cycle renumbers ports. On failure port stays "0",
        /// not "" as in the other helpers.
        /// </summary>
        public bool Util_GetPortAfterPowerCycleByPhysicalAddress(string physicalPortAddress,
                                                                 string portDescription, out string port)
        {
            port = "0";

            try
            {
                UpdateDebugWindow("------------------------------Util_GetPortAfterPowerCycleByPhysicalAddress-------------------------------");
                var usbEnumerator = new USBEnumerator();
                usbEnumerator.UpdateUSBDetectionLogCallback += UpdateDebugWindow;

                var comPorts = new List<int>();
                if (comPorts == null)
                {
                    throw new Exception("out of memory");
                }
                // Clears any earlier keywords so only this description filters the ports found.
                usbEnumerator.PortKeyWord.Clear();
                usbEnumerator.PortKeyWord.Add(portDescription);

                usbEnumerator.GetPortNumberByUSBDevicePhysicalAddress(physicalPortAddress, ref comPorts);

                // Every candidate is logged before the count checks, so a "too many ports" failure
                // still shows which ports matched.
                foreach (int foundPort in comPorts)
                {
                    UpdateDebugWindow("Find Port: COM" + foundPort.ToString());
                }
                if (comPorts.Count == 0)
                {
                    throw new Exception("No Port found on:" + physicalPortAddress);
                }
                if (comPorts.Count > 1)
                {
                    throw new Exception("Too many port with same keyword:" + portDescription);
                }

                // Exactly one port remains here; e.g. a list holding 7 gives port "7".
                port = comPorts[0].ToString();
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find device's current port: " + ex.Message + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Asks the mapper for the COM port that now sits at a known hub and port, given the port
        /// the device had before. Both numeric strings go through Convert.ToInt32, and a bad one is
        /// caught and returns false.
        /// </summary>
        public bool Util_GetPortAfterPowerCycle(string physicalPortAddress, string physicalPortNumber,
                                                string oldVirtualPort, out string port)
        {
            port = "";

            try
            {
                UpdateDebugWindow("------------------------------Util_GetPortAfterPowerCycle-------------------------------");
                int physicalport;
                int virtualOriginalport = 0;

                physicalport = Convert.ToInt32(physicalPortNumber);
                virtualOriginalport = Convert.ToInt32(oldVirtualPort);

                var physicalAddress = new PhysicalUSBAddress(physicalPortAddress, physicalport);
                var usbAddressMapper = new USBAddressMapper(UpdateUsbAddressMappingLog);
                var newVirtualPort = usbAddressMapper.GetNewVirtualPort(physicalAddress, virtualOriginalport);
                // Only a positive port number counts as found; zero or a negative value is raised
                // as "Failed to get the secondary port" and the method returns false.
                if (newVirtualPort > 0)
                {
                    port = newVirtualPort.ToString();
                }
                else
                {
                    throw new Exception("Failed to get the secondary port");
                }
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find device's current port: " + ex.Message + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Same as Util_GetPortAfterPowerCycle with strMI passed to the mapper as well; note the
        /// argument order, which puts strMI before the port number.
        /// </summary>
        public bool Util_GetPortAfterPowerCycle_MI(string physicalPortAddress, string strMI, string physicalPortNumber,
                                        string oldVirtualPort, out string port)
        {
            port = "";

            try
            {
                UpdateDebugWindow("------------------Util_GetPortAfterPowerCycle_MI-------------------");
                int physicalport;
                int virtualOriginalport = 0;

                physicalport = Convert.ToInt32(physicalPortNumber);
                virtualOriginalport = Convert.ToInt32(oldVirtualPort);

                var physicalAddress = new PhysicalUSBAddress(physicalPortAddress, physicalport);
                var usbAddressMapper = new USBAddressMapper(UpdateUsbAddressMappingLog);
                var newVirtualPort = usbAddressMapper.GetNewVirtualPort(physicalAddress, strMI, virtualOriginalport);
                if (newVirtualPort > 0)
                {
                    port = newVirtualPort.ToString();
                }
                else
                {
                    throw new Exception("Failed to get the secondary port");
                }
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow("Unable to find device's current port: " + ex.Message + ex.StackTrace);
            }
            return false;
        }


        /// <summary>
        /// Records the present logical and physical drives as the baseline for
        /// Util_GetNewLogicalAndPhysicalDrive, after storing the list of drives to ignore. Returns
        /// true only when the mark was taken and is non-null.
        /// </summary>
        public bool Util_SetLogicalAndPhysicalDriveMark(string commaDilimitedDriveLettersToIgnore)
        {
            try
            {
                Dictionary<string, string> mark = null;

                UpdateDebugWindow("-------------------Util_SetLogicalAndPhysicalDriveMark---------------");
                // list any exisiting logical drives for debugging purpose



                DisplayLogicalDrives();

                string[] driveToIgnore = null;
                List<string> drivesToIgnore = new List<string>();

                // The list is split on commas and upper-cased without trimming, e.g. "c,d" gives
                // "C" and "D", while "c, d" gives "C" and " D". An empty string leaves the list
                // empty; a null string throws and the outer catch returns false.
                if (commaDilimitedDriveLettersToIgnore.Length > 0)
                {
                    driveToIgnore = commaDilimitedDriveLettersToIgnore.Split(',');

                    foreach (string driveLetter in driveToIgnore)
                    {
                        UpdateDebugWindow(string.Format("Ignoring Drive {0} ", driveLetter.ToUpper()));
                        drivesToIgnore.Add(driveLetter.ToUpper());
                    }
                }

                // The ignore list must be on the diff object before the mark is taken below.
                logicalAndPhysicalDriveDiff.drivesToIgnore = drivesToIgnore;


                bool mappingFound = false;
                // Two attempts are made; an exception from the first is logged and the second runs
                // straight away, with no delay.
                int numOfTries = 2;
                while (numOfTries > 0 && mappingFound == false)
                {
                    try
                    {
                        numOfTries -= 1;

                        // store the current drivers in the breakpoint
                        logicalAndPhysicalDriveDiff.SetLogicanAndPhysicalDriveMark();
                        mappingFound = true;
                    }
                    catch (Exception e)
                    {
                        UpdateDebugWindow(string.Format("Exception detected: {0}", e.Message));
                    }

                }

                if (mappingFound == false)
                {
                    UpdateDebugWindow(string.Format("Failed to get the drive letter!"));
                    return false;
                }


                // Reads back the mark the diff object just stored; each pair is logged as logical
                // drive and physical drive.
                mark = logicalAndPhysicalDriveDiff.LogicalAndPhysicalDriveMark;
                if (mark != null)
                {
                    foreach (KeyValuePair<string, string> m in mark)
                    {
                        UpdateDebugWindow(string.Format("Detected Logical Drive-> {0}, Physical Drive-> {1}", m.Key, m.Value));
                    }
                    return true;
                }
            }

            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Compares the present drives with the mark stored by Util_SetLogicalAndPhysicalDriveMark
        /// on the same diff object and returns the new drive pair. Success needs both names
        /// non-empty; otherwise false, with the outputs as the diff left them.
        /// </summary>
        public bool Util_GetNewLogicalAndPhysicalDrive(out string logicalDrive, out string physicalDrive, bool verbose)
        {
            logicalDrive = "";
            physicalDrive = "";
            try
            {
                UpdateDebugWindow("-------------------Util_GetNewLogicalAndPhysicalDrive---------------");
                Dictionary<string, string> physicalHardwareDrivemap = new Dictionary<string, string>();
                logicalAndPhysicalDriveDiff.GetPhysicalDriveDiff(out logicalDrive, out physicalDrive, out physicalHardwareDrivemap);

                // Verbose mode logs both the current drive map and the stored mark, so the two can
                // be compared when no new drive is found.
                if (verbose == true)
                {
                    UpdateDebugWindow(String.Format("PortMap at the moment"));
                    foreach (KeyValuePair<string, string> m in physicalHardwareDrivemap)
                    {
                        UpdateDebugWindow(String.Format("Key {0}, value {1}", m.Key, m.Value));
                    }

                    Dictionary<string, string> validMarks = null;
                    validMarks = logicalAndPhysicalDriveDiff.LogicalAndPhysicalDriveMark;

                    UpdateDebugWindow(String.Format("Logical and Physical Drive Mark at the moment"));

                    foreach (KeyValuePair<string, string> m in validMarks)
                    {
                        UpdateDebugWindow(String.Format("Key {0}, value {1}", m.Key, m.Value));
                    }

                }

                if (logicalDrive.Length > 0 && physicalDrive.Length > 0)
                {
                    UpdateDebugWindow(string.Format("Detected Logical Drive-> {0}, Physical Drive-> {1}", logicalDrive, physicalDrive));
                    return true;
                }

                UpdateDebugWindow("Failed to find any new drive that contains the physical counter part");

            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }


        /// <summary>
        /// Records the present logical drives on logicalDriveDiff as the baseline for
        /// Util_GetNewDriveLetter, logging the letters first. Returns false only if listing or
        /// marking throws.
        /// </summary>
        public bool Util_SetDriveLetterMark()
        {
            try
            {
                string[] logicalDrives;
                util.GetLogicalDrives(out logicalDrives);

                UpdateDebugWindow("-------------------Util_SetDriveLetterMark---------------");
                foreach (string letter in logicalDrives)
                {
                    UpdateDebugWindow("Disk letter: " + letter);
                }

                logicalDriveDiff.SetLogicalDriveMark();

                return true;
            }

            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;

        }


        /// <summary>
        /// Compares the present logical drives with the mark from Util_SetDriveLetterMark;
        /// checkNumOfDrives is passed straight to the diff. True means the diff call did not throw,
        /// and driveLetter is whatever it produced.
        /// </summary>
        public bool Util_GetNewDriveLetter(out string driveLetter, bool checkNumOfDrives)
        {
            driveLetter = "";

            try
            {
                string[] logicalDrives;
                util.GetLogicalDrives(out logicalDrives);

                UpdateDebugWindow("-------------------Util_GetNewDriveLetter---------------");
                foreach (string letter in logicalDrives)
                {
                    UpdateDebugWindow("Disk letter: " + letter);
                }

                logicalDriveDiff.GetLogicalDriveDiff(out driveLetter, checkNumOfDrives);

                UpdateDebugWindow("New Drive Detected! " + driveLetter);


                return true;
            }

            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;

        }

        #endregion

        #region Registry drive mapping

        /// <summary>
        /// Resolves the drive letter of a phone's storage from its COM port and USB IDs by
        /// following registry keys: COM port key, then parent ID prefix, then drive letter. It
        /// returns true once the chain completes, even if no branch below sets logicalDrive.
        /// </summary>
        public bool QPHONEMS_GetDriveMap(string port, string vid, string pid, out string logicalDrive)
        {
            logicalDrive = "";
            EMMCDownloadErrCode = 0;
            UpdateDebugWindow("-------------------QPHONEMS_GetDriveMap---------------");

            try
            {
                // Takes a bare number, e.g. "5" becomes "COM5", which is also the prefix of the
                // per-port log folder name.
                port = "COM" + port;
                // Suffixes MI_00 and MI_14 are appended to the IDs as they stand;
                // QPHONEMS_GetDriveMap_WithMI lets the caller replace them.
                string portVidPid = vid + pid + "MI_00";
                string driveVidPid = vid + pid + "MI_14";
                UpdateDebugWindow(string.Format("COM:{0}, Vid/Pid: {1}, Drive Vid/Pid: {2}", port, portVidPid, driveVidPid));

                PortDriveRegistryMap registryMap = new PortDriveRegistryMap();
                registryMap.PortName = port;
                registryMap.PortVidPid = portVidPid;
                registryMap.DriveVidPid = driveVidPid;

                // Resets EMMCDownloadErrCode to 0 and makes sure the log root exists before the
                // per-port folder is checked.
                CreateDefaultFolderStructure();

                // The registry trace is written only when a per-port folder such as
                // C:\Talvavan\SWDL\COM5_ already exists. This method never creates that folder.
                string registryLogFile = Log_FOLDER + port + @"_\Rdebug.rlg";
                bool enableRegistryLog = Directory.Exists(Log_FOLDER + port + "_");
                if (enableRegistryLog)
                {
                    registryMap.EnableLog(enableRegistryLog, registryLogFile);
                }

                string comportKey = registryMap.GetComportKey();
                UpdateDebugWindow("Comport Key: " + comportKey);

                // The parent ID prefix found from the port key is the link that ties the serial
                // interface to the storage interface of the same device.
                string parentPrefixId = registryMap.ParentIDPrefix(comportKey);
                UpdateDebugWindow("ParentPrefixID " + parentPrefixId);

                // The path depends on the Windows major version: version 5 needs an extra
                // DriveParentIDPrefix step before the letter lookup, version 6 looks the letter up
                // from the parent prefix directly. Other platforms or major versions leave
                // logicalDrive as "".
                OperatingSystem osInfo = Environment.OSVersion;
                if (osInfo.Platform == PlatformID.Win32NT)
                {
                    if (osInfo.Version.Major == 5)
                    {
                        string drivePrefixId = registryMap.DriveParentIDPrefix(parentPrefixId);
                        UpdateDebugWindow("DrivePrefixID: " + drivePrefixId);
                        logicalDrive = registryMap.GetDriveLetter(drivePrefixId);
                    }
                    else if (osInfo.Version.Major == 6)
                    {
                        logicalDrive = registryMap.GetDriveLetter(parentPrefixId);
                    }
                }

                UpdateDebugWindow("Logical Drive Letter: " + logicalDrive);
                return true;
            }
            catch (Exception e)
            {
                // Any exception in the registry chain is logged via Verify_Error_Codes, which
                // reports the phone library's last error text if it has one, and then returns
                // false.
                Verify_Error_Codes();
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Same registry chain as QPHONEMS_GetDriveMap, but on every Win32NT version it finds the
        /// drive prefix through the USBSTOR enumeration and returns a volume GUID path instead of a
        /// letter. A path of the \\?\ form is accepted unchanged by
        /// Util_LogicalDriveToPhysicalDrive.
        /// </summary>
        public bool QPHONEMS_GetDriveGUID(string port, string vid, string pid, out string logicalDrive)
        {
            logicalDrive = "";
            EMMCDownloadErrCode = 0;
            UpdateDebugWindow("-------------------QPHONEMS_GetDriveMap---------------");

            try
            {
                port = "COM" + port;
                string portVidPid = vid + pid + "MI_00";
                string driveVidPid = vid + pid + "MI_14";
                UpdateDebugWindow(string.Format("COM:{0}, Vid/Pid: {1}, Drive Vid/Pid: {2}", port, portVidPid, driveVidPid));

                PortDriveRegistryMap registryMap = new PortDriveRegistryMap();
                registryMap.PortName = port;
                registryMap.PortVidPid = portVidPid;
                registryMap.DriveVidPid = driveVidPid;

                CreateDefaultFolderStructure();

                // The registry trace follows the same rule as in QPHONEMS_GetDriveMap: it is
                // written only if the per-port folder already exists.
                string registryLogFile = Log_FOLDER + port + @"_\Rdebug.rlg";
                bool enableRegistryLog = Directory.Exists(Log_FOLDER + port + "_");
                if (enableRegistryLog)
                {
                    registryMap.EnableLog(enableRegistryLog, registryLogFile);
                }

                string comportKey = registryMap.GetComportKey();
                UpdateDebugWindow("Comport Key: " + comportKey);

                string parentPrefixId = registryMap.ParentIDPrefix(comportKey);
                UpdateDebugWindow("ParentPrefixID " + parentPrefixId);

                OperatingSystem osInfo = Environment.OSVersion;
                if (osInfo.Platform == PlatformID.Win32NT)
                {
                    string drivePrefixId = registryMap.DriveParentIDPrefix_UseUSBSTOREnum(parentPrefixId);
                    UpdateDebugWindow("DrivePrefixID: " + drivePrefixId);
                    logicalDrive = registryMap.GetDriveGUIDPath(drivePrefixId);
                }

                UpdateDebugWindow("Logical Drive Letter: " + logicalDrive);
                return true;
            }
            catch (Exception e)
            {
                Verify_Error_Codes();
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Registry lookup with caller-chosen interface suffixes. Empty FirstMI or LastMI fall back
        /// to MI_00 and MI_14. On version 5 it either scans every drive prefix under the parent or
        /// uses the disk enumeration; on version 6 it uses the parent prefix; any other version
        /// returns false.
        /// </summary>
        public bool QPHONEMS_GetDriveMap_WithMI(string port, bool UseDiskEnumDriveLetter, string vid, string pid, string FirstMI, string LastMI, out string logicalDrive)
        {
            logicalDrive = "";
            UpdateDebugWindow("-------------------QPHONEMS_GetDriveMap_WithMI---------------");

            try
            {
                port = "COM" + port;

                string portVidPid;
                // Only the empty string selects the default; a non-empty value is appended as
                // given, e.g. vid+pid+"MI_02".
                if (FirstMI == "")
                {
                    portVidPid = vid + pid + "MI_00";
                }
                else
                {
                    portVidPid = vid + pid + FirstMI;
                }

                string driveVidPid;
                if (LastMI == "")
                {
                    driveVidPid = vid + pid + "MI_14";
                }
                else
                {
                    driveVidPid = vid + pid + LastMI;
                }

                UpdateDebugWindow(string.Format("COM:{0}, Vid/Pid: {1}, Drive Vid/Pid: {2}", port, portVidPid, driveVidPid));

                PortDriveRegistryMap registryMap = new PortDriveRegistryMap();
                registryMap.PortName = port;
                registryMap.PortVidPid = portVidPid;
                registryMap.DriveVidPid = driveVidPid;

                CreateDefaultFolderStructure();

                string registryLogFile = Log_FOLDER + port + @"_\Rdebug.rlg";
                bool enableRegistryLog = Directory.Exists(Log_FOLDER + port + "_");
                if (enableRegistryLog)
                {
                    registryMap.EnableLog(enableRegistryLog, registryLogFile);
                }

                string comportKey = registryMap.GetComportKey();
                UpdateDebugWindow("Comport Key: " + comportKey);

                string parentPrefixId = registryMap.ParentIDPrefix(comportKey);
                UpdateDebugWindow("ParentPrefixID " + parentPrefixId);

                OperatingSystem osInfo = Environment.OSVersion;
                if (osInfo.Platform == PlatformID.Win32NT)
                {
                    if (osInfo.Version.Major == 5)
                    {
                        // When the disk enumeration is not requested, every candidate drive prefix
                        // is tried and the first one that yields a letter wins; e.g. with three
                        // prefixes where only the second maps to "F:", logicalDrive becomes "F:".
                        if (!UseDiskEnumDriveLetter)
                        {
                            List<string> foundDriveLetters = new List<string>();
                            string[] subkeyNames;
                            // subkeyNames runs parallel to drivePrefixIds, so subkeyIndex must
                            // move forward once per prefix to keep the logged names matched.
                            string[] drivePrefixIds = registryMap.DriveParentIDPrefix_List(parentPrefixId, out subkeyNames);
                            int subkeyIndex = 0;

                            foreach (string drivePrefixId in drivePrefixIds)
                            {
                                string driveLetter;
                                if (registryMap.GetDriveLetterEx(drivePrefixId, out driveLetter))
                                {
                                    UpdateDebugWindow(" Found   :    ParentID SubkeyName:" + subkeyNames[subkeyIndex] + "  DrivePrefixID: " + drivePrefixId + " -----------Driver Letter :" + driveLetter);
                                    foundDriveLetters.Add(driveLetter);
                                }
                                else
                                {
                                    UpdateDebugWindow(" ParentID SubkeyName:" + subkeyNames[subkeyIndex] + "  DrivePrefixID: " + drivePrefixId);
                                }
                                subkeyIndex++;
                            }

                            // All candidates failing is raised as an exception, which the catch
                            // logs before returning false.
                            if (foundDriveLetters.Count == 0)
                            {
                                throw new Exception("Failed find the driver letter from DrivePrefixID List above");
                            }

                            UpdateDebugWindow("Final Return Logical Drive Letter: " + foundDriveLetters[0]);
                            logicalDrive = foundDriveLetters[0];
                            return true;
                        }

                        // Disk-enumeration path: a single drive prefix and a single letter lookup,
                        // with no scan over candidates.
                        string diskDrivePrefixId = registryMap.DriveParentIDPrefix_UseDiskEnum(parentPrefixId);
                        UpdateDebugWindow("DrivePrefixID: " + diskDrivePrefixId);
                        logicalDrive = registryMap.GetDriveLetter(diskDrivePrefixId);
                        return true;
                    }

                    if (osInfo.Version.Major == 6)
                    {
                        logicalDrive = registryMap.GetDriveLetter(parentPrefixId);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Event handler for the meta build parser; its messages go to the "Callback" window,
        /// keeping them apart from the step logs in "Debug".
        /// </summary>
        private void UpdateWindowForCallBacks(object sender, string information)
        {
            WriteDebugMessage("Callback", information);
        }


        /// <summary>
        /// Common logging path used by every step in this class.
        /// </summary>
        private void UpdateDebugWindow(string information)
        {
            WriteDebugMessage("Debug", information);
        }


        /// <summary>
        /// Creates C:\Talvavan\ and then the SWDL log folder beneath it. Failures are logged and
        /// the error code is set, but nothing is rethrown, so callers carry on without the folder.
        /// </summary>
        private void CreateDefaultFolderStructure()
        {
            // The parent folder is checked and created first, so the log folder is only created
            // under a root that exists.
            string talvavanRootFolder = @"C:\Talvavan\";

            // This reset also clears any code set earlier by a calling step, such as the registry
            // lookups.
            EMMCDownloadErrCode = 0;

            try
            {
                // Nothing is done when the log folder already exists, so repeated calls cost only
                // this one check.
                if (!Directory.Exists(Log_FOLDER)) // check if SubSys Emmc Folder exists in C:\Talvavan\ folder
                {
                    if (!Directory.Exists(talvavanRootFolder)) // check if \Talvavan\ folder exists in C:\ folder
                    {
                        DirectoryInfo talvavanFolder = System.IO.Directory.CreateDirectory(talvavanRootFolder);

                        if (talvavanFolder.Exists == true)
                            UpdateDebugWindow(String.Format("Created {0}", talvavanRootFolder));
                        else
                        {
                            // Setting the code before throwing lets the catch below report it
                            // through Verify_Error_Codes.
                            EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY1;
                            throw new Exception("Failed to create the directory: " + talvavanRootFolder);
                        }
                    }
                    if (!Directory.Exists(Log_FOLDER))
                    {
                        DirectoryInfo logFolder = System.IO.Directory.CreateDirectory(Log_FOLDER);

                        if (logFolder.Exists == true)
                            UpdateDebugWindow(String.Format("Created {0}", Log_FOLDER));
                        else
                        {
                            EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY2;
                            throw new Exception(@"Failed to create the directory: C:\Talvavan\SWDL\");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Verify_Error_Codes();
                UpdateDebugWindow(String.Format("Failed to create the default folder structure {0}, with Exception {1}", Log_FOLDER, e.Message));
            }
        }

        /// <summary>
        /// Reports the latest error. When the phone library has last-download error text, only that
        /// text is logged; otherwise a non-zero EMMCDownloadErrCode is logged with its name and its
        /// mapped message. With no text and a zero code nothing is written.
        /// </summary>
        private void Verify_Error_Codes()
        {
            string errorInfo = "";

            phone.GetLastSoftwareDownloadErrorInfo(ref errorInfo);

            if (errorInfo.Length > 0)
            {
                UpdateDebugWindow("QMSL LastSoftwareDownloadErrorInfo: " + errorInfo);
            }
            else
            {
                if (EMMCDownloadErrCode != 0)
                {
                    // e.g. code 2105 logs "Error2105 EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS",
                    // then the mapped message on its own line.
                    UpdateDebugWindow("Error" + EMMCDownloadErrCode + " " + DisplayInfoOnErrorCodes((EMMCDownloadErrorCodes)EMMCDownloadErrCode));
                    string serr = "";
                    // The ContainsKey check means a code with no map entry logs only its name
                    // line.
                    if (EMMCerror_code_message_map.ContainsKey((EMMCDownloadErrorCodes)EMMCDownloadErrCode))
                    {
                        serr = EMMCerror_code_message_map[(EMMCDownloadErrorCodes)EMMCDownloadErrCode];
                        UpdateDebugWindow("\n" + serr);

                    }
                }
            }
        }

        /// <summary>
        /// Fills the code-to-message map with one entry per enum value. Dictionary.Add throws on a
        /// duplicate key, so a second call on the same instance fails.
        /// </summary>
        public void Initialize_EMMCDownload_errorcode_dictionary()
        {
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY1, "Failed to TalvavanFolder directory in the CreateDefaultFolderStructure method");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY2, "Failed to LogFolder directory in the CreateDefaultFolderStructure method");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVES_TO_AVOID, "Failed, the drives is among the drives to avoid in the Util_LogicalDriveToPhysicalDrive");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT, "Failed, the drive letter format is incorrect in the Util_LogicalDriveToPhysicalDrive");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_GETPHYSICALDRIVE_FUNCTION, "Failed int he GETPHYSICALDRIVE method ");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS, "Failed, Directory does not exists in the QPHONEMS_UploadEmmcImage");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS, "Failed, rawprogramfile does not exits in the QPHONEMS_UploadEmmcImage");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS, "Failed, patchfile does not exits in the QPHONEMS_UploadEmmcImage");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER, "Failed, to get the physical drive letter in the QPHONEMS_UploadEmmcImage");
            EMMCerror_code_message_map.Add(EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_CAPTUREWINDOWSDIALOGTOFORMATTHEDISK, "Failed in the Utility_CaptureWindowsDialogToFormatTheDisk");
        }

        /// <summary>
        /// Maps each enum value to its own name; any value not listed returns "", which then logs
        /// as an empty name.
        /// </summary>
        private string DisplayInfoOnErrorCodes(EMMCDownloadErrorCodes errorCode)
        {
            string result = "";
            switch (errorCode)
            {
                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY1:
                    result = "EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY1";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY2:
                    result = "EMMCDOWNLOAD_FAIL_TO_CREATE_DIRECTORY2";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVES_TO_AVOID:
                    result = "EMMCDOWNLOAD_FAIL_DRIVES_TO_AVOID";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT:
                    result = "EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_GETPHYSICALDRIVE_FUNCTION:
                    result = "EMMCDOWNLOAD_FAIL_GETPHYSICALDRIVE_FUNCTION";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS:
                    result = "EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS:
                    result = "EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS:
                    result = "EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER:
                    result = "EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER";
                    break;

                case EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_CAPTUREWINDOWSDIALOGTOFORMATTHEDISK:
                    result = "EMMCDOWNLOAD_FAIL_CAPTUREWINDOWSDIALOGTOFORMATTHEDISK";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sends the stored validation option (as 0 or 1) and skip list to the phone library; any
        /// exception from the library is logged and gives false.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_MassStorageSetParameters()
        {
            UpdateDebugWindow("------------------------QPHONEMS_MassStorageSetParameters------------------------\r\n");
            UpdateDebugWindow(String.Format("ValidationMethod: {0} \r\n\r\n SkipFiles: {1} \r\n\r\n ", Enum.GetName(typeof(ValidationMethodOption), validationMethod), skipFiles));

            try
            {
                phone.QPHONEMS_MassStorageSetParameters((int)validationMethod, skipFiles);
            }
            catch (Exception e)
            {
                UpdateDebugWindow("Exception: "+e.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Turns a logical drive ("E:\" style) or a \\?\ volume path into a physical drive name,
        /// retrying up to numOfTriesToGetPhysicalDrive times with timeDelayInBetweenMilliSecs
        /// between tries. A name found in logicalDriveToAvoid is refused at once.
        /// deviceEnumerationgTimeInSecs reports the time taken until success, or 0.
        /// </summary>
        public bool Util_LogicalDriveToPhysicalDrive(string logicalDriveName, string logicalDriveToAvoid, int numOfTriesToGetPhysicalDrive, int timeDelayInBetweenMilliSecs,
                                                     out int deviceEnumerationgTimeInSecs,
                                                     out string physicalDriveName)
        {

            deviceEnumerationgTimeInSecs = 0;

            physicalDriveName = "";

            // Both timestamps start equal; only success moves the start value to the finish
            // moment, so on success the finally block measures the elapsed time and on failure it
            // gives about 0.
            DateTime deviceDetectionStartTime = DateTime.Now;
            DateTime deviceDetectionEndTime = DateTime.Now;

            EMMCDownloadErrCode = 0;

            UpdateDebugWindow("------------------------Util_LogicalDriveToPhysicalDrive------------------------\r\n");
            try
            {
                // This is a substring test on the avoid string, e.g. "E:\" is refused when the
                // avoid list is "C:\,E:\". An empty logicalDriveName is always contained, so it is
                // refused with code 2102.
                if (logicalDriveToAvoid.Contains(logicalDriveName))
                {
                    UpdateDebugWindow(String.Format("Can not program the logical drive {0} because it is listed under Drives to Avoid {1}",
                                                    logicalDriveName, logicalDriveToAvoid));
                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVES_TO_AVOID;
                    Verify_Error_Codes();
                    return false;
                }

                physicalDriveName = "";

                // A count of zero or less skips the loop entirely, so the method returns false
                // without a lookup.
                int driveFoundAttempt = numOfTriesToGetPhysicalDrive;


                int count = 0;

                // The loop ends as soon as a lookup returns a non-empty name or the attempts run
                // out.
                while ((physicalDriveName.Length == 0) && (driveFoundAttempt > 0))
                {
                    // count is raised here and again after the format checks, so the log shows
                    // "0)" and "1)" for the first try and "2)" and "3)" for the second.
                    UpdateDebugWindow(string.Format("{0}), Trying to get Physical Drive {1}", count++, logicalDriveName));

                    // Names of two characters or fewer, such as "E:", fail the format check and
                    // throw with code 2103; the outer catch then returns false without further
                    // tries.
                    if (logicalDriveName.Length > 2)
                    {
                        if (logicalDriveName.Contains(":"))
                        {
                            // The letter in front of the colon is kept with the colon and given
                            // the \\.\ device prefix, e.g. "E:\" becomes "E:" and then "\\.\E:".
                            int index = logicalDriveName.IndexOf(':');

                            logicalDriveName = logicalDriveName.Substring(index - 1, 2);
                            UpdateDebugWindow(string.Format("{0}) Trying to get Physical Drive for: {1}", count, logicalDriveName));
                            // On a retry the already-prefixed "\\.\E:" passes through the same
                            // steps and comes out unchanged, since the colon is still preceded by
                            // "E".
                            logicalDriveName = logicalDriveName.Insert(0, @"\\.\");
                        }
                        else if(logicalDriveName.Contains(@"\\?\"))
                        {
                            //Do Nothing, GUID
                            UpdateDebugWindow(string.Format("{0}) Trying to get Physical Drive for: {1}", count, logicalDriveName));
                        }
                        else
                        {
                        EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT;
                        throw new Exception("drive letter format is not correct " + logicalDriveName);
                            
                        }
                    }
                    else
                    {
                        EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DRIVE_LETTER_FORMAT_INCORRECT;
                        throw new Exception("drive letter format is not correct " + logicalDriveName);
                    }
                    count++;
                    try
                    {
                        // A failed lookup is logged with code 2104 but does not end the loop, so
                        // the next attempt still runs after the delay.
                        LogicalToPhysicalDriveInterop interop = new LogicalToPhysicalDriveInterop();
                        physicalDriveName = interop.GetPhysicalDrive(logicalDriveName);
                    }
                    catch (Exception e1)
                    {
                        EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_GETPHYSICALDRIVE_FUNCTION;
                        Verify_Error_Codes();
                        UpdateDebugWindow(e1.Message);
                    }
                    driveFoundAttempt -= 1;

                    if (physicalDriveName.Length == 0)
                    {
                        UpdateDebugWindow("Failed to get the physical drive");
                    }

                    // The delay also follows the last attempt and a successful one, so each run
                    // spends at least one full delay in the loop.
                    Thread.Sleep(timeDelayInBetweenMilliSecs);
                }
                if (physicalDriveName.Length > 0)
                {
                    // This is the success timestamp; with the entry timestamp subtracted in the
                    // finally block, a drive found 3.4 seconds after entry reports 3 seconds,
                    // since the value is truncated to int.
                    deviceDetectionStartTime = DateTime.Now;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Verify_Error_Codes();
                UpdateDebugWindow("Exception: " + e.Message);
            }
            finally
            {
                // Runs on every exit, including the early avoid-list return, so the output is
                // always set.
                TimeSpan unitDetectionDuration = deviceDetectionStartTime.Subtract(deviceDetectionEndTime);
                UpdateDebugWindow("Total Device Enumeration Time: " + unitDetectionDuration.TotalSeconds);
                deviceEnumerationgTimeInSecs = (int)unitDetectionDuration.TotalSeconds;

            }
            return false;
        }

        /// <summary>
        /// Writes an image to the given physical drive through the phone library, using raw-program
        /// and patch files from the binary image folder held in a global variable. The folder and
        /// both files must exist before any programming starts; success means the library left
        /// status at 0.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcImage(string rawProgramFileName, string patchFileName, string physicalDriveName, bool enableValidation, out int eMMCProgrammingTimeInSecs)
        {

            eMMCProgrammingTimeInSecs = 0;
            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcImage------------------------\r\n");
            EMMCDownloadErrCode = 0;


            string dirLocation = "";
            GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out dirLocation);

            // An empty global variable is left empty, so the directory check below fails and
            // reports it.
            if (dirLocation.Length > 0 && dirLocation[dirLocation.Length - 1] != '\\')
            {
                dirLocation += '\\';
            }

            if (!Directory.Exists(dirLocation))
            {
                EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS;
                Verify_Error_Codes();
                UpdateDebugWindow(@"Build directory does not exists !" + dirLocation);
                return false;
            }

            // Path.Combine joins the name onto the folder, e.g. "D:\build\" and "a.xml" give
            // "D:\build\a.xml"; a rooted file name replaces the folder entirely.
            rawProgramFileName = Path.Combine(dirLocation, rawProgramFileName);
            if (!File.Exists(rawProgramFileName))
            {
                EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS;
                Verify_Error_Codes();
                UpdateDebugWindow(String.Format("File {0} does not exists!", rawProgramFileName));
                return false;
            }

            patchFileName = Path.Combine(dirLocation, patchFileName);
            if (!File.Exists(patchFileName))
            {
                EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS;
                Verify_Error_Codes();
                UpdateDebugWindow(String.Format("File {0} does not exists!", patchFileName));
                return false;
            }

            UpdateDebugWindow(String.Format("DirLocation: {0} \r\n\r\n RawProgramFileName: location {1} \r\n\r\n PatchFileName:Location {2} \r\n\r\n",
                                            dirLocation, rawProgramFileName, patchFileName));

            // Timing starts only after the file checks, so the early returns above leave
            // eMMCProgrammingTimeInSecs at 0.
            DateTime emmcProgrammingStartTime = DateTime.Now;
            try
            {
                uint status = 0;

                // An empty physical drive name is raised with code 2108 and ends in the catch
                // below, so the library is never called without a target.
                if (physicalDriveName.Length > 0)
                {
                    UpdateDebugWindow("Physical Drive: " + physicalDriveName);

                    phone.QPHONEMS_UploadEmmcImage(rawProgramFileName, patchFileName, dirLocation, physicalDriveName, enableValidation, ref status);
                }
                else
                {

                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER;
                    throw new Exception("Failed to get the Physical Drive Letter");
                }

                // A non-zero status is not thrown; it is logged through Verify_Error_Codes and the
                // method falls through to return false.
                if (status == 0)
                {
                    UpdateDebugWindow(@"----------------------eMMC Image Upload Completed-----------------------------");
                    return true;
                }
                else
                {
                    Verify_Error_Codes();
                }
            }
            catch (Exception e)
            {
                Verify_Error_Codes();
                UpdateDebugWindow("Exception: " + e.Message);
            }
            finally
            {
                // The duration covers the library call and is truncated to whole seconds, whether
                // or not the upload succeeded.
                DateTime emmcProgrammingEndTime = DateTime.Now;
                TimeSpan emmcProgrammingDuration = emmcProgrammingEndTime.Subtract(emmcProgrammingStartTime);
                UpdateDebugWindow("Total eMMC   Programming Time: " + emmcProgrammingDuration.TotalSeconds);
                eMMCProgrammingTimeInSecs = (int)emmcProgrammingDuration.TotalSeconds;
            }

            return false;
        }

        /// <summary>
        /// Reads the image back from the physical drive into a per-port subfolder of targetFolder,
        /// using the same image folder, file checks and status rule as QPHONEMS_UploadEmmcImage.
        /// The timer starts before the checks, so even an early return reports the seconds spent.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_ReadEmmcImage(string rawProgramFileName, string patchFileName, string physicalDriveName,
            string targetFolder, string port, out int eMMCReadingTimeInSecs)
        {

            eMMCReadingTimeInSecs = 0;
            UpdateDebugWindow("--------------------------QPHONEMS_ReadEmmcImage----------------------------\r\n");
            EMMCDownloadErrCode = 0;

            string dirLocation = "";
            GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out dirLocation);
            DateTime emmcReadingStartTime = DateTime.Now;
            try
            {
                // Both folders get one trailing backslash, so the port subfolder below is appended
                // cleanly.
                if (dirLocation[dirLocation.Length - 1] != '\\')
                {
                    dirLocation += '\\';
                }

                if (targetFolder[targetFolder.Length - 1] != '\\')
                {
                    targetFolder += '\\';
                }

                // A null port ends the step with false; otherwise the port becomes a subfolder,
                // e.g. "D:\out" with port "5" gives "D:\out\5\".
                if (port != null)
                {
                    targetFolder = targetFolder + port + @"\";
                }
                else
                {
                    UpdateDebugWindow("Port number is invalid " + port);
                    return false;
                }
                if (!Directory.Exists(dirLocation))
                {
                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS;
                    Verify_Error_Codes();
                    UpdateDebugWindow(@"Build directory does not exists !" + dirLocation);
                    return false;
                }

                rawProgramFileName = Path.Combine(dirLocation, rawProgramFileName);
                if (!File.Exists(rawProgramFileName))
                {
                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_RAW_PROGRAM_FILE_DOES_NOT_EXISTS;
                    Verify_Error_Codes();
                    UpdateDebugWindow(String.Format("File {0} does not exists!", rawProgramFileName));
                    return false;
                }

                patchFileName = Path.Combine(dirLocation, patchFileName);
                if (!File.Exists(patchFileName))
                {
                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_PATCH_FILE_DOES_NOT_EXISTS;
                    Verify_Error_Codes();
                    UpdateDebugWindow(String.Format("File {0} does not exists!", patchFileName));
                    return false;
                }

                // The per-port target folder is created on demand, including any missing parent
                // folders, as Directory.CreateDirectory does.
                if (!Directory.Exists(targetFolder))
                {
                    UpdateDebugWindow(String.Format("Directory {0} does not exists, now created it!", targetFolder));
                    Directory.CreateDirectory(targetFolder);
                }

                UpdateDebugWindow(String.Format("DirLocation: {0} \r\n\r\n RawProgramFileName: location {1} \r\n\r\n PatchFileName:Location {2} \r\n\r\n TargetFolder:Location {3} \r\n\r\n",
                                                dirLocation, rawProgramFileName, patchFileName, targetFolder));
                uint status = 0;
                if (physicalDriveName.Length > 0)
                {
                    UpdateDebugWindow("Physical Drive: " + physicalDriveName);

                    phone.QPHONEMS_ReadEmmcImage(rawProgramFileName, patchFileName, dirLocation, physicalDriveName, targetFolder, ref status);
                }
                else
                {
                    EMMCDownloadErrCode = (int)EMMCDownloadErrorCodes.EMMCDOWNLOAD_FAIL_TO_GET_PHYSICAL_DRIVE_LETTER;
                    throw new Exception("Failed to get the Physical Drive Letter");
                }
                if (status == 0)
                {
                    UpdateDebugWindow(@"----------------------eMMC Image Read Completed-----------------------------");
                    return true;
                }
                else
                {
                    Verify_Error_Codes();
                }
            }
            catch (Exception e)
            {
                Verify_Error_Codes();
                UpdateDebugWindow("Exception: " + e.Message);
            }
            finally
            {
                DateTime emmcReadingEndTime = DateTime.Now;
                TimeSpan emmcReadingDuration = emmcReadingEndTime.Subtract(emmcReadingStartTime);
                UpdateDebugWindow("Total eMMC   Reading Time: " + emmcReadingDuration.TotalSeconds);
                eMMCReadingTimeInSecs = (int)emmcReadingDuration.TotalSeconds;
            }
            return false;
        }

        /// <summary>
        /// Closes the Windows dialog that offers to format a newly attached disk. Finding no such
        /// dialog is also treated as success, so the step can run whether or not the dialog
        /// appeared.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool Utility_CaptureWindowsDialogToFormatTheDisk()
        {
            WindowDialogHandler detectWindowsDialog = new WindowDialogHandler();
            UpdateDebugWindow("------------------------Utility_CaptureWindowsDialogToFormatTheDisk------------------------\r\n");

            try
            {
                detectWindowsDialog.StopWindowsFormatMessage();
                UpdateDebugWindow("Successfully captured the System window and closed it.\r\n");
                return true;
            }
            catch (Exception e)
            {
                // Only this exact message text counts as "no dialog present"; any change to the
                // wording in the handler turns it into a failure here.
                if (e.Message.CompareTo("Failed to find the System Window") == 0)
                {
                    UpdateDebugWindow(e.Message);
                    return true;
                }
                else
                {
                    UpdateDebugWindow(e.Message);
                }
            }

            return false;

        }

         // Utility Functions
        //--------------------------------------------------------------------------------------

        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(DefaultValue = "eMMC", Description = "Define the storage type to be flattened", ArgumentName = "storageType")]
        [QTMParameter(DefaultValue = "asic", Description = "Define the storage type to be flattened", ArgumentName = "productFlavor")]
        [QTMParameter(DefaultValue = "True", Description = "if there is data, and override flag is enable then overwrite, otherwise don't do it", ArgumentName = "overrideFile")]
        public bool Utility_FlattenMetaBuild(string content_xml, string localDirectoryLocation, string productFlavor, string storageType, bool overrideFile)
        {
            // Flattens a build described by content_xml into localDirectoryLocation while holding
            // the machine-wide flatten mutex. The target folder is created if needed; flattening
            // runs only when that folder holds no files or overrideFile is true, otherwise the
            // step returns true without doing anything.
            UpdateDebugWindow("------------------------Utility_FlattenMetaBuild------------------------\r\n");

            try
            {
                UpdateDebugWindow("Locking with Mutex for flattening process");
                // WaitOne blocks until any other holder of the named mutex releases it, so only
                // one flatten runs at a time on the machine.
                buildFlatten_mutex.WaitOne();
                if (File.Exists(content_xml) == false)
                {
                    throw new Exception("Failed to find the file " + content_xml);
                }

                if (Directory.Exists(localDirectoryLocation) == false)
                {
                    UpdateDebugWindow("Creating the directory " + localDirectoryLocation);
                    Directory.CreateDirectory(localDirectoryLocation);
                }

                // Directory.GetFiles counts only files at the top level, so a folder that holds
                // only subfolders counts as empty.
                if ((Directory.GetFiles(localDirectoryLocation).Length == 0) || (overrideFile == true))
                {

                    MetaBuildParser.MetaBuildParser metaParser = new MetaBuildParser.MetaBuildParser();
                    // Parser progress events go to the "Callback" window through
                    // UpdateWindowForCallBacks.
                    metaParser.OnMetaBuildParserEvent += new MetaBuildParser.MetaBuildParserEventHandler(UpdateWindowForCallBacks);

                    metaParser.LoadContentFile(content_xml);
                    metaParser.FlattenMetaBuild(localDirectoryLocation, overrideFile, productFlavor, storageType);
                }

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
            finally
            {
                // Released in finally so that a failed flatten, such as a missing content file,
                // still frees the lock for the next caller.
                buildFlatten_mutex.ReleaseMutex();
                UpdateDebugWindow("Unlocking Mutex for flattening process");
            }

        }


        /// <summary>
        /// Turns every forward slash into a backslash, e.g. "a/b/c" becomes "a\b\c"; nothing else
        /// in the path is changed.
        /// </summary>
        string AdjustPathsToWindows(string path)
        {
            return path.Replace("/", @"\");
        }

        /// <summary>
        /// Builds a full file path from a build's source root, a folder path and a file name, with
        /// slashes turned into backslashes first.
        /// </summary>
        string CombineSourcePathWithFile(string sourcePath, string path, string file)
        {
            string destination = "";
            sourcePath = AdjustPathsToWindows(sourcePath);


            // Paths starting with "." are treated as relative to sourcePath with a leading ".\"
            // removed, so "..\a" keeps its parent reference; any other path is used on its own.
            // The slash conversion runs after the "." check, so "./a" keeps its "./" and is
            // combined as ".\a".
            if (path.StartsWith("."))
            {
                if (path.StartsWith(@".\"))
                    path = path.Substring(2);
                path = AdjustPathsToWindows(path);


                destination = Path.Combine(sourcePath, path, file);
            }
            else
            {
                path = AdjustPathsToWindows(path);
                // e.g. path "E:/imgs" and file "f.bin" give "E:\imgs\f.bin", with sourcePath not
                // used at all.
                destination = Path.Combine(path, file);
            }

            return destination;
        }

        /// <summary>
        /// Joins path and file with one backslash, e.g. "D:\b" and "f" give "D:\b\f"; unlike the
        /// three-argument overload, no slash conversion or Path.Combine is applied.
        /// </summary>
        string CombineSourcePathWithFile(string path, string file)
        {
            return path + @"\" + file;
        }
    }


}
