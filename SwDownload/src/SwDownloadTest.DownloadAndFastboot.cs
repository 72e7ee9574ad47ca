/*
 * Test steps that drive a phone through the QMSL `phone` object and through the fastboot
 * command-line tool. They back up NV data to a QCN file, query status and version, and download
 * ArmPrg, partition, hex and CEFS images. They also reset the device, erase eMMC sectors, set up
 * retries and tokens, check serial ports, flash or reboot over fastboot and control QMSL logging.
 * Most steps reset the shared SwDownloadErrCode, set a specific code on failure and pass it
 * through Verify_Error_Type, then log through UpdateDebugWindow and return true or false instead
 * of throwing. The fastboot steps build a command line from the tool path, "-s" and the device
 * token, run it through an ExecuteCommand variant and judge success by matching the output against
 * the fastbootFlashRegular or fastbootRebootRegular patterns.
 */
using System;

using System.IO;

using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using QC.QMSLPhone;

namespace SwDownload
{
    #region SwDownloadTest

    /// <summary>
    /// This test grouping is used to illustrate and test the QMSL.Phone.SwDownload namespace.
    /// </summary>
    public partial class SwDownloadTest : QSPRTest {

        #region Test Methods

        /// <summary>
        /// Backs up NV data to a QCN file whose name may get port, panel and serial suffixes.
        /// Returns false with SwDownloadErrCode 1169 if no phone connects. Other failures return
        /// false with the exception message in codeStringVal.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_BackupNVFromMobileToQCN(string targetFileLocation, bool enableDebugMessages, SelectOption addPortNumToFile, SelectOption addSnToFile, SelectOption addDefaultSnIfSnNotAvailable, SelectOption addPanelNumber, out int resultCode, out string codeStringVal, out string callBackLog)
         {
            // iresultCode starts at -1, so a failure before the QMSL backup call reports -1 in
            // resultCode. A successful run always returns resultCode 0, whatever value the backup
            // call left in iresultCode.
            int iresultCode = -1;
            resultCode = 0;
            callBackLog = "";
            codeStringVal = "";
            try
            {
                // Clearing first means the log copied into callBackLog on failure holds only
                // callbacks from this backup.
                ClearCallBackLog();
                UpdateDebugWindow("Downloading QCN file : " + targetFileLocation);

                if (!VerifyPhoneConnect(20, 1000))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_BACKUPNVFROMMOBILETOQCN;
                    Verify_Error_Type(true);
                    // This return sits inside the try, so the finally block still runs and
                    // disables the NV item callbacks. On this path resultCode stays 0 and
                    // codeStringVal stays empty; only SwDownloadErrCode tells the cause.
                    return false;
                }

                string path;
                string file;
                string sPanelNumber;
                // QPST_BATCHFILE_PORT_TO_FILENAME
                if (addPortNumToFile == SelectOption.Yes)
                {
                    // Every suffix goes in at the same first dot, so suffixes pile up in step
                    // order. Port 5, panel 2 and serial S1 turn "nv.qcn" into "nv52S1.qcn", the
                    // name QPHONEMS_UploadQcnFileToPhone looks for. Reordering these blocks
                    // changes the file name.
                    path = System.IO.Path.GetDirectoryName(targetFileLocation);
                    file = System.IO.Path.GetFileName(targetFileLocation);
                    // Only the file name part is edited, so dots in directory names don't matter.
                    // With "nv.backup.qcn" and port 5 the result is "nv5.backup.qcn". A name with
                    // no dot gives IndexOf -1, Insert then throws ArgumentOutOfRangeException, and
                    // the catch returns false.
                    file = file.Insert(file.IndexOf('.'), iPortNumber.ToString());
                    targetFileLocation =  System.IO.Path.Combine(path, file);
                }

                // QPST_BATCHFILE_ADD_PANEL
                if (addPanelNumber == SelectOption.Yes)
                {
                    path = System.IO.Path.GetDirectoryName(targetFileLocation);
                    file = System.IO.Path.GetFileName(targetFileLocation);
                    sPanelNumber = "";
                    // GetGlobalVariable writes sPanelNumber through its out parameter, replacing
                    // the empty preset. An empty DUT_INDEX leaves the file name unchanged and only
                    // logs.
                    GetGlobalVariable("DUT_INDEX", out sPanelNumber);
                    if (sPanelNumber.Length > 0)
                    {
                        // The panel goes in after any port suffix, at the same spot: "nv5.qcn"
                        // with panel 2 becomes "nv52.qcn".
                        file = file.Insert(file.IndexOf('.'), sPanelNumber);
                        targetFileLocation =  System.IO.Path.Combine(path, file);
                        UpdateDebugWindow("Failed to find the the Panel (DUT_INDEX): " + targetFileLocation);
                    }
                    else
                    {
                        UpdateDebugWindow("Failed to find the the Panel (DUT_INDEX)");
                    }
                }

                // QPST_BATCHFILE_SERIALNO_TO_FILENAME
                if (addSnToFile == SelectOption.Yes)
                {
                    path = System.IO.Path.GetDirectoryName(targetFileLocation);
                    file = System.IO.Path.GetFileName(targetFileLocation);
                    sPanelNumber = "";

                    // sPanelNumber is reused here to hold the serial number read from the SN
                    // global.
                    GetGlobalVariable("SN", out sPanelNumber);
                    if (sPanelNumber.Length > 0)
                    {
                        // addDefaultSnIfSnNotAvailable only matters inside this branch, so it has
                        // no effect when addSnToFile is not Yes.
                        file = file.Insert(file.IndexOf('.'), sPanelNumber);
                        targetFileLocation =  System.IO.Path.Combine(path, file);
                    }
                    else if (addDefaultSnIfSnNotAvailable == SelectOption.Yes)
                    {
                        // use N00000000 by default when there is no serial number available.
                        file = file.Insert(file.IndexOf('.'), "N00000000");
                        // The default serial is used only when SN is empty and the default option
                        // is Yes. Otherwise an empty SN leaves the name unchanged, e.g. "nv52.qcn"
                        // stays "nv52.qcn".
                        targetFileLocation =  System.IO.Path.Combine(path, file);
                    }
                }


                // Create the directory if it does not exist.
                if (!Directory.Exists(Path.GetDirectoryName(targetFileLocation)))
                {
                    // CreateDirectory builds every missing level of the path. targetFileLocation
                    // needs a directory part: for a bare file name GetDirectoryName returns an
                    // empty string, CreateDirectory throws on it, and the catch returns false.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFileLocation));
                }

                if (enableDebugMessages)
                {
                    // Callbacks are turned on before the backup so that NV item messages raised
                    // during it reach the callback log. The finally block turns them off on every
                    // exit path.
                    phone.EnableQcnNvItemCallBacks();
                }

                // iresultCode is passed by ref so the catch can report whatever value this call
                // left in it when it throws.
                phone.BackupNVFromMobileToQCN(targetFileLocation, ref iresultCode);

                UpdateDebugWindow("Done downloading the qcn file: " + targetFileLocation);
                return true;
            }
            catch (Exception ex)
            {
                // Three outputs describe a failure: resultCode takes the backup call's result
                // code, codeStringVal takes the exception text, and callBackLog takes the recorded
                // callbacks.
                resultCode = iresultCode;
                codeStringVal = ex.Message;
                UpdateDebugWindow(ex.Message);
                // RecordCallBacks copies the log gathered since ClearCallBackLog into callBackLog.
                // On success callBackLog stays empty.
                RecordCallBacks(out callBackLog);
                return false;
            }
            finally
            {
                // Runs after success, after the early no-connection return and after an exception,
                // so callbacks never stay enabled past this method.
                phone.DisableQcnNvItemCallBacks();
            }
         }

