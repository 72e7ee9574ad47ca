/*
 * Runs external programs and cmd-shell command lines under a timeout and checks their output,
 * sends fastboot commands to a device picked by its serial, uploads CEFS and factory images
 * through the phone object, staggers work by port or panel number, times runs and starts QMSL
 * logging. ExecuteContext starts a program directly. The fastboot wrappers build a "fastboot -s
 * <token> ..." line and pass it to ExecuteCommand, which writes it to a cmd process's standard
 * input and returns that process's standard error. Many public methods set SwDownloadErrCode to 0
 * on entry and to a specific code before they throw; they then catch, call Verify_Error_Type, log
 * and return false. Callback text passes through UpdateWindowForCallBacks, which fills the
 * five-entry queue that RecordCallBacks drains and adds up throughput totals.
 */
using System;

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using System.Diagnostics;
using System.ComponentModel;
using System.Management;
using System.Xml.Serialization;



using QC.QTMDotNetKernelInterface.Context;
using QC.QTMDotNetKernelInterface.Environment;
using QC.QMSLPhone;

namespace SwDownload
{
    public partial class SwDownloadTest : QSPRTest
    {
        /// <summary>
        /// Values are set explicitly, and no member has the value 1.
        /// </summary>
        public enum SaharaDownloadMode
        {
            Download = 0,
            Upgrade  = 2
        }

        /// <summary>
        /// The switches bUseDirectoryPathFromQUATETRA and calculateThroughput are compared against
        /// Yes.
        /// </summary>
        public enum SelectOption
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// Values run from 0 to 81 with no gaps, so a new member takes the number after the last
        /// one.
        /// </summary>
        public enum ArmPrgID
        {
          apStandard          = 0,
          apMSM6000           = 1,
          apMSM6050           = 2,
          apMSM6200_1         = 3,
          apMSM6100           = 4,
          apMSM6100NAND       = 5,
          apMSM6250           = 6,
          apMSM6250NAND       = 7,
          apMSM6500           = 8,
          apMSM6500NAND       = 9,
          apMSM6100NORFFA     = 10,
          apMSM6550           = 11,
          apMSM6550NAND       = 12,
          apMSM6550PB         = 13,
          apEM6700            = 14,
          apMSM6275NOR        = 15,
          apMSM6275NAND       = 16,
          apMSM6800NOR        = 17,
          apMSM6800NAND       = 18,
          apMSM6250Sec        = 19,
          apMSM7500NAND       = 20,
          apMSMSC1x           = 21,
          apMSM6280NAND       = 22,
          apMSM7200NAND       = 23,
          apMSM7500NOR        = 24,
          apMSM6260NAND       = 25,
          apMSM6245NAND       = 26,
          apMSM6255aNAND      = 27,
          apMSM6800NAND65nm   = 28,
          apMSMSC2x           = 29,
          apMSM7200a          = 30,
          apMSM7600           = 31,
          apMSMSC2xNOR        = 32,
          apMSMSC2xNAND       = 33,
          apMSM6260NOR        = 34,
          apMSM7500a          = 35,
          apMDM1000           = 36,
          apMSM6235NOR        = 37,
          apMSM6235NAND       = 38,
          apMSM7225NAND       = 39,
          apMSM6246NAND       = 40,
          apMSM6245NOR        = 41,
          apMSM6246NOR        = 42,
          apMSM6255aNOR       = 43,
          apMSM6800bNOR       = 44,
          apMSM7200NOR        = 45,
          apMSM7200aNOR       = 46,
          apMSM7225NOR        = 47,
          apMSM7500aNOR       = 48,
          apMSM7600NOR        = 49,
          apMSM7800NAND       = 50,
          apMSMQSC6270x40NAND = 51,
          apQsd8250NANDV1     = 52,
          apQsd8650NANDV1     = 53,
          apQsc1100NOR        = 54,
          apQsc1110NOR        = 55,
          apQsd8250NANDV2     = 56,
          apQsd8650NANDV2     = 57,
          apQst1105NAND       = 58,
          apMSM7625NAND       = 59,
          apQsc7630NAND       = 60,
          apMDM8200NAND       = 61,
          apQst1105NOR        = 62,
          apQsc6295NAND       = 63,
          apMsm1500NAND       = 64,
          apMsm1500NOR        = 65,
          apMsm1600NAND       = 66,
          apMsm1600NOR        = 67,
          apMsm1700NAND       = 68,
          apMsm1700NOR        = 69,
          apMsm7525NAND       = 70,
          apMsm7627NAND       = 71,
          apQsc6695NAND       = 72,
          apQsc6195NAND       = 73,
          apQsc7230NAND       = 74,
          apQsc7830NAND       = 75,
          apQsc6695NAND_2     = 76,
          apMdm9kNAND         = 77,
          apMdm6600NAND       = 78,
          apMsm7x30NAND       = 79,
          apMsm7x30eMMC       = 80,
          apMarkerForDialog   = 81,
        }
        /// <summary>
        /// Values 0 to 5 run in order, and ONLY_READ_BACK stands apart at 0xff.
        /// </summary>
        public enum ReadbackMode
        {
            NO_READ_BACK                           = 0x0,
            ALWAYS_EXTERNAL_READ_BACK              = 0x1,
            ALWAYS_INTERNAL_READ_BACK              = 0x2,
            ALWAYS_EXTERNAL_SHA256_READ_BACK       = 0x3,
            ALWAYS_EXTERNAL_READ_BACK_WITH_SHA256_CHECK = 0x4,
            FOLLOW_RAWPROGRAM_INTERNAL_READ_BACK          = 0x5,
            ONLY_READ_BACK = 0xff,
        }
        public enum EMPTY_PATTEN
        {
            EMPTY_PATTEN_ALL_0 = 0x0,
            EMPTY_PATTEN_ALL_1 = 0x1,
        }

