/*
 * Defines the numeric failure codes that the software-download test's internal functions report,
 * and fills error_code_message_map with a readable message for each one. Every enum member has an
 * explicit value, running without gaps from 1100 to 1171, so a reported number does not depend on
 * where its member sits in the list. Initialize_SwDownload_ErrorCode_Dictionary adds each member
 * exactly once, in declaration order. Until it has run, no code has a message in the map. Adding a
 * code therefore takes two edits: a new member with the next free number, and a matching Add line.
 */
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using RALNOZA.QUATETRA;
using QC.QMSLPhone;
using System.Management;

namespace SwDownload
{
    public partial class SwDownloadTest : QSPRTest
    {
        #region Private Virtual Functions

        /// <summary>
        /// Private enum that defines the various error codes that the internal functions can return
        /// </summary>
        private enum SwDownloadErrorCodes
        {
            /// <summary>
            /// Codes 1100–1104 cover connecting to the phone and the server. A trailing routine
            /// name, such as ConnectToPhone_Simple, marks the function that raises the code, and
            /// the message repeats that name so the log shows where the failure happened.
            /// </summary>
            SWDOWNLOAD_FAIL_TO_CONNECT_PHONE_ConnectToPhone_Simple = 1100,
            SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_IsPhoneConnected = 1101,
            SWDOWNLOAD_FAIL_PORT_NOT_FOUND_ConnectToServer = 1102,
            /// <summary>
            /// Both 1102 and 1103 come from ConnectToServer. 1102 means the port was not found, and
            /// 1103 means the phone was not connected, so the two cases stay apart in the log.
            /// </summary>
            SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_ConnectToServer = 1103,
            SWDOWNLOAD_FAIL_CONNECT_TO_SERVER = 1104,
            /// <summary>
            /// 1105 is for port information that is null. 1106 is for the case with no port
            /// information, so the codes separate a missing object from one that holds nothing.
            /// </summary>
            SWDOWNLOAD_FAIL_PORT_INFO_IS_NULL = 1105,
            SWDOWNLOAD_FAIL_NO_PORT_INFORMATION = 1106,
            /// <summary>
            /// 1107 and 1108 differ only by singular and plural: one server could not be
            /// disconnected, or several could not.
            /// </summary>
            SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVER = 1107,
            SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVERS = 1108,
            /// <summary>
            /// Codes 1109 and 1111–1118 all mean the phone object could not be obtained. Each
            /// carries the name of the routine that needed it. 1110 sits between them without a
            /// suffix and covers a phone that is connected incorrectly.
            /// </summary>
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_SB2MultiImageUpload = 1109,
            SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_CORRECTLY = 1110,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1BootLoader = 1111,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1MultiImage = 1112,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB2MultiImage = 1113,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode = 1114,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode_NopValidationOptional = 1115,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop = 1116,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop_WithRetries = 1117,
            SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadEmmcUserParitionImage = 1118,
            /// <summary>
            /// Codes 1119–1121 report inputs missing from disk before any transfer starts: the
            /// build directory, the partition image file and the armprg file.
            /// </summary>
            SWDOWNLOAD_FAIL_BUILD_DIRECTORY_DOES_NOT_EXIST = 1119,
            SWDOWNLOAD_FAIL_PARTITION_IMAGE_FILE_DOES_NOT_EXIST = 1120,
            SWDOWNLOAD_FAIL_ARMPRG_FILE_DOES_NOT_EXIST = 1121,
            /// <summary>
            /// 1122 and 1123 cover multi-SIM setup: setting the target multisim mode and setting
            /// the current subscription index.
            /// </summary>
            SWDOWNLOAD_FAIL_UNABLE_TO_SET_TARGET_MULTISIM = 1122,
            SWDOWNLOAD_FAIL_UNABLE_TO_SET_CURRENT_SUBSCRIPTION_INDEX = 1123,
            /// <summary>
            /// Codes 1124–1127 cover NV handling: the NV definition file is missing, loading from
            /// the mobile fails, the QCN file is missing, or writing to the mobile fails.
            /// </summary>
            SWDOWNLOAD_FAIL_UNABLE_TO_FIND_NV_DEFINITION_FILE = 1124,
            SWDOWNLOAD_FAIL_NV_LOAD_FROM_MOBILE = 1125,
            SWDOWNLOAD_FAIL_QCN_FILE_NOT_FOUND = 1126,
            SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE = 1127,
            /// <summary>
            /// 1128 and 1129 report a failed check of the phone version and of the compile date.
            /// </summary>
            SWDOWNLOAD_FAIL_PHONE_VERSION = 1128,
            SWDOWNLOAD_FAIL_COMPILE_DATE = 1129,
            /// <summary>
            /// 1130 and 1131 cover transfers of a hex file and a CEFS file.
            /// </summary>
            SWDOWNLOAD_FAIL_UPLOAD_HEX_FILE = 1130,
            SWDOWNLOAD_FAIL_DOWNLOAD_CEFS_FILE = 1131,
            /// <summary>
            /// Three separate reset codes, 1132, 1133 and 1134, record which reset failed: a plain
            /// reset, a streaming-download reset or a dload reset.
            /// </summary>
            SWDOWNLOAD_FAIL_RESET = 1132,
            SWDOWNLOAD_FAIL_STRMDOWNLOAD_RESET = 1133,
            SWDOWNLOAD_FAIL_DLOAD_RESET = 1134,
            /// <summary>
            /// Codes 1135–1137 cover setting the token and finding a port. 1137 is for a port
            /// number that is zero or negative.
            /// </summary>
            SWDOWNLOAD_FAIL_TO_SET_TOKEN = 1135,
            SWDOWNLOAD_FAIL_TO_FIND_PORT = 1136,
            SWDOWNLOAD_FAIL_PORT_NOT_GREATER_THAN_ZERO = 1137,
            /// <summary>
            /// Codes 1138–1154 cover fastboot. Each routine gets its own code for a wrong token, a
            /// missing fastboot tool directory and, where used, a failed program command, so the
            /// same kind of failure still points to one routine.
            /// </summary>
            SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_UploadAPImageUsingFastboot = 1138,
            SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_UploadAPImageUsingFastboot = 1139,
            SWDOWNLOAD_FAIL_NO_APIMAGE_TOOL_DIRECTORY_UploadAPImageUsingFastboot = 1140,
            SWDOWNLOAD_FAIL_EMPTY_COMMA_DELIMITED_FILE_UploadAPImageUsingFastboot = 1141,
            SWDOWNLOAD_FAIL_TO_GET_FILE_NAMES = 1142,
            SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_UploadAPImageUsingFastboot = 1143,
            SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootFlashCommand = 1144,
            SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootFlashCommand = 1145,
            SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootRebootCommand = 1146,
            SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootRebootCommand = 1147,
            /// <summary>
            /// 1148 has no routine suffix and is raised when the device is found not to be in
            /// fastboot mode.
            /// </summary>
            SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT = 1148,
            SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootRawCommand = 1149,
            SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootRawCommand = 1150,
            SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootEraseCommand = 1151,
            /// <summary>
            /// 1152 lies inside the FastbootEraseCommand group but has no suffix, and its message
            /// names no routine.
            /// </summary>
            SWDOWNLOAD_FAIL_INCORRECT_PARTITION_NAME_PROVIDED = 1152,
            SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootEraseCommand = 1153,
            SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_FastbootEraseCommand = 1154,
            /// <summary>
            /// Codes 1155–1158 form a two-by-two set of process timeouts: closing versus killing
            /// the process, in ExecuteCommand_StandardOut versus ExecuteCommand.
            /// </summary>
            SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand_StandardOut = 1155,
            SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand_StandardOut = 1156,
            SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand = 1157,
            SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand = 1158,
            /// <summary>
            /// Codes 1159–1162 cover lookups for a general file, a directory, and the CEFS modem
            /// and partition files.
            /// </summary>
            SWDOWNLOAD_FAIL_TO_FIND_FILE = 1159,
            SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS = 1160,
            SWDOWNLOAD_FAIL_TO_FIND_CEFS_MODEM_FILE = 1161,
            SWDOWNLOAD_FAIL_TO_FIND_CEFS_PARTITION_FILE = 1162,
            /// <summary>
            /// 1163 and 1164 report failures of the delay based on the port and the delay based on
            /// the panel.
            /// </summary>
            SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT = 1163,
            SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL = 1164,
            /// <summary>
            /// Codes 1165–1171 are general steps: factory image download, the test run process
            /// update, QMSL logging, the default SPC, NV backup to QCN, device status and
            /// streaming-download retry setup.
            /// </summary>
            SWDOWNLOAD_FAIL_FACTORY_IMAGE_DOWNLOAD = 1165,
            SWDOWNLOAD_FAIL_UPDATE_TEST_RUN_PROCESS = 1166,
            SWDOWNLOAD_FAIL_QMSL_LOGGIN = 1167,
            SWDOWNLOAD_FAIL_SEND_DEFAULT_SPC = 1168,
            SWDOWNLOAD_FAIL_BACKUPNVFROMMOBILETOQCN = 1169,
            SWDOWNLOAD_FAIL_CHECKDEVICESTATUS = 1170,
            /// <summary>
            /// 1171 is the highest value, so the next new member would take 1172. The trailing
            /// comma is legal in C#, so a new member can be added without editing this line.
            /// </summary>
            SWDOWNLOAD_FAIL_TO_SETUP_STRMDL_RETRIES = 1171,
        }

