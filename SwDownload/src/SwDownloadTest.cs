/*
 * Adds NV item read and write, EFS sync and host-to-target file transfer steps to a test class
 * that drives a connected device through the phone field. NV_WriteItem turns NV_InputValue into
 * bytes, either one per character or packed from hex digits, and writes them under NV_ID;
 * NV_ReadItem reads a fixed 128-byte block and formats it into NV_OutputValue. Either can be
 * followed by an EFS sync that waits up to EFS_SyncTimeout. The file transfer steps first rename
 * the host file by inserting the SN or PANEL global variable, then call the phone's FTM AP read or
 * write and succeed only when that call does not throw and leaves the device error code at zero.
 * Verify_Error_Type reports a download failure from the library's last error text, or failing that
 * from SwDownloadErrCode through DisplayInfoOnErrorCodes and error_code_message_map. The device
 * reads, writes, syncs and transfers run inside try blocks that log the error and return false
 * instead of throwing.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using QC.QMSLPhone;
using System.ComponentModel;
using System.Windows.Forms;
using RALNOZA.QUATETRA;

namespace SwDownload
{
    public partial class SwDownloadTest : QSPRTest 
    {
        #region Variables

        /// <summary>
        /// Device handle shared by every test here; the NV tests check IsPhoneConnected on it
        /// before their try block, while the file transfer steps call through it without that
        /// check.
        /// </summary>
        private Phone phone;
        // MAX_EMMC_USER_PARTITION_ENTRY covers the ten file pairs of the multi-file steps and is
        // also the retry count of the QCN steps; NV reads take MAX_IMAGE_DIGEST_ENTRY bytes, which
        // must fit a short.
        private const int MAX_IMAGE_DIGEST_ENTRY = 128;
        private const int MAX_EMMC_USER_PARTITION_ENTRY = 10;
        private const int MAX_META_BUILD_SEARCH_FILE_ENTRY = 256;

        /// <summary>
        /// P/Invoke bindings to the C runtime memset and memcmp; Cdecl matches the C runtime
        /// calling convention, and the managed byte arrays are passed to the native code as
        /// pointers to their first element.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr memset(byte[] dest, int c, int count);

        [DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, UIntPtr count);

        /// <summary>
        /// All of these start as empty strings rather than null, so string members such as Length
        /// or Contains can be used on them before anything is assigned; nvInputValue, nvType and
        /// nvOutputValue back the NV parameter properties below.
        /// </summary>
        private string errorInfo = "", rawprogramfile = "", swDirectoryName = "", sSwDownloadErrorInfo = "", sCallBackInfo = "",
            sPartitionFileName = "", sCefsModemFileName = "", sDeviceBootLoader_FileName = "", sQFailSafeBootLoader_FileName = "",
            sOSBootLoader_FileName = "", sModem_FileName = "", sApps_FileName = "", sAppsBootLoader_FileName = "", sWinMobile_FileName = "",
            sDSP1FileName = "", sDSP2FileName = "", sMBR_FileName = "", sADSP_FileName = "", sSPC = "", sStorageFile = "",
            sAutoRestoreBackupName = "", sHexFileName = "", sARMPRGFileName = "", sTrustZone = "", sRofs1 = "", sRofs2 = "", sRofs3 = "",
            sLocalFile = "", sPriBootLoader_FileName = "", sQCSecBootLoader_FileName = "", sQCSecBootLoaderHeader_FileName = "",
            sOEMSecBootLoader_FileName = "", sOEMSecBootLoaderHeader_FileName = "", sModemFileHeader_FileName = "",
            sAppsFileHeader_FileName = "", sAppsBootLoaderFileHeader_FileName = "", swVersion = "", compileDate = "", skipFiles = "",
            fastbootFlashRegular = "", fastbootEraseRegular = "", fastbootRebootRegular = "", nvInputValue = "", nvType = "", nvOutputValue = "";
        private SelectOption calculateThroughput, bUseDirectoryPathFromQUATETRA, bUseEmergDL, bOverridePrtnTable, bUseTrustedMode,
            bClearErrorLog, bOverrideModelCheck, bSkipReset, bDoAutoRestoreBackup, bUploadArmProg, bUseCustomArmProg, bSkipGoToDownload, bUseQpst;
        private ArmPrgID armprgID;
        private double swDownloadThroughput, swDownloadTestTime;
        /// <summary>
        /// nvID, nvNumBytes and efsSyncTimeout back the NV parameters; nvNumBytes must stay within
        /// 0 to MAX_IMAGE_DIGEST_ENTRY, because NV_ReadItem indexes its 128-byte read buffer with
        /// it.
        /// </summary>
        private int iQMSLErrorCode, iSwDownloadErrCode, iPortNumber, iComportTimeOut, iSleepTimeToDOWNLOADmode, iSleepTimeToGOcommand,
            nvID, nvNumBytes, efsSyncTimeout, totalNumOfFiles;
        private bool nvEfsSync;
        private long totalFilesSizeBytes, totalTimeSpentInMilliSecs;
        private DateTime startTime;

        /// <summary>
        /// Maps each listed error code to a text label, which for almost every case is the enum
        /// member's own name; Verify_Error_Type prints this label ahead of the longer text from
        /// error_code_message_map.
        /// </summary>
        private string DisplayInfoOnErrorCodes(SwDownloadErrorCodes errorCode)
        {
            string eStatusMsg = "";
            switch (errorCode)
            {
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_CONNECT_PHONE_ConnectToPhone_Simple:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_CONNECT_PHONE_ConnectToPhone_Simple";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_IsPhoneConnected:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_IsPhoneConnected";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_FOUND_ConnectToServer:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PORT_NOT_FOUND_ConnectToServer";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_ConnectToServer:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_ConnectToServer";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_CONNECT_TO_SERVER:
                    eStatusMsg = "SWDOWNLOAD_FAIL_CONNECT_TO_SERVER";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_INFO_IS_NULL:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PORT_INFO_IS_NULL";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_PORT_INFORMATION:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_PORT_INFORMATION";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVER:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVER";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVERS:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVERS";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_SB2MultiImageUpload:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_SB2MultiImageUpload";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_CORRECTLY:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_CORRECTLY";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1BootLoader:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1BootLoader";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1MultiImage:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1MultiImage";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB2MultiImage:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB2MultiImage";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode_NopValidationOptional:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode_NopValidationOptional";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop_WithRetries:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop_WithRetries";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadEmmcUserParitionImage:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadEmmcUserParitionImage";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BUILD_DIRECTORY_DOES_NOT_EXIST:
                    eStatusMsg = "SWDOWNLOAD_FAIL_BUILD_DIRECTORY_DOES_NOT_EXIST";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PARTITION_IMAGE_FILE_DOES_NOT_EXIST:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PARTITION_IMAGE_FILE_DOES_NOT_EXIST";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_ARMPRG_FILE_DOES_NOT_EXIST:
                    eStatusMsg = "SWDOWNLOAD_FAIL_ARMPRG_FILE_DOES_NOT_EXIST";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_SET_TARGET_MULTISIM:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UNABLE_TO_SET_TARGET_MULTISIM";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_SET_CURRENT_SUBSCRIPTION_INDEX:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UNABLE_TO_SET_CURRENT_SUBSCRIPTION_INDEX";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_FIND_NV_DEFINITION_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UNABLE_TO_FIND_NV_DEFINITION_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_LOAD_FROM_MOBILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NV_LOAD_FROM_MOBILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_QCN_FILE_NOT_FOUND:
                    eStatusMsg = "SWDOWNLOAD_FAIL_QCN_FILE_NOT_FOUND";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_VERSION:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PHONE_VERSION";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_COMPILE_DATE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_COMPILE_DATE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UPLOAD_HEX_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UPLOAD_HEX_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DOWNLOAD_CEFS_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DOWNLOAD_CEFS_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_RESET:
                    eStatusMsg = "SWDOWNLOAD_FAIL_RESET";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_STRMDOWNLOAD_RESET:
                    eStatusMsg = "SWDOWNLOAD_FAIL_STRMDOWNLOAD_RESET";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DLOAD_RESET:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DLOAD_RESET";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_SET_TOKEN:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_SET_TOKEN";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_PORT:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_FIND_PORT";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_GREATER_THAN_ZERO:
                    eStatusMsg = "SWDOWNLOAD_FAIL_PORT_NOT_GREATER_THAN_ZERO";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_UploadAPImageUsingFastboot:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_UploadAPImageUsingFastboot";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_UploadAPImageUsingFastboot:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_UploadAPImageUsingFastboot";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_APIMAGE_TOOL_DIRECTORY_UploadAPImageUsingFastboot:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_APIMAGE_TOOL_DIRECTORY_UploadAPImageUsingFastboot";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_EMPTY_COMMA_DELIMITED_FILE_UploadAPImageUsingFastboot:
                    eStatusMsg = "SWDOWNLOAD_FAIL_EMPTY_COMMA_DELIMITED_FILE_UploadAPImageUsingFastboot";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_FILE_NAMES:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_GET_FILE_NAMES";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_UploadAPImageUsingFastboot:
                    // This case's label is SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND1, not the member
                    // name, so log searches for this code must look for that label.
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND1";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootFlashCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootFlashCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootFlashCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootFlashCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootRebootCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootRebootCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootRebootCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootRebootCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootRawCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootRawCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootRawCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootRawCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootEraseCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootEraseCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_PARTITION_NAME_PROVIDED:
                    eStatusMsg = "SWDOWNLOAD_FAIL_INCORRECT_PARTITION_NAME_PROVIDED";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootEraseCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootEraseCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_FastbootEraseCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_FastbootEraseCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand_StandardOut:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand_StandardOut";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand_StandardOut:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand_StandardOut";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_FIND_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_MODEM_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_FIND_CEFS_MODEM_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_PARTITION_FILE:
                    eStatusMsg = "SWDOWNLOAD_FAIL_TO_FIND_CEFS_PARTITION_FILE";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL:
                    eStatusMsg = "SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_FACTORY_IMAGE_DOWNLOAD:
                    eStatusMsg = "SWDOWNLOAD_FAIL_FACTORY_IMAGE_DOWNLOAD";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UPDATE_TEST_RUN_PROCESS:
                    eStatusMsg = "SWDOWNLOAD_FAIL_UPDATE_TEST_RUN_PROCESS";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_QMSL_LOGGIN:
                    eStatusMsg = "SWDOWNLOAD_FAIL_QMSL_LOGGIN";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_SEND_DEFAULT_SPC:
                    eStatusMsg = "SWDOWNLOAD_FAIL_SEND_DEFAULT_SPC";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BACKUPNVFROMMOBILETOQCN:
                    eStatusMsg = "SWDOWNLOAD_FAIL_BACKUPNVFROMMOBILETOQCN";
                    break;
                case SwDownloadErrorCodes.SWDOWNLOAD_FAIL_CHECKDEVICESTATUS:
                    eStatusMsg = "SWDOWNLOAD_FAIL_CHECKDEVICESTATUS";
                    break;
                // Codes not listed above, including values that match no enum member, leave the
                // label empty, and the caller then prints only the number.
                default:
                    break;
            }

            return eStatusMsg;
        }

        /// <summary>
        /// Prefers the library's own last download error text; only when that text is empty does it
        /// fall back to the numeric SwDownloadErrCode, so at most one of the two sources is
        /// reported per call.
        /// </summary>
        private void Verify_Error_Type(bool swdl_info_flag)
        {
            string swdl_lastErrorcode = "";
            // The local starts empty, so if the library writes nothing back the Length check below
            // sends control to the numeric fallback.
            phone.GetLastSoftwareDownloadErrorInfo(ref swdl_lastErrorcode);

            if (swdl_lastErrorcode.Length > 0)
            {
                UpdateDebugWindow("QMSL LastSoftwareDownloadErrorInfo: " + swdl_lastErrorcode);
                // The flag only decides whether the text is also stored in SwDownloadErrorInfo; it
                // is written to the debug window either way.
                if (swdl_info_flag == true)
                {
                    SwDownloadErrorInfo = swdl_lastErrorcode; // set this value, so user can check via GUI--->Variables tab
                }
            }
            else
            {
                // Zero counts as no error, so with no library text and a zero code nothing is
                // logged at all.
                if (this.SwDownloadErrCode != 0)
                {
                    string eStatusMsg;
                    // The cast succeeds for any integer, even one with no matching member; such a
                    // value then gets an empty label and no map lookup hit.
                    SwDownloadErrorCodes ecode = (SwDownloadErrorCodes)this.SwDownloadErrCode;

                    UpdateDebugWindow("Error" + SwDownloadErrCode + " " + DisplayInfoOnErrorCodes(ecode));
                    eStatusMsg = "";

                    // Checking the key first means codes without a detailed message print only the
                    // number and label instead of throwing KeyNotFoundException.
                    if (error_code_message_map.ContainsKey(ecode))
                    {
                        eStatusMsg = error_code_message_map[ecode];
                        UpdateDebugWindow("\n" + eStatusMsg);
                    }
                }
            }
        }
        #endregion

        #region QTMParameters

        /// <summary>
        /// Both NV tests cast this value directly to nv_items_enum_type, so no range check is made
        /// on the ID before it reaches the device.
        /// </summary>
        [QTMParameter(TestList = "NV_WriteItem, NV_ReadItem",
                      Description = "ID of NV item",
                      DefaultValue = "", NumberOfElements = 1)]
        public int NV_ID
        {
            get
            {
                return nvID;
            }
            set
            {
                nvID = value;
            }
        }

        /// <summary>
        /// Hex text may carry a prefix ending in a lowercase 'x', which NV_WriteItem strips and
        /// stores back through this setter.
        /// </summary>
        [QTMParameter(TestList = "NV_WriteItem",
                      Description = "NV Value to Write in Hex",
                      DefaultValue = "", NumberOfElements = 1)]
        public string NV_InputValue
        {
            get
            {
                return nvInputValue;
            }
            set
            {
                nvInputValue = value;
            }
        }

        /// <summary>
        /// Although the constraint offers Hex and Char, the code only tests for the exact string
        /// "Char"; every other value, empty included, takes the hex path.
        /// </summary>
        [QTMParameter(TestList = "NV_WriteItem, NV_ReadItem",
                      DisplayHint = DisplayHints.Choice,
                      Description = "NV Item Type ",
                      Constraints = "Hex;Char;")]

        public string NV_Type
        {
            get
            {
                return nvType;
            }
            set
            {
                nvType = value;
            }
        }

        /// <summary>
        /// Output only: NV_ReadItem clears it at the start of each read and rebuilds it, so a value
        /// from an earlier run never survives a later read.
        /// </summary>
        [QTMParameter(IOType = ParameterIOType.OUTPUT, TestList = "NV_ReadItem",
                      Description = "NV Value Read in Hex",
                      DefaultValue = "", NumberOfElements = 1)]
        public string NV_OutputValue
        {
            get
            {
                return nvOutputValue;
            }
            set
            {
                nvOutputValue = value;
            }
        }

        /// <summary>
        /// Used only by the hex path of NV_ReadItem to choose how many of the 128 bytes read are
        /// shown; the Char path ignores it.
        /// </summary>
        [QTMParameter(TestList = "NV_ReadItem",
                      Description = "Number of NV bytes to read",
                      DefaultValue = "", NumberOfElements = 1)]
        public int NV_NumBytes
        {
            get
            {
                return nvNumBytes;
            }
            set
            {
                nvNumBytes = value;
            }
        }

        /// <summary>
        /// When true, NV_WriteItem calls EFS_SyncWithWait with EFS_SyncTimeout right after a write
        /// that did not throw.
        /// </summary>
        [QTMParameter(TestList = "NV_WriteItem",
                    Description = "Perform EFS Sync after write?",
                    DefaultValue = "False", NumberOfElements = 1)]
        public bool EFS_Sync
        {
            get
            {
                return nvEfsSync;
            }
            set
            {
                nvEfsSync = value;
            }
        }

        /// <summary>
        /// Passed unchanged to EFS_SyncWithWait by both NV_WriteItem and NV_EFSSync.
        /// </summary>
        [QTMParameter(TestList = "NV_WriteItem, NV_EFSSync",
                      Description = "EFS Sync Timeout",
                      DefaultValue = "10", NumberOfElements = 1)]
        public int EFS_SyncTimeout
        {
            get
            {
                return efsSyncTimeout;
            }
            set
            {
                efsSyncTimeout = value;
            }
        }
        #endregion

        #region QTM sample tests
        /******************************************************
         *               QTM sample test methods              *
         ******************************************************/

        /// <summary>
        /// NV Write Operation.
        /// </summary>
        public bool NV_WriteItem()
        {
            // Starts true, so the result is false only when the catch runs; the early return for a
            // disconnected phone bypasses it.
            bool bResult = true;


            // Both buffers take the length of the raw input string measured before any prefix is
            // cut off; in the hex path the packed bytes fill only the front of nV_input, the rest
            // stays zero and the whole length is still written, e.g. "0x1234" gives a six-byte
            // buffer whose first two bytes are packed.
            byte[] nV_input = new byte[NV_InputValue.Length];
            byte[] digits = new byte[NV_InputValue.Length];

            if (phone.IsPhoneConnected() == false)
            {
                WriteDebugMessage("Error", "Phone not connected", System.Diagnostics.TraceLevel.Verbose);
                return false;
            }
            try
            {
                // Only the exact, case-sensitive string "Char" selects the text path.
                if (nvType == "Char")
                {
                    char[] s = nvInputValue.ToCharArray();

                    for (int id = 0; id < s.Length; id++)
                    {
                        // Each character yields exactly one byte, so the buffer is filled
                        // completely; Convert.ToByte throws OverflowException for characters above
                        // 255, which the catch turns into a false result.
                        nV_input[id] = Convert.ToByte(s[id]);
                    }
                }
                else
                {
                    // Contains is case-sensitive, so "0X12" keeps its prefix; with a lowercase 'x'
                    // everything up to and including the first one is dropped, e.g. "0x1A2B"
                    // becomes "1A2B".
                    bool contains = NV_InputValue.Contains("x");
                    if (contains == true)
                    {
                        int index = NV_InputValue.IndexOf('x');
                        // Assigning through the property also changes nvInputValue, which the next
                        // line reads, and leaves the parameter without its prefix after the test.
                        NV_InputValue = NV_InputValue.Substring(index + 1);
                    }

                    digits = util.ConvertStringToByteArray(nvInputValue, nvInputValue.Length);

                    // With one element or none, the converted array is written as it stands,
                    // without nibble packing and without the zero padding of nV_input.
                    if (digits.Length > 1)
                    {
                        int byteIndex = 0;
                        // Elements are consumed in pairs and the loop stops at Length - 1, so with
                        // an odd count the last element is left out, e.g. five elements produce
                        // two bytes.
                        for (int digitIndex = 0; digitIndex < digits.Length - 1; digitIndex += 2)
                        {
                            // The second element of each pair becomes the high four bits and the
                            // first the low four, e.g. elements 0x3 and 0xA pack to 0xA3; the
                            // shift is cast to byte, so bits above eight are dropped, and the
                            // following += also wraps within a byte.
                            nV_input[byteIndex] = (byte)(digits[digitIndex + 1] << 4);
                            nV_input[byteIndex] += digits[digitIndex];
                            byteIndex++;
                        }
                    }
                    else
                    {
                        nV_input = digits;
                    }
                }
                // The length is cast to Int16, so the buffer must stay within 32767 bytes for the
                // device to receive the true length.
                phone.NVWrite((nv_items_enum_type)nvID, nV_input, (Int16)nV_input.Length);
                if (EFS_Sync == true)
                {
                    // If the sync call throws, the catch below marks the test failed even though
                    // the write itself already went through.
                    phone.EFS_SyncWithWait(efsSyncTimeout);
                }
            }
            catch (Exception)
            {
                // Exception details are discarded; only the NV ID is logged, at verbose level.
                WriteDebugMessage("Error", "Exception Writing NV_ID " + NV_ID.ToString(), System.Diagnostics.TraceLevel.Verbose);
                bResult = false;

            }
            return bResult;

        }

        /// <summary>
        /// NV Read Operation
        /// </summary>
        public bool NV_ReadItem()
        {
            bool bResult = true;
            // The read always requests MAX_IMAGE_DIGEST_ENTRY bytes regardless of NV_NumBytes,
            // which only selects how much of this buffer the hex path shows.
            byte[] digits = new byte[MAX_IMAGE_DIGEST_ENTRY];

            if (phone.IsPhoneConnected() == false)
            {
                WriteDebugMessage("Error", "Phone not connected", System.Diagnostics.TraceLevel.Verbose);
                return false;
            }
            try
            {
                phone.NVRead((nv_items_enum_type)NV_ID, digits, (short)MAX_IMAGE_DIGEST_ENTRY);

                // Cleared first because the Char path builds the result by appending to the
                // property.
                NV_OutputValue = "";
                if (nvType == "Char")
                {
                    // Every one of the 128 bytes becomes one character, NULs included; Trim then
                    // removes only leading and trailing NULs, so NULs inside the text remain.
                    for (int j = 0; j <= digits.Length - 1; j++)
                    {
                        NV_OutputValue += Convert.ToString(Convert.ToChar(digits[j]));
                    }
                    NV_OutputValue = NV_OutputValue.Trim(new char[] { '\0' });
                }

                else
                {
                    string s = "";
                    byte[] bytes = new byte[MAX_IMAGE_DIGEST_ENTRY];

                    // The first nvNumBytes bytes are copied in reverse order, e.g. a read of 0x34
                    // then 0x12 with NV_NumBytes 2 hands 0x12 then 0x34 to the conversion; a count
                    // above 128 indexes past digits and throws into the catch, and zero copies
                    // nothing.
                    for (int i = nvNumBytes - 1, j = 0; i >= 0; i--, j++)
                    {
                        bytes[j] = digits[i];
                    }

                    util.ConvertByteArrayToHexString(bytes, nvNumBytes, out s);
                    // The prefix is added after the conversion, so the hex output always starts
                    // with "0x" even when no bytes were converted.
                    NV_OutputValue = "0x";
                    NV_OutputValue += s;
                }

                // Because the hex output always carries "0x", this check can fail only in the Char
                // path, when every byte read was NUL.
                if (string.IsNullOrEmpty(NV_OutputValue))
                {
                    WriteDebugMessage("Error", "Error Reading NV_ID " + NV_ID.ToString(), System.Diagnostics.TraceLevel.Verbose);
                    return bResult = false;
                }

                else
                {
                    bResult = true;
                }
            }
            catch (Exception)
            {
                WriteDebugMessage("Error", "Exception Reading NV_ID " + NV_ID.ToString(), System.Diagnostics.TraceLevel.Verbose);
                bResult = false;
            }
            return bResult;

        }

        /// <summary>
        /// EFS Sync Operation.
        /// </summary>

        public bool NV_EFSSync()
        {
            bool bResult = true;

            // As in the other NV tests, a disconnected phone returns false without attempting the
            // sync.
            if (phone.IsPhoneConnected() == false)
            {
                WriteDebugMessage("Error", "Phone not connected", System.Diagnostics.TraceLevel.Verbose);
                return false;
            }
            try
            {
                // Any exception from the sync is caught below and reported only as a generic
                // failure, without its message.
                phone.EFS_SyncWithWait(efsSyncTimeout);
            }
            catch (Exception)
            {
                WriteDebugMessage("Error", "Exception perfroming EFS Sync ", System.Diagnostics.TraceLevel.Verbose);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Uploads the file based on the provided file_target_location and host_filename
        /// </summary>
        /// <param name="file_target_location"></param>
        /// <param name="host_filename">Location of the file to upload to the target</param>
        /// <param name="backup_Option">Selects whether the SN or the panel number is added to the name of the file uploaded</param>
        /// <returns></returns>
        public bool WP8_Upload_File_To_Target(string file_target_location, string host_filename, SelectBackupRestoreOption backup_Option)
        {
            UpdateStatus("________________________WP8_Upload_File_To_Target____________________");
            UpdateStatus("Starting to upload file \r\n ");
            try
            {
                ushort FTM_AP_ERROR_CODE = 0;
                bool flag = false;
                // Renaming runs first and throws if the host file is missing, if the option is
                // neither SN nor Panel, or if the needed global variable is empty; the catch
                // reports that message and returns false. The existence check applies to the name
                // as passed, not to the renamed path that is then sent.
                host_filename = UpdatedHostFileNameBasedOnBackupOption(backup_Option, host_filename);

                // FTM_AP_WRITE_FILE returns true whenever the library call does not throw, so
                // success also requires the device error code to remain zero.
                flag = FTM_AP_WRITE_FILE(ref FTM_AP_ERROR_CODE, file_target_location, host_filename);
                if (flag == true && FTM_AP_ERROR_CODE == 0)
                {
                    UpdateStatus("Uploaded the target file" + host_filename + " successfully!\r\n");
                    return true;
                }
                else
                {
                    UpdateStatus("Failed to read log file " + host_filename + " successfully!\r\n");
                    return false;
                }
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Downloads the file based on the provided file_target_location and host_filename
        /// </summary>
        /// <param name="file_target_location"></param>
        /// <param name="host_filename">Location of the file to download from the target</param>
        /// <param name="backup_Option">Selects whether the SN or the panel number is added to the name of the file downloaded</param>
        public bool WP8_Download_File_From_Target(string file_target_location, string host_filename, SelectBackupRestoreOption backup_Option)
        {

            UpdateStatus("________________________WP8_Download_File_From_Target____________________");
            UpdateStatus("Starting the Download_Provisioning_Log test \r\n ");
            try
            {
                ushort FTM_AP_ERROR_CODE = 0;
                bool flag = false;
                // The same rename rule applies as for uploads, but the host file need not exist yet,
                // since this call reads from the target into it.
                host_filename = UpdatedHostFileNameBasedOnBackupOption(backup_Option, host_filename, false);

                // As with the write, a true return only means no exception; a nonzero device error
                // code still makes the step fail.
                flag = FTM_AP_READ_FILE(ref FTM_AP_ERROR_CODE, file_target_location, host_filename);
                if (flag == true && FTM_AP_ERROR_CODE == 0)
                {
                    UpdateStatus("Read the file" + host_filename + " successfully!\r\n");
                    return true;
                }
                else
                {
                    UpdateStatus("Failed to read the file " + host_filename + " successfully!\r\n");
                    return false;
                }
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resets the caller's error code, calls the library and logs the code it returns; it
        /// reports true even for a nonzero code and false only when the call throws, leaving the
        /// code check to the caller.
        /// </summary>
        private bool FTM_AP_WRITE_FILE(ref ushort FTM_AP_ERROR_CODE, string sRemoteFile, string sLocalFile)
        {
            try
            {
                // Resetting here keeps a stale value in the caller's variable from being mistaken
                // for this call's result.
                FTM_AP_ERROR_CODE = 0;
                phone.FTM_AP_WriteFile(ref FTM_AP_ERROR_CODE, sRemoteFile, sLocalFile);
                UpdateStatus("Error Code returned is " + FTM_AP_ERROR_CODE);
                return true;
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same contract as FTM_AP_WRITE_FILE: true means the call did not throw, and the caller
        /// must still check the returned code.
        /// </summary>
        private bool FTM_AP_READ_FILE(ref ushort FTM_AP_ERROR_CODE, string sRemoteFile, string sLocalFile)
        {
            try
            {
                FTM_AP_ERROR_CODE = 0;
                phone.FTM_AP_ReadFile(ref FTM_AP_ERROR_CODE, sRemoteFile, sLocalFile);

                UpdateStatus("Error Code returned is " + FTM_AP_ERROR_CODE);
                return true;
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the transfer path by inserting the SN or PANEL global variable into the file name
        /// before its first dot; every failure is thrown as an exception for the caller's catch,
        /// never returned as an empty string.
        /// </summary>
        private string UpdatedHostFileNameBasedOnBackupOption(SelectBackupRestoreOption backup_Option, string hostFileName, bool hostFileMustExist = true)
        {
            string hostFileNameToReturn = "";
            // Uploads keep the default of true, so a missing local file is rejected before any
            // device call.
            if (hostFileMustExist && File.Exists(hostFileName) == false)
            {
                throw new Exception("Host file " + hostFileName + " does not exists");
            }

            // A bare file name gives an empty directory here, and Path.Combine with an empty first
            // part returns the file name unchanged.
            string path = Path.GetDirectoryName(hostFileName);
            string filename = Path.GetFileName(hostFileName);

            if (backup_Option == SelectBackupRestoreOption.SN)
            {
                string serialNumber = "";
                GetGlobalVariable("SN", out serialNumber);

                if (serialNumber.Length > 0)
                {
                    // The value goes before the first dot, e.g. "C:\logs\prov.log" with SN "123"
                    // becomes "C:\logs\prov123.log" and "a.b.c" becomes "a123.b.c"; a name with no
                    // dot makes IndexOf return -1 and Insert throw ArgumentOutOfRangeException.
                    filename = filename.Insert(filename.IndexOf('.'), serialNumber);
                    hostFileNameToReturn = Path.Combine(path, filename);
                }
                else
                {
                    throw new Exception("Failed to find SN");
                }
            }
            else if (backup_Option == SelectBackupRestoreOption.Panel)
            {
                string panelNumber = "";
                GetGlobalVariable("PANEL", out panelNumber);

                if (panelNumber.Length > 0)
                {
                    // Same rule with the panel number, e.g. "trace.bin" with panel "7" becomes
                    // "trace7.bin".
                    filename = filename.Insert(filename.IndexOf('.'), panelNumber);
                    hostFileNameToReturn = Path.Combine(path, filename);
                }
                else
                {
                    throw new Exception("Failed to get the Panel Number");
                }
            }
            else
            {
                // Any option other than SN or Panel ends here, so the method never returns an
                // unchanged name.
                throw new Exception("Something went terribly wrong!  Should not be here!");
            }

            return hostFileNameToReturn;
        }

        /// <summary>
        /// Routes status text to WriteDebugMessage under the "Debug" category; the file transfer
        /// steps report through it, while the NV tests call WriteDebugMessage directly at verbose
        /// level.
        /// </summary>
        public void UpdateStatus(string content)
        {
            WriteDebugMessage("Debug", content);
        }
        #endregion
    }
}