        public enum SelectBackupRestoreOption
        {
            SN    = 0,
            Panel = 1
        }

#region SwDownload Microsoft Support

        /// <summary>
        /// Runs a program with the given arguments and returns true only if it exits within the
        /// timeout and its output matches matchRegEx. The output is the child's standard output
        /// when outputDest is "console" and the contents of the outputDest file otherwise. A
        /// timeout, a failed start, a missing file or a mismatch is logged as "Error" and gives
        /// false. No exception leaves the method.
        /// </summary>
        public bool ExecuteContext(string workingDir, 
                                   string executer, 
                                   string arguments,
                                   string outputDest, 
                                   string matchRegEx, 
                                   int timeoutMilliSecForCommand)
        {
            try
            {
                // This changes the current directory of the whole process, and the change remains
                // after return. A relative executer or outputDest is resolved against it, and so
                // is any later relative path elsewhere in the process.
                Directory.SetCurrentDirectory(workingDir);

                // The comparison ignores case, so "Console" and "CONSOLE" also select standard
                // output. Any other value is taken as a file path.
                bool outputConsole = outputDest.Equals("console", StringComparison.OrdinalIgnoreCase);
                // Deleting an old result first means a file left by an earlier run cannot be read
                // as this run's result if the child does not write it.
                if (!outputConsole && File.Exists(outputDest))
                {
                    WriteDebugMessage("Debug", "Delete result file " + outputDest);
                    File.Delete(outputDest);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(executer);
                startInfo.Arguments = arguments;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                
                /* Necessary for redirect stdout */
                startInfo.CreateNoWindow = true;

                string result = "";

                using (Process process = System.Diagnostics.Process.Start(startInfo))
                {
                    StreamReader reader = process.StandardOutput;
                    // Both outputs are read in the background, so a child that does not close its
                    // output, or fills the standard error pipe, still meets the timed wait below.
                    Task<string> output = reader.ReadToEndAsync();
                    process.StandardError.ReadToEndAsync();

                    // WaitForExit(int) returns once the time is up even if the child is still
                    // running, so HasExited is checked next.
                    process.WaitForExit(timeoutMilliSecForCommand);
		    
                    if (!process.HasExited)
	            {                   
                        if (process.Responding)
                        {
	                        // A process with no window cannot be closed, so it is killed.
	                        if (!process.CloseMainWindow()) process.Kill();
                            // This throw and the one below are caught at the end of the method,
                            // which logs them and returns false.
                            throw new System.Exception("Timedout! closing the process");
                        }
                        else
		                {
	                        process.Kill();
                            throw new System.Exception("Timedout, and not responding; therefore, Kill the process");		                
		                }
                    }
		            else
		            {			
                        // Result blocks until the child's standard output closes. By this point
                        // the child has exited.
                        result = output.Result;
                        /* re-acquire the result if we output to a file */
                        if (!outputConsole)
                        {
                            // When a file is the destination, its text replaces the captured
                            // standard output entirely.
                            StreamReader resultFileReader = new System.IO.StreamReader(outputDest);
                            result = resultFileReader.ReadToEnd();
                            resultFileReader.Close();
                        }

                        // IsMatch searches anywhere in the text. The pattern "OKAY" matches "...
                        // OKAY [ 0.1s]", and an empty pattern matches any result.
                        if (Regex.IsMatch(result, matchRegEx))
		                {
			                WriteDebugMessage("Debug", "Execution Passed");
                            return true; // Execution Passed!
                        }
                        else
                        {
                            WriteDebugMessage("Debug", result);
                            throw new System.Exception("Execution result mismatch");
                        }
		            }
                }
            } catch(Exception e) 
            {
                WriteDebugMessage("Error", e.Message);;
            }
            
            return false;
        }
#endregion SwDownload Microsoft Support
#region Fastboot_Support

        /// <summary>
        /// Sends one fastboot command to the device with serial token and returns its standard
        /// error text through RawRespString. The method returns true whenever the command ran in
        /// time, whatever the text says. An empty fastbootToolDirectory runs plain "fastboot" as
        /// cmd finds it on its search path; a non-empty one must exist.
        /// </summary>
        public bool FastBootRawCommand(string token,
                                       string fastbootToolDirectory,
                                       string RawCmdString,
                                       int timeoutInSecs,
                                       out string RawRespString)
        {
            SwDownloadErrCode = 0;
            // The seconds are multiplied as int, so a value above 2147483 overflows.
            var timeoutMilliSecForEveryCommand = (timeoutInSecs * 1000);
            bool verifyError = false;
            try
            {
                UpdateDebugWindow ("------------ExcuteFastBootRawCommand--------------");
                
                string fastbootCmd_To_Execute = "fastboot";
                //Boundary check
                if (token.Length == 0)
                {
                   // The code is set before the throw, so the catch below sees it when it calls
                   // Verify_Error_Type.
                   SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootRawCommand;
                   throw new Exception("Incorrect Token provided!");
                }
                //Boundary check
                if ((fastbootToolDirectory.Length > 0) && !Directory.Exists(fastbootToolDirectory))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootRawCommand;
                    throw new Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                }
                               
                if (fastbootToolDirectory.Length > 0)
                {
                    fastbootCmd_To_Execute = Path.Combine(fastbootToolDirectory,
                                                          fastbootCmd_To_Execute);
                }
                                                
                //Remove the leading whitespaces if any
                string tmpRawCmdString = RawCmdString.TrimStart(null);
                // Passing null to TrimEnd also trims white space, so trailing spaces and newlines
                // are removed. For example, token "ABC123" and raw text "  getvar product\n"
                // become "fastboot -s ABC123 getvar product".
                tmpRawCmdString = tmpRawCmdString.TrimEnd(null);
                
                fastbootCmd_To_Execute += " -s ";
                fastbootCmd_To_Execute += token;
                fastbootCmd_To_Execute += " ";
                fastbootCmd_To_Execute += tmpRawCmdString;

                UpdateDebugWindow("Executing the command " + fastbootCmd_To_Execute);

                // ExecuteCommand returns standard error, not standard output. It throws on a
                // timeout, and that throw lands in the catch below.
                string erasingRespString = ExecuteCommand(fastbootCmd_To_Execute, timeoutMilliSecForEveryCommand);

                RawRespString = erasingRespString;
                return true;
            }
            catch (Exception e)
            {
                // verifyError is still false here. Verify_Error_Type receives whatever
                // SwDownloadErrCode the failing step left, or 0.
                Verify_Error_Type(verifyError);
                UpdateDebugWindow(e.Message);
            }
            // An out parameter must be assigned on every path, so a failure yields an empty
            // response.
            RawRespString = "";
            return false;
        }
        /// <summary>
        /// Erases each partition in a comma-separated list, one fastboot call per name, and stops
        /// at the first response that does not match fastbootEraseRegular. The timeout here is
        /// already in milliseconds and applies to each call. Unlike FastBootRawCommand, the tool
        /// directory is required, and an empty string fails the Directory.Exists check.
        /// </summary>
        public bool ExecuteFastBootEraseCommand(string token, 
                                                string fastbootToolDirectory, 
                                                string EraseUserPartitionList,
                                                int timeoutMilliSecForEveryCommand)
        {
            SwDownloadErrCode = 0;
            // fastbootOutput is the same shared text that process_ErrorDataReceived appends to, so
            // it starts empty here.
            fastbootOutput = "";
            bool verifyError = false;
            try
            {
                UpdateDebugWindow ("------------ExecuteFastBootEraseCommand--------------");
                
                //Boundary check
                if (token.Length == 0)
                {
                   SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_TOKEN_PROVIDED_FastbootEraseCommand;
                   throw new Exception("Incorrect Token provided!");
                }
                //Boundary check
                if (EraseUserPartitionList.Length == 0)
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_INCORRECT_PARTITION_NAME_PROVIDED;
                    throw new Exception("Incorrect Partition name provided!");
                }
                
                //Boundary check
                if (!Directory.Exists(fastbootToolDirectory))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_NO_FASTBOOT_TOOL_DIRECTORY_FastbootEraseCommand;
                    throw new Exception("FastBoot Tool Directory does not exists! " + fastbootToolDirectory);
                }
                