        #endregion

        /// <summary>
        /// Gives each SwDownloadErrorCodes member the explanation that Verify_Error_Type logs.
        /// </summary>
        private void Initialize_SwDownload_ErrorCode_Dictionary()
        {
            // The Add calls follow the enum's declaration order, one per member, which makes 72
            // entries for 1100–1171. A member without an Add line gets no message.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_CONNECT_PHONE_ConnectToPhone_Simple, "Failed, to connect phone in the ConnectToPhone_Simple");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_IsPhoneConnected, "Failed, phone not connected in the IsPhoneConnected");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_FOUND_ConnectToServer, "Failed, port not found in the ConnectToServer");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_ConnectToServer, "Failed, phone not connected in the ConnectToServer");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_CONNECT_TO_SERVER, "Failed, connect to server");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_INFO_IS_NULL, "Failed, port info is null");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_PORT_INFORMATION, "Failed, no port information");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVER, "Failed, unable to disconnect server");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_DISCONNECT_SERVERS, "Failed, unable to disconnect servers");
            // Most messages are "Failed, " followed by the member's words in lower case. For the
            // phone-object codes, "in the" and the routine name are added, so 1109 reads "Failed,
            // to get phone object in the SB2MultiImageUpload".
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_SB2MultiImageUpload, "Failed, to get phone object in the SB2MultiImageUpload");
            // 1110 has no routine suffix, so its message stops at "Failed, phone not connected
            // correctly" without an "in the" clause.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_CORRECTLY, "Failed, phone not connected correctly");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1BootLoader, "Failed, to get phone object in the QPHONEMS_UploadSB1BootLoader");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1MultiImage, "Failed, to get phone object in the QPHONEMS_UploadSB1MultiImage");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB2MultiImage, "Failed, to get phone object in the QPHONEMS_UploadSB2MultiImage");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode, "Failed, to get phone object in the QPHONEMS_SwitchToDownloadMode");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode_NopValidationOptional, "Failed, to get phone object in the QPHONEMS_SwitchToDownloadMode_NopValidationOptional");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop, "Failed, to get phone object in the QPHONEMS_DLoad_SendNop");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_DLoad_SendNop_WithRetries, "Failed, to get phone object in the QPHONEMS_DLoad_SendNop_WithRetries");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadEmmcUserParitionImage, "Failed, to get phone object in the QPHONEMS_UploadEmmcUserParitionImage");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BUILD_DIRECTORY_DOES_NOT_EXIST, "Failed, build directory does not exist");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PARTITION_IMAGE_FILE_DOES_NOT_EXIST, "Failed, partition image file does not exist");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_ARMPRG_FILE_DOES_NOT_EXIST, "Failed, armprg file does not exist");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_SET_TARGET_MULTISIM, "Failed, unable to set target multisim");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_SET_CURRENT_SUBSCRIPTION_INDEX, "Failed, unable to set current subscription index");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UNABLE_TO_FIND_NV_DEFINITION_FILE, "Failed, unable to find nv definition file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_LOAD_FROM_MOBILE, "Failed, nv load from mobile");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_QCN_FILE_NOT_FOUND, "Failed, qcn file not found");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NV_WRITE_TO_MOBILE, "Failed, nv write to mobile");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_VERSION, "Failed, phone version");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_COMPILE_DATE, "Failed, compile date");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UPLOAD_HEX_FILE, "Failed, upload hex file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DOWNLOAD_CEFS_FILE, "Failed, download cefs file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_RESET, "Failed, reset");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_STRMDOWNLOAD_RESET, "Failed, streaming download reset");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DLOAD_RESET, "Failed, dload reset");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_SET_TOKEN, "Failed, to set token");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_PORT, "Failed, to find port");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_GREATER_THAN_ZERO, "Failed, port not greater than zero");
            // For the fastboot codes, the routine named in each message matches the member's
            // suffix. Keep the two in step when renaming, or the log will point at the wrong
            // function.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_UploadAPImageUsingFastboot, "Failed, incorrect token provided in the UploadAPImageUsingFastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_UploadAPImageUsingFastboot, "Failed, no fastboot tool directory in the UploadAPImageUsingFastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_APIMAGE_TOOL_DIRECTORY_UploadAPImageUsingFastboot, "Failed, no apimage tool directory in the UploadAPImageUsingFastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_EMPTY_COMMA_DELIMITED_FILE_UploadAPImageUsingFastboot, "Failed, empty comma delimited file in the UploadAPImageUsingFastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_FILE_NAMES, "Failed, to get file names");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_UploadAPImageUsingFastboot, "Failed, to program command in the UploadAPImageUsingFastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootFlashCommand, "Failed, incorrect token provided in the ExecuteFastbootFlashCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootFlashCommand, "Failed, no fastboot tool directory in the ExecuteFastbootFlashCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootRebootCommand, "Failed, incorrect token provided in the ExecuteFastbootRebootCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootRebootCommand, "Failed, no fastboot tool directory in the ExecuteFastbootRebootCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT, "Failed, device not in fastboot");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootRawCommand, "Failed, incorrect token provided in the FastbootRawCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootRawCommand, "Failed, no fastboot tool directory in the FastbootRawCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootEraseCommand, "Failed, incorrect token provided in the FastbootEraseCommand");
            // This message names no routine, unlike the suffixed erase codes around it.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_PARTITION_NAME_PROVIDED, "Failed, incorrect partition name provided");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootEraseCommand, "Failed, no fastboot tool directory in the FastbootEraseCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_FastbootEraseCommand, "Failed, to program command in the FastbootEraseCommand");
            // The four timeout messages say "timed out closing" or "timed out killing" and then
            // name the runner, matching the two-by-two layout of 1155–1158.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand_StandardOut, "Failed, timed out closing the process in the ExecuteCommand_StandardOut");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand_StandardOut, "Failed, timed out killing the process in the ExecuteCommand_StandardOut");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand, "Failed, timed out closing the process in the ExecuteCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand, "Failed, timed out killing the process in the ExecuteCommand");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_FILE, "Failed, to find file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS, "Failed, directory does not exists");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_MODEM_FILE, "Failed, to find cefs modem file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_PARTITION_FILE, "Failed, to find cefs partition file");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT, "Failed, delay based on port");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL, "Failed, delay based on panel");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_FACTORY_IMAGE_DOWNLOAD, "Failed, factory image download");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UPDATE_TEST_RUN_PROCESS, "Failed, update test run process");
            // This message breaks the "Failed, " pattern and reads "Failed to start the QMSL
            // logging", which says more than the member name SWDOWNLOAD_FAIL_QMSL_LOGGIN does.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_QMSL_LOGGIN, "Failed to start the QMSL logging");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_SEND_DEFAULT_SPC, "Failed, send default spc");
            // 1169 and 1170 name the routine directly in the message, "Failed in the ...", instead
            // of spelling out the member's words.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BACKUPNVFROMMOBILETOQCN, "Failed in the QPHONEMS_BackupNVFromMobileToQCN");
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_CHECKDEVICESTATUS, "Failed in the CheckDeviceStatus");
            // This is the last entry and matches the enum's last member, 1171. A new code needs
            // its own Add line after this one to get a message.
            error_code_message_map.Add(SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_SETUP_STRMDL_RETRIES, "Failed, to setup strmdl retries");
        }

    }
}