        /// <summary>
        /// Returns true when CheckPhoneStatus completes within timeOutMilliSecs, and false when it
        /// throws. iMode carries a matching text for the log.
        /// </summary>
        [QTMTest(Description = "Checks the state of the device.")]
        public bool CheckDeviceStatus(int timeOutMilliSecs, out string iMode)
        {
            SwDownloadErrCode = 0;
           
            iMode = "";
             UpdateDebugWindow("----------------CheckDeviceStatus------------------");

            try
            {
                try
                {
                    phone.CheckPhoneStatus(timeOutMilliSecs);
                    iMode = "In e Download Mode";
                    UpdateDebugWindow(iMode);
                    return true;
                }
                catch
                {
                    // The bare catch takes every exception from CheckPhoneStatus, including a
                    // timeout. This path returns false with SwDownloadErrCode still 0 and without
                    // calling Verify_Error_Type.
                    iMode = "Not in e Download Mode";
                    UpdateDebugWindow(iMode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_CHECKDEVICESTATUS;
                Verify_Error_Type(false);
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Uses QMSL to read and record the phone's software version information.
        /// </summary>
        /// <returns><b>True</b> if the Software version can be retreived figured; otherwise <b>false</b>.</returns>
        [QTMTest(Description = "Displays and records the version.")]
        public bool DisplayVersion()
        {
            // swVersion and compileDate are members, cleared so that GetPhoneVersionInfo fills
            // them by ref. There is no try block, so an exception from that call goes straight to
            // the caller.
            swVersion = "";
            compileDate = "";
            SwDownloadErrCode = 0;

            bool bErrorType = false;


            phone.GetPhoneVersionInfo(ref swVersion, ref compileDate);
           
            // The version is checked before the date. An empty version returns false with the
            // version error code, and the date is not checked.
            if (swVersion.Length > 0)
            {
                UpdateDebugWindow("Phone Version: " + swVersion);
            }
            else
            {
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PHONE_VERSION;
                Verify_Error_Type(bErrorType);
                return false;
            }

            if (compileDate.Length > 0)
            {
                UpdateDebugWindow("Compile Date: " + compileDate);
            }
            else
            {
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_COMPILE_DATE;
                Verify_Error_Type(bErrorType);
                return false;
            }
            // The public SWVersion and CompileDate are updated only after both values are
            // non-empty, so a failed read leaves their earlier values in place.
            SWVersion = swVersion;
            CompileDate = compileDate;

            return true;
        }

        /// <summary>
        /// Joins sDirectoryName and sFilename and checks that both exist before handing the full
        /// path to the phone. Every failure is logged and returns false; SwDownloadErrCode is not
        /// touched.
        /// </summary>
        public bool QPHONEMS_SaharaArmPrgDownload(string sDirectoryName, string sFilename)
        {
            UpdateDebugWindow("----------------QPHONEMS_SaharaArmPrgDownload-----------------\r\n");
           try
           {
               if (!Directory.Exists(sDirectoryName))
               {
                   throw new Exception("Directory :" + sDirectoryName + "does not exists");
               }
               string sFileNameOnly = sFilename;
               // For example "C:\dl" and "prog.mbn" give "C:\dl\prog.mbn". If sFilename is rooted,
               // Path.Combine returns it unchanged. The bare name is kept for the error message.
               sFilename = System.IO.Path.Combine(sDirectoryName, sFilename);
               if (!File.Exists(sFilename))
               {
                   throw new Exception("File :" + sFileNameOnly + "does not exists in the Directory " + sDirectoryName);
               }
               
               UpdateDebugWindow("Starting QPHONEMS_SaharaArmPrgDownload\r\n");
               // Any exception from the phone call lands in the catch below, which logs it and
               // returns false.
               phone.QPHONEMS_SaharaArmPrgDownload(sFilename);
               UpdateDebugWindow("SaharaArmPrgDownload succeeded\r\n");
               return true;
           }
           catch (Exception ex)
           {
               UpdateDebugWindow(ex.Message);
               return false;
           }
        }

        /// <summary>
        /// Resolves the ArmPrg, partition table and up to ten partition file names against the
        /// BINARY_IMAGE_FOLDER_PATH global, then passes all of them, with the partition names
        /// unchanged, to the phone in one call.
        /// </summary>
        public bool QPHONEMS_DownloadUserPartitions(string pArmPrgPath, string sPartitionTableFileName, string PartitionName1, string PartitionFile1,
            string PartitionName2, string PartitionFile2, string PartitionName3, string PartitionFile3, string PartitionName4, string PartitionFile4,
            string PartitionName5, string PartitionFile5, string PartitionName6, string PartitionFile6, string PartitionName7, string PartitionFile7,
            string PartitionName8, string PartitionFile8, string PartitionName9, string PartitionFile9, string PartitionName10, string PartitionFile10,
            int NumberOfPartitionFiles)
        {
            UpdateDebugWindow("---------------QPHONEMS_DownloadUserPartitions-------------\r\n");
            bool bErrorType = false;
            try
            {
                string sBinaryImageFolder = "";
                // The folder must exist even when every file argument is empty; otherwise the
                // method fails before calling the phone.
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out sBinaryImageFolder);
                if (Directory.Exists(sBinaryImageFolder))
                {
                    // Empty arguments stay empty, so unused slots reach the phone as "". A
                    // non-empty name is joined to the folder: "C:\img" and "boot.img" give
                    // "C:\img\boot.img". A rooted name comes back from Path.Combine unchanged.
                    if (pArmPrgPath != "")
                    {
                        pArmPrgPath = Path.Combine(sBinaryImageFolder, pArmPrgPath);
                    }
                    if (sPartitionTableFileName != "")
                    {
                        sPartitionTableFileName = Path.Combine(sBinaryImageFolder, sPartitionTableFileName);
                    }
                    if (PartitionFile1 != "")
                    {
                        PartitionFile1 = Path.Combine(sBinaryImageFolder, PartitionFile1);
                    }
                    if (PartitionFile2 != "")
                    {
                        PartitionFile2 = Path.Combine(sBinaryImageFolder, PartitionFile2);
                    }
                    if (PartitionFile3 != "")
                    {
                        PartitionFile3 = Path.Combine(sBinaryImageFolder, PartitionFile3);
                    }
                    if (PartitionFile4 != "")
                    {
                        PartitionFile4 = Path.Combine(sBinaryImageFolder, PartitionFile4);
                    }
                    if (PartitionFile5 != "")
                    {
                        PartitionFile5 = Path.Combine(sBinaryImageFolder, PartitionFile5);
                    }
                    if (PartitionFile6 != "")
                    {
                        PartitionFile6 = Path.Combine(sBinaryImageFolder, PartitionFile6);
                    }
                    if (PartitionFile7 != "")
                    {
                        PartitionFile7 = Path.Combine(sBinaryImageFolder, PartitionFile7);
                    }
                    if (PartitionFile8 != "")
                    {
                        PartitionFile8 = Path.Combine(sBinaryImageFolder, PartitionFile8);
                    }
                    if (PartitionFile9 != "")
                    {
                        PartitionFile9 = Path.Combine(sBinaryImageFolder, PartitionFile9);
                    }
                    if (PartitionFile10 != "")
                    {
                        PartitionFile10 = Path.Combine(sBinaryImageFolder, PartitionFile10);
                    }
                }
                else
                {
                    // The error code is set and Verify_Error_Type(false) is called before the
                    // throw. The catch below only logs and returns false.
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS;
                    Verify_Error_Type(bErrorType);
                    throw new Exception("Directory: " + sBinaryImageFolder + " does not exists!");
                }

                // NumberOfPartitionFiles is passed as given; this method does not compare it with
                // how many name and file pairs are non-empty.
                phone.QPHONEMS_DownloadUserPartitions(pArmPrgPath, sPartitionTableFileName, PartitionName1, PartitionFile1,
                    PartitionName2, PartitionFile2, PartitionName3, PartitionFile3, PartitionName4, PartitionFile4,
                    PartitionName5, PartitionFile5, PartitionName6, PartitionFile6, PartitionName7, PartitionFile7,
                    PartitionName8, PartitionFile8, PartitionName9, PartitionFile9, PartitionName10, PartitionFile10,
                    NumberOfPartitionFiles);
                UpdateDebugWindow("QPHONEMS_DownloadUserPartitions succeeded\r\n");
                return true;
            }
            catch(Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Uploads a hexfile to the phone using QMSL.
        /// </summary>
        /// <returns>True if the upload was successful; false otherwise.</returns>
        [QTMTest(Description = "Test requires a QPST connection")]
        public bool UploadHexFile()
        {
            UpdateDebugWindow("------------UploadHexFile--------------");
            // The upload takes its directory, file name, SPC, option flags and restore name from
            // member fields set outside this method. Each flag is cast to byte for the QMSL call.
            SwDownloadErrCode = 0;

            try
            {
                UpdateDebugWindow("Uploading :" + sHexFileName);
                // The download message callback is enabled, followed by a 500 ms pause, before the
                // upload starts.
                phone.EnableSwDownloadMessagesCallback(true);
                System.Threading.Thread.Sleep(500);
                phone.UploadHexFile(swDirectoryName, sHexFileName, sSPC, (byte)bClearErrorLog, (byte)bOverrideModelCheck,
                    (byte)bSkipReset, (byte)bUseCustomArmProg, (byte)bUploadArmProg, (byte)bDoAutoRestoreBackup, sAutoRestoreBackupName);

                phone.EnableSwDownloadMessagesCallback(false);
                return true;
            }
            catch (Exception ex)
            {
                phone.EnableSwDownloadMessagesCallback(false);
                // SwDownloadErrCode is not set on this path, so Verify_Error_Type sees the 0 set
                // at the start.
                Verify_Error_Type(true);
                UpdateDebugWindow("Exception :" + ex.Message);
            }
            finally
            {
                // The finally block also disables the callback, so it is off whichever way the
                // method leaves.
                phone.EnableSwDownloadMessagesCallback(false);
            }
            // Reached only after the catch, so any exception returns false.
            return false;
        }
        /// <summary>
        /// Downloads a single EFS file from the phone using QMSL.
        /// </summary>
        /// <returns>True if the downloads was successful; false otherwise.</returns>
        [QTMTest(Description = "Test requires a QPST connection")]
        public bool DownloadCEFSFile()
        {

            // The file to download comes from the sLocalFile member. The callback is enabled with
            // a 300 ms pause first, and the finally block disables it on both paths.
            SwDownloadErrCode = 0;
            try
            {
                UpdateDebugWindow("Downloading CEFS File: " + sLocalFile);
                phone.EnableSwDownloadMessagesCallback(true);
                System.Threading.Thread.Sleep(300);
                phone.DownloadCEFSFile(sLocalFile);
                UpdateDebugWindow("Successfully downloaded the CEFS file: " + sLocalFile);
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
                return false;
            }
            finally
            {
                phone.EnableSwDownloadMessagesCallback(false);
            }

        }
       
        /// <summary>
        /// milliSecWaitAfterReset is passed straight to ResetPhone. On failure
        /// Verify_Error_Type(true) runs with SwDownloadErrCode at 0.
        /// </summary>
        public bool Reset(int milliSecWaitAfterReset)
        {
            SwDownloadErrCode = 0;
            try
            {
                phone.ResetPhone(milliSecWaitAfterReset);
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The streaming download reset always uses a fixed 5000 ms value.
        /// </summary>
        public bool QPHONEMS_StrmDownload_Reset()
        {
            SwDownloadErrCode = 0;
            try
            {
                phone.QPHONEMS_StrmDownload_Reset(5000);
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }


        /// <summary>
        /// The download-mode reset always uses a fixed 5000 ms value; success and failure are both
        /// logged.
        /// </summary>
        public bool QPHONEMS_Dload_Reset()
        {
            SwDownloadErrCode = 0;

            UpdateDebugWindow("------------------------QPHONEMS_DLoad_Reset------------------------\r\n");
            try
            {
                phone.QPHONEMS_DLoad_Reset(5000);
                UpdateDebugWindow("The device has reset successfully ");
             
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
               
            }
            return false;
        }

        public bool QPHONEMS_DloadVersionReq()
        {
            UpdateDebugWindow("------------------------QPHONEMS_DLoadVersionReq------------------------\r\n");
            // Clearing first means sCallBackInfo holds only callbacks raised by this version
            // request, which uses a fixed 2000 ms value.
            ClearCallBackLog();
            try
            {
               
                // The log is read after the request, so on success sCallBackInfo holds what the
                // request logged; on failure it is read in the catch below.
                phone.QPHONEMS_DLoadVersionReq(2000);
                RecordCallBacks(out sCallBackInfo);
                UpdateDebugWindow("The device has retrieved the version successfully ");

                
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
                // The failure path also copies the log into sCallBackInfo, so both outcomes leave
                // the request's callbacks there.
                RecordCallBacks(out sCallBackInfo);
            }
            return false;
        }


        /// <summary>
        /// Passes the timeout, start sector and sector count straight to EraseEMMCSectors. A
        /// failure only logs: SwDownloadErrCode stays 0 and Verify_Error_Type is not called.
        /// </summary>
        public bool QPHONEMS_EraseEMMC(int timeoutMilliSecs, int Sector, int NoOfSectors)
        {
            SwDownloadErrCode = 0;
            UpdateDebugWindow("----------------QPHONEMS_EraseEMMC------------------------------------\r\n");

            try
            {
                phone.EraseEMMCSectors(timeoutMilliSecs, Sector, NoOfSectors);
                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
                return false;
            }
        }

         /// <summary>
         /// Setup parameters which are used to configure streaming download retries.
         /// </summary>
         [QTMTest(Description = "Setup parameters which are used to configure streaming download retries.")]
        public bool QPHONEMS_SetupStrmDlRetries(int SleepTimeToRetryHello,
            int MaxTreisToHello,
            int SleepTimeToRetryNop,
            int MaxTriesToNop)
        {
            // The four retry values are passed to QMSL unchanged. They are logged only after the
            // call succeeds, so a failed setup leaves just the exception text in the log.
            SwDownloadErrCode = 0;

            UpdateDebugWindow("------------------------QPHONEMS_SetupStrmDlRetries------------------------\r\n");

            try
            {
                phone.QPHONEMS_SetupStrmDlRetries(SleepTimeToRetryHello, MaxTreisToHello, SleepTimeToRetryNop, MaxTriesToNop);
                UpdateDebugWindow(string.Format("Setup the parameters to be\r\nSleepTimeToRetryHello: {0}\r\nMaxTreisToHello: {1}\r\nSleepTimeToRetryNop: {2}\r\nMaxTriesToNop: {3}\r\n", SleepTimeToRetryHello, MaxTreisToHello, SleepTimeToRetryNop, MaxTriesToNop));
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Logs the token and passes it unchanged to QPHONEMS_SetFactoryToken; a failure logs the
        /// exception text and returns false.
        /// </summary>
        public bool QPHONEMS_SetFactoryToken(string token)
        {

            SwDownloadErrCode = 0;

            UpdateDebugWindow("------------------------Util_LogicalDriveToPhysicalDrive------------------------\r\n");
            try
            {
                UpdateDebugWindow("Setting the token to be " + token);
                phone.QPHONEMS_SetFactoryToken(token);
                return true;
            }
            catch (Exception ex)
            {
                Verify_Error_Type(true);
                UpdateDebugWindow(string.Format("Failed to set the token {0}", ex.Message));
            }
            return false;
        }

        public bool CheckIfPortExists(int portNumber)
        {
            bool bErrorType = false;

            SwDownloadErrCode = 0;
            try
            {
                UpdateDebugWindow("------------------------Util_LogicalDriveToPhysicalDrive------------------------\r\n");
                UpdateDebugWindow("*****Port number is " + portNumber);
               
                // Port numbers map to Windows serial names: 5 becomes "COM5". Zero or negative
                // numbers go to the else branch.
                if (portNumber > 0)
                {
                    string strPortNumber = "COM" + portNumber.ToString();
                    // GetPortNames lists the serial port names present on the system when it is
                    // called; each one is logged as it is checked.
                    string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                    UpdateDebugWindow("Looking for port " + strPortNumber);
                    
                    foreach (string port in ports)
                    {
                        UpdateDebugWindow(string.Format("Port Detected {0}", port));
                        // CompareTo returning 0 needs the detected name to equal the built name
                        // exactly. The first match returns true at once.
                        if (port.CompareTo(strPortNumber) == 0)
                        {
                            UpdateDebugWindow("Target Port Match found!");
                            return true;
                        }

                    }
                    // With no match, the code is set and Verify_Error_Type(false) runs, then
                    // control falls through to return false.
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_PORT;
                    Verify_Error_Type(bErrorType);
                    UpdateDebugWindow("Failed to find the target port " + strPortNumber);

                   
                }
                else
                {
                    // The throw sends control to the catch, which calls Verify_Error_Type(false)
                    // with this code and logs the message.
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_PORT_NOT_GREATER_THAN_ZERO;
                    throw new Exception("PortNumber needs to be > 0");
                }
                

            }
            catch (Exception ex)
            {
                Verify_Error_Type(bErrorType);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Flashes the same set of files as UploadAPImageUsingFastBoot, but runs each command
        /// through ExecuteCommand_Asynch with separate process-exit and response timeouts. On
        /// failure it only logs: it does not set SwDownloadErrCode or call Verify_Error_Type.
        /// </summary>
        public bool UploadAPImageUsingFastBoot_Asynch(string token,
            string fastbootToolDirectory,
            string apImageDirectory,
            string commaDelimitedFileNames,
            int timeout_CmdProcessExit_InSecs,
            int timeout_WaitCommandResponse_InSecs,
            out double TotalTimeInSecs,
            out double TotalFileSizeMB,
            out double ThroughputForAllFiles)
        {

            TotalTimeInSecs = 0.0;
            TotalFileSizeMB = 0.0;
            ThroughputForAllFiles = 0.0;

            // Timeouts come in seconds and are turned into milliseconds, e.g. 30 becomes 30000.
            int timeoutInMilliSecs_CmdProcessExit = timeout_CmdProcessExit_InSecs * 1000;
            int timeoutInMilliSecs_CmdResponse = timeout_WaitCommandResponse_InSecs * 1000;

            double fileTimeInSecs;
            double fileSizeInMB;
            double DownloadTimeForAllFilesInSecs;
            double totalFileSizeInMB;
            // fastbootOutput is a member shared by the fastboot methods. It is cleared here and
            // again before each file's command.
            fastbootOutput = "";
            try
           {
            
               UpdateDebugWindow("------------UploadAPImageUsingFastBoot_Asynch--------------");

               DownloadTimeForAllFilesInSecs = 0;
               totalFileSizeInMB = 0;

               string strFastBootExe = "fastboot";

           
               // An empty token stops the method, since every command targets a device with "-s
               // token". An empty fastbootToolDirectory is allowed and leaves the plain name
               // "fastboot".
               if (token.Length == 0)
               {
                   throw new  System.Exception("Incorrect Token provided!");
               }

               if (fastbootToolDirectory.Length > 0)
               {
                   if (!Directory.Exists(fastbootToolDirectory))
                   {
                       throw new System.Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                   }
               }

               if (!Directory.Exists(apImageDirectory))
               {
                   throw new System.Exception("APImageDirectory Tool Directory does not exists! " + apImageDirectory);
               }

               if (commaDelimitedFileNames.Length == 0)
               {
                   throw new System.Exception("Comma delimited file name field is empty " + commaDelimitedFileNames);
               }

               // With a tool directory, the full path is wrapped in quotes: "C:\fb" and token
               // "abc123" give "\"C:\fb\fastboot\" -s abc123".
               if (fastbootToolDirectory.Length > 0)
               {
                   strFastBootExe = Path.Combine(fastbootToolDirectory, strFastBootExe);
                   strFastBootExe =strFastBootExe.Insert(0, "\"");
                   strFastBootExe += "\"";
               }

               strFastBootExe += " -s ";
               strFastBootExe += token;

               // Entries are not trimmed, so "boot.img, system.img" yields " system.img", whose
               // short name " system" matches none of the known names.
               string[] delimitedFiles = commaDelimitedFileNames.Split(',');

               if (delimitedFiles.Length == 0)
               {
                   throw new System.Exception("Failed to get the file names !");
               }

               string runCommand;
               string actionParam = "";
               string shortFileName = "";
               string sApImageFileName = "";


               for (int i = 0; i < delimitedFiles.Length; i++)
               {
                   // Choose a parameter to invoke Fastboot with.
                   shortFileName = delimitedFiles[i];
                   // The short name is everything before the first dot, lower-cased: "System.img"
                   // becomes "system". An entry with no dot makes Substring throw
                   // ArgumentOutOfRangeException, which ends the loop and returns false.
                   shortFileName = delimitedFiles[i].Substring(0, delimitedFiles[i].IndexOf('.'));
                   shortFileName = shortFileName.ToLower();

                   // The six known names each map to "flash <name>". Any other name is logged as
                   // ignored and keeps the empty actionParam left by the previous iteration's
                   // reset.
                   if (shortFileName.CompareTo("boot") == 0)
                   {
                       actionParam = "flash boot";
                   }
                   else if (shortFileName.CompareTo("system") == 0)
                   {
                       actionParam = "flash system";
                   }
                   else if (shortFileName.CompareTo("userdata") == 0)
                   {
                       actionParam = "flash userdata";
                   }
                   else if (shortFileName.CompareTo("persist") == 0)
                   {
                       actionParam = "flash persist";
                   }
                   else if (shortFileName.CompareTo("recovery") == 0)
                   {
                       actionParam = "flash recovery";
                   }
                   else if (shortFileName.CompareTo("splash") == 0)
                   {
                       actionParam = "flash splash";
                   }
                   else
                   {
                       UpdateDebugWindow("Ignoring the Un-recognized file type " + delimitedFiles[i]);
                   }

                   // Existence is checked on the unquoted path, while the command uses the quoted
                   // copy. A missing file throws and stops the loop; files flashed in earlier
                   // iterations stay flashed.
                   sApImageFileName = Path.Combine(apImageDirectory, delimitedFiles[i]);                   
                   string SApImageFileName = "\"" + sApImageFileName + "\"";

                   if (!File.Exists(sApImageFileName))
                   {
                       throw new System.Exception("Failed to locate the file " + sApImageFileName);
                   }

                   runCommand = strFastBootExe + " " + actionParam + " " + SApImageFileName;

                   UpdateDebugWindow("Executing the command " + runCommand);
                   fastbootOutput = "";
                   // The output must match fastbootFlashRegular. A mismatch throws, so the
                   // remaining files are not flashed.
                   string output = ExecuteCommand_Asynch(runCommand, timeoutInMilliSecs_CmdProcessExit, timeoutInMilliSecs_CmdResponse);

                   if (!System.Text.RegularExpressions.Regex.IsMatch(output, fastbootFlashRegular))
                   {
                       throw new System.Exception("Failed to program the command " + runCommand);
                   }

                   fileTimeInSecs = 0;
                   fileSizeInMB = 0;
                   // FastBootThroughput returns size in MB first (fileSizeInMB) and time in seconds
                   // second (fileTimeInSecs), matching the log line below.
                   FastBootThroughput(output, sApImageFileName, out fileSizeInMB, out fileTimeInSecs);
                   UpdateDebugWindow(string.Format("File: {0}\r\nSize: {1} MB\r\nDownload Time: {2} Secs\r\n", sApImageFileName, fileSizeInMB, fileTimeInSecs));
                   DownloadTimeForAllFilesInSecs += fileTimeInSecs;
                   totalFileSizeInMB += fileSizeInMB;
                   // Resetting actionParam keeps an unrecognized file from reusing the previous
                   // file's flash action.
                   actionParam = sApImageFileName = "";
               }

               // For example, 10 MB in 2 s plus 30 MB in 6 s gives 40 / 8 = 5 MB/s. A total time
               // of 0 makes double division yield Infinity or NaN instead of throwing.
               double throughput = totalFileSizeInMB/DownloadTimeForAllFilesInSecs;

               UpdateDebugWindow(string.Format("Total File Size: {0:0.##} MB\r\nTotal Time: {1:0.##} Secs\r\nTotal Throughput: {2:0.##} MB/Secs\r\n", totalFileSizeInMB,DownloadTimeForAllFilesInSecs,throughput));

               // The out totals are set only after every file succeeds; any failure leaves them at
               // 0.0.
               TotalTimeInSecs = DownloadTimeForAllFilesInSecs;
               TotalFileSizeMB = totalFileSizeInMB;
               ThroughputForAllFiles = throughput;

           
               return true;

           }
           catch(Exception ex)
           {
               UpdateDebugWindow(ex.Message);
           }
           return false;
        }

         
        /// <summary>
        /// Flashes each file in commaDelimitedFileNames with "fastboot -s token flash
        /// &lt;name&gt;", using ExecuteCommand with one timeout. Each validation or output check
        /// sets its own SwDownloadErrCode before throwing, and the catch passes it to
        /// Verify_Error_Type(false).
        /// </summary>
        public bool UploadAPImageUsingFastBoot(string token, 
            string fastbootToolDirectory,
            string apImageDirectory,
            string commaDelimitedFileNames,
            int timeoutInSecs,
            out double TotalTimeInSecs,
            out double TotalFileSizeMB,
            out double ThroughputForAllFiles)
        {

            TotalTimeInSecs = 0.0;
            TotalFileSizeMB = 0.0;
            ThroughputForAllFiles = 0.0;

            // timeoutInSecs is used as a per-command limit in milliseconds, e.g. 60 becomes 60000.
            int timeoutInMilliSecs = timeoutInSecs * 1000;

            double fileTimeInSecs;
            double fileSizeInMB;
            double DownloadTimeForAllFilesInSecs;
            double totalFileSizeInMB;
            SwDownloadErrCode = 0;
            bool bErrorType = false;
            fastbootOutput = "";
            try
            {

                UpdateDebugWindow("------------UploadAPImageUsingFastBoot--------------");

                DownloadTimeForAllFilesInSecs = 0;
                totalFileSizeInMB = 0;

                string strFastBootExe = "fastboot";


                if (token.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_UploadAPImageUsingFastboot;
                    throw new System.Exception("Incorrect Token provided!");
                }

                if (fastbootToolDirectory.Length > 0)
                {
                    if (!Directory.Exists(fastbootToolDirectory))
                    {
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_UploadAPImageUsingFastboot;
                        throw new System.Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                    }
                }

                if (!Directory.Exists(apImageDirectory))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_APIMAGE_TOOL_DIRECTORY_UploadAPImageUsingFastboot;
                    throw new System.Exception("APImageDirectory Tool Directory does not exists! " + apImageDirectory);
                }

                if (commaDelimitedFileNames.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_EMPTY_COMMA_DELIMITED_FILE_UploadAPImageUsingFastboot;
                    throw new System.Exception("Comma delimited file name field is empty " + commaDelimitedFileNames);
                }

                if (fastbootToolDirectory.Length > 0)
                {
                    strFastBootExe = Path.Combine(fastbootToolDirectory, strFastBootExe);
                    strFastBootExe = strFastBootExe.Insert(0, "\"");
                    strFastBootExe += "\"";
                }

                strFastBootExe += " -s ";
                strFastBootExe += token;

                // A space after a comma stays part of the next entry, so that entry's short name
                // matches none of the known names.
                string[] delimitedFiles = commaDelimitedFileNames.Split(',');

                if (delimitedFiles.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_FILE_NAMES;
                    throw new System.Exception("Failed to get the file names !");
                }

                string runCommand;
                string actionParam = "";
                string shortFileName = "";
                string sApImageFileName = "";


                for (int i = 0; i < delimitedFiles.Length; i++)
                {
                    // Choose a parameter to invoke Fastboot with.
                    shortFileName = delimitedFiles[i];
                    // "Boot.img" becomes "boot". An entry with no dot makes Substring throw, and
                    // the catch runs with SwDownloadErrCode still 0.
                    shortFileName = delimitedFiles[i].Substring(0, delimitedFiles[i].IndexOf('.'));
                    shortFileName = shortFileName.ToLower();

                    if (shortFileName.CompareTo("boot") == 0)
                    {
                        actionParam = "flash boot";
                    }
                    else if (shortFileName.CompareTo("system") == 0)
                    {
                        actionParam = "flash system";
                    }
                    else if (shortFileName.CompareTo("userdata") == 0)
                    {
                        actionParam = "flash userdata";
                    }
                    else if (shortFileName.CompareTo("persist") == 0)
                    {
                        actionParam = "flash persist";
                    }
                    else if (shortFileName.CompareTo("recovery") == 0)
                    {
                        actionParam = "flash recovery";
                    }
                    else if (shortFileName.CompareTo("splash") == 0)
                    {
                        actionParam = "flash splash";
                    }
                    else
                    {
                        UpdateDebugWindow("Ignoring the Un-recognized file type " + delimitedFiles[i]);
                    }

                    sApImageFileName = Path.Combine(apImageDirectory, delimitedFiles[i]);
                    string SApImageFileName = "\"" + sApImageFileName + "\"";

                    if (!File.Exists(sApImageFileName))
                    {
                        // Unlike the validation checks, a missing image file throws without
                        // setting an error code.
                        throw new System.Exception("Failed to locate the file " + sApImageFileName);
                    }

                    runCommand = strFastBootExe + " " + actionParam + " " + SApImageFileName;

                    UpdateDebugWindow("Executing the command " + runCommand);
                    // Each file's command waits up to timeoutInMilliSecs; a failing file stops the
                    // loop, and earlier files stay flashed.
                    string output = ExecuteCommand(runCommand, timeoutInMilliSecs);

                    if (!System.Text.RegularExpressions.Regex.IsMatch(output, fastbootFlashRegular))
                    {
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_UploadAPImageUsingFastboot;
                        throw new System.Exception("Failed to program the command " + runCommand);
                    }

                    fileTimeInSecs = 0;
                    fileSizeInMB = 0;
                    FastBootThroughput(output, sApImageFileName, out fileSizeInMB, out fileTimeInSecs);
                    UpdateDebugWindow(string.Format("File: {0}\r\nSize: {1} MB\r\nDownload Time: {2} Secs\r\n", sApImageFileName, fileSizeInMB, fileTimeInSecs));
                    DownloadTimeForAllFilesInSecs += fileTimeInSecs;
                    totalFileSizeInMB += fileSizeInMB;
                    // Clearing actionParam keeps an unrecognized file from reusing the previous
                    // file's flash action.
                    actionParam = sApImageFileName = "";
                }

                // Total size divided by total time, e.g. 40 MB over 8 s gives 5 MB/s; a zero total
                // time gives Infinity or NaN rather than an exception.
                double throughput = totalFileSizeInMB / DownloadTimeForAllFilesInSecs;

                UpdateDebugWindow(string.Format("Total File Size: {0:0.##} MB\r\nTotal Time: {1:0.##} Secs\r\nTotal Throughput: {2:0.##} MB/Secs\r\n", totalFileSizeInMB, DownloadTimeForAllFilesInSecs, throughput));

                TotalTimeInSecs = DownloadTimeForAllFilesInSecs;
                TotalFileSizeMB = totalFileSizeInMB;
                ThroughputForAllFiles = throughput;


                return true;

            }
            catch (Exception ex)
            {
                Verify_Error_Type(bErrorType);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs one fastboot command with caller-given parameters and file, and returns true only
        /// when the output matches fastbootFlashRegular. Unlike the upload methods, the tool
        /// directory is required and must exist.
        /// </summary>
        public bool ExecuteFastBootFlashCommand(string token, string fastbootToolDirectory, string fastBootParams, string file, int timeoutMilliSecForEveryCommand)
        {
            SwDownloadErrCode = 0;
            fastbootOutput = "";
            try
            {
                UpdateDebugWindow("------------ExecuteFastBootFlashCommand--------------");

                string strFastBootExe = "fastboot";

                if (token.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootFlashCommand;
                    throw new System.Exception("Incorrect Token provided!");
                }

                if (!Directory.Exists(fastbootToolDirectory))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootFlashCommand;
                    throw new System.Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                }

                strFastBootExe = Path.Combine(fastbootToolDirectory, strFastBootExe);
                strFastBootExe += " -s ";
                strFastBootExe += token;

                // The parts are joined as given, without added quotes: "C:\fb", "abc123", "flash
                // boot" and "boot.img" give "C:\fb\fastboot -s abc123 flash boot boot.img".
                string runCommand = strFastBootExe + " " + fastBootParams + " " + file;

                UpdateDebugWindow("Executing the command " + runCommand);
                string output = ExecuteCommand(runCommand, timeoutMilliSecForEveryCommand);

                // An output that does not match falls through to return false, with
                // SwDownloadErrCode at 0 and no Verify_Error_Type call.
                if (System.Text.RegularExpressions.Regex.IsMatch(output, fastbootFlashRegular))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Verify_Error_Type(false);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends "reboot" to the device named by token and returns true only when the output
        /// matches fastbootRebootRegular.
        /// </summary>
        public bool ExecuteFastBootRebootCommand(string token, string fastbooToolDirectory)
        {
            SwDownloadErrCode = 0;
            fastbootOutput = "";
            bool bErrorType = false;
            try
            {
                UpdateDebugWindow("------------ExecuteFastBootRebootCommand--------------");

                string strFastBootExe = "fastboot";

                if (token.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_ExecuteFastbootRebootCommand;
                    throw new System.Exception("Incorrect Token provided!");
                }

                if (!Directory.Exists(fastbooToolDirectory))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_ExecuteFastbootRebootCommand;
                    throw new System.Exception("FastBoot Tool Directory does not exists! " + fastbooToolDirectory);
                }

                strFastBootExe = Path.Combine(fastbooToolDirectory, strFastBootExe);
                strFastBootExe = "\"" + strFastBootExe + "\"";
                strFastBootExe += " -s ";
                strFastBootExe += token;

                // For example "\"C:\fb\fastboot\" -s abc123 reboot". The command always runs with
                // a fixed 1000 ms timeout.
                string runCommand = strFastBootExe + " reboot";

                UpdateDebugWindow("Executing the command " + runCommand);
                string output = ExecuteCommand(runCommand, 1000);

                if (System.Text.RegularExpressions.Regex.IsMatch(output, fastbootRebootRegular))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Verify_Error_Type(bErrorType);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs "fastboot devices", reading standard output, and returns true when some output line
        /// contains both the token and the word "fastboot".
        /// </summary>
        public bool IsDeviceInFastBootMode(string fastbootToolDirectory, string token, int timeoutMilliSec)
        {
            SwDownloadErrCode = 0;
            bool bErrorType = false;
            try
            {
                UpdateDebugWindow("------------IsDeviceInFastBootMode--------------");

                string runCommand = "";
                if (fastbootToolDirectory.Length == 0)
                {
                    runCommand = "fastboot devices";
                }
                else
                {
                    // A tool directory of "C:\fb" gives "\"C:\fb\fastboot\" devices"; an empty
                    // directory gives the plain command.
                    runCommand = string.Format("\"{0}\\fastboot\" devices", fastbootToolDirectory);
                }

                UpdateDebugWindow("Executing command: " + runCommand);
                string output = ExecuteCommand_StandardOut(runCommand, timeoutMilliSec);

                if (output.Length > 0)
                {
                    // Splitting on '\n' leaves any '\r' at line ends, which does not affect the
                    // Contains checks. A line such as "abc123\tfastboot" matches token "abc123".
                    string[] outputStr = output.Split('\n');
                    foreach (string line in outputStr)
                    {
                        if (line.Contains(token) && line.Contains("fastboot"))
                        {
                            UpdateDebugWindow("Device Found to be in ADB Mode : " + line);
                            return true;
                        }
                    }
                    // No matching line and empty output set the same error code. Verify_Error_Type
                    // runs only in the catch, so these paths just log and return false.
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT;
                    UpdateDebugWindow("Device not found to be in ADB mode with Token " + token);
                }
                else
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DEVICE_NOT_IN_FASTBOOT;
                    UpdateDebugWindow("Device not found to be in ADB mode with Token " + token);
                }

            }
            catch (Exception ex)
            {
                Verify_Error_Type(bErrorType);
                UpdateDebugWindow(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// With bIsStartLog false the method stops QMSL logging and ignores LogPath and LogName.
        /// With true, it starts logging to LogName inside LogPath, which must already exist.
        /// </summary>
        [QTMTest(Description = "Start QMSL Log or Stop QMSL Log")]
        public bool QPHONE_StartLog(bool bIsStartLog, string LogPath, string LogName)////是否启动qmsl log，Log保存路径，Log名称
        {
            // A null phone is rejected before any call on it.
            if (phone == null)
            {
                UpdateDebugWindow("Failed to get the phone object");
                return false;
            }

            UpdateDebugWindow("------------------------QPHONEMS_StartQlibLog------------------------\r\n");
            try
            {
                if (!bIsStartLog)
                {
                    phone.StopLogging();
                    return true;
                }
                   
                if (!Directory.Exists(LogPath))
                {
                    UpdateDebugWindow("Build directory does not exists !" + LogPath);
                    return false;
                }

                string sLogPath = Path.Combine(LogPath, LogName);
                // Logging is started on the joined path first, and the log flags are set
                // afterwards.
                phone.StartLogging(sLogPath);
                phone.SetLogFlags();

                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
            }
            return false;

        }

        /// <summary>
        /// Sends any caller-given fastboot command after "-s token" through ExecuteCommand_Asynch
        /// and returns the raw output without checking it. The result is true whenever no exception
        /// occurs.
        /// </summary>
        public bool FastBootRawCommand_Asynch(string token, 
            string fastbootToolDirectory,
            string RawCmdString,
            int timeoutInSecs_ExitProcess,
            int timeoutInSecs_Response,
            out string RawRespString)
        {
            // Both timeouts come in seconds and are turned into milliseconds, e.g. 10 becomes
            // 10000.
            int timeoutInMilliSecs_ExitProcess = timeoutInSecs_ExitProcess * 1000;
            int timeoutInMilliSecs_CmdResponse = timeoutInSecs_Response * 1000;

            try // main try block.
            {
                UpdateDebugWindow("------------ExcuteFastBootRawCommand_AsyncRead--------------");

                string strFastBootExe = "fastboot";

                if (token.Length == 0)
                {
                    throw new System.Exception("Incorrect Token provided!");
                }

                if (fastbootToolDirectory.Length > 0)
                {
                    if (!Directory.Exists(fastbootToolDirectory))
                    {
                        throw new System.Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                    }
                }

                if (fastbootToolDirectory.Length > 0)
                {
                    // The joined tool path is not wrapped in quotes here, unlike the upload and
                    // reboot methods.
                    strFastBootExe = Path.Combine(fastbootToolDirectory, strFastBootExe);
                }

                // TrimStart(null) and TrimEnd(null) strip whitespace from both ends: "  getvar all
                // \r\n" becomes "getvar all".
                string RawCmdTempString = RawCmdString.TrimStart(null);
                RawCmdTempString = RawCmdTempString.TrimEnd(null);

                strFastBootExe += " -s ";
                strFastBootExe += token;
                strFastBootExe += " ";
                strFastBootExe += RawCmdTempString;

                UpdateDebugWindow("Executing the command " + strFastBootExe);

                fastbootOutput = "";

                string output = ExecuteCommand_Asynch(strFastBootExe, timeoutInMilliSecs_ExitProcess, timeoutInMilliSecs_CmdResponse);

                // The response is returned as received; judging it is left to the caller.
                RawRespString = output;

                return true;
            }
            catch (Exception ex)
            {
                UpdateDebugWindow(ex.Message);
            }
            // The out parameter must be assigned on every path, so the catch path sets it to empty
            // before returning false.
            RawRespString = "";
            return false;
        }
        #endregion
    }
    #endregion
}