                //
                // fastboot -s <serialnumber> erase <partition name>
                //
                string fastbootCmd_To_Execute = "fastboot";
                
                fastbootCmd_To_Execute = Path.Combine(fastbootToolDirectory, fastbootCmd_To_Execute);
                fastbootCmd_To_Execute += " -s ";
                fastbootCmd_To_Execute += token;
                fastbootCmd_To_Execute += " erase";

                // Entries are not trimmed. "cache, userdata" yields the names "cache" and "
                // userdata", and "a,,b" yields an empty name between them.
                string[] splitInputList = EraseUserPartitionList.Split(',');
                string userPartitionWord = "";
                string erasingRespString;

                for (int i = 0; i < splitInputList.Length; i++)
                {
                    userPartitionWord = splitInputList[i];

                    string eraseCommand = fastbootCmd_To_Execute + " " + userPartitionWord;                
                    
                    UpdateDebugWindow("Executing the command " + eraseCommand);

                    erasingRespString = ExecuteCommand(eraseCommand, 
                                                       timeoutMilliSecForEveryCommand);
                    
                    // Each response is matched on its own. With "cache,userdata", a failed cache
                    // erase throws before userdata is tried.
                    if(Regex.IsMatch (erasingRespString, fastbootEraseRegular) == false)
                    {
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_PROGRAM_COMMAND_FastbootEraseCommand;
                        throw new Exception("Failed to program the command " + eraseCommand);
                    }
                }
                
