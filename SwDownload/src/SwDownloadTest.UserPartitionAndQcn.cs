/*
 * Exposes test steps that drive the phone library object: backing up and restoring raw eMMC sector
 * ranges over FireHose, picking an image folder from the reported storage size, sending download
 * NOP packets, flashing eMMC and NOR images, copying NV items between the phone and QCN files,
 * syncing EFS and sending an SPC. The global BINARY_IMAGE_FOLDER_PATH is the main shared state:
 * the storage-size step writes it, and the backup, restore and flashing steps read it to resolve
 * bare file names. That makes the selection step a prerequisite when the folder depends on storage
 * size. Each step returns a bool, and fields such as SwDownloadErrCode and QMSLErrorCode carry
 * detail.
 */
using System;
using System.IO;
using System.Threading;
using System.Management;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using System.Linq;

using QC.QMSLPhone;

using RALNOZA.QUATETRA;

namespace SwDownload
{
    /// <summary>
    /// Main Class Definition
    /// </summary>
    public partial class SwDownloadTest : QSPRTest
    {
        /// <summary>
        /// Reads a run of sectors from the device over FireHose into a file in the build folder.
        /// The image name is resolved against the BINARY_IMAGE_FOLDER_PATH global, and any existing
        /// file of that name is deleted first, so the read always starts from no file. Success only
        /// means the library call returned without throwing; the progress values it fills are never
        /// read. A missing folder or any exception becomes false, and no error-code field is set by
        /// this step.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(ArgumentName = "numPartitionSectors", DefaultValue = "256", Description = "empty sector number")]
        [QTMParameter(ArgumentName = "sectorSizeInBytes", DefaultValue = "512", Description = "sector size in bytes")]
        [QTMParameter(ArgumentName = "physicalPartitionNumber", DefaultValue = "0", Description = "the physical partition number of emmc")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number or NUM_DISK_SECTORS-n")]
        public bool QPHONEMS_BackupEmmcDataBlock_FireHose(uint physicalPartitionNumber, string startSector, UInt32 numPartitionSectors, UInt32 sectorSizeInBytes, string imagefile, bool appendSerialNumber, String serialNumber)
        {
            UpdateDebugWindow("--------------------------QPHONEMS_BackupEmmcDataBlock_FireHose----------------------------\r\n");
            try
            {
                // GetGlobalVariable fills the folder path; an empty or unknown folder fails
                // Directory.Exists and ends the step before any device access.
                string sBuildPath = "";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBuildPath);
                if (!Directory.Exists(sBuildPath))
                {
                    UpdateDebugWindow("Build directory does not exists !" + sBuildPath);
                    return false;
                }
                // The serial number goes after the whole name, extension included: "emmc.bin" with
                // serial "A1B2" becomes "emmc.bin_A1B2". The restore step builds its name the same
                // way, so a backup and a restore given the same arguments use the same file.
                if (appendSerialNumber)
                {
                    imagefile+="_";
                    imagefile+=serialNumber;
                }
                // Path.Combine returns imagefile unchanged when it is already rooted, so an
                // absolute name bypasses the build folder even though the folder check above still
                // had to pass.
                imagefile = Path.Combine(sBuildPath, imagefile);

                // Deleting first means no stale image from an earlier run under this name is left
                // for the restore step to pick up.
                if (File.Exists(imagefile))
                {
                    UpdateDebugWindow(String.Format("File {0} exists! will delete it", imagefile));
                    File.Delete(imagefile);
                }
                float iPercentComplete = 0f;
                float iSecondsRemaining = 0f;
                // startSector is handed over as unparsed text, and the two ref floats start at
                // zero and receive progress figures that nothing reads afterwards.
                phone.QPHONEMS_ReadEmmcDataBlock_FireHose(physicalPartitionNumber, startSector, numPartitionSectors, sectorSizeInBytes, imagefile, ref iPercentComplete, ref iSecondsRemaining);
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from GetGlobalVariable, Path.Combine, File.Delete and the library
                // call all end here and become false.
                UpdateDebugWindow("Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes an image file from the build folder back to a sector range, the mirror of the
        /// backup step. The file name is built with the same serial-number suffix rule, but here
        /// the file must already exist. Only a missing folder, a missing file or an exception
        /// yields false; no error-code field is set.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(ArgumentName = "numPartitionSectors", DefaultValue = "256", Description = "empty sector number")]
        [QTMParameter(ArgumentName = "sectorSizeInBytes", DefaultValue = "512", Description = "sector size in bytes")]
        [QTMParameter(ArgumentName = "physicalPartitionNumber", DefaultValue = "0", Description = "the physical partition number of emmc")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number or NUM_DISK_SECTORS-n")]
        public bool QPHONEMS_RestoreEmmcDataBlock_FireHose(uint physicalPartitionNumber, string startSector, UInt32 numPartitionSectors, UInt32 sectorSizeInBytes, string imagefile, bool appendSerialNumber, String serialNumber)
        {
            UpdateDebugWindow("--------------------------QPHONEMS_RestoreEmmcDataBlock_FireHose----------------------------\r\n");
            try
            {
                string sBuildPath = "";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBuildPath);
                if (!Directory.Exists(sBuildPath))
                {
                    UpdateDebugWindow("Build directory does not exists !" + sBuildPath);
                    return false;
                }
                if (appendSerialNumber)
                {
                    imagefile+="_";
                    imagefile+=serialNumber;
                }
                imagefile = Path.Combine(sBuildPath, imagefile);

                // A missing image stops the step before the device is touched; a backup made under
                // a different serial number or folder shows up here.
                if (!File.Exists(imagefile))
                {
                    UpdateDebugWindow(String.Format("File {0} does not exists!", imagefile));
                    return false;
                }
                float iPercentComplete = 0f;
                float iSecondsRemaining = 0f;
                // numPartitionSectors and sectorSizeInBytes go through unchanged; with the
                // defaults 256 and 512 they describe 131072 bytes.
                phone.QPHONEMS_UploadEmmcSingleImage_FireHose(physicalPartitionNumber, startSector, numPartitionSectors, sectorSizeInBytes, imagefile, ref iPercentComplete, ref iSecondsRemaining);
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow("Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the device for its storage size over FireHose and stores one of two caller-given
        /// folders in BINARY_IMAGE_FOLDER_PATH, the global the backup, restore and flashing steps
        /// read. A malformed reply, a computed size of zero or a chosen folder that does not exist
        /// all throw inside the try, leave the global unchanged and return false.
        /// </summary>
        [QTMParameter(ArgumentName = "physicalPartitionNumber", DefaultValue = "0", Description = "the physical partition number of emmc")]
        [QTMTest(Description = "Test expects a non QPST connection. put the selected path to GV \"BINARY_IMAGE_PATH\"")]
        public bool QPHONEMS_SelectBuildPathByStorageSize_FireHose(uint physicalPartitionNumber, UInt64 thresholdSizeInByte1, string biggerOrEqualImagePath, string smallerImagePath)
        {
            UpdateDebugWindow("--------------------------QPHONEMS_SelectBuildPathByStorageSize_FireHose----------------------------\r\n");
            try
            {
                string sFireHoseInfo = "";
                // The physical partition number is sent as text. sFireHoseInfo starts empty and is
                // filled by ref, so a reply that never arrives fails the format test below.
                phone.QPHONEMS_FireHoseGetStorageInfo(physicalPartitionNumber.ToString(), ref sFireHoseInfo);
                // The reply is accepted only if it starts with the sector-count key and contains
                // the sector-size key somewhere; anything else falls through to the exception at
                // the end of the try.
                if (sFireHoseInfo.StartsWith("num_partition_sectors=") && sFireHoseInfo.Contains("SECTOR_SIZE_IN_BYTES="))
                {
                    string sPath = "";
                    UInt64 num_partition_sectors = 0;
                    UInt64 SECTOR_SIZE_IN_BYTES = 0;
                    // Each line of the reply is checked against both keys; when a key appears on
                    // several lines, the last one wins. Convert.ToUInt64 accepts trailing white
                    // space, so a carriage return left by splitting on '\n' does not break the
                    // parse, while other trailing text throws and is caught below.
                    string[] strArry = sFireHoseInfo.Split('\n');
                    foreach (string str in strArry)
                    {
                        string findStr = "num_partition_sectors=";
                        if (str.StartsWith(findStr))
                        {
                            num_partition_sectors = Convert.ToUInt64(str.Substring(findStr.Length));
                        }
                        findStr = "SECTOR_SIZE_IN_BYTES=";
                        if (str.StartsWith(findStr))
                        {
                            SECTOR_SIZE_IN_BYTES = Convert.ToUInt64(str.Substring(findStr.Length));
                        }
                    }
                    // Example: 30535680 sectors of 512 bytes give 15634268160 bytes; with a
                    // threshold of 16000000000 that is smaller, so smallerImagePath is chosen. A
                    // key that never matched at the start of a line leaves its value at zero and
                    // the size check fails.
                    UInt64 storageSize = num_partition_sectors*SECTOR_SIZE_IN_BYTES;
                    if (storageSize == 0)
                    {
                        throw new Exception("Storage is damaged, size is zero");
                    }
                    // The comparison is inclusive: a size exactly equal to thresholdSizeInByte1
                    // picks biggerOrEqualImagePath.
                    if (storageSize >= thresholdSizeInByte1)
                        sPath = biggerOrEqualImagePath;
                    else
                        sPath = smallerImagePath;
                    
                    UpdateDebugWindow("Set build directory" + sPath);
                    if (!Directory.Exists(sPath))
                    {
                        throw new Exception("Build directory does not exists !" + sPath);
                    }
                    // The global is written only after the folder check passes, so a bad path
                    // never replaces the folder selected earlier.
                    SetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", sPath);
                    return true;
                }
                // Reached only when the format test fails; the raw reply is appended to the
                // message so the log shows what the device sent.
                throw new Exception("Invalid Information"+sFireHoseInfo);
            }
            catch (Exception e)
            {
                UpdateDebugWindow("Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends one download-protocol NOP with the given timeout to check that the device answers.
        /// SwDownloadErrCode is cleared on entry and set here only when there is no phone object;
        /// an exception from the send is logged, passed to Verify_Error_Type as true and turned
        /// into false.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_DLoad_SendNop(int timeoutMilliSec)
        {
            SwDownloadErrCode = 0;
            bool failed = false;

            // With no phone object the step records its own error code and calls Verify_Error_Type
            // with failed, which is still false at this point.
            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop;
                Verify_Error_Type(failed);
                return false;
            }

            UpdateDebugWindow("------------------------QPHONEMS_DLoad_SendNop------------------------\r\n");

            try
            {
                phone.QPHONEMS_DLoad_SendNop(timeoutMilliSec);
                UpdateDebugWindow("Successfully send the Dload Nop Packet");
                return true;
            } 
            catch (Exception e)
            {

                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Works like QPHONEMS_DLoad_SendNop, but numberOfRetries is the total number of sends and
        /// a failed send is followed by a reconnect before the next one. With 3, a device that
        /// never answers gets three NOPs and three disconnect, wait and reconnect cycles before
        /// false. A count of zero or less sends nothing and returns false at once.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_DLoad_SendNop_WithRetries(int timeoutMilliSec, int numberOfRetries, int delayInBetweenRetriesMilliSecs)
        {
            SwDownloadErrCode = 0;
            bool failed = false;

            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop_WithRetries;
                Verify_Error_Type(failed);
                return false;
            }

            UpdateDebugWindow("------------------------QPHONEMS_DLoad_SendNop------------------------\r\n");

            // The first successful send returns true straight from inside the loop; only
            // exceptions move on to another attempt.
            for (int i = 0; i < numberOfRetries; ++i)
            {
                try
                {
                    phone.QPHONEMS_DLoad_SendNop(timeoutMilliSec);
                    UpdateDebugWindow("Successfully send the Dload Nop Packet");
                    return true;
                }
                catch (Exception e)
                {
                    Verify_Error_Type(true);
                    UpdateDebugWindow(e.Message);

                    // The DisconnectFromServer, sleep and ConnectToPhone_Simple cycle runs after
                    // every failed send, the last one included, so a run that ends in false still
                    // waits a full delay before returning.
                    DisconnectFromServer();
                    System.Threading.Thread.Sleep(delayInBetweenRetriesMilliSecs);
                    ConnectToPhone_Simple();
                    continue;
                }
            }

            return false;
            

        }

        /// <summary>
        /// Flashes an eMMC user-partition image through a flash programmer. Only the image name is
        /// a parameter; the programmer name, the trusted-mode and skip flags and both delays come
        /// from class members. Bare names are resolved against BINARY_IMAGE_FOLDER_PATH and must
        /// exist, while a name that already has a directory is passed on without an existence
        /// check. The outcome is kept in QMSLErrorCode, SwDownloadErrorInfo, sCallBackInfo and
        /// SwDownloadTestTime as well as in the return value.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcUserParitionImage(string sEmmcUserPartitionImage)
        {
            SwDownloadErrCode = 0;
            bool failed = false;

            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadEmmcUserParitionImage;
                Verify_Error_Type(failed);
                return false;
            }

            string sBuildPath;
            GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBuildPath);
            if (!Directory.Exists(sBuildPath))
            {
                UpdateDebugWindow("Build directory does not exists !" + sBuildPath);
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BUILD_DIRECTORY_DOES_NOT_EXIST;
                Verify_Error_Type(failed);
                return false;
            }

            // Path.GetDirectoryName returns an empty string for a bare name such as
            // "userdata.img", and only that case gets the build-folder prefix and the existence
            // check.
            string sDirectory = Path.GetDirectoryName(sEmmcUserPartitionImage);
            if (sDirectory.Length == 0)
            {
                sEmmcUserPartitionImage = Path.Combine(sBuildPath, sEmmcUserPartitionImage);
                if (!File.Exists(sEmmcUserPartitionImage))
                {
                    UpdateDebugWindow(String.Format("File {0} does not exists!", sEmmcUserPartitionImage));
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PARTITION_IMAGE_FILE_DOES_NOT_EXIST;
                    Verify_Error_Type(failed);
                    return false;
                }
            }

            // An empty programmer name is skipped and passed on empty. A resolved bare name is
            // written back into the sARMPRGFileName member, so later calls see a name with a
            // directory and skip both the prefix and the existence check.
            if (sARMPRGFileName.Length != 0)
            {
                sDirectory = Path.GetDirectoryName(sARMPRGFileName);
                if (sDirectory.Length == 0)
                {
                    sARMPRGFileName = Path.Combine(sBuildPath, sARMPRGFileName);
                    if (!File.Exists(sARMPRGFileName))
                    {
                        UpdateDebugWindow(String.Format("File {0} does not exists!", sARMPRGFileName));
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_ARMPRG_FILE_DOES_NOT_EXIST;
                        Verify_Error_Type(failed);
                        return false;
                    }
                }
            }

            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcUserParitionImage------------------------\r\n");
            UpdateDebugWindow(String.Format("Dir Location: {0} \r\n\r\n Programming FlashProgrammer: {1} \r\n\r\n eMMCBootLoader: {2}\r\n\r\n", sBuildPath, sARMPRGFileName, sEmmcUserPartitionImage));

            // The start time is taken after all file checks, so SwDownloadTestTime covers only the
            // library call and its reporting, and an early return leaves it unchanged.
            DateTime testTimeStart = DateTime.Now;
            try
            {
                // The callback log is cleared before the call, and RecordCallBacks runs only on
                // failure, so the recorded log belongs to this attempt.
                ClearCallBackLog();

                string sFileName = "";
                uint iError_Code = 0;

                int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000;                     // Convert Sec to Millisec
                int sleepTimeToGOcommandInMs = iSleepTimeToGOcommand * 1000;                           // Convert Sec to Millisec

                // Failure can arrive in two ways: the library throws, which is handled in the
                // catch, or it returns a non-zero iError_Code, which is handled below. The
                // SelectOption members are cast to byte for the library.
                phone.QPHONEMS_UploadEmmcUserParitionImage(sARMPRGFileName, sEmmcUserPartitionImage, (byte)bUseTrustedMode, (byte)bSkipGoToDownload, sleepTimeToDOWNLOADmodeInMs, sleepTimeToGOcommandInMs, ref iError_Code);
                // On success, SwDownloadErrorInfo gets the still-empty sFileName, which clears
                // text left by an earlier failure, and QMSLErrorCode becomes zero.
                if (iError_Code == 0)
                {
                    UpdateDebugWindow("----------------------eMMC User Partition Uploade Completed-----------------------------");
                    SwDownloadErrorInfo = sFileName;
                    QMSLErrorCode = (int)iError_Code;
                    return true;
                }
                QMSLErrorCode = (int)iError_Code; 

                // The library's last download error text is logged and kept in
                // SwDownloadErrorInfo, and RecordCallBacks fills sCallBackInfo through its out
                // parameter. The method then leaves through the finally block to return false.
                phone.GetLastSoftwareDownloadErrorInfo(ref sFileName);
                UpdateDebugWindow("Failed to program the device: " + sFileName);
                SwDownloadErrorInfo = sFileName;
                RecordCallBacks(out sCallBackInfo);
                
            }
            catch (Exception e)
            {
                // QMSLErrorCode keeps its previous value on this path, because it is set only
                // after the library call returns.
                failed = true;
                Verify_Error_Type(failed);
                UpdateDebugWindow("Exception: " + e.Message);
                RecordCallBacks(out sCallBackInfo);
            }
            finally
            {
                // The finally block runs for success and failure alike, so every run that reaches
                // the try updates SwDownloadTestTime.
                DateTime testTimeEnd = DateTime.Now;
                TimeSpan timedif = testTimeEnd.Subtract(testTimeStart);
                SwDownloadTestTime = timedif.TotalSeconds;
                UpdateDebugWindow("Total Test Time: " + timedif.TotalSeconds.ToString());
            }
            return false;
        }

        /// <summary>
        /// Flashes a NOR image through a flash programmer, both given by name and resolved against
        /// BINARY_IMAGE_FOLDER_PATH with the same rules as the eMMC upload. Here, though, the
        /// programmer is a parameter, both names are resolved without an empty-name guard, and
        /// SwDownloadErrCode is never touched. A non-zero library code is logged but not stored in
        /// SwDownloadErrorInfo or sCallBackInfo. The delays still come from the shared second-based
        /// members.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadNORImage(string sARMPRGFileName, string sMBNFileName, SelectOption SkipGoToDownload, SelectOption bDownloadReset)
        {
            if (phone == null)
            {
                this.UpdateDebugWindow("Failed to get the phone object");
                return false;
            }

            string sBuildPath;
            GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBuildPath);
            if (!Directory.Exists(sBuildPath))
            {
                UpdateDebugWindow("Build directory does not exists !" + sBuildPath);
                return false;
            }

            // An MBN name that already contains a directory skips the existence check and reaches
            // the library as given.
            string sDirectory = Path.GetDirectoryName(sMBNFileName);
            if (sDirectory.Length == 0)
            {
                sMBNFileName = Path.Combine(sBuildPath, sMBNFileName);
                if (!File.Exists(sMBNFileName))
                {
                    UpdateDebugWindow(String.Format("File {0} does not exists!", sMBNFileName));
                    return false;
                }
            }

            // This reuses sDirectory, which is reassigned before it is read, so the MBN result
            // does not leak into the programmer check.
            sDirectory = Path.GetDirectoryName(sARMPRGFileName);
            if (sDirectory.Length == 0)
            {
                sARMPRGFileName = Path.Combine(sBuildPath, sARMPRGFileName);
                if (!File.Exists(sARMPRGFileName))
                {
                    UpdateDebugWindow(String.Format("File {0} does not exists!", sARMPRGFileName));
                    return false;
                }
            }

            UpdateDebugWindow("------------------------QPHONEMS_UploadNORImage------------------------\r\n");
            UpdateDebugWindow(String.Format("Dir Location: {0} \r\n\r\n Programming FlashProgrammer: {1} \r\n\r\n NORBootLoader: {2}\r\n\r\n", sBuildPath, sARMPRGFileName, sMBNFileName));

            DateTime testTimeStart = DateTime.Now;
            try
            {                
                ClearCallBackLog();

                string sFileName = "";
                uint iError_Code = 0;

                int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000;                     // Convert Sec to Millisec
                int sleepTimeToGOcommandInMs = iSleepTimeToGOcommand * 1000;                           // Convert Sec to Millisec

                // SkipGoToDownload and bDownloadReset are cast from SelectOption to byte, so the
                // library sees whatever numbers the enum assigns to its members.
                phone.QPHONEMS_UploadNORImage(sARMPRGFileName, sMBNFileName, (byte)SkipGoToDownload, (byte)bDownloadReset, sleepTimeToDOWNLOADmodeInMs, sleepTimeToGOcommandInMs, ref iError_Code);
                if (iError_Code == 0)
                {
                    UpdateDebugWindow("----------------------NOR Image Upload Completed-----------------------------");
                    QMSLErrorCode = (int)iError_Code; 
                    return true;
                }
                QMSLErrorCode = (int)iError_Code; 

                phone.GetLastSoftwareDownloadErrorInfo(ref sFileName);
                UpdateDebugWindow("Failed to program the device: " + sFileName);
            }
            catch (Exception e)
            {
                // Only the exception path records callbacks here, and QMSLErrorCode keeps its
                // earlier value because it is assigned only after the call returns.
                UpdateDebugWindow("Exception: " + e.Message);
                RecordCallBacks(out sCallBackInfo);
            }
            finally
            {
                DateTime testTimeEnd = DateTime.Now;
                TimeSpan timedif = testTimeEnd.Subtract(testTimeStart);
                SwDownloadTestTime = timedif.TotalSeconds;
                UpdateDebugWindow("Total Test Time: " + timedif.TotalSeconds.ToString());
            }
            return false;
        }

        /// <summary>
        /// Flashes eMMC content from a raw-program file and a patch file, together with a flash
        /// programmer and an optional partition image. Each of the four names is optional: an empty
        /// one is skipped and passed on empty, a bare one is resolved against
        /// BINARY_IMAGE_FOLDER_PATH and must exist, and one with a directory goes through
        /// unchecked. Result reporting follows the NOR step: QMSLErrorCode and SwDownloadTestTime
        /// are set, and SwDownloadErrCode is left alone.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcUserParitionImageWithCDT(string sARMPRGFileName, string rawProgramFileName,
            string patchFileName, string eMMCPartitionImageFileName, SelectOption bUseTrustedMode)
        {
            if (phone == null)
            {
                this.UpdateDebugWindow("Failed to get the phone object");
                return false;
            }

            string sBuildPath;
            GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBuildPath);
            if (!Directory.Exists(sBuildPath))
            {
                UpdateDebugWindow("Build directory does not exists !" + sBuildPath);
                return false;
            }

            // sDirectory is shared by the four checks; each one reassigns it before reading it, so
            // no value carries over from one name to the next.
            string sDirectory= "";
            if (eMMCPartitionImageFileName.Length != 0)
            {
                sDirectory = Path.GetDirectoryName(eMMCPartitionImageFileName);
                if (sDirectory.Length == 0)
                {
                    eMMCPartitionImageFileName = Path.Combine(sBuildPath, eMMCPartitionImageFileName);
                    if (!File.Exists(eMMCPartitionImageFileName))
                    {
                        UpdateDebugWindow(String.Format("File {0} does not exists!", eMMCPartitionImageFileName));
                        return false;
                    }
                }
            }
            if (sARMPRGFileName.Length != 0)
            {
                sDirectory = Path.GetDirectoryName(sARMPRGFileName);
                if (sDirectory.Length == 0)
                {
                    sARMPRGFileName = Path.Combine(sBuildPath, sARMPRGFileName);
                    if (!File.Exists(sARMPRGFileName))
                    {
                        UpdateDebugWindow(String.Format("File {0} does not exists!", sARMPRGFileName));
                        return false;
                    }
                }
            }
            if (rawProgramFileName.Length != 0)
            {
                sDirectory = Path.GetDirectoryName(rawProgramFileName);
                if (sDirectory.Length == 0)
                {
                    rawProgramFileName = Path.Combine(sBuildPath, rawProgramFileName);
                    if (!File.Exists(rawProgramFileName))
                    {
                        UpdateDebugWindow(String.Format("File {0} does not exists!", rawProgramFileName));
                        return false;
                    }
                }
            }
            if (patchFileName.Length != 0)
            {
                sDirectory = Path.GetDirectoryName(patchFileName);
                if (sDirectory.Length == 0)
                {
                    patchFileName = Path.Combine(sBuildPath, patchFileName);
                    if (!File.Exists(patchFileName))
                    {
                        UpdateDebugWindow(String.Format("File {0} does not exists!", patchFileName));
                        return false;
                    }
                }
            }

            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcUserParitionImageWithCDT------------------------\r\n");
            UpdateDebugWindow(String.Format("Dir Location: {0} \r\n\r\n Programming FlashProgrammer: {1} \r\n\r\n RawProgramFile: {2}\r\n\r\n PatchProgramFile: {3}\r\n\r\n", sBuildPath, sARMPRGFileName, rawProgramFileName, patchFileName));

            DateTime testTimeStart = DateTime.Now;
            try
            {
                ClearCallBackLog();

                string sFileName = "";
                uint iError_Code = 0;

                int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000;                     // Convert Sec to Millisec
                int sleepTimeToGOcommandInMs = iSleepTimeToGOcommand * 1000;                           // Convert Sec to Millisec

                // Here bUseTrustedMode is the parameter, which hides the class member of the same
                // name used by QPHONEMS_UploadEmmcUserParitionImage; it is cast to byte for the
                // library.
                phone.QPHONEMS_UploadEmmcUserParitionImageWithCDT(sARMPRGFileName, rawProgramFileName, patchFileName, eMMCPartitionImageFileName, (byte)bUseTrustedMode, sleepTimeToDOWNLOADmodeInMs, sleepTimeToGOcommandInMs, ref iError_Code);
                if (iError_Code == 0)
                {
                    UpdateDebugWindow("----------------------eMMC User Partition with CDT Upload Completed-----------------------------");
                    QMSLErrorCode = (int)iError_Code; 
                    return true;
                }
                QMSLErrorCode = (int)iError_Code; 

                phone.GetLastSoftwareDownloadErrorInfo(ref sFileName);
                UpdateDebugWindow("Failed to program the device: " + sFileName);
            }
            catch (Exception e)
            {
                // As in the NOR step, callbacks are recorded only when the library throws, not
                // when it returns a non-zero code.
                UpdateDebugWindow("Exception: " + e.Message);
                RecordCallBacks(out sCallBackInfo);
            }
            finally
            {
                DateTime testTimeEnd = DateTime.Now;
                TimeSpan timedif = testTimeEnd.Subtract(testTimeStart);
                SwDownloadTestTime = timedif.TotalSeconds;
                UpdateDebugWindow("Total Test Time: " + timedif.TotalSeconds.ToString());
            }
            return false;
        }

        /// <summary>
        /// Passes the multi-SIM flag to the phone object's NV layer and reports only whether the
        /// call threw. SwDownloadErrCode is cleared on entry, and no code of this step's own is set
        /// on failure.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_NV_SetTargetSupportMultiSIM(bool gTargetSupportMultiSim)
        {
            this.SwDownloadErrCode = 0;
            try
            {
                this.UpdateDebugWindow("---------------QPHONEMS_NV_SetTargetSupportMultiSIM-------------");
                this.UpdateDebugWindow(String.Format("Setting Target support Multi Sim {0}", gTargetSupportMultiSim));
              
                phone.NV_SetTargetSupportMultiSIM(gTargetSupportMultiSim);

                return true;
            }
            catch (Exception e)
            {
                Verify_Error_Type(true);
                this.UpdateDebugWindow(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Passes the subscription index to the phone object unchanged, with no range check here;
        /// any rejection has to come from the library as an exception, which becomes false.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_NV_SetCurrentSubscriptionIndex(int subscriptionIndex)
        {
            this.SwDownloadErrCode = 0;
            try
            {
                this.UpdateDebugWindow("---------------QPHONEMS_NV_SetCurrentSubscriptionIndex-------------");
                this.UpdateDebugWindow(String.Format("Setting current subscription Index {0}", subscriptionIndex));

                phone.NV_SetCurrentSubscriptionIndex(subscriptionIndex);
                
                return true;
            }
            catch (Exception e)
            {
                Verify_Error_Type(true);
                this.UpdateDebugWindow(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads NV items from the phone and writes them to a QCN file. The order is: load the NV
        /// definition file, read the items from the phone with retries, then write the file. Before
        /// that, the target name may gain port and serial-number suffixes. On failure, resultCode
        /// gets the last phone code, codeStringVal the message and callBackLog the recorded
        /// callbacks.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_DownloadQcnFileFromPhone(string nvDefinitionFile, string targetFileLocation, bool enableDebugMessages, SelectOption addPortNumToFile, SelectOption addSnToFile, SelectOption addDefaultSnIfSnNotAvailable, out int resultCode, out string codeStringVal, out string callBackLog)
        {
            int iNvItemsCount = 0;
            int iPhoneCode = -1;
            int iNvItemsfromPhone = 0;
            resultCode = 0;
            callBackLog = "";
            codeStringVal = "";
            this.SwDownloadErrCode = 0;

            try
            {
                this.ClearCallBackLog();

                this.UpdateDebugWindow("Downloading QCN file : " + targetFileLocation);
                // This runs inside the try but before the definition-file check, so a failed
                // connection returns false with resultCode 0 and an empty codeStringVal.
                if (!this.VerifyPhoneConnect(20, 1000))
                {
                    return false;
                }

                if (!File.Exists(nvDefinitionFile))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_FIND_NV_DEFINITION_FILE;
                    throw new Exception("NV Definition file lis not found!");
                }

                // Each suffix is inserted before the first dot of the file name:
                // "C:\qcn\golden.nv.qcn" with port 7 becomes "C:\qcn\golden7.nv.qcn". A name
                // without a dot makes IndexOf return -1, so Insert throws and the step ends in the
                // catch.
                if (addPortNumToFile == SelectOption.Yes)
                {
                    string dir = Path.GetDirectoryName(targetFileLocation);
                    string fileName = Path.GetFileName(targetFileLocation);
                    fileName = fileName.Insert(fileName.IndexOf('.'), iPortNumber.ToString());
                    targetFileLocation = Path.Combine(dir, fileName);
                }

                // The serial comes from the SN global and is inserted after any port number, so
                // port 7 and SN "X9" turn "nv.qcn" into "nv7X9.qcn". When SN is empty, the fixed
                // default text is inserted only if addDefaultSnIfSnNotAvailable is Yes; otherwise
                // the name gets no serial.
                if (addSnToFile == SelectOption.Yes) //Add SN to the file name
                {
                    string dir = Path.GetDirectoryName(targetFileLocation);
                    string fileName = Path.GetFileName(targetFileLocation);
                    string sn = "";
                    GetGlobalVariable("SN", out sn);
                    if (sn.Length > 0)
                    {
                        fileName = fileName.Insert(fileName.IndexOf('.'), sn);
                        targetFileLocation = Path.Combine(dir, fileName);
                    }
                    else if (addDefaultSnIfSnNotAvailable == SelectOption.Yes)
                    {
                        fileName = fileName.Insert(fileName.IndexOf('.'), "N00000000");
                        targetFileLocation = Path.Combine(dir, fileName);
                    }
                }

                if (enableDebugMessages)
                {
                    this.phone.EnableQcnNvItemCallBacks();
                }

                // iPhoneCode goes by ref to every NV call, so after a failure resultCode holds the
                // code from the last call that wrote it, or -1 if none did.
                phone.NV_LoadNVDefinitionFile(nvDefinitionFile, ref iNvItemsCount, ref iPhoneCode);
                this.UpdateDebugWindow(string.Format("NVDef file {0}", nvDefinitionFile));
                this.UpdateDebugWindow(String.Format("NvItems Loaded from definition file {0}", iNvItemsCount));
                //Need to allow the eMMC time to load the NV files
                int loop = MAX_EMMC_USER_PARTITION_ENTRY;
                bool bSuccess = false;
                // Up to MAX_EMMC_USER_PARTITION_ENTRY reads are tried, and each failure is
                // followed by a 500 ms sleep, the last one included. With a value of 10, a phone
                // that never answers costs about five seconds of sleeping. A value of zero or less
                // makes no attempt and fails at once.
                while (!bSuccess && (loop>0))
                {
                    --loop;
                    try
                    {
                        phone.NV_LoadNVsFromMobile(ref iNvItemsfromPhone, ref iPhoneCode);
                        bSuccess = true;
                    }
                    catch (Exception e)
                    {
                        System.Threading.Thread.Sleep(500);
                        this.UpdateDebugWindow(e.Message);
                        this.UpdateDebugWindow("Trying to LoadNvItemsFromMobile ...");
                    }
                }
                if (!bSuccess) 
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_LOAD_FROM_MOBILE;
                    throw new Exception("Failed QLIB_NV_LoadNVsFromMobile");
                }

                this.UpdateDebugWindow(String.Format("NvItems Laoded from phone {0}", iNvItemsfromPhone));
                // The QCN file is written only after a complete read has succeeded.
                phone.NV_WriteNVsToQCN(targetFileLocation, ref iPhoneCode);
                this.UpdateDebugWindow("Done downloading the qcn file: " + targetFileLocation);
                return true;
            }
            catch (Exception e)
            {
                // resultCode carries the phone status rather than a step-specific code, and
                // codeStringVal holds the exception text, such as the NV-read failure message.
                resultCode = iPhoneCode;
                codeStringVal = e.Message;
                Verify_Error_Type(true);
                this.UpdateDebugWindow(e.Message);
                this.RecordCallBacks(out callBackLog);
            }
            finally
            {
                // DisableQcnNvItemCallBacks runs on every exit, including the early return after a
                // failed connection check and runs that never enabled callbacks.
                this.phone.DisableQcnNvItemCallBacks();
            }

            return false;
        }

        /// <summary>
        /// Loads NV items from a QCN file and writes them to the phone, the reverse of the download
        /// step. The file name may first gain port, panel and serial suffixes, and the file's
        /// existence is then checked before the phone connection is verified, so a missing file
        /// fails before any phone call. The write to the phone is retried the same way as the read
        /// in the download step.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadQcnFileToPhone(string qcnFile, bool enableDebugMessages, SelectOption addPortNumToFile, SelectOption addSnToFile, SelectOption addDefaultSnIfSnNotAvailable, SelectOption addPanelNumber, out int resultCode, out string codeStringVal, out string callBackLog)
        {
            int iNvItemsCount = 0;
            int iPhoneCode = -1;
            resultCode = 0;
            callBackLog = "";
            codeStringVal = "";
            this.SwDownloadErrCode = 0;

            bool failed = false;

            try
            {
                this.ClearCallBackLog();

                this.UpdateDebugWindow("------------------QPHONEMS_UploadQcnFileToPhone----------------");

                // Order here is port, then panel, then SN, each inserted at the first dot. So
                // "nv.qcn" with port 5, panel 2 and SN "ABC" becomes "nv52ABC.qcn". The backup
                // step QPHONEMS_BackupNVFromMobileToQCN builds the same name, so its file is found.
                if (addPortNumToFile == SelectOption.Yes)
                {
                    string dir = Path.GetDirectoryName(qcnFile);
                    string fileName = Path.GetFileName(qcnFile);
                    fileName = fileName.Insert(fileName.IndexOf('.'), iPortNumber.ToString());
                    qcnFile = Path.Combine(dir, fileName);
                }

                if (addPanelNumber == SelectOption.Yes)
                {
                    string dir = Path.GetDirectoryName(qcnFile);
                    string fileName = Path.GetFileName(qcnFile);
                    string panel = "";
                    // The panel text comes from the DUT_INDEX global; when it is empty, nothing is
                    // inserted and the step goes on with the name as it stands.
                    GetGlobalVariable("DUT_INDEX", out panel);
                    if (panel.Length > 0)
                    {
                        fileName = fileName.Insert(fileName.IndexOf('.'), panel.ToString());
                        qcnFile = Path.Combine(dir, fileName);
						
                        UpdateDebugWindow("Failed to find the the Panel (DUT_INDEX): " + qcnFile);
                    }
                    else
					{	
						UpdateDebugWindow("Failed to find the the Panel (DUT_INDEX)");
                    }
                }

                if (addSnToFile == SelectOption.Yes) //Add SN to the file name
                {
                    string dir = Path.GetDirectoryName(qcnFile);
                    string fileName = Path.GetFileName(qcnFile);
                    string sn = "";
                    GetGlobalVariable("SN", out sn);
                    if (sn.Length > 0)
                    {
                        fileName = fileName.Insert(fileName.IndexOf('.'), sn);
                        qcnFile = Path.Combine(dir, fileName);
                    }
                    else if (addDefaultSnIfSnNotAvailable == SelectOption.Yes)
                    {
                        fileName = fileName.Insert(fileName.IndexOf('.'), "N00000000");
                        qcnFile = Path.Combine(dir, fileName);
                    }
                }

                // Existence is checked against the fully suffixed name, so the suffix options must
                // match those used when the file was written.
                if (!File.Exists(qcnFile))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_QCN_FILE_NOT_FOUND;
                    throw new Exception("QCN file: " + qcnFile + " Not found!");
                }

                this.UpdateDebugWindow("Uploading QCN file to the phone: " + qcnFile);

                // As in the download step, a failed connection check returns false from inside the
                // try with the output values still at their defaults.
                if (!this.VerifyPhoneConnect(20, 1000))
                {
                    return false;
                }

                if (enableDebugMessages)
                {
                    this.phone.EnableQcnNvItemCallBacks();
                }

                // The file is loaded into the library once, without retries; only the write to the
                // phone below is repeated.
                phone.LoadNVsFromQCN(qcnFile, ref iNvItemsCount, ref iPhoneCode);
                //Need to allow the eMMC time to load the NV files-do many attempts
                int loop = MAX_EMMC_USER_PARTITION_ENTRY;
                bool bSuccess = false;
                // The retries follow the download step: MAX_EMMC_USER_PARTITION_ENTRY attempts
                // with a 500 ms sleep after each failure, so a larger value means a longer wait
                // before SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE is set.
                while (!bSuccess && (loop > 0))
                {
                    --loop;
                    try
                    {
                        phone.NV_WriteNVsToMobile(ref iPhoneCode);
                        bSuccess = true;
                    }
                    catch (Exception e)
                    {
                        System.Threading.Thread.Sleep(500);
                        this.UpdateDebugWindow(e.Message);
                        this.UpdateDebugWindow("Trying to LoadNvItemsFromMobile...");
                    }
                }
                if (!bSuccess)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE;
                    throw new Exception("Failed NV_WriteNVsToMobile");
                }

                this.UpdateDebugWindow("Done uploading the QCN file: " + qcnFile);
                return true;
            }
            catch (Exception e)
            {
                // resultCode and codeStringVal are filled as in the download step, and
                // Verify_Error_Type receives failed, which is still false on this path.
                resultCode = iPhoneCode;
                codeStringVal = e.Message;
                this.Verify_Error_Type(failed);
                this.UpdateDebugWindow(e.Message);
                this.RecordCallBacks(out callBackLog);
            }
            finally
            {
                this.phone.DisableQcnNvItemCallBacks();
            }

            return false;
        }

        /// <summary>
        /// Asks the phone to sync its EFS, passing SyncTimeout through unchanged. A failure is only
        /// logged and returned as false: no error code is set and Verify_Error_Type is not called,
        /// though SwDownloadErrCode is still cleared on entry.
        /// </summary>
        [QTMTest(Description = "Sync efs to make sure the NV files has been written to eMMC flash.")]
        public bool QPHONEMS_EfsSyncWithWait(int SyncTimeout)
        {
            SwDownloadErrCode = 0;
            this.UpdateDebugWindow("------------------------QPHONEMS_EfsSyncWithWait------------------------\r\n");

            try
            {
                this.UpdateDebugWindow("------------------------Starting Synch------------------------\r\n");
                phone.EFS_SyncWithWait(SyncTimeout);
                this.UpdateDebugWindow("------------------------Sync Completed------------------------\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a six-byte SPC. An empty string sends six zero bytes; any other text must be
        /// exactly six characters and is sent as ASCII, so "123456" goes out as the bytes 0x31 to
        /// 0x36. Every failure, whether from the length check or from SendSPC, sets the SPC error
        /// code.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SendDefaultSPC(string SPC)
        {
            this.SwDownloadErrCode = 0;
            byte[] spcCode = new byte[6];
            /*the code is initialized to 0, indicates 
                                             that the default code is 000000. */
            UpdateDebugWindow("------------------QPHONEMS_SendDefaultSPC----------------\r\n");

            try
            {
                // The empty case sends binary zeros, which differ from the text "000000", since
                // that string would encode as six 0x30 bytes. A null SPC throws on Length and ends
                // in the catch.
                if (SPC.Length == 0)
                {
                    spcCode[0] = spcCode[1] = spcCode[2] = spcCode[3] = spcCode[4] = spcCode[5] = 0;
                }
	            else
				{
					// Length counts UTF-16 characters, so a non-ASCII character passes this check
					// and is then encoded by Encoding.ASCII as '?' (0x3F).
					if(SPC.Length != 6)
						throw new Exception("Invalid SPC Code");
						
					spcCode = System.Text.Encoding.ASCII.GetBytes(SPC);
				}
				
                phone.SendSPC(spcCode);
                this.UpdateDebugWindow("Sent SPC code to the phone successfully");
                return true;
            }
            catch (Exception ex)
            {
                // The SPC failure code is stored before Verify_Error_Type runs, for both the
                // length check and a SendSPC exception.
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_SEND_DEFAULT_SPC;
                Verify_Error_Type(false);
                UpdateDebugWindow(ex.Message);
            }

            return false;
        }
    }
}
