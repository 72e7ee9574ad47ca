/*
 * Connects the test station to a device over a serial port and uploads software images through the
 * phone object, with each step exposed as a test method. Write-only properties store test inputs
 * in fields, and the connect, probe and upload methods read those fields. Inputs such as UseQpst,
 * PortNumber and ComportTimeOut therefore have to be set before ConnectToServer,
 * ConnectToPhone_Simple or IdentifyDevicePort runs. A connect path first picks a library mode on
 * phone and then opens a port, and the Disconnect methods close what was opened. Most methods
 * reset SwDownloadErrCode to 0, set a specific code when they detect a failure, and log any
 * exception before turning it into a false return.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using QC.QMSLPhone;
using System.Timers;
using System.Management;
using System.Threading;
using System.Net.NetworkInformation;

namespace SwDownload
{
    public partial class SwDownloadTest : QSPRTest
    {
        /// <summary>
        /// Write-only input, like the other In properties in this file: the setter only stores the
        /// value, and nothing in this file reads it back through the property.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "UploadHexFile", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption UploadArmProg
        {
            set { bUploadArmProg = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "UploadHexFile", DefaultValue = "all.mbn", NumberOfElements = 1)]
        public string HexFileName
        {
            set { sHexFileName = value; }
        }

        /// <summary>
        /// Stored in bUseCustomArmProg, which SB2MultiImageUpload passes to UploadSB2MultiImage as
        /// a byte, together with the other SelectOption flags.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "SB2MultiImageUpload,UploadHexFile,FactoryImageDownload", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption UseCustomArmProg
        {
            set { bUseCustomArmProg = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadEmmcUserParitionImage", DefaultValue = "", NumberOfElements = 1)]
        public string ARMPRGFileName
        {
            set { sARMPRGFileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "SB2MultiImageUpload,QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string TrustZone
        {
            set { sTrustZone = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "SB2MultiImageUpload, QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string Rofs1
        {
            set { sRofs1 = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "SB2MultiImageUpload,QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string Rofs2
        {
            set { sRofs2 = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "SB2MultiImageUpload,QPHONEMS_UploadSB2MultiImage", DefaultValue = "", NumberOfElements = 1)]
        public string Rofs3
        {
            set { sRofs3 = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadEmmcUserParitionImage", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption SkipGoToDownload
        {
            set { bSkipGoToDownload = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "DownloadCEFSFile,FactoryImageDownload", DefaultValue = "", NumberOfElements = 1)]
        public string LocalFile
        {
            set { sLocalFile = value; }
        }

        /// <summary>
        /// Stored in bUseQpst. ConnectToPhone_Simple, ConnectToServer and IdentifyDevicePort select
        /// QPST_MODE when it is Yes and QPHONEMS_MODE when it is No, before they open a port.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "ConnectToServer, ConnectToPhone_Simple, IdentifyDevicePort", DefaultValue = "No", NumberOfElements = 1)]
        public SelectOption UseQpst
        {
            set { bUseQpst = value; }
        }

        /// <summary>
        /// Stored in iPortNumber, the COM number that ConnectToServer and ConnectToPhone_Simple
        /// connect to. IdentifyDevicePort overwrites it with each port it probes, so after a
        /// successful probe it holds the found port.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "ConnectToServer, ConnectToPhone_Simple", DefaultValue = "1", NumberOfElements = 1)]
        public int PortNumber
        {
            set { iPortNumber = value; }
        }

        /// <summary>
        /// Stored in iComportTimeOut. It is passed unchanged as the connect timeout, and
        /// IdentifyDevicePort also multiplies it by 1000 for VerifyPhoneConnect, so 1 becomes 1000.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "ConnectToServer,ConnectToPhone_Simple,IdentifyDevicePort", DefaultValue = "1", NumberOfElements = 1)]
        public int ComportTimeOut
        {
            set { iComportTimeOut = value; }
        }

        /// <summary>
        /// QPHONEMS_UploadSB1BootLoader does not read this field, because it takes its own
        /// SleepTimeToDOWNLOADmode and SleepTimeToGOcommand parameters, which hide these properties
        /// inside that method.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_SwitchToDownloadMode,QPHONEMS_SwitchToDownloadMode_NopValidationOptional,QPHONEMS_UploadEmmcUserParitionImage, QPHONEMS_UploadNORImage", DefaultValue = "5", NumberOfElements = 1)]
        public int SleepTimeToDOWNLOADmode
        {
            set { iSleepTimeToDOWNLOADmode = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB2MultiImage,QPHONEMS_UploadEmmcUserParitionImage, QPHONEMS_UploadNORImage", DefaultValue = "3", NumberOfElements = 1)]
        public int SleepTimeToGOcommand
        {
            set { iSleepTimeToGOcommand = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string PriBootLoader_FileName
        {
            set { sPriBootLoader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string QCSecBootLoader_FileName
        {
            set { sQCSecBootLoader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string QCSecBootLoaderHeader_FileName
        {
            set { sQCSecBootLoaderHeader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string OEMSecBootLoader_FileName
        {
            set { sOEMSecBootLoader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string OEMSecBootLoaderHeader_FileName
        {
            set { sOEMSecBootLoaderHeader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string ModemFileHeader_FileName
        {
            set { sModemFileHeader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string AppsFileHeader_FileName
        {
            set { sAppsFileHeader_FileName = value; }
        }

        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_UploadSB1MultiImage", DefaultValue = "0", NumberOfElements = 1)]
        public string AppsBootLoaderFileHeader_FileName
        {
            set { sAppsBootLoaderFileHeader_FileName = value; }
        }

        /// <summary>
        /// Output value with a getter, so the framework can read back the version that a version
        /// query stored in swVersion.
        /// </summary>
        [QTMParameter(ParameterIOType.Out, TestList = "DisplayVersion", Description = "AMSS Version", DefaultValue = "", NumberOfElements = 1)]
        public string SWVersion
        {
            get { return swVersion; }
            set { swVersion = value; }
        }

        [QTMParameter(ParameterIOType.Out, TestList = "DisplayVersion", Description = "Compile Date", DefaultValue = "", NumberOfElements = 1)]
        public string CompileDate
        {
            get { return compileDate; }
            set { compileDate = value; }
        }

        /// <summary>
        /// Holds one comma-delimited string of file names, for example "a.mbn,b.mbn", kept as given
        /// in skipFiles without being split here.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "QPHONEMS_FirehoseSetConfig_CommaDelimitedSkipFiles", Description = "Fill the comma delimited file names that needs to be skipped", DefaultValue = "", NumberOfElements = 1)]
        public string SkipFiles
        { set { skipFiles = value; } }

        #region Return value which will used to assign QTM return value only
        /// <summary>
        /// Outcome code for most tests in this file. Each method that uses it sets it to 0 on entry
        /// and assigns a SwDownloadErrorCodes value only on the failures it detects itself, so an
        /// exception usually leaves it at 0.
        /// </summary>
        [QTMParameter(ParameterIOType.Out, TestList = "ConnectToPhone_Simple, IsPhoneConnected, ConnectToServer, IdentifyDevicePort, DisconnectFromServer, DisconnectFromServers, SB2MultiImageUpload, QPHONEMS_UploadSB1BootLoader, QPHONEMS_UploadSB1MultiImage, QPHONEMS_UploadSB2MultiImage, QPHONEMS_SwitchToDownloadMode, QPHONEMS_SwitchToDownloadMode_NopValidationOptional, QPHONEMS_DLoad_SendNop, QPHONEMS_DLoad_SendNop_WithRetries, QPHONEMS_UploadEmmcUserParitionImage, QPHONEMS_NV_SetTargetSupportMultiSIM, QPHONEMS_NV_SetCurrentSubscriptionIndex, QPHONEMS_DownloadQcnFileFromPhone, QPHONEMS_UploadQcnFileToPhone, DisplayVersion, UploadHexFile, DownloadCEFSFile, Reset, QPHONEMS_StrmDownload_Reset, QPHONEMS_DLoad_Reset, QPHONEMS_SetFactoryToken, CheckIfPortExists, UploadAPImageUsingFastboot, ExecuteFastbootFlashCommand, ExecuteFastbootRebootCommand, IsDeviceInFastboot, FastbootRawCommand, FastbootEraseCommand, ExecuteCommand_StandardOut, ExecuteCommand, FastBootThroughput, UploadCEFSFile, DelayBasedOnPort, DelayBasedOnPanel, FactoryImageDownload, UpdateTestRunProcess, EnableQMSLLogging, CheckDeviceStatus, QPHONEMS_SendDefaultSPC, QPHONEMS_BackupNVFromMobileToQCN, QPHONEMS_SetupStrmDlRetries", Description = "Software Download Error Code", DefaultValue = "", NumberOfElements = 1)]
        public int SwDownloadErrCode
        {
            get { return iSwDownloadErrCode; }
            set { iSwDownloadErrCode = value; }

        }
        #endregion

        #region Fastboot variables
        /// <summary>
        /// The default pattern, after the regex turns each \n into a newline, expects a line, a
        /// line starting with OKAY, another line, a second OKAY line, and then "finished" followed
        /// by one more character.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "UploadAPImageUsingFastBoot, UploadAPImageUsingFastBoot_Asynch, ExecuteFastBootFlashCommand", Description = "Regular expression of fastboot flash response ", DefaultValue = ".{1,}\\nOKAY.{1,}\\n.{1,}\\nOKAY.{1,}\\nfinished.", NumberOfElements = 1)]
        public string FastbootFlashRegular
        {
            set { fastbootFlashRegular = value; }
        }

        /// <summary>
        /// The default pattern expects one line, then a line starting with OKAY, then "finished"
        /// plus one character.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "ExecuteFastBootEraseCommand", Description = "Regular expression of fastboot erase response ", DefaultValue = ".{1,}\\nOKAY.{1,}\\nfinished.", NumberOfElements = 1)]
        public string FastbootEraseRegular
        {
            set { fastbootEraseRegular = value; }
        }

        /// <summary>
        /// The default pattern expects a line ending in a newline, then an empty CRLF line, then
        /// "finished" plus one character.
        /// </summary>
        [QTMParameter(ParameterIOType.In, TestList = "ExecuteFastBootRebootCommand", Description = "Regular expression of fastboot reboot response ", DefaultValue = ".{1,}\\n\\r\\nfinished.", NumberOfElements = 1)]
        public string FastbootRebootRegular
        {
            set { fastbootRebootRegular = value; }
        }

        #endregion


        /// <summary>
        /// Reports no port change: portChanged is always set to portAfterStart and the result is
        /// always true, so an input of 5 comes back as 5.
        /// </summary>
        public bool SendPortChangeNotify(int portAfterStart, out int portChanged)
        {
            portChanged = portAfterStart;
            return true;
        }

        /// <summary>
        /// Blocks the calling thread for the whole wait without polling the device, so true only
        /// means the time has passed; for example, 5 sleeps 5000 ms.
        /// </summary>
        public bool WaitForDevice(int waitInSecs)
        {
            //Implemented due to prohibited status for UDS
            UpdateDebugWindow("Waiting for device");
            Thread.Sleep(waitInSecs * 1000); // Note, multiplying by 1000 is for converting seconds to milliseconds
            return true;
        }


        /// <summary>
        /// Selects the library mode from bUseQpst and then opens iPortNumber. Unlike
        /// ConnectToServer, it neither checks that the COM port exists nor verifies the phone
        /// afterwards.
        /// </summary>
        [QTMTest(Description = "Test will connect to QPST or non QPST. It expects a port number, -1 (auto detect) is supported.")]
        public bool ConnectToPhone_Simple()
        {
            SwDownloadErrCode = 0;
            try
            {
                // If bUseQpst holds any SelectOption value other than Yes or No, neither branch
                // runs and the library mode stays as it was before.
                if (bUseQpst == SelectOption.No)
                {
                    phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                }

                if (bUseQpst == SelectOption.Yes)
                {
                    phone.SetLibraryMode(LibraryModeEnum.QPST_MODE);
                }

                UpdateDebugWindow("Connecting to phone " + iPortNumber);
                // In an unchecked context, casting -1 to UInt32 gives 4294967295, which is the
                // value that reaches the library when auto-detect is requested.
                phone.connectToServerAutoDetect((UInt32)iPortNumber, (UInt32)iComportTimeOut);
                return true;
            }
            catch (System.Exception e)
            {
                // Every catch in this file that calls Verify_Error_Type passes true, except the
                // one in IdentifyDevicePort, which passes false.
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }


        /// <summary>
        /// Opens the port in QPHONEMS mode with the Sahara call; the device-reported version comes
        /// back through the Version out parameter. This method neither resets SwDownloadErrCode nor
        /// calls Verify_Error_Type.
        /// </summary>
        [QTMTest(Description = "Test will NOT connect to QPST and uses only QPHONEMS. It expects a port number, -1 (auto detect) is supported.")]
        public bool QPHONEMS_SaharaOpenPort([QTMParameter(ParameterIOType.Out, Description = "MSM ID", DefaultValue = "")]out ulong Version, int Port,
            [QTMParameter(ArgumentName = "mode", DefaultValue = "Download", Description = "Select from drop down", DisplayHint = DisplayHints.DropDownList)] SaharaDownloadMode mode, ulong timeout)
        {
            // An out parameter must be assigned on every normal return, including the false return
            // after an exception, so Version starts at 0.
            Version = 0;
            UpdateDebugWindow("------------QPHONEMS_SaharaOpenPort--------------");
            try
            {
                phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                UpdateDebugWindow("Connecting to phone " + Port);
                // Version is passed by ref so the library can fill it in. The SaharaDownloadMode
                // is passed as its numeric value.
                phone.ConnectToServer_Sahara((UInt32)Port, ref Version, (int)mode, timeout);
                UpdateDebugWindow("Sahara protocol version supported by the device = " + Version);
                return true;
            }
            catch (System.Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Same Sahara open, but also reads the serial number, MSM_ID and PK hash, and can reject
        /// the device by MSM_ID.
        /// </summary>
        [QTMTest(Description = "Test will NOT connect to QPST and uses only QPHONEMS. It expects a port number, -1 (auto detect) is supported.")]
        public bool QPHONEMS_SaharaOpenPortWithChipValidation(int Port, SelectOption EnableValidation, ulong MsmIdReferenceVal, [QTMParameter(ParameterIOType.Out, Description = "Sahara software serial number", DefaultValue = "")]out ulong Ser_No,
            [QTMParameter(ParameterIOType.Out, Description = "MSM ID", DefaultValue = "")]out ulong MSM_ID,
            [QTMParameter(ParameterIOType.Out, Description = "OEM PK Hash value", DefaultValue = "")]out string PK_Hash,
            [QTMParameter(ParameterIOType.Out, Description = "MSM ID", DefaultValue = "")]out ulong Version,
            [QTMParameter(ArgumentName = "mode", DefaultValue = "Download", Description = "Select from drop down", DisplayHint = DisplayHints.DropDownList)] SaharaDownloadMode mode, ulong timeout)
        {
            // All four out values start empty so they are defined even when the open throws.
            Version = 0;
            MSM_ID = 0;
            Ser_No = 0;
            PK_Hash = "";
            UpdateDebugWindow("------------QPHONEMS_SaharaOpenPortWithChipValidation--------------");
            try
            {
                phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                UpdateDebugWindow("Connecting to phone " + Port);
                // This overload fills Version, Ser_No, MSM_ID and PK_Hash by ref in a single call.
                phone.ConnectToServer_Sahara((UInt32)Port, ref Version, ref Ser_No, ref MSM_ID, ref PK_Hash, (int)mode, timeout);
                UpdateDebugWindow("Sahara protocol version supported by the device = " + Version);
                UpdateDebugWindow("MSM ID = " + MSM_ID);
                // The check runs only when EnableValidation is Yes. With reference 5 and a
                // reported MSM_ID of 7 the method returns false, and the port opened above is not
                // disconnected here.
                if ((EnableValidation == SelectOption.Yes) && (MsmIdReferenceVal != MSM_ID))
                {
                    UpdateDebugWindow("Reference ID " + MsmIdReferenceVal + " is not matched with MSM_ID " + MSM_ID);
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Has no try block, so an exception from the library call reaches the caller; otherwise
        /// the method always returns true.
        /// </summary>
        public bool QPHONEMS_SetEmmcLibMode(bool bIsQMSLLib)
        {
            UpdateDebugWindow("------------QPHONEMS_SetEmmcLibMode--------------");
            if (bIsQMSLLib)
                UpdateDebugWindow("Lib Mode QMSL");
            else
                UpdateDebugWindow("Lib Mode EMMCDWL");
            // true selects the source logged as QMSL and false the one logged as EMMCDWL. The
            // choice is stored on phone for later FireHose calls.
            phone.QPHONEMS_SetFireHoseLibSrc(bIsQMSLLib);
            return true;
        }

        /// <summary>
        /// Always forces QPHONEMS mode, whatever bUseQpst says, and then opens the given port with
        /// the FireHose call.
        /// </summary>
        [QTMTest(Description = "Test will NOT connect to QPST and uses only QPHONEMS. It expects a port number, -1 (auto detect) is supported only in QMSL Lib mode.")]
        public bool QPHONEMS_FireHoseOpenPort(int Port)
        {
            UpdateDebugWindow("------------QPHONEMS_FireHoseOpenPort--------------");
            try
            {
                // The mode has to be set before ConnectToServer_FireHose, because the connect uses
                // whichever mode is active on phone.
                phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                UpdateDebugWindow("Connecting to phone " + Port);
                phone.ConnectToServer_FireHose((UInt32)Port);
                return true;
            }
            catch (System.Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Portless FireHose variant: it sets QPHONEMS mode and lets the library pick the
        /// connection. Exceptions become false.
        /// </summary>
        public bool QPHONEMS_ConnectToServerSimple_FireHose()
        {
            UpdateDebugWindow("------------QPHONEMS_ConnectToServerSimple_FireHose--------------");
            try
            {
                phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                phone.ConnectToServerSimple_FireHose();
                return true;
            }
            catch (System.Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Wraps phone.IsPhoneConnected so that an exception comes back as false instead of
        /// propagating.
        /// </summary>
        public bool IsPhoneConnected()
        {
            SwDownloadErrCode = 0;
            try
            {
                return phone.IsPhoneConnected();
            }
            catch (System.Exception e)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Waits for COM iPortNumber to appear, connects to it, and then checks that the phone
        /// answers. On failure it sets ErrorInfo to PortNotFound or PhoneNotConnected.
        /// </summary>
        [QTMTest(Description = "Test will connect to QPST or non QPST. It expects a port number, -1 is not supported.")]
        public bool ConnectToServer()
        {
            SwDownloadErrCode = 0;
            // Stays false on both detected failure paths. Only the catch passes true to
            // Verify_Error_Type.
            bool ApiFailure = false;
            try
            {
                if (bUseQpst == SelectOption.No)
                {
                    phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                }

                if (bUseQpst == SelectOption.Yes)
                {
                    phone.SetLibraryMode(LibraryModeEnum.QPST_MODE);
                }

                //Added retries to find the intended port in case device is showing up after OS starts
                int intRetries = 20;
                // The port list is read once before the loop, and then again after each failed
                // check.
                string[] arrayCheckIfport = SerialPort.GetPortNames();

                bool portDetected = false;

                // At most 20 checks with a 1 s sleep after each miss, about 20 s in all. The 20th
                // miss still sleeps and re-reads the list once more without checking it.
                while (!portDetected && (intRetries > 0))
                {
                    intRetries--;
                    foreach (string p in arrayCheckIfport)
                    {
                        // The match is exact and case-sensitive, so port 7 matches "COM7" but not
                        // "COM07". Port -1 builds "COM-1", which never matches, so it fails after
                        // the retries.
                        if (p.Equals("COM" + iPortNumber))
                        {
                            portDetected = true;
                            break;
                        }
                    }
                    if (!portDetected)
                    {
                        UpdateDebugWindow("Did not find the intended port: " + iPortNumber + " retrying .. ");
                        Thread.Sleep(1000);
                        arrayCheckIfport = SerialPort.GetPortNames();
                    }
                }

                // Nothing has been opened at this point, so this path returns without calling
                // DisconnectServer.
                if (!portDetected)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_FOUND_ConnectToServer;
                    Verify_Error_Type(ApiFailure);
                    UpdateDebugWindow("Target port: " + iPortNumber + " was not found!");
                    this.ErrorInfo = "PortNotFound";
                    return false;
                }

                // Opens the connection only after the port has been seen in the OS list.
                phone.connectToServerAutoDetect((UInt32)iPortNumber, (UInt32)iComportTimeOut);

                // Want to verify the ms has come online and is usable
                // will wait 20 secs for ms.
                if (!VerifyPhoneConnect(20, 1000))
                {
                    UpdateDebugWindow("Phone is not connected: " + iPortNumber);
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_ConnectToServer;
                    Verify_Error_Type(ApiFailure);
                    // The port was opened by the connect call above, so it is closed here before
                    // reporting PhoneNotConnected.
                    phone.DisconnectServer();
                    this.ErrorInfo = "PhoneNotConnected";
                    return false;
                }
                else
                {
                    UpdateDebugWindow("Phone is connected to : " + iPortNumber);
                }
            }
            catch (System.Exception e)
            {
                // An exception leaves SwDownloadErrCode at 0; the failure shows only through
                // Verify_Error_Type(true) and the false return.
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries each port in a comma-separated list and reports the first one whose phone answers.
        /// Every probed port is disconnected again, so the caller must connect afterwards, for
        /// example with ConnectToServer, which reuses iPortNumber.
        /// </summary>
        [QTMTest(Description = "Test will work with QPST or PHONEMS")]
        public bool IdentifyDevicePort(string expectedPortInformation, out string portInfo)
        {
            portInfo = "";
            SwDownloadErrCode = 0;
            try
            {

                // The error code is set before throwing; the local catch keeps it, logs the
                // message and returns false.
                if (expectedPortInformation == null)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_INFO_IS_NULL;
                    throw new System.Exception("Expected port information can not be null");
                }

                if (expectedPortInformation.Length == 0)
                {

                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_PORT_INFORMATION;
                    throw new System.Exception("No port information provided");
                }

                // Empty pieces are skipped, so "3,5,,8" gives ports 3, 5 and 8, and "," gives an
                // empty list and a false return with code 0.
                string[] portInfoSplit = expectedPortInformation.Split(',');
                List<int> portList = new List<int>();
                foreach (string p in portInfoSplit)
                {
                    if (p.Length > 0)
                    {
                        // Convert.ToInt32 accepts surrounding spaces such as " 5". A piece like
                        // "COM3" throws FormatException, which ends the whole probe with false.
                        portList.Add(Convert.ToInt32(p));
                    }
                }

                // If a connect call throws for one port, the catch ends the loop, so the later
                // ports in the list are not tried.
                foreach (int p in portList)
                {
                    // Assigning the shared field means that after the loop iPortNumber holds
                    // either the port found or the last port tried.
                    iPortNumber = p;
                    if (bUseQpst == SelectOption.No)
                    {
                        phone.SetLibraryMode(LibraryModeEnum.QPHONEMS_MODE);
                    }

                    if (bUseQpst == SelectOption.Yes)
                    {
                        phone.SetLibraryMode(LibraryModeEnum.QPST_MODE);
                    }

                    // The port is verified with 5 attempts and a timeout of iComportTimeOut
                    // seconds converted to milliseconds.
                    phone.connectToServerAutoDetect((UInt32)iPortNumber, (UInt32)iComportTimeOut);

                    // Want to verify the ms has come online and is usable
                    if (!VerifyPhoneConnect(5, iComportTimeOut * 1000))
                    {
                        phone.DisconnectServer();
                    }
                    else
                    {
                        UpdateDebugWindow("Phone is connected with port: " + p.ToString());
                        // The port is closed even on success, so this method only identifies the
                        // port and does not leave a connection open.
                        phone.DisconnectServer();
                        portInfo = p.ToString();
                        // The port number is published both through portInfo and through the
                        // CONNECTED_PORT_INFO global variable.
                        SetGlobalVariable("CONNECTED_PORT_INFO", portInfo);
                        // Waits 300 ms after the disconnect before reporting success.
                        System.Threading.Thread.Sleep(300);
                        return true;
                    }
                }

                // No port answered. SwDownloadErrCode stays 0 and iPortNumber keeps the last port
                // tried.
                return false;
            }
            catch (System.Exception e)
            {
                // Unlike the other catches in this file, this one passes false, so the codes set
                // for null or empty input are reported as non-API failures.
                Verify_Error_Type(false);
                UpdateDebugWindow(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Closes the connection through the Sahara disconnect call. Exceptions are logged and
        /// returned as false.
        /// </summary>
        public bool DisconnectFromServer_Sahara()
        {
            UpdateDebugWindow("------------DisConnect To Sahara Server--------------");
            SwDownloadErrCode = 0;
            try
            {
                phone.DisconnectServer_Sahara();
                return true;
            }
            catch (System.Exception e)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Closes the connection through the FireHose disconnect call; exceptions are handled the
        /// same way as in the other disconnect methods.
        /// </summary>
        public bool DisconnectFromServer_FireHose()
        {
            UpdateDebugWindow("------------DisConnect To FireHose Server--------------");
            SwDownloadErrCode = 0;
            try
            {
                phone.DisconnectServer_FireHose();
                return true;
            }
            catch (System.Exception e)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Closes the connection made by connectToServerAutoDetect, the one ConnectToServer also
        /// closes with DisconnectServer.
        /// </summary>
        public bool DisconnectFromServer()
        {
            UpdateDebugWindow("------------DisConnect To Server--------------");
            SwDownloadErrCode = 0;
            try
            {
                UpdateDebugWindow("Attempting to disconnect from server");
                phone.DisconnectServer();
                UpdateDebugWindow("Successfully disconnected from server");
                return true;
            }
            catch (System.Exception e)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            // Reached only after an exception, since the try returns true on success.
            UpdateDebugWindow("Failed to disonnect from server");
            return false;
        }

        /// <summary>
        /// Closes every connection held by phone in a single call.
        /// </summary>
        public bool DisconnectFromAllServers()
        {
            UpdateDebugWindow("------------DisConnect From All Servers--------------");
            SwDownloadErrCode = 0;
            try
            {
                phone.DisconnectAllServers();
                return true;

            }
            catch (System.Exception e)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Checks that the phone is connected, turns on download message callbacks, and runs the
        /// multi-image upload with the file names and flags held in fields.
        /// </summary>
        [QTMTest(Description = "Test expects a QPST connection.")]
        public bool SB2MultiImageUpload()
        {
            SwDownloadErrCode = 0;
            bool ApiFailure = false;
            // This check comes before the try, so the finally, which uses phone, only runs once
            // phone is known to be non-null.
            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_SB2MultiImageUpload;
                Verify_Error_Type(ApiFailure);
                return false;
            }

            UpdateDebugWindow("------------------------SB2MultiImageUpload------------------------\r\n");
            try
            {

                // This calls phone's own IsPhoneConnected directly, so an exception from it goes
                // to the catch below rather than to this class's wrapper.
                if (!phone.IsPhoneConnected())
                {
                    UpdateDebugWindow("Phone is not connected correctly");
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_NOT_CONNECTED_CORRECTLY;
                    Verify_Error_Type(ApiFailure);
                    // Drops all connections before returning, so a retry has to connect again.
                    phone.DisconnectAllServers();
                    return false;
                }

                // Callbacks are switched on, and the method waits 500 ms before the upload starts.
                phone.EnableSwDownloadMessagesCallback(true);
                System.Threading.Thread.Sleep(500);


                // The SelectOption fields are passed as their numeric byte values, and armprgID as
                // an int.
                phone.UploadSB2MultiImage(swDirectoryName, sPartitionFileName, sDeviceBootLoader_FileName, sQFailSafeBootLoader_FileName, sOSBootLoader_FileName, sModem_FileName, sApps_FileName, sAppsBootLoader_FileName, sWinMobile_FileName, sDSP1FileName, sDSP2FileName, sMBR_FileName, sADSP_FileName, (byte)bUseEmergDL, (byte)bOverridePrtnTable, (byte)bUseTrustedMode, sSPC, (byte)bClearErrorLog, sStorageFile, (byte)bOverrideModelCheck, (byte)bSkipReset, (byte)bUseCustomArmProg, (int)armprgID);

                phone.EnableSwDownloadMessagesCallback(false);
                UpdateDebugWindow("-------------------------------------------------------------------");
                return true;
            }
            catch (System.Exception e)
            {
                ApiFailure = true;
                Verify_Error_Type(ApiFailure);
                UpdateDebugWindow(e.Message);
                return false;
            }
            finally
            {
                // Runs on every path after the null check, so callbacks end up off even if the
                // upload throws.
                phone.EnableSwDownloadMessagesCallback(false);
            }
        }

        /// <summary>
        /// Uploads the SB1 boot loaders through QPHONEMS_UploadSB1MultiImage, using only the
        /// parameters passed in; the same-named properties are hidden here. A device-side failure
        /// shows in QMSLErrorCode and SwDownloadErrorInfo, while SwDownloadErrCode stays 0.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadSB1BootLoader(string ARMPRGFileName, string PartitionFileName,string QCSecBootLoader_FileName, string QCSecBootLoaderHeader_FileName,
            string OEMSecBootLoader_FileName, string OEMSecBootLoaderHeader_FileName, bool OverridePrtnTable,
            bool UseTrustedMode, bool SkipGoToDownload, int SleepTimeToDOWNLOADmode, int SleepTimeToGOcommand)
        {
            SwDownloadErrCode = 0;
            bool ApiFailure = false;
            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1BootLoader;
                Verify_Error_Type(ApiFailure);
                return false;
            }

            UpdateDebugWindow("------------------------QPHONEMS_UploadSB1BootLoader------------------------\r\n");
            // The start time is taken before the try, so the finally can always compute
            // SwDownloadTestTime. The null-phone return above records no time.
            DateTime dtstart = DateTime.Now;
            try
            {
                // These counters are zeroed here, and only the throughput step after a successful
                // upload reads them.
                totalNumOfFiles = 0;
                totalFilesSizeBytes = 0;
                totalTimeSpentInMilliSecs = 0;
                swDownloadThroughput = 0;
                ClearCallBackLog();

                string errorInfo = "";
                UInt32 dwErrorCode = 0;
                // The library takes flags as bytes, so each bool maps to 1 when true and 0 when
                // false.
                byte _iOverridePrtnTable = 0;
                byte _iUseTrustedMode = 0;
                byte _iSkipGoToDownload = 0;

                if (OverridePrtnTable)
                    _iOverridePrtnTable = 1;
                if (UseTrustedMode)
                    _iUseTrustedMode = 1;
                if (SkipGoToDownload)
                    _iSkipGoToDownload = 1;


                // Converts seconds to milliseconds, for example 5 to 5000 and 3 to 3000. This
                // changes only the local parameters.
                SleepTimeToDOWNLOADmode = SleepTimeToDOWNLOADmode * 1000;
                SleepTimeToGOcommand = SleepTimeToGOcommand * 1000;

                // Slots with no input in this method, starting with PriBootLoader_FileName, get
                // null. dwErrorCode comes back by ref.
                phone.QPHONEMS_UploadSB1MultiImage(swDirectoryName, //string FolderPath,
                    ARMPRGFileName,         //string ARMPRGFileName,
                    PartitionFileName,      //string PartitionFileName,
                    null, //string PriBootLoader_FileName,
                    QCSecBootLoader_FileName,  //string QCSecBootLoader_FileName,
                    QCSecBootLoaderHeader_FileName,        //string QCSecBootLoaderHeader_FileName,
                    OEMSecBootLoader_FileName,  //string OEMSecBootLoader_FileName,
                    OEMSecBootLoaderHeader_FileName,          //string OEMSecBootLoaderHeader_FileName,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    _iOverridePrtnTable,    //byte OverridePrtnTable,
                    _iUseTrustedMode,       //byte UseTrustedMode,
                    _iSkipGoToDownload,     //byte SkipGoToDownload,
                    SleepTimeToDOWNLOADmode,//int SleepTimeToDOWNLOADmode,
                    SleepTimeToGOcommand,   //int SleepTimeToGOcommand,
                    ref dwErrorCode);

                // A returned code of 0 means success. In that case errorInfo is still "", so
                // SwDownloadErrorInfo is cleared.
                if (dwErrorCode == 0)
                {
                    UpdateDebugWindow(@"----------------------Software Download Completed-----------------------------");
                    this.SwDownloadErrorInfo = errorInfo;
                    this.QMSLErrorCode = (int)dwErrorCode;

                    // throughput calculation here.
                    if (calculateThroughput == SelectOption.Yes)
                    {
                        // Converts bytes to KB and milliseconds to seconds. For example, 10485760
                        // bytes in 5000 ms gives 10240 KB / 5 s = 2048 KB/s.
                        double byteToKb = 1024;
                        double milliToSec = 1000;
                        double bytesInKb = totalFilesSizeBytes / byteToKb;
                        double milliInSecs = totalTimeSpentInMilliSecs / milliToSec;

                        // Both sides are double, so a time of 0 gives Infinity, or NaN if the size
                        // is also 0, instead of throwing.
                        SwDownloadThroughput = bytesInKb / milliInSecs;

                        UpdateDebugWindow("TotalNumOfFiles: " + totalNumOfFiles);
                        UpdateDebugWindow("TotalFilesSizeBytesKB: " + bytesInKb);
                        UpdateDebugWindow("TotalTimeSpentInSecs: " + milliInSecs);
                        UpdateDebugWindow("Throughput KB/Secs: " + swDownloadThroughput + "KB/Sec");
                    }
                    return true;
                }
                else
                {
                    // The error text is fetched from the library only after a failure, and the
                    // callback log is saved to sCallBackInfo. The method then falls through to
                    // return false.
                    this.QMSLErrorCode = (int)dwErrorCode;
                    phone.GetLastSoftwareDownloadErrorInfo(ref errorInfo);
                    UpdateDebugWindow("Failed to program the device: " + errorInfo + " ErrorCode: " + DisplayInfoOnSwDownloadErrorCode(QMSLErrorCode));
                    this.SwDownloadErrorInfo = errorInfo;
                    RecordCallBacks(out this.sCallBackInfo);
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are reported as API failures, and the callback log is saved as on the
                // error-code path.
                ApiFailure = true;
                Verify_Error_Type(ApiFailure);
                UpdateDebugWindow(e.Message);
                RecordCallBacks(out this.sCallBackInfo);
            }
            finally
            {
                // Runs on success too, so SwDownloadTestTime covers every run that reached the
                // try.
                DateTime dtend = DateTime.Now;
                TimeSpan timeSpant = dtend.Subtract(dtstart);
                SwDownloadTestTime = timeSpant.TotalSeconds;
                UpdateDebugWindow("Total Test Time: " + timeSpant.TotalSeconds);
            }
            // Reached after either a non-zero dwErrorCode or an exception.
            return false;
        }
        
    }

}