                return true;
            }
            catch (Exception e)
            {
                Verify_Error_Type(verifyError);
                UpdateDebugWindow(e.Message);
            }
            return false;
        }
        /// <summary>
        /// Runs a command through cmd and collects standard error line by line through
        /// process_ErrorDataReceived instead of reading a stream. It first waits up to
        /// timeoutMilliSecForResponse for m_ADBEvent, then up to timeoutMilliSecForEveryCommand for
        /// the exit, so the worst case is the sum of both. It returns fastbootOutput, which it does
        /// not clear. A caller must empty that field first, or earlier text is returned as well.
        /// </summary>
        private string ExecuteCommand_Asynch(string command, 
                                             int timeoutMilliSecForEveryCommand, 
                                             int timeoutMilliSecForResponse)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            /* Necessary for redirect stdout */
            startInfo.CreateNoWindow = true;
            
            bool eventReceived = false;
            
            using (Process process = System.Diagnostics.Process.Start(startInfo))
            {
                StreamWriter sw = process.StandardInput;

                // The handler is attached and reading begins before the command is written, so no
                // early error line is missed.
                process.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                process.BeginErrorReadLine();

                sw.WriteLine(command);
                // Closing standard input ends cmd's input, so cmd exits after it runs this one
                // command.
                sw.Close();
                
                // The handler sets the event on an empty line or at the end of the error stream,
                // so a blank line on standard error can end this wait early.
                eventReceived = m_ADBEvent.WaitOne(timeoutMilliSecForResponse);
                
                process.WaitForExit(timeoutMilliSecForEveryCommand);
                
                if (!process.HasExited)
		        {                   
                    if (process.Responding)
                    {
			            // Removing a newly created delegate for the same method detaches the
			            // handler, because delegates on the same target and method compare equal.
			            process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
	                    process.CloseMainWindow();
                        process.Kill();
                        throw new System.Exception("Timedout! closing the process");
                    }
                    else
		            {
	                    process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
	                    process.Kill(); 
                        throw new System.Exception("Timedout, and not responding; therefore, Kill the process");		                
		            }
                }
                
                // This check comes after the exit handling, so an exit timeout throws its own
                // message first.
                if(!eventReceived)
                {
                    throw new System.Exception("ADB command response Timedout!");
                }
            }
            
            UpdateDebugWindow(fastbootOutput);
            return fastbootOutput;
        }
        /// <summary>
        /// Returns what cmd writes to standard output after running the command, or throws after
        /// killing cmd on a timeout. SwDownloadErrCode is left at a timeout code in that case.
        /// </summary>
        private string ExecuteCommand_StandardOut(string command, 
                                                  int timeoutMilliSecForEveryCommand)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            /* Necessary for redirect stdout */
            startInfo.CreateNoWindow = true;
            
            string stdout_txt = "";
	        SwDownloadErrCode = 0;
            using (Process process = System.Diagnostics.Process.Start(startInfo))
            {
                StreamWriter process_StdinStreamWriter = process.StandardInput;
                StreamReader process_StdoutStreamReader = process.StandardOutput;
                process_StdinStreamWriter.WriteLine(command);
                // Closing input lets cmd finish after this single command instead of waiting for
                // more lines.
                process_StdinStreamWriter.Close();
                
                // Both outputs are read in the background, so the timeout below counts from the
                // start, and standard error cannot fill up while nothing reads it.
                Task<string> stdout = process_StdoutStreamReader.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();

                process.WaitForExit(timeoutMilliSecForEveryCommand);
                
                if (!process.HasExited)
	            {                   
                    if (process.Responding)
                    {
	                    process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
			            if (!process.CloseMainWindow()) process.Kill();
                        // The exception is not caught in this method, so the caller's handler sees
                        // both the code and the message.
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand_StandardOut;
                        throw new System.Exception("Timedout! closing the process");
                    }
                    else
		            {
	                    process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
			            process.Kill();
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand_StandardOut;
                        throw new System.Exception("Timedout, and not responding; therefore, Kill the process");		                
		            }
                }
                // Result waits for standard output to close. This line is reached only after cmd
                // has exited.
                stdout_txt = stdout.Result;
            }
            
            UpdateDebugWindow(stdout_txt);
            return stdout_txt;
        }
        /// <summary>
        /// Runs a command through cmd and returns only its standard error. The fastboot wrappers
        /// test this text. On a timeout it kills cmd, sets a timeout code and throws to the caller.
        /// Any failure to start cmd also propagates.
        /// </summary>
        private string ExecuteCommand(string command, int timeoutMilliSecForEveryCommand)
        {
            SwDownloadErrCode = 0;

            ProcessStartInfo startInfo = new ProcessStartInfo("cmd");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            /* Necessary for redirect stdout */
            startInfo.CreateNoWindow = true;
            
            string stderr_txt = "";

            using (Process process = System.Diagnostics.Process.Start(startInfo))
            {
                StreamWriter process_StdinStreamWriter = process.StandardInput;
                StreamReader process_StderrStreamReader = process.StandardError;
                process_StdinStreamWriter.WriteLine(command);
                process_StdinStreamWriter.Close();
                
                // Only standard error is returned. Both outputs are read in the background, so
                // the timeout below counts from the start, and standard output cannot fill up.
                Task<string> stderr = process_StderrStreamReader.ReadToEndAsync();
                process.StandardOutput.ReadToEndAsync();

                process.WaitForExit(timeoutMilliSecForEveryCommand);
                
                if (!process.HasExited)
	            {                   
                    if (process.Responding)
                    {
	                    process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
			            if (!process.CloseMainWindow()) process.Kill();
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_CLOSING_THE_PROCESS_ExecuteCommand;
                        throw new System.Exception("Timedout! closing the process");
                    }
                    else
		            {
	                    process.ErrorDataReceived -= new DataReceivedEventHandler(process_ErrorDataReceived);
			            process.Kill();
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TIMEDOUT_KILL_THE_PROCESS_ExecuteCommand;
                        throw new System.Exception("Timedout, and not responding; therefore, Kill the process");		                
		            }
                }
                // Standard output is read as well but discarded.
                stderr_txt = stderr.Result;
            }
            
            UpdateDebugWindow(stderr_txt);
            return stderr_txt;
        }
        /// <summary>
        /// Parses the text after "finished. total time:", found ignoring case, up to the first 's'.
        /// "Finished. Total time: 12.345s" gives 12.345 seconds, so the input must contain that marker. The file
        /// size is turned from bytes into MB by dividing by 1024 twice; 5242880 bytes gives 5.0.
        /// </summary>
        private void FastBootThroughput(string input, string file, out double sizeMB, out double timeInSecs)
        {
            string totalTimeTaken = "";
            sizeMB = 0;
            timeInSecs = 0;
	        SwDownloadErrCode = 0;
	        bool verifyError = false;
	        
            if (File.Exists(file))
            {
                FileInfo fileInfo = new System.IO.FileInfo(file);
                // Despite its name, the variable holds the size in bytes until the two divisions
                // below.
                double fileInMB = fileInfo.Length;
                                
                string totalTimeEntry = "finished. total time:";

                // The marker has 21 characters. "Finished. total time: 12.345s" leaves " 12.345s"
                // here. If the marker is missing, IndexOf gives -1, so the cut starts at index 20,
                // and input shorter than that throws ArgumentOutOfRangeException.
                totalTimeTaken = input.Substring(input.IndexOf(totalTimeEntry, StringComparison.OrdinalIgnoreCase) + totalTimeEntry.Length,
                                                 input.Length - input.IndexOf(totalTimeEntry, StringComparison.OrdinalIgnoreCase) - totalTimeEntry.Length);

                // Contains and IndexOf match a lowercase 's' only and cut at its first occurrence,
                // so " 12.345s" becomes " 12.345".
                if (totalTimeTaken.Contains("s"))
                {
                    totalTimeTaken = totalTimeTaken.Substring(0, totalTimeTaken.IndexOf('s'));
                }
                fileInMB /= 1024;
                fileInMB /= 1024;

                sizeMB = fileInMB;
                timeInSecs = Convert.ToDouble(totalTimeTaken);
                return;
            }
	        
	        // A missing file sets the code and reports it before the throw, which this method does
	        // not catch.
	        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_FILE;
	        Verify_Error_Type(verifyError);
	        
            throw new System.Exception ("Failed to find the file " + file);
        }
        /// <summary>
        /// Receives each standard error line from ExecuteCommand_Asynch. Non-empty lines are
        /// appended to fastbootOutput with no separator, so "OKAY" then "done" gives "OKAYdone".
        /// Null data marks the end of the stream, and an empty line also sets m_ADBEvent and
        /// releases that wait.
        /// </summary>
        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                UpdateDebugWindow(e.Data);
                fastbootOutput += e.Data;
            }
            else
            {
                m_ADBEvent.Set();
            }
        }
