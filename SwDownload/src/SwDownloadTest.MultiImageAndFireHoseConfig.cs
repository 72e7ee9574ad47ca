/*
 * Wraps phone library calls as test steps that download software images to a device and report the
 * outcome through shared fields on the test object. The two multi-image uploads, SB1 and SB2,
 * share one pattern. They reset the transfer counters and the callback log, call the phone with a
 * list of image file names, and on a nonzero error code store it with its error text and capture
 * callbacks. On success they work out KB per second from the counters, and they always record
 * elapsed test time. The download-mode, Sahara and Firehose steps are thinner wrappers that log
 * and turn an exception into a false return. The two digest methods share one XML shape: `data`
 * elements holding `getsha256digest` entries with `filename` and `digest` attributes. The create
 * method writes that shape to a `.digest` file, and the set method reads it back and sends it to
 * the phone in batches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using QC.QMSLPhone;
using QC.QTMDotNetKernelInterface;
using RawProgramParser;

namespace SwDownload
{
	public partial class SwDownloadTest : QC.QTMDotNetKernelInterface.Environment.QSPRTest
	{
        /// <summary>
        /// SB1 multi-image upload: returns true only when the phone call leaves the error code at
        /// zero, and false on a null phone, a nonzero code or any exception.
        /// </summary>
        [QTMTest (Description = "Test expects a non QPST connection.") ]
        public bool QPHONEMS_UploadSB1MultiImage()
        {
			// The method's error code is cleared on every run, so a value left by an earlier test
			// does not carry over.
			SwDownloadErrCode = 0;
			bool expectingError = false;

			// This check runs before the try, so a null phone returns without recording a test
			// time and passes false to Verify_Error_Type, unlike the catch path below.
			if (phone == null)
			{
				this.UpdateDebugWindow("Failed to get the phone object");
				SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB1MultiImage;
				Verify_Error_Type(expectingError);
				return false;
			}

					this.UpdateDebugWindow("------------------------QPHONEMS SB1MultiImageUpload------------------------\r\n");

                    // The start time is taken outside the try so the finally block can still
                    // compute the elapsed time when the try returns early or throws.
                    DateTime startTime = DateTime.Now;
                    try
                    {
                        //Initialize
                        totalNumOfFiles = 0;
                        totalFilesSizeBytes = 0;
                        totalTimeSpentInMilliSecs = 0;
                        swDownloadThroughput = 0.0;
                        // The counters and the callback log are reset before the upload, so the
                        // throughput figures and any captured callbacks read afterwards start from
                        // zero for this run.
                        ClearCallBackLog();
                        string sErrorInfo = "";
                        UInt32 uiQMSL_error = 0;

                        // Converts seconds to milliseconds, e.g. 5 becomes 5000. The field itself
                        // keeps the seconds for the next run.
                        int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000; //sleep take time in milliseconds
                        int sleepTimeToGOcommandInMs = iSleepTimeToGOcommand * 1000; //sleep take time in milliseconds

                        //Set all the variables to NULL if empty
                        if (sARMPRGFileName != null && sARMPRGFileName.Length == 0)
                            sARMPRGFileName = null;

                        // Every check in this block follows one rule: an empty name becomes null,
                        // a null stays null and any other name is passed unchanged. The field
                        // itself is overwritten, so the null stays on the object after this run.
                        if (sPartitionFileName != null && sPartitionFileName.Length == 0)
                            sPartitionFileName = null;


                        if (sPriBootLoader_FileName != null && sPriBootLoader_FileName.Length == 0)
                            sPriBootLoader_FileName = null;


                        if (sQCSecBootLoader_FileName != null && sQCSecBootLoader_FileName.Length == 0)
                            sQCSecBootLoader_FileName = null;

                        if (sQCSecBootLoaderHeader_FileName != null && sQCSecBootLoaderHeader_FileName.Length == 0)
                            sQCSecBootLoaderHeader_FileName = null;


                        if (sOEMSecBootLoader_FileName != null && sOEMSecBootLoader_FileName.Length == 0)
                            sOEMSecBootLoader_FileName = null;

                        if (sOEMSecBootLoaderHeader_FileName != null && sOEMSecBootLoaderHeader_FileName.Length == 0)
                            sOEMSecBootLoaderHeader_FileName = null;

                        if (sModem_FileName != null && sModem_FileName.Length == 0)
                            sModem_FileName = null;

                        if (sModemFileHeader_FileName != null && sModemFileHeader_FileName.Length == 0)
                            sModemFileHeader_FileName = null;

                        if (sApps_FileName != null && sApps_FileName.Length == 0)
                            sApps_FileName = null;

                        if (sAppsFileHeader_FileName != null && sAppsFileHeader_FileName.Length == 0)
                            sAppsFileHeader_FileName = null;

                        if (sAppsBootLoader_FileName != null && sAppsBootLoader_FileName.Length == 0)
                            sAppsBootLoader_FileName = null;

                        if (sAppsBootLoaderFileHeader_FileName != null && sAppsBootLoaderFileHeader_FileName.Length == 0)
                            sAppsBootLoaderFileHeader_FileName = null;
                        
                        if (sWinMobile_FileName != null && sWinMobile_FileName.Length == 0)
                            sWinMobile_FileName = null;

                        if (sDSP1FileName != null && sDSP1FileName.Length == 0)
                            sDSP1FileName = null;

                        
                        if (sMBR_FileName != null && sMBR_FileName.Length == 0)
                            sMBR_FileName = null;

                        if (sADSP_FileName != null && sADSP_FileName.Length == 0)
                            sADSP_FileName = null;

                        if (sCefsModemFileName != null && sCefsModemFileName.Length == 0)
                            sCefsModemFileName = null;


                        // Arguments are positional, so the order of file names must match the
                        // phone method's parameter list; the three option fields are narrowed to
                        // byte, and uiQMSL_error starts at 0 so only a value written by the call
                        // marks a failure.
                        phone.QPHONEMS_UploadSB1MultiImage(swDirectoryName,
															sARMPRGFileName,
															sPartitionFileName,
                            								sPriBootLoader_FileName,
                            								sQCSecBootLoader_FileName,
															sQCSecBootLoaderHeader_FileName,
                            								sOEMSecBootLoader_FileName,
															sOEMSecBootLoaderHeader_FileName,
                            								sModem_FileName,
															sModemFileHeader_FileName,
                            								sApps_FileName,
															sAppsFileHeader_FileName,
                            								sAppsBootLoader_FileName,
                            								sAppsBootLoaderFileHeader_FileName,
                            								sWinMobile_FileName,
                            								sDSP1FileName,
                            								sMBR_FileName,
                            								sADSP_FileName,
                            								sCefsModemFileName,
                            								(byte) bOverridePrtnTable,
                            								(byte) bUseTrustedMode,
                            								(byte) bSkipGoToDownload,
                            								sleepTimeToDOWNLOADmodeInMs,
                            								sleepTimeToGOcommandInMs,
                                                            ref uiQMSL_error);

                        // Failure path: the numeric code and the library's last error text are
                        // kept in fields for the caller, the code is also formatted for the debug
                        // window, and callbacks are captured before returning false.
                        if (uiQMSL_error != 0)
                        {
                            QMSLErrorCode = (int)uiQMSL_error;
                            phone.GetLastSoftwareDownloadErrorInfo(ref sErrorInfo);
                            this.UpdateDebugWindow("Failed to program the device: " + sErrorInfo + " ErrorCode: " + DisplayInfoOnSwDownloadErrorCode(QMSLErrorCode));
                            
                            SwDownloadErrorInfo = sErrorInfo;
							// Capture Call backs
							RecordCallBacks(out sCallBackInfo);
                            return false;
                        }
                        else
                        {
							this.UpdateDebugWindow("----------------------Software Download Completed-----------------------------");

                            // On success the error text is still whatever sErrorInfo holds, which
                            // is the empty string set above because no error info is fetched on
                            // this path.
                            SwDownloadErrorInfo = sErrorInfo;

                            // This stores the zero code, so QMSLErrorCode reads 0 after a
                            // successful run.
                            QMSLErrorCode = (int)uiQMSL_error;

                            // The size and time checks keep the division away from zero, as in SB2.
                            if (calculateThroughput == SelectOption.Yes && totalFilesSizeBytes > 0 && totalTimeSpentInMilliSecs > 0)
                            {
                                const double kilobyte = 1024.0;
                                const double millisecondsPerSec = 1000.0;

                                // Worked example: 10,485,760 bytes over 4,000 ms gives 10,240 KB
                                // and 4 s, so the throughput is 2,560 KB/Sec.
                                double totalFilesSizeBytes1KB = totalFilesSizeBytes / kilobyte;
                                double totalTimeSpentInSecs = totalTimeSpentInMilliSecs / millisecondsPerSec;
                                SwDownloadThroughput = totalFilesSizeBytes1KB / totalTimeSpentInSecs;



                                this.UpdateDebugWindow("TotalNumOfFiles: " + totalNumOfFiles.ToString());
                                this.UpdateDebugWindow("TotalFilesSizeBytesKB: " + totalFilesSizeBytes1KB.ToString());
                                this.UpdateDebugWindow("TotalTimeSpentInSecs: " + totalTimeSpentInSecs.ToString());
                                this.UpdateDebugWindow("Throughput KB/Secs: " + SwDownloadThroughput.ToString() + "KB/Sec");

                            }
                            // The finally block below still runs after this return and records the
                            // elapsed time.
                            return true; //passed
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the phone library lands here; Verify_Error_Type is
                        // passed true, unlike the null-phone path, and callbacks are captured as
                        // they are on a nonzero error code.
                        expectingError = true;
						Verify_Error_Type(expectingError);
                        this.UpdateDebugWindow(ex.Message);
						// Capture Call backs
						RecordCallBacks(out sCallBackInfo);
						return false;
                    }

                finally
                {
                    // Runs on every exit from the try, whether pass, fail or exception;
                    // SwDownloadTestTime holds whole and fractional seconds, so 2,500 ms becomes
                    // 2.5.
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime.Subtract(startTime);
                    SwDownloadTestTime = elaspedTime.TotalSeconds;

                    this.UpdateDebugWindow("Total Test Time: " + elaspedTime.TotalSeconds.ToString());

                }
        }

        /// <summary>
        /// SB2 multi-image upload: the same pass and fail rules as SB1, but a failed connection
        /// check is also checked first, and it passes a different set of image fields.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadSB2MultiImage()
        {
			SwDownloadErrCode = 0;
			bool expectingError = false;

			// As in SB1, a null phone returns before the try, so no test time is recorded and
			// Verify_Error_Type receives false.
			if ( phone == null) 
			{
					this.UpdateDebugWindow("Failed to get the phone object");
					SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_UploadSB2MultiImage;
					Verify_Error_Type(expectingError);
					return false;
			}

					this.UpdateDebugWindow("------------------------QPHONEMS_UploadSB2MultiImage------------------------\r\n");

                    DateTime startTime = DateTime.Now;

                    // The connection check sits inside the try, so when it fails the method
                    // returns false with no error code set, yet the finally block still logs the
                    // test time.
                    try
                    {
							//Verify if the phone is in bootmode
							if (!VerifyPhoneConnect(20, 1000))
								return false;

							//Initialize
							totalNumOfFiles = 0;
							// Counters and the callback log are reset only after the connection
							// check passes, so a failed check leaves the previous run's values in
							// place.
							totalFilesSizeBytes = 0;
							totalTimeSpentInMilliSecs = 0;
							swDownloadThroughput = 0.0;
							ClearCallBackLog();
							
							string sErrorInfo = "";
							UInt32 uiQMSL_error = 0;

							// Converts seconds to milliseconds, as in the SB1 test.
							int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000; //sleep take time in milliseconds
							int sleepTimeToGOcommandInMs = iSleepTimeToGOcommand * 1000; //sleep take time in milliseconds

                        // Unlike SB1, empty file names are not turned into null here; each field
                        // is passed as it stands, and the error code comes back as an out
                        // argument.
                        phone.QPHONEMS_UploadSB2MultiImage(swDirectoryName,
															sARMPRGFileName,
															sPartitionFileName,
															sDeviceBootLoader_FileName,
															sQFailSafeBootLoader_FileName,
															sOSBootLoader_FileName,
															sModem_FileName,
															sApps_FileName,
															sAppsBootLoader_FileName,
															sWinMobile_FileName,
															sDSP1FileName,
															sDSP2FileName,
															sMBR_FileName,
															sADSP_FileName,
															sTrustZone,
															sRofs1,
															sRofs2,
															sRofs3,
															sCefsModemFileName,
															(byte) bOverridePrtnTable,
															(byte) bUseTrustedMode,
															(byte) bSkipGoToDownload,
															sleepTimeToDOWNLOADmodeInMs,
															sleepTimeToGOcommandInMs,
															out uiQMSL_error);

                        // The failure handling mirrors SB1, except the error text and the
                        // formatted code go to the debug window as two separate lines.
                        if (uiQMSL_error != 0)
                        {
                            QMSLErrorCode = (int)uiQMSL_error;
                            phone.GetLastSoftwareDownloadErrorInfo(ref sErrorInfo);
                            this.UpdateDebugWindow("Failed to program the device: " + sErrorInfo);
							this.UpdateDebugWindow("ErrorCode: " + DisplayInfoOnSwDownloadErrorCode(QMSLErrorCode));
                            
                            SwDownloadErrorInfo = sErrorInfo;
							// Capture Call backs
							RecordCallBacks(out sCallBackInfo);
                            return false;
                        }
                        else
                        {
							this.UpdateDebugWindow("----------------------Software Download Completed-----------------------------");

                            SwDownloadErrorInfo = sErrorInfo;

                            QMSLErrorCode = (int)uiQMSL_error;

                            if (calculateThroughput == SelectOption.Yes && totalFilesSizeBytes > 0 && totalTimeSpentInMilliSecs > 0)
                            {
                                const double kilobyte = 1024.0;
                                const double millisecondsPerSec = 1000.0;

                                double totalFilesSizeBytes1KB = totalFilesSizeBytes / kilobyte;
                                double totalTimeSpentInSecs = totalTimeSpentInMilliSecs / millisecondsPerSec;
                                // Only after a successful download with nonzero size and time does
                                // this overwrite the throughput field; otherwise the 0.0 set at
                                // the start remains.
                                swDownloadThroughput = totalFilesSizeBytes1KB / totalTimeSpentInSecs;



                                this.UpdateDebugWindow("TotalNumOfFiles: " + totalNumOfFiles.ToString());
                                this.UpdateDebugWindow("TotalFilesSizeBytesKB: " + totalFilesSizeBytes1KB.ToString());
                                this.UpdateDebugWindow("TotalTimeSpentInSecs: " + totalTimeSpentInSecs.ToString());
                                this.UpdateDebugWindow("Throughput KB/Secs: " + swDownloadThroughput.ToString() + "KB/Sec");

                            }
                            return true; //passed
                        }
                    }
                    catch (Exception ex)
                    {
                        expectingError = true;
						Verify_Error_Type(expectingError);
                        this.UpdateDebugWindow("Exception: " + ex.Message);
						// Capture Call backs
						RecordCallBacks(out sCallBackInfo);
						return false;
                    }

                finally
                {
                    // Records the elapsed time on every exit from the try, as in SB1.
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime.Subtract(startTime);
                    SwDownloadTestTime = elaspedTime.TotalSeconds;

                    this.UpdateDebugWindow("Total Test Time: " + elaspedTime.TotalSeconds.ToString());
                }
        }

        /// <summary>
        /// Asks the phone to switch to download mode, waiting the configured number of seconds
        /// converted to milliseconds; it returns true only when the error code stays zero, and it
        /// records no test time.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SwitchToDownloadMode()
        {
			SwDownloadErrCode = 0;
			bool expectingError = false;

            if (phone == null)
			{
					this.UpdateDebugWindow("Failed to get the phone object");
					SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode;
					Verify_Error_Type(expectingError);
					return false;
			}

					this.UpdateDebugWindow("------------------------QPHONEMS_SwitchToDownloadMode------------------------\r\n");


                    try
                    {
						string sErrorInfo = "";
						UInt32 uiQMSL_error = 0;

						// Seconds to milliseconds, so a setting of 3 waits 3000 ms; the field
						// keeps the value in seconds.
						int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000; //sleep take time in milliseconds

                        phone.QPHONEMS_SwitchToDownloadMode ( sleepTimeToDOWNLOADmodeInMs, out uiQMSL_error);

                        // On failure the error text is shown in the debug window only;
                        // SwDownloadErrorInfo is cleared to empty rather than set to that text.
                        if (uiQMSL_error != 0)
                        {
                            QMSLErrorCode = (int)uiQMSL_error;
                            phone.GetLastSoftwareDownloadErrorInfo(ref sErrorInfo);

                            this.UpdateDebugWindow("Failed to program the device: " + sErrorInfo);
							this.UpdateDebugWindow("ErrorCode: " + DisplayInfoOnSwDownloadErrorCode(QMSLErrorCode));

                            SwDownloadErrorInfo = "";
							// Capture Call backs
							RecordCallBacks(out sCallBackInfo);
                            return false;
                        }
                        else
                        {
							this.UpdateDebugWindow("----------------------Switched to download mode successfully-----------------------------");

                            // Stores the zero code on success.
                            QMSLErrorCode = (int)uiQMSL_error;

                            return true; //passed
                        }
                    }
                    catch (Exception ex)
                    {
                        expectingError = true;
						Verify_Error_Type(expectingError);
                        this.UpdateDebugWindow("Exception: " + ex.Message);
						// Capture Call backs
						RecordCallBacks(out sCallBackInfo);
						return false;
                    }
                
        }


        /// <summary>
        /// Same flow as the plain switch, but withNopValidation is passed straight to the phone
        /// call to choose whether the validation step runs.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SwitchToDownloadMode_NopValidationOptional( bool withNopValidation)
        {
			SwDownloadErrCode = 0;
			bool expectingError = false;

            if (phone == null) 
			{
					this.UpdateDebugWindow("Failed to get the phone object");
					SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_GET_PHONE_OBJECT_QPHONEMS_SwitchToDownloadMode_NopValidationOptional;
					Verify_Error_Type(expectingError);
					return false;
			}

					this.UpdateDebugWindow("------------------------QPHONEMS_SwitchToDownloadMode_NopValidationOptional------------------------\r\n");


                    try
                    {
						string sErrorInfo = "";
						UInt32 uiQMSL_error = 0;

						int sleepTimeToDOWNLOADmodeInMs = iSleepTimeToDOWNLOADmode * 1000; //sleep take time in milliseconds

                        // The error code is an out argument, so the zero assigned above is
                        // replaced by whatever the call reports.
                        phone.QPHONEMS_SwitchToDownloadMode_OptionalValidation ( sleepTimeToDOWNLOADmodeInMs, withNopValidation, out uiQMSL_error);

                        if (uiQMSL_error != 0)
                        {
                            QMSLErrorCode = (int)uiQMSL_error;
                            phone.GetLastSoftwareDownloadErrorInfo(ref sErrorInfo);

                            this.UpdateDebugWindow("Failed to program the device: " + sErrorInfo);
							this.UpdateDebugWindow("ErrorCode: " + DisplayInfoOnSwDownloadErrorCode(QMSLErrorCode));

                            // As in the plain switch, the error text goes to the debug window only
                            // and the field is cleared.
                            SwDownloadErrorInfo = "";
							// Capture Call backs
							RecordCallBacks(out sCallBackInfo);
                            return false;
                        }
                        else
                        {
							this.UpdateDebugWindow("----------------------Switched to download mode successfully-----------------------------");

                            QMSLErrorCode = (int)uiQMSL_error;

                            return true; //passed
                        }
                    }
                    catch (Exception ex)
                    {
                        expectingError = true;
						Verify_Error_Type(expectingError);
                        this.UpdateDebugWindow("Exception: " + ex.Message);
						// Capture Call backs
						RecordCallBacks(out sCallBackInfo);
						return false;
                    }
                
        }

        /// <summary>
        /// Puts the device into Sahara image transfer mode and passes the version it reports back
        /// through Version; the timeout argument is in seconds.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_Sahara_SetImageTransferMode(out UInt64 Version, int SaharaHelloRead_Timeout)
        {
			// An out parameter must be assigned on every return, so this zero is what a caller
			// sees when the call throws before writing Version.
			Version = 0;
			this.UpdateDebugWindow("------------------------QPHONEMS_Sahara_SetImageTransferMode------------------------\r\n");
            try
            {
				// Seconds to milliseconds: a timeout of 10 is passed on as 10000.
				SaharaHelloRead_Timeout = SaharaHelloRead_Timeout * 1000;
				phone.QPHONEMS_Sahara_SetImageTransferMode(out Version, SaharaHelloRead_Timeout);
				return true;
			}

			catch (Exception ex)
			{
				this.UpdateDebugWindow(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Sends a single Firehose NOP and treats any call that returns without an exception as
		/// success.
		/// </summary>
		[QTMTest (Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_FireHoseNOP()
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_FireHoseNOP------------------------\r\n");
			try 
			{
				phone.QPHONEMS_FireHoseNOP();
				this.UpdateDebugWindow("\r\nFireHose NOP Sent successfully!");
				return true;
			}

			catch (Exception ex)
			{
				this.UpdateDebugWindow(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Sends the skip-storage-init setting to Firehose; the value is logged first so it shows
		/// in the debug window even if the call throws.
		/// </summary>
		[QTMTest (Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_EnableSkipStorageInit_FireHose(bool enabled)
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_EnableSkipStorageInit_FireHose------------------------\r\n");
			try 
			{
				this.UpdateDebugWindow("\r\nEnabled = " + enabled);
				phone.QPHONEMS_EnableSkipStorageInit_FireHose(enabled);
				this.UpdateDebugWindow("\r\nFirehose enalbe\\disable skip storage init successfully !");
				return true;
			}

			catch (Exception ex)
			{
				this.UpdateDebugWindow(ex.Message);
				return false;
			}
		}


		/// <summary>
		/// Sends a Firehose configure request; the size and packet-number values stay strings and
		/// reach the phone call unchanged, with no parsing here.
		/// </summary>
		[QTMTest (Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_FireHoseConfigure(string MaxPayloadSizeInBytes
													, string memory_name
													, string target_name
													, string AckPacketNumber
													, bool bUseAckRawDataAttr
													, bool bUseSkipWriteAttr
													, bool bUseAlwaysValidateAttr
													, bool bUseVerboseAttr
													, bool bUseAckRawDataEveryNumPackets)
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_FireHoseConfigure------------------------\r\n");
			try 
			{
				// Every argument is logged before the call, so a failed configure still leaves a
				// record of what was requested.
				this.UpdateDebugWindow("\r\nMaxPayloadSizeinBytes = " + MaxPayloadSizeInBytes 
										+ "\r\n memory_name = " + memory_name 
										+ "\r\ntarget_name = " + target_name 
										+ "\r\nAackPacketNumber = " + AckPacketNumber
										+ "\r\nbUseAckRawDataAttr = " + bUseAckRawDataAttr
										+ "\r\nbUseSkipWriteAttr = " + bUseSkipWriteAttr
										+ "\r\nbUseAlwaysValidateAttr = " + bUseAlwaysValidateAttr
										+ "\r\nbUseVerboseAttr = " + bUseVerboseAttr
										+ "\r\nbUseAckRawDataEveryNumPackets = " + bUseAckRawDataEveryNumPackets);
				
				phone.QPHONEMS_FireHoseConfigure(	  MaxPayloadSizeInBytes
													, memory_name
													, target_name
													, AckPacketNumber
													, bUseAckRawDataAttr
													, bUseSkipWriteAttr
													, bUseAlwaysValidateAttr
													, bUseVerboseAttr
													, bUseAckRawDataEveryNumPackets);
				this.UpdateDebugWindow("\r\nFirehose configure packet sent successfully !");
				return true;
			}

			catch (Exception ex)
			{
				this.UpdateDebugWindow(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Sends the comma-delimited skipFiles field to the Firehose configuration; any exception
		/// is reported and turned into false.
		/// </summary>
		[QTMTest ( Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_FirehoseSetConfig_CommaDelimitedSkipFiles()
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_FirehoseSetConfig_CommaDelimitedSkipFiles------------------------\r\n");
			// The list is logged before the call so it can be read even when the call throws.
			this.UpdateDebugWindow(String.Format("SkipFiles: {0} \r\n\r\n ", skipFiles));
			
				try
				{
					phone.QPHONEMS_FirehoseSetConfig_CommaDelimitedSkipFiles(skipFiles);
				}

				catch (Exception ex)
				{
					this.UpdateDebugWindow("Exception: " + ex.Message);
					return false;
				}

			return true;
		}


		/// <summary>
		/// Builds a SHA-256 digest XML for every image listed in a raw program file; an empty
		/// strDigestXmlDirectory means the result goes next to the raw program file.
		/// </summary>
		[QTMTest ( Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_FireHoseCreateDigestXmlForFlatBuild(string strRawProgramFilePath, string strDigestXmlDirectory="")
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_FireHoseCreateDigestXmlForFlatBuild------------------------\r\n");

				try
				{
					string strImageFolderPath;
					// The global image folder is needed even when a full path is given, because a
					// missing folder fails the step before the raw program path is looked at.
					GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH" , out strImageFolderPath);
					if (!Directory.Exists(strImageFolderPath))
					{
						this.UpdateDebugWindow("Build directory does not exists !" + strImageFolderPath);
						return false;
					}

					string RawProgramPath = Path.GetDirectoryName(strRawProgramFilePath);
		
					// A bare file name has an empty directory part, so it is resolved against the
					// image folder; a name with any directory part is used as given.
					if( RawProgramPath.Length == 0)
					{
						strRawProgramFilePath = Path.Combine(strImageFolderPath , strRawProgramFilePath);
					}

					if( !File.Exists(strRawProgramFilePath) )
					{
						this.UpdateDebugWindow(String.Format("RawProgram File {0} does not exist!", strRawProgramFilePath));
						return false;
					}
					RawProgram rP = new RawProgram();
					rP.RawProgramFile = strRawProgramFilePath;

					List<string> fileList = null;
					
					// A NULL partition type throws, which the catch below reports as a false
					// return.
					RawProgram.PARTITION_TYPE ptype = rP.GetPartitionType();

                    if (ptype == RawProgram.PARTITION_TYPE.PARTITION_TYPE_NULL)
                        throw new Exception("Invalid Partition Type");

					// UFS builds take their file list from GetFileNames; every other non-NULL type
					// goes to GetNANDFileNames with the detected type.
					if( ptype == RawProgram.PARTITION_TYPE.PARTITION_TYPE_UFS)
						rP.GetFileNames( out fileList);
					else
						rP.GetNANDFileNames( out fileList, ptype);

					// Image names in the list are resolved against the raw program file's own
					// folder, not against the image folder.
					string DirPath = Path.GetDirectoryName(strRawProgramFilePath);
					
					// The output has the shape `<data><getsha256digest filename="..."
					// digest="..."/>...</data>`, which the set-digest method reads back.
					XmlDocument digestXml = new XmlDocument();
					XmlElement dataNode = digestXml.CreateElement("data");
					digestXml.AppendChild(dataNode);

					foreach( string file in fileList)
					{
						string SHA256Hash = "";

						// The filename attribute keeps the name exactly as it appears in the list,
						// not the combined full path, so the digest file stays tied to names
						// relative to the raw program folder.
						phone.QPHONEMS_HashFileSHA256(Path.Combine(DirPath, file), 512, 0, 0, out SHA256Hash);

						// create a new node
						XmlElement NodeHash = digestXml.CreateElement("getsha256digest");

						// set the filename attribute
						XmlAttribute filenameAttribute = digestXml.CreateAttribute("filename");
						filenameAttribute.Value = file;
						NodeHash.Attributes.Append(filenameAttribute);

						// set the hash attribute
						XmlAttribute digestAttribute = digestXml.CreateAttribute("digest");
						digestAttribute.Value = SHA256Hash;
						NodeHash.Attributes.Append(digestAttribute);

						dataNode.AppendChild(NodeHash);
					}

					// The output name is the raw program name with `.digest` replacing its
					// extension; for example, rawprogram0.xml produces rawprogram0.digest in the
					// chosen folder.
					if( strDigestXmlDirectory == "")
						digestXml.Save( Path.Combine(DirPath, Path.GetFileNameWithoutExtension(strRawProgramFilePath)) + ".digest");
					else
						digestXml.Save( Path.Combine( strDigestXmlDirectory, Path.GetFileNameWithoutExtension(strRawProgramFilePath)) + ".digest");

				}

				catch (Exception ex)
				{
					this.UpdateDebugWindow(ex.Message);
					return false;
				}

			return true;

		}

		/// <summary>
		/// Loads a digest XML and sends its filename and hash pairs to the phone as build
		/// validation digests, in batches no larger than MAX_IMAGE_DIGEST_ENTRY.
		/// </summary>
		[QTMTest ( Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_FireHoseSetDigestFromXml(string digestfile)
		{
			this.UpdateDebugWindow("------------------------QPHONEMS_FireHoseSetDigestFromXml------------------------\r\n");

				try
				{
					string strImageFolderPath;
					GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH" , out strImageFolderPath);
					if (!Directory.Exists(strImageFolderPath))
					{
						this.UpdateDebugWindow("Build directory does not exists !" + strImageFolderPath);
						return false;
					}

					// A bare file name is resolved against the image folder, as in the create
					// method; a path with a directory part is used as given.
					string RawProgramPath = Path.GetDirectoryName(digestfile);
		
					if( RawProgramPath.Length == 0)
					{
						digestfile = Path.Combine(strImageFolderPath , digestfile);
					}

					if( !File.Exists(digestfile) )
					{
						this.UpdateDebugWindow(String.Format("Digest File {0} does not exist!", digestfile));
						return false;
					}

					// A single array of MAX_IMAGE_DIGEST_ENTRY slots is allocated once and reused
					// for every batch; iNumOfFileHashEntry tells the phone how many slots are
					// filled.
					Phone.SWDL_UserPartitionHashList FileHashList = default(Phone.SWDL_UserPartitionHashList);
					FileHashList.pFileHashList = new Phone.SWDL_UserPartitionHash[MAX_IMAGE_DIGEST_ENTRY];
					FileHashList.iNumOfFileHashEntry = 0;

					string DigestFilePath = Path.GetDirectoryName(digestfile);

					XmlDocument digestXml = new XmlDocument();
					digestXml.Load(digestfile);

					// Only `getsha256digest` elements are read, wherever they sit in the document;
					// other elements are ignored.
					XmlNodeList digests = digestXml.GetElementsByTagName("getsha256digest");
					
					foreach (XmlNode digest in digests)
					{
						// A full array is sent and the count reset before the next entry is added.
						// With a limit of 4 and 10 digests, batches of 4 and 4 go out inside the
						// loop and the last 2 after it. A file with no digests still makes one
						// call with a count of 0.
						if( FileHashList.iNumOfFileHashEntry >= MAX_IMAGE_DIGEST_ENTRY)
						{
							// Send the array to QMSL
							phone.QPHONEMS_FireHoseSetBuildValidationDigest(FileHashList);
							FileHashList.iNumOfFileHashEntry = 0;	//Reset
						}

						XmlNode node1 = null, node2 = null;

						// Nodes without an attribute collection are skipped entirely and do not
						// take up a slot.
						XmlAttributeCollection x = digest.Attributes;
						
						if (x != null)
						{
							// A missing or empty filename leaves that slot's name unchanged from
							// its previous contents.
							node1 = x.GetNamedItem("filename");
							if(node1 != null)
							if( node1.Value.Length > 0 )
								FileHashList.pFileHashList[FileHashList.iNumOfFileHashEntry].ImageFileName = node1.Value;

							// Only the first 64 characters of the digest are kept; a value shorter
							// than 64 makes Substring throw, and the catch then returns false.
							node2 = x.GetNamedItem("digest");
							if( node2 != null )
							if( node2.Value.Length > 0 )
								FileHashList.pFileHashList[FileHashList.iNumOfFileHashEntry].SHA256Hash = node2.Value.Substring(0,64);

							// The count advances for every node that has attributes, even when
							// filename or digest was missing or empty.
							FileHashList.iNumOfFileHashEntry++;
						}
					}

					// Send the array to QMSL
					phone.QPHONEMS_FireHoseSetBuildValidationDigest(FileHashList);

				}

				catch (Exception ex)
				{
					this.UpdateDebugWindow(ex.Message);
					return false;
				}

			return true;

		}

		/// <summary>
		/// Programs an eMMC image through Firehose from a raw program file and a patch file, and
		/// returns the reported image size in MB and the throughput.
		/// </summary>
		[QTMTest (Description = "Test expects a non QPST connection.")]
		public bool QPHONEMS_UploadEmmcImage_FireHose(string rawprogramfile, string patchfile, out float imageSizeInMB, out float throughput)
		{
			// The out values are zeroed first so they are defined on every false return, including
			// the early exits and the catch.
			imageSizeInMB = 0;
			throughput = 0;

			this.UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcImage_FireHose------------------------\r\n");
				try
				{
					string strImageFolderPath;
					GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH" , out strImageFolderPath);
					if (!Directory.Exists(strImageFolderPath))
					{
						this.UpdateDebugWindow("Build directory does not exists !" + strImageFolderPath);
						return false;
					}

					// The existence check runs only for a bare name that was resolved against the
					// image folder; a path that already has a directory part goes to the phone
					// call unchecked.
					string RawProgramPath = Path.GetDirectoryName(rawprogramfile);
		
					if( RawProgramPath.Length == 0)
					{
						rawprogramfile = Path.Combine(strImageFolderPath , rawprogramfile);
					
						if( !File.Exists(rawprogramfile) )
						{
							this.UpdateDebugWindow(String.Format("File {0} does not exist!", rawprogramfile));
							return false;
						}
					}


					string patchPath = Path.GetDirectoryName(patchfile);

					// The patch file follows the same rule: it is resolved and checked only when
					// it has no directory part.
					if (patchPath.Length == 0)
					{
						patchfile = Path.Combine(strImageFolderPath , patchfile);

						if (!File.Exists(patchfile))
						{
							this.UpdateDebugWindow(String.Format("File {0} does not exist!", patchfile));
							return false;
						}
					}

					// Size and throughput come from the phone call itself, unlike the SB1 and SB2
					// uploads, which work out throughput from the shared counters.
					phone.QPHONEMS_UploadEmmcImage_FireHose(rawprogramfile, patchfile, out imageSizeInMB, out throughput);
					
					this.UpdateDebugWindow("\r\n imageSizeInMB = " + imageSizeInMB);
					this.UpdateDebugWindow("\r\n throughput = " + throughput);
					this.UpdateDebugWindow("\r\nFiles programmed successfully into the device in Firehose");
					return true;
				}

				catch (Exception ex)
				{
					this.UpdateDebugWindow(ex.Message);
					return false;
				}
		}
	}
}