#endregion
#region Other_Support
        /// <summary>
        /// Uploads the CEFS modem file and partition file named by sCefsModemFileName and
        /// sPartitionFileName through the phone object. It enables the download message callback
        /// for the transfer and always disables it in finally. When bUseDirectoryPathFromQUATETRA
        /// is Yes, both names are first joined to the folder in the BINARY_IMAGE_FOLDER_PATH global
        /// variable.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test requires a QPST connection")]
        public bool UploadCEFSFile()
        {
		SwDownloadErrCode = 0;
		bool verifyError = false;
		
            try
            {
                if (bUseDirectoryPathFromQUATETRA == SelectOption.Yes)
                {
                    string directoryPath = "";
                    /* Make sure that the Directory Exists */
                    GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out directoryPath);
                    if (Directory.Exists(directoryPath))
                    {
                        // The fields themselves are rewritten, so each later call joins the folder
                        // again. Path.Combine returns the second part unchanged when it is already
                        // rooted, so only relative names gain a further prefix.
                        sCefsModemFileName = Path.Combine(directoryPath, sCefsModemFileName);
                        sPartitionFileName = Path.Combine(directoryPath, sPartitionFileName);
                    }
                    else
                    {
                        SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DIRECTORY_DOES_NOT_EXISTS;
                        // Verify_Error_Type is called here with false and again with true in the
                        // catch below.
                        Verify_Error_Type(verifyError);
                        throw new System.Exception("Directory: " + directoryPath + " does not exists!");
                    }
                }

                // Both files are checked before the phone is touched, so a missing file fails
                // without starting a transfer.
                if (!File.Exists(sCefsModemFileName))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_MODEM_FILE;
                    throw new Exception ("Failed to find CEFS file: " + sCefsModemFileName);
                }
            
                if (!File.Exists(sPartitionFileName))
                {
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_TO_FIND_CEFS_PARTITION_FILE;
                    throw new Exception ("Failed to find CEFS file: " + sPartitionFileName);
                }

                UpdateDebugWindow("Uploading CEFS File: " + sCefsModemFileName + 
                                  "partition file: " + sPartitionFileName);

                phone.EnableSwDownloadMessagesCallback(true);

                // The 300 ms pause after enabling the callback comes before the upload, as it does
                // in FactoryImageDownload.
                Thread.Sleep(300);
                phone.UploadCEFSFile(sCefsModemFileName, sPartitionFileName);

                UpdateDebugWindow("Successfully uploaded the CEFS file " + sCefsModemFileName);
                return true;
            }
            catch (Exception e)
            {
                // Every failure here, the validation throws included, is reported with verifyError
                // set to true.
                verifyError = true;
                Verify_Error_Type(verifyError);

                UpdateDebugWindow(e.Message);
                return false;
            }
            finally 
            {
                // This runs on every exit, including validation failures that happen before the
                // callback was enabled.
                phone.EnableSwDownloadMessagesCallback(false);
            }
        }
        
        /// <summary>
        /// Sleeps a random time below maximumDelayInMilliSecs when the COMPORT_AT_START global
        /// variable holds a value, and returns true either way. A port value that is not a number
        /// throws FormatException, and a negative maximum throws from Random.Next. Neither is
        /// caught.
        /// </summary>
        public bool RandomDelay(int maximumDelayInMilliSecs)
        {
            string portAsString = "";
            
            /* Get the COM Port that was passsed to Download Engine*/
            GetGlobalVariable("COMPORT_AT_START", out portAsString);

            if (portAsString.Length > 0)
            {
                int updatedSeed   = Convert.ToInt32(portAsString);
                int systemSeed    = DateTime.Now.Millisecond; 
                // The seed adds the port number to the current millisecond. Port "7" at
                // millisecond 250 gives seed 257, so runs on different ports seldom pick the same
                // delay.
                Random rand       = new Random(updatedSeed + systemSeed);
                
                // The upper bound of Next is exclusive, so a maximum of 1000 gives 0 to 999 ms and
                // a maximum of 0 gives no delay.
                int miliSecDelay  = rand.Next(0, maximumDelayInMilliSecs);
                UpdateDebugWindow("Waiting for " + miliSecDelay + " milisecs " );
                System.Threading.Thread.Sleep(miliSecDelay);
            } 
            return true;
        }
        
        /// <summary>
        /// Sleeps baseTimeOutInSecs seconds, then an extra delay set by how far portNumber is above
        /// 1000. Port 1005 with the default offset of 100 adds 500 ms. A port of 1000 or less logs,
        /// sets SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT and returns false, but only after the base
        /// sleep.
        /// </summary>
        public bool DelayBasedOnPort(int portNumber, int offsetInMilliSecs = 100, int baseTimeOutInSecs = 1)
        {
            SwDownloadErrCode = 0;
            bool verifyError = false;
            UpdateDebugWindow ("------------DelayBasedOnPort--------------");
            try
            {
                // The base sleep comes before the port check, so it happens even when the port is
                // rejected.
                System.Threading.Thread.Sleep(baseTimeOutInSecs * 1000);
                if (portNumber > 1000)
                {
                    portNumber = portNumber - 1000;
                    int milliSecDelay = ((portNumber) * offsetInMilliSecs);
                    UpdateDebugWindow("Waiting for Milli Secs: " + milliSecDelay.ToString());
                    System.Threading.Thread.Sleep(milliSecDelay);
                }
                else
                {
                    UpdateDebugWindow ("Do not have the panel number in correct format: " + portNumber.ToString());
                    SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PORT;
                    Verify_Error_Type (verifyError);
                    return false;
                }
            }
            catch (Exception e)
            {
                // An exception is only logged, and the method still returns true.
                UpdateDebugWindow(e.Message);
            }
            return true;
        }
        /// <summary>
        /// Sleeps panel number times offsetInMilliSecs. Panel "3" with 200 sleeps 600 ms. An empty
        /// panel is logged and returns true. A number of 0 or below returns false. Text that is not
        /// a number throws inside the try, which sets SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL, and the
        /// method still returns true.
        /// </summary>
        public bool DelayBasedOnPanel(string panel, int offsetInMilliSecs)
        {
            SwDownloadErrCode = 0;
            bool verifyError = false;
            UpdateDebugWindow ("------------DelayBasedOnPanel--------------");
            try
            {
                if(panel.Length > 0)
                {
                    int panelNum = Convert.ToInt32(panel);
                    if(panelNum > 0)
                    {
                        int milliSecDelay = panelNum * offsetInMilliSecs;

                        UpdateDebugWindow ("Panel Number " + panelNum + 
                                           " Waiting for Milli Secs: " + milliSecDelay.ToString());

                        System.Threading.Thread.Sleep(milliSecDelay);
                    }
                    else
                    {
                        UpdateDebugWindow ("Panel needs to be > 0"); 
                        return false;
                    }
                }
                else
                {
                    UpdateDebugWindow("Panel variable does not contain any value");
                }
            }
            catch (Exception e)
            {
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_DELAY_BASED_ON_PANEL;
                Verify_Error_Type (verifyError);
                UpdateDebugWindow(e.Message);
            }
            return true;
        }
        public bool StartTime()
        {
            // The startTime field is shared with EndTime, which measures from the most recent call
            // here.
            startTime = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Reports the seconds since the last StartTime call as a fraction, such as 12.5. Both ends
        /// use DateTime.Now, so a change to the system clock between them changes the result.
        /// </summary>
        public bool EndTime(out double totalElapsedTimeInSeconds)
        {
            DateTime endTime = DateTime.Now;
  
            TimeSpan CheckTotalTime = endTime.Subtract(startTime);
            UpdateDebugWindow("-------------- Total Time Diff --------------");
            UpdateDebugWindow("Start Time    : " + startTime.ToString());
            UpdateDebugWindow("End Time      : " + endTime.ToString());
            UpdateDebugWindow("TimeDiff      : " + CheckTotalTime.TotalSeconds.ToString() + " secs"); 
            totalElapsedTimeInSeconds = CheckTotalTime.TotalSeconds;
            return true;
        }
        /// <summary>
        /// Starts a factory image download of sLocalFile with the bUseCustomArmProg and armprgID
        /// fields, cast to Byte and UInt32 for the phone call. As in UploadCEFSFile, the download
        /// message callback is on only for the transfer. Any failure calls Verify_Error_Type with
        /// true and returns false.
        /// </summary>
        [QC.QTMDotNetKernelInterface.QTMTest(Description = "Test requires a QPST connection")]
        public bool FactoryImageDownload()
        {
            SwDownloadErrCode = 0;
            try
            {
                UpdateDebugWindow("Factory Image download File: " + sLocalFile);
                UpdateDebugWindow("Program ID: " + armprgID.ToString());
                
                phone .EnableSwDownloadMessagesCallback(true);

                Thread.Sleep(300);
                phone .StartFactoryImageDownload(sLocalFile,
                                                 (Byte) bUseCustomArmProg,
                                                 (UInt32)armprgID );
                UpdateDebugWindow("Factory Image downloaded: " + sLocalFile);
                return true;
            }
            catch (Exception e)
            {
                Verify_Error_Type (true);
                UpdateDebugWindow(e.Message);
                return false;
            }
            finally 
            {
                phone.EnableSwDownloadMessagesCallback(false);
            }
        }
        /// <summary>
        /// Writes status as the only line of the file filebaseName + &lt;global value&gt; + ".txt".
        /// For example, base "status_" and value "12" name "status_12.txt". It tries up to
        /// MAX_EMMC_USER_PARTITION_ENTRY times with no pause between attempts and returns false if
        /// every attempt fails.
        /// </summary>
        public bool UpdateTestRunProcess(string filebaseName, string globalVariableName, string status)
        {
            SwDownloadErrCode = 0;
            bool verifyError = false;
            try
            {
                string txtFileEntry = "";
                GetGlobalVariable(globalVariableName, out txtFileEntry);

                string testRunProcessFileName = filebaseName + txtFileEntry + ".txt";
                // Only the first successful write returns. When all attempts fail, the loop ends
                // without setting an error code; the outer catch handles only failures outside the
                // loop, such as reading the global variable.
                for (int i = MAX_EMMC_USER_PARTITION_ENTRY; i > 0; i--)
                {
                    try
                    {
                        // Create truncates an existing file, so the status replaces any earlier
                        // text.
                        FileStream readerFileStream = new System.IO.FileStream(testRunProcessFileName,
                                                                               FileMode.Create,
                                                                               FileAccess.Write,
                                                                               FileShare.None);
                        StreamWriter w = new StreamWriter(readerFileStream);
                        w.WriteLine(status);
                        w.Flush();
                        readerFileStream.Close();
                        UpdateDebugWindow ("Updated File " + testRunProcessFileName + " with status " + status);
                        return true;
                    }
                    catch (Exception e)
                    {
                        UpdateDebugWindow(e.Message +" Retrying to update the file status "); 
                    }
                }

            }
            catch (Exception e)
            {
                SwDownloadErrCode = (int)SwDownloadErrorCodes.SWDOWNLOAD_FAIL_UPDATE_TEST_RUN_PROCESS;
                Verify_Error_Type (verifyError);
                UpdateDebugWindow("Error encounter: " + e.Message);
            }
            return false;
        }
        /// <summary>
        /// Starts phone logging to a file in a fixed log directory, creating the directory if it is
        /// missing. The name must contain ".txt", and the port text, plus a timestamp if requested,
        /// is inserted before the first ".txt". "qmsl.txt" with port "COM5" becomes
        /// "qmsl_COM5.txt". A name without ".txt" or any exception returns false.
        /// </summary>
        public bool EnableQMSLLogging(string fileName, string portConcatination, bool insertTimeStamp)
        {
            string QMSLlog_fileName   = "C:\\Talvavan\\QRD\\SWDL\\QMSL_Log\\";
            SwDownloadErrCode = 0;

            try
            {
                if (!Directory.Exists(QMSLlog_fileName))
                {
                    Directory.CreateDirectory(QMSLlog_fileName);
                }
                
                UpdateDebugWindow("---------------------------EnableQMSLLogging--------------------------");
                if(fileName.Contains(".txt"))
                {
                    if(!insertTimeStamp)
                    {    
                        fileName = fileName.Insert(fileName.IndexOf(".txt"), "_" + portConcatination);
                    }
                    else
                    {
                        DateTime currentTime = DateTime.Now;
                        // The parts are not zero-padded, so a time of 9:05:07 contributes "9_5_7"
                        // at the end.
                        string timeString = currentTime.Year.ToString() +
                                            '_' +
                                            currentTime.Month.ToString() +
                                            '_' +
                                            currentTime.Day.ToString() +
                                            '_' +
                                            currentTime.Hour.ToString() +
                                            '_' +
                                            currentTime.Minute.ToString() +
                                            '_' +
                                            currentTime.Second.ToString();

                        fileName = fileName.Insert(fileName.IndexOf(".txt"), "_" + portConcatination + "_" + timeString);
                    }
                    
                    // The log goes into the log directory under the name with its suffix.
                    QMSLlog_fileName += fileName;
                    // The returned true means only that StartLogging did not throw.
                    phone.StartLogging(QMSLlog_fileName);
                    return true;
                }
                UpdateDebugWindow("Failed to get the file name");
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
            }
            return false;
        }

        ///////////////////////////////////////////////////////////////////
        //                         Helper Functions                      //
        ///////////////////////////////////////////////////////////////////
        private void UpdateDebugWindow(string information)
        {
            // Debug-level messages in this file go through here under the "Debug" category.
            WriteDebugMessage("Debug", information);
        }
        private void UpdateWindowForCallBacks(string information)
        {
            // Callback text is always logged under "CallBack" before it is cached or parsed.
            WriteDebugMessage("CallBack", information);

            /*
             * Cache the last five messages in case we need it for errors 
             */
            if (callBackCache.Count == 5)
                callBackCache.Dequeue();
            // The oldest entry is dropped first once five are held, so the queue never holds more
            // than five, and RecordCallBacks can return all of them.
            callBackCache.Enqueue(information);

            if (calculateThroughput == SelectOption.Yes &&
                information.Contains("Downloaded"))
            {
                UpdateDebugWindow(information);
                // The message is split on single spaces: word 1 must be the file path and word 3
                // the time. "Downloaded C:\img\boot.img in 372ms" gives the path "C:\img\boot.img"
                // and the time "372ms". A path with spaces shifts the words, and the file check
                // then usually fails.
                string [] split = information.Split(' ');
                string fileDownloadCallBackEntry = split[1];
                if (File.Exists(fileDownloadCallBackEntry))
                {
                    string timeTakenEntry = split[3];
                    //372ms
                    int indexTimeEntry = timeTakenEntry.LastIndexOf("ms");
                    // A time word without "ms" makes LastIndexOf return -1, and Substring then
                    // throws.
                    string timeEntry = timeTakenEntry.Substring(0, indexTimeEntry);
                    
                    totalTimeSpentInMilliSecs += Convert.ToInt32(timeEntry);
                   
                    totalNumOfFiles++;
                    FileInfo fileInfo = new FileInfo (fileDownloadCallBackEntry);
                    // These totals only grow, and this method never resets them.
                    totalFilesSizeBytes += fileInfo.Length;
                }
            }
        }
        /// <summary>
        /// Drains the callback queue oldest first, each message followed by "\r\n", so it returns
        /// up to five lines and leaves the queue empty. A second call without new callbacks returns
        /// an empty string.
        /// </summary>
        private void RecordCallBacks(out string outParam)
        {
            int i = 5;
            outParam = "";
            while (callBackCache.Count > 0 && i > 0)
            {
                outParam += callBackCache.Dequeue();
                outParam += "\r\n";
                i--;
            }
        }

        private void ClearCallBackLog()
        {
            callBackCache.Clear();
        }

        private void GetFilesFor_QPHONEMS_UploadSB2MultiImage(string targetDirectory)
        {
            System.IO.Path.Combine(targetDirectory, "DeviceConfig.xml");
            
            // The directory check throws before the configuration file is opened.
            if (!Directory.Exists(targetDirectory))
            {
                throw new Exception("Directory " + targetDirectory + " does not exist");
            }
            // The file is opened read-only and shares reading, so other readers may have it open
            // too. A missing file throws from here to the caller.
            using (FileStream configFileStream = new System.IO.FileStream(@"C:\SwDownloadConfig.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceConfiguration));
                DeviceConfiguration shared = (DeviceConfiguration)serializer.Deserialize(configFileStream);
            }
        }

        
        /// <summary>
        /// Codes 1 to 20 and 22 to 26 have names. Every other code, 21 included, gives an empty
        /// string.
        /// </summary>
        private string DisplayInfoOnSwDownloadErrorCode(int errorCode)
        {
            string info = "";
            switch (errorCode)
            {
                case 1:
                    info = "QMSL_DOWNLOAD_FILE_NOT_FOUND";
                    break;
                case 2:
                    info = "QMSL_DOWNLOAD_FILE_TYPE_NOT_SUPPORT";
                    break;
                case 3:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SET_SECURITY_MODE";
                    break;
                case 4:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_PARTITION";
                    break;
                case 5:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_DBL";
                    break;
                case 6:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_OSBL";
                    break;
                case 7:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_FSBL";
                    break;
                case 8:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_MODEM";
                    break;
                case 9:
                    info = "QMSL_DOWNLOAD_FAIL_TO_GET_AMSS_VERSION";
                    break;
                case 10:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_DIAG_DOWDLOAD_CMD";
                    break;
                case 11:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_DIAG_OFFLINE_CMD";
                    break;
                case 12:
                    info = "QMSL_DOWNLOAD_FAIL_TO_REPOPEN_PORT";
                    break;
                case 13:
                    info = "QMSL_DOWNLOAD_FAIL_TO_DOWNLOAD_ARMPRG";
                    break;
                case 14:
                    info = "QMSL_DOWNLOAD_FAIL_TO_FETCH_DL_PARAM";
                    break;
                case 15:
                    info = "QMSL_DOWNLOAD_NO_HELLO_COMMAND_RESPONSE";
                    break;
                case 16:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_DSP1";
                    break;
                case 17:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_DSP2";
                    break;
                case 18:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_PBL";
                    break;
                case 19:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_QCSBL";
                    break;
                case 20:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_QCSBLH";
                    break;
                case 22:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_OEMSBL";
                    break;
                case 23:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_APPS_BOOTLOADER";
                    break;
                case 24:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_APPS";
                    break;
                case 25:
                    info = "QMSL_DOWNLOAD_FAIL_TO_SEND_WINMOBILE";
                    break;
                case 26:
                    info = "QMSL_DOWNLOAD_ERROR_UNKNOWN";
                    break;
            }
            return info;
        }
        /// <summary>
        /// Checks the connection once, then retries up to tries more times with a sleep before each
        /// retry. With tries 3 and 500 ms, that is at most four checks and 1.5 s of sleeping. A
        /// tries value of 0 or less allows only the first check.
        /// </summary>
        public bool VerifyPhoneConnect(int tries, int sleepEachTryMilliSec)
        {
            UpdateDebugWindow("Checking if phone is connected...");
            bool result = phone.IsPhoneConnected();
            while(result == false && tries > 0)
            {
                Thread.Sleep(sleepEachTryMilliSec);
                tries--;
                UpdateDebugWindow("Checking for phone connection: " + iPortNumber.ToString());
                result = phone.IsPhoneConnected();
            }

            if (result == false)
            {
                UpdateDebugWindow("Phone is not connected to: " + iPortNumber.ToString());
                return false;
            }
            else
            {
                UpdateDebugWindow("IsPhoneConnected: Passed.  Phone is connected");
                return true;
            }
        }
        
        private void UpdateErrorCode(string errorcode)
        {
            string errorCode             = "SD_";
                   errorCode            += errorcode;
            
            // The code reported is the text with "SD_" in front, so "105" is reported as "SD_105".
            Env.QTMInfo.SetErrorCode(errorCode);
        }
#endregion
    }/*End SwDownloadTest*/
}/*End SwDownload*/
