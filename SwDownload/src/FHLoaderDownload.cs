/*
 * Wraps two external command-line device tools as test steps for a test framework. qss loads a
 * programmer file onto a device over a numbered port, and fhl then flashes, reads, erases, creates
 * digests and provisions through it. Most public steps resolve bare file names against the
 * BINARY_IMAGE_FOLDER_PATH global variable, check that the files exist and call one fhl method,
 * turning any exception into a false return with its message on the Debug window. Port, tool path
 * and MemoryName are stored on this instance by the initialize and configure steps, so those steps
 * come before the ones that rely on them. A group of FHUtil_ helpers builds and checks a small
 * size-plus-digest record and exposes its results through output properties.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;
using System.Text;
using System.Xml;

namespace SwDownload
{
    /// <summary>
    /// Registered with the test framework through QTMTestClass. Each instance owns its own qss and
    /// fhl wrappers, so settings made by one step carry over only to later steps run on the same
    /// instance.
    /// </summary>
    [QTMTestClass]
    public class FHLoaderDownload : QSPRTest
    {
        /// <summary>
        /// Wrapper for the tool that loads the programmer. It is created in the constructor with
        /// its progress events routed to OnSwDownloadEvent.
        /// </summary>
        private QSaharaServer qss;
        /// <summary>
        /// Wrapper for the flashing tool. It holds the port, tool path and configuration set by the
        /// FHLoader_ steps, and every later FHLoader_ call on this instance reuses them.
        /// </summary>
        private FHLoader fhl;

        /// <summary>
        /// Backing field of FhOutputDir, filled by FHUtil_GetOutputDir.
        /// </summary>
        private string fhOutputDir;
        /// <summary>
        /// Backing field of QcnFilePath, filled by FHUtil_GetBackupQCNFilename.
        /// </summary>
        private string qcnFilePath;
        /// <summary>
        /// Path of the XML written by FHUtil_GetRawQCNInfo. That method sets it to empty first, so
        /// it is only non-empty after a successful write.
        /// </summary>
        private string qcnInfoXml;
        /// <summary>
        /// Where FHUtil_GetRawQCNInfo says the read-back QCN data goes: OUTPUT_DIR joined with a
        /// name built from the SN global variable.
        /// </summary>
        private string qcnPath;
        /// <summary>
        /// Backing field of FullDigestPath. It is set to empty when FHUtil_UpdateDigestFilePath
        /// fails.
        /// </summary>
        private string fullDigestPath;

        /// <summary>
        /// C runtime memset, used by FHLoader_Empty to fill a sector buffer with 0xFF. Each element
        /// receives the low byte of the value passed, so 255 gives 0xFF.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr memset(byte[] dest, int c,int count);

        /// <summary>
        /// C runtime memcmp, used by FHLoader_Empty to compare a sector read back from the fill
        /// file with the expected pattern. A result of zero means the two buffers are equal.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, UIntPtr count);

        /// <summary>
        /// Named mutex, so every process that opens EMPTY_FILE_MUTEX shares it. It serializes
        /// creating and checking the cached fill files in FHLoader_Empty, which all callers look
        /// for under the same image folder and file name.
        /// </summary>
        private Mutex emptyfile_mutex = new Mutex(false, "EMPTY_FILE_MUTEX");
        /// <summary>
        /// Holds the most recent progress messages. UpdateWindowForCallBacks keeps it at five
        /// entries or fewer.
        /// </summary>
        private Queue<string> callBackCache = new Queue<string>();
        /// <summary>
        /// Storage type, upper-cased by FHLoader_Configuration.
        /// FHLoader_GetPartitionsInformationFormPhone picks 4096-byte sectors when it equals UFS
        /// and 512 otherwise, including for this EMMC default.
        /// </summary>
        private string MemoryName = "EMMC";

        /// <summary>
        /// Creates both tool wrappers and subscribes to their progress events. The fields start
        /// null, so the null checks always pass here and each instance gets fresh wrappers.
        /// </summary>
        public FHLoaderDownload(QSPREnvironment qsprEnv)
            : base(qsprEnv)
        {
            if (qss == null)
            {
                qss = new QSaharaServer();
                qss.OnSwDownloadEvent += new SwDownloadEventHandler(OnSwDownloadEvent);
            }
            if (fhl == null)
            {
                fhl = new FHLoader();
                fhl.OnSwDownloadEvent += new SwDownloadEventHandler(OnSwDownloadEvent);
            }            
        }

        #region Utilities
        /// <summary>
        /// Passes straight through to the framework's global variable store and returns its success
        /// flag. FHUtil_SetUnitSerialNumber uses it to publish SN and DUT_INDEX.
        /// </summary>
        public Boolean SetGlobalVariable(String gvName, String gvValue)
        {
            return Env.GlobalVariable.SetGlobalVariable(gvName, gvValue);
        }

        /// <summary>
        /// Reads a framework global variable. Most steps read BINARY_IMAGE_FOLDER_PATH or
        /// OUTPUT_DIR through it.
        /// </summary>
        private void GetGlobalVariable(String gvName, out String gvValue)
        {
            Env.GlobalVariable.GetGlobalVariable(gvName, out gvValue);
        }

        private void WriteDebugMessage(string window, string information)
        {
            Env.DebugMessage.Write(window, information);
        }

        /// <summary>
        /// Shared handler for the progress events of both wrappers. The sender is ignored, so
        /// messages from the two tools merge into one stream.
        /// </summary>
        private void OnSwDownloadEvent(object sender, string information)
        {
            UpdateWindowForCallBacks(information);
        }

        /// <summary>
        /// Writes the message to the CallBack window and keeps it in a queue of at most five. With
        /// five entries already held, the oldest is dropped before the new one is added, so after
        /// seven messages the queue holds messages three to seven.
        /// </summary>
        private void UpdateWindowForCallBacks(string information)
        {
            WriteDebugMessage("CallBack", information);
            if (callBackCache.Count == 5)
            {
                callBackCache.Dequeue();
            }
            callBackCache.Enqueue(information);
        }

        /// <summary>
        /// Step banners, results and caught exception messages all go to the Debug window through
        /// this method.
        /// </summary>
        private void UpdateDebugWindow(string information)
        {
            WriteDebugMessage("Debug", information);
        }
        #endregion //Utilities

        #region Qsaharaserver Interfaces

        /// <summary>
        /// Checks the programmer directory, the programmer file inside it and the tool executable
        /// before asking qss to load the programmer on PortNumber. Failed checks throw inside the
        /// try, so they take the same path as tool errors: the message goes to the Debug window
        /// with a Sahara Fail: prefix and the method returns false. PortNumber is cast to uint
        /// before it is stored.
        /// </summary>
        [QTMParameter(ArgumentName = "AppFullName", DefaultValue = @"C:\Program Files (x86)\Talvavan\QPST\bin\QSaharaServer.exe", Description = "The full path of QSaharaServer")]
        public Boolean QSaharaServer_DownloadArmPrg(int PortNumber, string AppFullName, string ArmPrgDirectory, string ArmPrgFileName)
        {
            UpdateDebugWindow("----------------QSaharaServer_DownloadArmPrg-----------------\r\n");
            try
            {
                if(!Directory.Exists(ArmPrgDirectory))
                {
                    throw new Exception("Directory :" + ArmPrgDirectory + "does not exists");
                }

                // Kept so the error message can name the file alone after the variable is replaced
                // by the full path.
                String ArmPrgFileNameOnly = ArmPrgFileName;

                // Path.Combine returns ArmPrgFileName unchanged when it is already rooted, so an
                // absolute file name overrides ArmPrgDirectory.
                ArmPrgFileName = Path.Combine(ArmPrgDirectory, ArmPrgFileName);
                if (!File.Exists(ArmPrgFileName))
                {
                    throw new Exception("File :" + ArmPrgFileNameOnly + "does not exists in the Directory " + ArmPrgDirectory);
                }

                UpdateDebugWindow("Starting QSaharaServer_DownloadArmPrg\r\n");
                // Port and tool path are stored on qss first, and the existence check then reads
                // the path back from qss, so it checks the path as qss holds it.
                qss.SetPortNumber((uint)PortNumber);
                qss.SetAppName(AppFullName);

                if (!File.Exists(qss.GetAppName()))
                {
                    throw new Exception("File : " + qss.GetAppName() + " does not exist");
                }

                qss.QSaharaServerDownloadArmPrg(ArmPrgFileName);
                UpdateDebugWindow("QSaharaServer download firehose programmer succeeded\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow("Sahara Fail:" + e.Message);
                return false;
            }
        }
        #endregion //Qsaharaserver Interfaces

        #region FHLoader Interfaces
        /// <summary>
        /// Stores the port and tool path on fhl, where every later FHLoader_ call on this instance
        /// finds them. A missing executable is reported and returns false without throwing, and the
        /// values stay set on fhl either way.
        /// </summary>
        [QTMParameter(ArgumentName = "AppFullName", DefaultValue = @"C:\Program Files (x86)\Talvavan\QPST\bin\fh_loader.exe", Description = "The full path of FH_Loader")]
        public Boolean FHLoader_Initialize(int PortNumber, string AppFullName)
        {
            UpdateDebugWindow("----------------FHLoader_Initialize-----------------\r\n");
            try
            {
                fhl.SetPortNumber((uint)PortNumber);
                fhl.SetAppName(AppFullName);

                if (!File.Exists(fhl.GetAppName()))
                {
                    UpdateDebugWindow("File : " + fhl.GetAppName() + " does not exist");
                    return false;
                }

                UpdateDebugWindow("FHLoader initialize successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Forwards the validation, payload size, acknowledgement and flag options to fhl and
        /// records the memory name for the later sector-size choice. MemoryName is kept in upper
        /// case, so eMMC and ufs become EMMC and UFS, while fhl receives memoryName as given. The
        /// stored name is set before the fhl call, so it changes even if that call throws.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "skipWriteAttr", DefaultValue = "False")]
        [QTMParameter(ArgumentName = "useVerboseAttr", DefaultValue = "False")]
        [QTMParameter(ArgumentName = "alwaysValidateAttr", DefaultValue = "False")]
        [QTMParameter(ArgumentName = "validationMode", DefaultValue = "FireHoseValidationMode.No_Validation")]
        [QTMParameter(ArgumentName = "specifiedMaxPayloadSizeInBytes", DefaultValue = "False")]
        [QTMParameter(ArgumentName = "maxPayloadSizeToTargetInBytes", DefaultValue = "49152")]
        [QTMParameter(ArgumentName = "ackRawDataEveryNumPacketsAttr", DefaultValue = "False")]
        [QTMParameter(ArgumentName = "packetNumber", DefaultValue = "100")]
        public Boolean FHLoader_Configuration(FireHoseValidationMode validationMode, string memoryName, string targetName, Boolean specifiedMaxPayloadSizeInBytes, uint maxPayloadSizeToTargetInBytes, Boolean ackRawDataEveryNumPacketsAttr, uint packetNumber, Boolean alwaysValidateAttr, Boolean skipWriteAttr, Boolean useVerboseAttr)
        {
            UpdateDebugWindow("----------------FHLoader_Configuration-----------------\r\n");
            try
            {
                MemoryName = memoryName.ToUpper();
                fhl.FHLoaderConfiguration(validationMode, memoryName, targetName, specifiedMaxPayloadSizeInBytes, maxPayloadSizeToTargetInBytes, ackRawDataEveryNumPacketsAttr, packetNumber, skipWriteAttr, alwaysValidateAttr, useVerboseAttr);
                UpdateDebugWindow("Firehose configure successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks fhl to switch to dry-run mode. No files are checked, and any tool error becomes
        /// false.
        /// </summary>
        public bool FHLoader_EnableDryRun()
        {
            UpdateDebugWindow("----------------FHLoader_EnableDryRun-----------------\r\n");
            try
            {
                fhl.FHLoaderEnableDryRun();
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves both digest tables under BINARY_IMAGE_FOLDER_PATH and hands them to fhl only
        /// when the folder and both files exist. Path.Combine keeps a rooted second argument as it
        /// is, so full paths to the tables work too, while relative names are taken under the build
        /// folder.
        /// </summary>
        public bool FHLoader_EnableVIP(string SignedDigestTable, string ChainedDigestTable)
        {
            UpdateDebugWindow("----------------FHLoader_EnableVIP-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                // A missing build folder returns false before any path is built. The same check
                // starts most of the file-based steps below.
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }
                SignedDigestTable = Path.Combine(buildDir, SignedDigestTable);
                if (!File.Exists(SignedDigestTable))
                {
                    UpdateDebugWindow(String.Format("Signed Digest File {0} does not exist!", SignedDigestTable));
                    return false;
                }
                ChainedDigestTable = Path.Combine(buildDir, ChainedDigestTable);
                if (!File.Exists(ChainedDigestTable))
                {
                    UpdateDebugWindow(String.Format("Chained Digest File {0} does not exist!", ChainedDigestTable));
                    return false;
                }
                fhl.FHLoaderEnableVIP(SignedDigestTable, ChainedDigestTable);
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Splits the list on spaces and commas, resolves each bare name under the build folder and
        /// passes full paths to fhl. A name that already has a directory part is used as given, so
        /// File.Exists resolves a relative one against the current directory. Example: "a.digest,
        /// b.digest" becomes buildDir\a.digest and buildDir\b.digest. A name containing a space
        /// would be split into pieces, and the first missing file stops the step.
        /// </summary>
        [QTMParameter(ArgumentName = "DigestFileList", DefaultValue = "rawprogram_unsparse.digest", Description = "Digest file(s), if more than one, then divide them by comma. Eg. rawprogram_unsparse.digest, rawprogram2.digest")]
        public Boolean FHLoader_SetGoldenDigestFileList(string DigestFileList)
        {
            UpdateDebugWindow("----------------FHLoader_SetGoldenDigestFileList-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }

                string[] DigestFileSplited = DigestFileList.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> DigestFile_List = new List<String>();
                foreach (string s in DigestFileSplited)
                {
                    // An empty directory part marks a bare file name, which is the only case
                    // joined to the build folder.
                    string dir = Path.GetDirectoryName(s);
                    string file = s;
                    if (dir.Length == 0)
                    {
                        file = Path.Combine(buildDir, file);
                    }
                    if (!File.Exists(file))
                    {
                        UpdateDebugWindow(String.Format("RawProgram File {0} does not exist!", file));
                        return false;
                    }
                    DigestFile_List.Add(file);
                }
                // The list is empty here only when the input held nothing but separators, because
                // every real entry is either added or returns earlier.
                if (DigestFile_List.Count == 0)
                {
                    UpdateDebugWindow("Invalid parameters");
                    return false;
                }

                fhl.FHLoaderSetGoldenDigestPerFileList(DigestFile_List);
                UpdateDebugWindow("Set golden digest file list successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks that every rawprogram and patch file exists in one shared directory, then calls
        /// fhl with bare file names and that directory as image_path. Example:
        /// "rawprogram0.xml,rawprogram1.xml" with PatchFiles "patch0.xml" gives the lists
        /// [rawprogram0.xml, rawprogram1.xml] and [patch0.xml], with image_path set to the build
        /// folder. Adding C:\other\patch1.xml fails the same-directory check. An empty PatchFiles
        /// skips the patch loop and sends an empty patch list.
        /// </summary>
        [QTMParameter(ArgumentName = "PatchFiles", DefaultValue = "patch0.xml", Description = "Patch file(s), if more than one, then divide them by comma. Eg. patch0.xml,patch2.xml")]
        [QTMParameter(ArgumentName = "RawProgramFiles", DefaultValue = "rawprogram_unsparse.xml", Description = "Rawprogram file(s), if more than one, then divide them by comma. Eg. rawprogram_unsparse.xml,rawprogram2.xml")]
        [QTMTest(Description = "Test expects a FH_Loader initialization. A fcuntion that merge many function into one command, this function is recommend for VIP download")]
        public Boolean FHLoader_DownloadFlatBuild(string RawProgramFiles, string PatchFiles, uint bootPartition, Boolean resetPhone, uint resetDelay)
        {
            UpdateDebugWindow("----------------FHLoader_DownloadFlatBuild-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }

                // Spaces and commas both separate entries, so "a.xml, b.xml" gives two names, and
                // a path containing a space cannot be passed.
                string[] RawProgramFileSplited = RawProgramFiles.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> RawProgramFile_List = new List<String>();
                String image_path = "";
                foreach (string s in RawProgramFileSplited)
                {
                    string dir = Path.GetDirectoryName(s);
                    string file = Path.GetFileName(s);
                    string path = s;
                    // A name with no directory part is treated as living in the build folder.
                    // Because of this, image_path is always set by the first rawprogram entry.
                    if (dir.Length == 0)
                    {
                        dir = buildDir;
                    }
                    // The first entry fixes the shared directory, and each later entry must give
                    // the same string. The comparison is textual, so C:\a and C:\a\ count as
                    // different directories.
                    if (image_path == "")
                    {
                        image_path = dir;
                    }
                    else if (image_path != dir)
                    {
                        UpdateDebugWindow(String.Format("RawProgram\\Patch files do not in the same directory!"));
                        return false;
                    }
                    // Rebuilt from the shared directory and the bare name. For a rooted entry this
                    // is the same file as s.
                    path = Path.Combine(image_path, file);
                    if (!File.Exists(path))
                    {
                        UpdateDebugWindow(String.Format("RawProgram File {0} does not exist!", path));
                        return false;
                    }
                    // Only the bare name is kept, because fhl receives the directory separately as
                    // image_path.
                    RawProgramFile_List.Add(file);
                }
                if (RawProgramFile_List.Count == 0)
                {
                    UpdateDebugWindow("Invalid parameters");
                    return false;
                }

                 
                string[] PatchFileSplited;
                List<String> PatchFile_List = new List<String>(); //PatchFile may be null
                String dir1;
                String file1;
                String path1; 
                // An empty PatchFiles means no patch step. A string holding only separators passes
                // this test but then fails the count check below.
                if (PatchFiles.Length > 0)
                {
                    PatchFileSplited = PatchFiles.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in PatchFileSplited)
                    {
                        dir1 = Path.GetDirectoryName(s);
                        file1 = Path.GetFileName(s);
                        path1 = s;
                        if (dir1.Length == 0)
                        {
                            dir1 = buildDir;
                        }
                        // Patch entries must match the directory that the rawprogram files already
                        // fixed.
                        if (image_path == "")
                        {
                            image_path = dir1;
                        }
                        else if (image_path != dir1)
                        {
                            UpdateDebugWindow(String.Format("RawProgram\\Patch files do not in the same directory!"));
                            return false;
                        }
                        path1 = Path.Combine(image_path, file1);
                        if (!File.Exists(path1))
                        {
                            UpdateDebugWindow(String.Format("Patch File {0} does not exist!", path1));
                            return false;
                        }
                        PatchFile_List.Add(file1);
                    }
                    if (PatchFile_List.Count == 0)
                    {
                        UpdateDebugWindow("Invalid parameters");
                        return false;
                    }
                }
                // bootPartition and resetPhone go to fhl together with the two name lists and
                // image_path.
                fhl.FHLoaderDownloadFlatBuild(RawProgramFile_List, PatchFile_List, image_path, bootPartition, resetPhone);
                UpdateDebugWindow("Download flat build raw program successfully\r\n");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        
        
        /// <summary>
        /// Applies the same directory and existence checks as the rawprogram half of
        /// FHLoader_DownloadFlatBuild, then starts a rawprogram-only download of the bare names
        /// from image_path. Example: "rawprogram0.xml rawprogram1.xml" sends both names with the
        /// build folder as image_path. An input of only separators returns false.
        /// </summary>
        [QTMParameter(ArgumentName = "RawProgramFiles", DefaultValue = "rawprogram_unsparse.xml", Description = "Rawprogram file(s), if more than one, then divide them by comma. Eg. rawprogram_unsparse.xml, rawprogram2.xml")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_DownloadFlatBuildRawprogram(string RawProgramFiles)
        {
            UpdateDebugWindow("----------------FHLoader_DownloadFlatBuildRawprogram-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }

                string[] RawProgramFileSplited = RawProgramFiles.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> RawProgramFile_List = new List<String>();
                String image_path = "";
                foreach (string s in RawProgramFileSplited)
                {
                    string dir = Path.GetDirectoryName(s);
                    string file = Path.GetFileName(s);
                    string path = s;
                    if (dir.Length == 0)
                    {
                        dir = buildDir;
                    }
                    if (image_path == "")
                    {
                        image_path = dir;
                    }
                    else if (image_path != dir)
                    {
                        UpdateDebugWindow(String.Format("RawProgram file does not in the same directory!"));
                        return false;
                    }
                    path= Path.Combine(image_path, file);
                    if (!File.Exists(path))
                    {
                        UpdateDebugWindow(String.Format("RawProgram File {0} does not exist!", path));
                        return false;
                    }
                    // Bare names only, because the directory travels separately as image_path.
                    RawProgramFile_List.Add(file);
                }

                if (RawProgramFile_List.Count == 0)
                {
                    UpdateDebugWindow("Invalid parameters");
                    return false;
                }

                fhl.FHLoaderDownloadFlatBuildRawprogram(RawProgramFile_List, image_path);
                UpdateDebugWindow("Download flat build raw program successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Splits PatchFiles on spaces and commas and requires each entry's directory, which is the
        /// build folder for bare names, to match the first. Each file is then checked under the
        /// build folder. Unlike the rawprogram steps, the list sent to fhl holds full paths rather
        /// than bare names, and image_path is sent alongside it.
        /// </summary>
        [QTMParameter(ArgumentName = "PatchFiles", DefaultValue = "patch0.xml", Description = "Patch file(s), if more than one, then divide them by comma. Eg. patch0.xml, patch2.xml")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_DownloadFlatBuildPatch(string PatchFiles)
        {
            UpdateDebugWindow("----------------FHLoader_DownloadFlatBuildPatch-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }

                string[] PatchFileSplited = PatchFiles.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> PatchFile_List = new List<String>(); //PatchFile may be null
                String image_path = "";
                foreach (string s in PatchFileSplited)
                {
                    string dir = Path.GetDirectoryName(s);
                    string file = s;
                    if (dir.Length == 0)
                    {
                        dir = buildDir;
                    }
                    if (image_path == "")
                    {
                        image_path = dir;
                    }
                    else if (image_path != dir)
                    {
                        UpdateDebugWindow(String.Format("Patch file does not in the same directory!"));
                        return false;
                    }
                    // Path.Combine keeps a rooted entry unchanged, so only bare names are joined
                    // to the build folder.
                    file = Path.Combine(buildDir, file);
                    if (!File.Exists(file))
                    {
                        UpdateDebugWindow(String.Format("Patch file {0} does not exist!", file));
                        return false;
                    }
                    PatchFile_List.Add(file);
                }

                if (PatchFile_List.Count == 0)
                {
                    UpdateDebugWindow("Invalid parameters");
                    return false;
                }
                fhl.FHLoaderDownloadFlatBuildPatch(PatchFile_List, image_path);
                UpdateDebugWindow("Download flat build patch successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Requires every XML file to sit in the build folder, given either as a bare name or with
        /// a directory string equal to it. XmlFileString is then rebuilt as a comma-joined list of
        /// bare names and sent to fhl with the build folder. Example: "a.xml b.xml" becomes
        /// "a.xml,b.xml". A file anywhere else throws, and the catch turns that into false. An
        /// input of only separators leaves an empty list string, which is still sent.
        /// </summary>
        public Boolean FHLoader_SendXmlFile(string XmlFileString)
        {

            UpdateDebugWindow("----------------FHLoader_SendXmlFile-----------------\r\n");
            try
            {
                String buildDir;
               
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);

                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }


                string[] XmlFileSplited = XmlFileString.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                XmlFileString = "";  //This parameter will bec converted to files's name string, output 
                                               
                foreach (string s in XmlFileSplited)
                {
                    string dir = Path.GetDirectoryName(s);
                    string file = Path.GetFileName(s);
                    // A directory is accepted only when its text equals the build folder exactly.
                    // A trailing separator or different letter case counts as another folder.
                    if (dir.Length != 0 && dir != buildDir) //Input string should only contains file name, otherwise error
                    {
                        throw new Exception("Error, all xml file must be put in:\n" + buildDir);
                    }
                    string path = Path.Combine(buildDir, file);
                    if( !File.Exists(path))
                    {
                        UpdateDebugWindow(String.Format("Xml File {0} does not exist!", path));
                        return false;
                    }
                    // A comma goes only between entries, so the result never starts or ends with
                    // one.
                    if (XmlFileString != "")
                    {
                        XmlFileString +=",";
                    }
                    XmlFileString +=file;
                }


                fhl.FHLoaderSendXml(XmlFileString, buildDir);
                UpdateDebugWindow("Send XML file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

       
        /// <summary>
        /// Sends the reset command through fhl with no file checks. Any tool error becomes false.
        /// </summary>
        public Boolean FHLoader_ResetToEDLBeforeProvision(string XmlFile)
        {
            UpdateDebugWindow("----------------FHLoader_ResetToEDLBeforeProvision-----------------\r\n");
            try
            {
                fhl.FHLoaderResetToEDLBeforeProvision();
                UpdateDebugWindow("Send reset command successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Resolves a bare XmlFile under the build folder, checks that it exists and passes the
        /// full path to fhl for provisioning. A name that has a directory part is used as given, so
        /// a relative one is resolved against the current directory.
        /// </summary>
        public Boolean FHLoader_Provision(string XmlFile)
        {


            UpdateDebugWindow("----------------FHLoader_Provision-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);

                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }

                string dir = Path.GetDirectoryName(XmlFile);
                string file = XmlFile;

                if (dir.Length == 0)
                {
                    file = Path.Combine(buildDir, file);
                }
                if (!File.Exists(file))
                {
                    UpdateDebugWindow(String.Format("Xml File {0} does not exist!", file));
                    return false;
                }

                fhl.FHLoaderProvision(file);

                UpdateDebugWindow("Send XML file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Forwards the boot partition index to fhl as a uint. According to the parameter
        /// description, 0 selects eMMC and 1 selects UFS.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "bootPartition", DefaultValue = "0", Description = "0-eMMC, 1-UFS")]
        public Boolean FHLoader_SetBootPartition(int bootPartition)
        {
            UpdateDebugWindow("----------------FHLoader_SetBootPartition-----------------\r\n");
            try
            {

                fhl.FHLoaderSetBootPartition((uint)bootPartition);
                UpdateDebugWindow("Set boot partition successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Writes a notice to the Debug window, then asks fhl to reset the device, passing
        /// DelayInSeconds through.
        /// </summary>
        [QTMParameter(ArgumentName = "DelayInSeconds", DefaultValue = "10", Description = "This parameter is not used currently")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_ResetPhone(uint DelayInSeconds)
        {
            UpdateDebugWindow("----------------FHLoader_ResetPhone-----------------\r\n");
            try
            {
                UpdateDebugWindow("Currently the DelayInSeconds parameter is not supported\r\n");
                fhl.FHLoaderReset(DelayInSeconds);
                UpdateDebugWindow(" successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a Nop command through fhl. An exception from the tool becomes false.
        /// </summary>
        public Boolean FHLoader_SendNop()
        {
            UpdateDebugWindow("----------------FHLoader_SendNop-----------------\r\n");
            try
            {
                fhl.FHLoaderSendNop();
                UpdateDebugWindow("Send firehose Nop command successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Resolves a bare rawprogram name under the build folder, checks that it exists and asks
        /// fhl to create per-file digests from it. DigestperfileDir is passed through unchanged,
        /// including when it is empty.
        /// </summary>
        [QTMParameter(ArgumentName = "DigestperfileDir", DefaultValue = "", Description = "If this parameter is empty, then the digest file will be generated in the same directory of rawprogram file")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_FlatBuildCreateDigestPerFile(string RawprogramFile, string DigestperfileDir)
        {
            UpdateDebugWindow("----------------FHLoader_FlatBuildCreateDigestPerFile-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }
                string dir = Path.GetDirectoryName(RawprogramFile);
                string file = RawprogramFile;
                if (dir.Length == 0)
                {
                    file = Path.Combine(buildDir, file);
                }
                if (!File.Exists(file))
                {
                    UpdateDebugWindow(String.Format("Raw Program File {0} does not exist!",file));
                    return false;
                }

                fhl.FHLoaderFlatBuildCreateDigestPerFile(file, DigestperfileDir);
                UpdateDebugWindow("Create digest per file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }


        }

        /// <summary>
        /// Resolves a bare ContentXmlFile under the build folder, checks that it exists and passes
        /// it, together with LocalDirectoryLocation, ProductFlavor and StorageType, to fhl's
        /// flatten call. Those three arguments are not checked here.
        /// </summary>
        [QTMParameter(ArgumentName = "StorageType", DefaultValue = "eMMC", Description = "Flash type, could be eMMC or UFS")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "ContentXmlFile", DefaultValue = "contents.xml", Description = "The content xml file of Meta build")]
        [QTMParameter(ArgumentName = "ProductFlavor", DefaultValue = "asic")]
        public Boolean FHLoader_FlattenMetaBuild(string LocalDirectoryLocation, string ContentXmlFile, string ProductFlavor, string StorageType)
        {
            UpdateDebugWindow("----------------FHLoader_FlattenMetaBuild-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }
                string dir = Path.GetDirectoryName(ContentXmlFile);
                if (dir.Length == 0)
                {
                    ContentXmlFile = Path.Combine(buildDir, ContentXmlFile);
                }
                if (!File.Exists(ContentXmlFile))
                {
                    UpdateDebugWindow(String.Format("Patch File {0} does not exist!", ContentXmlFile));
                    return false;
                }

                fhl.FHLoaderFlattenMetaBuild(LocalDirectoryLocation, ContentXmlFile, ProductFlavor, StorageType);
                UpdateDebugWindow("Flat Meta build successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves a bare ContentXmlFile under the build folder, checks that it exists, logs both
        /// inputs and asks fhl to download the meta build for ProductFlavor.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "ContentXmlFile", DefaultValue = "contents.xml", Description = "The content xml file of Meta build")]
        [QTMParameter(ArgumentName = "ProductFlavor", DefaultValue = "asic")]
        public Boolean FHLoader_DownloadMetaBuild(string ContentXmlFile, string ProductFlavor)
        {
            UpdateDebugWindow("----------------FHLoader_DownloadMetaBuild-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                if (!Directory.Exists(buildDir))
                {
                    UpdateDebugWindow("Build directory does not exists !" + buildDir);
                    return false;
                }
                string dir = Path.GetDirectoryName(ContentXmlFile);
                if (dir.Length == 0)
                {
                    ContentXmlFile = Path.Combine(buildDir, ContentXmlFile);
                }
                if (!File.Exists(ContentXmlFile))
                {
                    UpdateDebugWindow(String.Format("Patch File {0} does not exist!", ContentXmlFile));
                    return false;
                }
                UpdateDebugWindow("ContentXmlFile = " + ContentXmlFile);
                UpdateDebugWindow("ProductFlavor = " + ProductFlavor);

                fhl.FHLoaderDownloadMetaBuild(ContentXmlFile, ProductFlavor);
                UpdateDebugWindow("Download Meta build successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a run of identical sectors, all 0x00 or all 0xFF, to the device: it builds a fill
        /// file in the image folder and sends it as an image at startSector. The file name encodes
        /// the pattern, start sector, sector count and sector size, so a file made earlier with the
        /// same values is reused. With the defaults the file is Zero_Out_0_256_512.bin, holding 256
        /// × 512 = 131,072 bytes. Creation and checking run under the named mutex, and the send
        /// runs after it is released.
        /// </summary>
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number, can be a positive number")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "numPartitionSectors", DefaultValue = "256", Description = "empty sector number")]
        [QTMParameter(ArgumentName = "sectorSizeInBytes", DefaultValue = "512", Description = "sector size in bytes")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number")]
        [QTMParameter(ArgumentName = "patten", DefaultValue = "EMPTY_PATTEN.EMPTY_PATTEN_ALL_0", Description = "empty patten, specify zero out or one out")]
        public Boolean FHLoader_Empty(EMPTY_PATTEN patten, uint partitionNumber, string startSector, uint numPartitionSectors, uint sectorSizeInBytes)
        {
            UpdateDebugWindow("------------------------FHLoader_Empty------------------------\r\n");
            // Tracks whether this thread still holds the mutex, so that finally releases it only
            // when an exception left it held and never releases it twice.
            Boolean locked = false;
            try
            {
                String emptyfile;
                String imageDir = "";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);
                if (!Directory.Exists(imageDir))
                {
                    throw new Exception("Image directory does not exists !" + imageDir);
                }
                // Any pattern value other than ALL_0 takes the One_Out_ name and the 0xFF fill
                // below.
                if (patten == EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                {
                    emptyfile = Path.Combine(imageDir, "Zero_Out_" + startSector + "_" + numPartitionSectors.ToString() + "_" + sectorSizeInBytes.ToString() + ".bin");
                }
                else
                {
                    emptyfile = Path.Combine(imageDir, "One_Out_" + startSector + "_" + numPartitionSectors.ToString() + "_" + sectorSizeInBytes.ToString() + ".bin");
                }
                // Held across both creation and checking, so no other holder can read a
                // half-written file while it is being checked.
                emptyfile_mutex.WaitOne();
                locked = true;
                if (!File.Exists(emptyfile))
                {
                    UpdateDebugWindow(@"The empty section file does not exists, create it");
                    // File.OpenWrite does not truncate. This branch runs only when the file does
                    // not exist, so writing starts on an empty file.
                    using (FileStream writer = File.OpenWrite(emptyfile))
                    {
                        var sector = new byte[sectorSizeInBytes];
                        if(patten == EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                            Array.Clear(sector, 0, (int)sectorSizeInBytes);
                        else
                            memset(sector, 255, (int)sectorSizeInBytes);
                        // Writes the same sector buffer numPartitionSectors times, so the file
                        // length is sector size × count. A count of zero gives an empty file.
                        for (uint i = 0; i < numPartitionSectors; i++)
                        {
                            writer.Write(sector, 0, (int)sectorSizeInBytes);
                        }

                        writer.Close();
                    }
                }
            
                // The file is checked before every send, whether it was reused or just written, so
                // a reused file with wrong length or content makes the step fail instead of being
                // sent.
                using (FileStream reader = File.OpenRead(emptyfile))
                {
                    FileInfo fileInfo = new FileInfo(emptyfile);
                    if (fileInfo.Length != (sectorSizeInBytes * numPartitionSectors))
                    {
                        throw new Exception(@"empty section file size is not correct");
                    }

                    // Rebuilds the expected sector so that each sector read back can be compared
                    // with it.
                    var sector = new byte[sectorSizeInBytes];
                    if (patten == EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                        Array.Clear(sector, 0, (int)sectorSizeInBytes);
                    else
                        memset(sector, 255, (int)sectorSizeInBytes);

                    var read_buf = new byte[sectorSizeInBytes];
                    for (uint i = 0; i < numPartitionSectors; i++)
                    {
                        reader.Read(read_buf, 0, (int)sectorSizeInBytes);
                        // The loop index in the message gives the number of the first sector that
                        // differs from the pattern.
                        if (memcmp(read_buf, sector, new UIntPtr(sectorSizeInBytes)) != 0)
                        {
                            throw new Exception(@"empty section file data is not valid index " + i);
                        }
                    }

                    reader.Close();
                }
                // Released before the send, so other holders can use the file while this device is
                // written. locked is cleared so finally does not release it a second time.
                emptyfile_mutex.ReleaseMutex();
                locked = false;


                //Download build
                fhl.FHLoaderSendImage(emptyfile, partitionNumber, startSector, 0);
                return true;
            }
            catch (Exception e)
            {
                //Notify Debug Window 
                UpdateDebugWindow(e.Message);
                return false;
            }
            finally
            {
                if (locked)
                {
                    emptyfile_mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Asks fhl to erase the given physical partition. It returns true unless the tool call
        /// throws.
        /// </summary>
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number to be erased, can be a positive number")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_ErasePartition(uint partitionNumber)
        {
            UpdateDebugWindow("------------------------FHLoader_ErasePartition------------------------\r\n");
            try
            {
                fhl.FHLoaderErasePartition(partitionNumber);
            }
            catch (Exception e)
            {
                //Notify Debug Window 
                UpdateDebugWindow(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads storage details for partitionNumber from fhl into the out parameters. They are all
        /// set to zero or empty first, so on failure the caller still gets defined values along
        /// with false.
        /// </summary>
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number to be erased, can be a positive number")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_GetFlashInformation(uint partitionNumber, out uint totalBlocks, out uint blockSize, out uint pageSize, out uint numPhysicalPartition, out uint mfrID, out uint sn, out string fwVer, out string memType, out string prodName)
        {
            UpdateDebugWindow("------------------------FHLoader_GetFlashInformation------------------------\r\n");
            totalBlocks = 0; blockSize = 0; pageSize = 0; numPhysicalPartition = 0; mfrID = 0;
            sn = 0; fwVer = ""; memType = ""; prodName = "";
            try
            {
                fhl.FHLoaderGetStorageInfo(partitionNumber, ref totalBlocks, ref blockSize, ref pageSize, ref numPhysicalPartition, ref mfrID, ref sn, ref fwVer, ref memType, ref prodName);
            }
            catch (Exception e)
            {
                //Notify Debug Window 
                UpdateDebugWindow(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends ImageFile to partitionNumber at startSector through fhl, using the path as given
        /// without resolving or checking it here. FHUtil_SendImageSizeAndDigest also uses it to
        /// send its record file, and relies on the false return after logging.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "ImageFile", Description = "Image file to be sent, if folder name is not specified, will search the file from working folder")]
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number, can be a positive number")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number")]
        public Boolean FHLoader_SendSingleImage(string ImageFile, uint partitionNumber, string startSector)
        {
            UpdateDebugWindow("----------------FHLoader_SendSingleImage-----------------\r\n");
            try
            {
                UpdateDebugWindow("ImageFile = " + ImageFile);
                fhl.FHLoaderSendImage(ImageFile, partitionNumber, startSector, 0);
                UpdateDebugWindow("Download image file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }

        }
        
        /// <summary>
        /// Passes ImageFile, partitionNumber, startSector and length to fhl's read call. A bare
        /// name goes under the build folder only when BINARY_IMAGE_FOLDER_PATH is non-empty, and
        /// otherwise stays as it is. The file is not checked for existence.
        /// </summary>
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number, can be a positive number")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number")]
        [QTMParameter(ArgumentName = "length", DefaultValue = "1024", Description = "read length in bytes")]
        [QTMParameter(ArgumentName = "ImageFile", Description = "Image file on host, Read size will be the ImageFile file size on host, and read out file is saved in working folder")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_ReadSingleImage(string ImageFile, uint partitionNumber, string startSector, uint length)
        {
            UpdateDebugWindow("----------------FHLoader_ReadSingleImage-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                string dir = Path.GetDirectoryName(ImageFile);
                if (dir.Length == 0 && buildDir.Length != 0)
                {
                    ImageFile = Path.Combine(buildDir, ImageFile);
                }
                
                UpdateDebugWindow("ImageFile = " + ImageFile);
                fhl.FHLoaderReadImage(ImageFile, partitionNumber, startSector, length, 0);
                UpdateDebugWindow("Download image file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }

        }

        

        /// <summary>
        /// Passes partitionFile straight to fhl's data-block read, with no path resolution or
        /// existence check here.
        /// </summary>
        [QTMParameter(ArgumentName = "partitionFile", DefaultValue = "partition_backup.xml", Description = "Partition information file, if folder is not specified, search file in fh loader working folder")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        public Boolean FHLoader_ReadDataBlocks(string partitionFile)
        {
            UpdateDebugWindow("----------------FHLoader_ReadDataBlocks-----------------\r\n");
            try
            {
                fhl.FHLoaderReadDataBlocks(partitionFile);
                UpdateDebugWindow("Send data block successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Splits partitionFile on spaces and commas and sends the bare names through the same fhl
        /// call as FHLoader_DownloadFlatBuildRawprogram, with the first entry's directory as
        /// image_path. Nothing is resolved against the build folder or checked for existence.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "partitionFile", DefaultValue = "partition.xml", Description = "Partition information file, if folder is not specified, search file in fh loader working folder")]
        public Boolean FHLoader_SendDataBlocks(string partitionFile)
        {
            UpdateDebugWindow("----------------FHLoader_DownloadFlatBuildRawprogram-----------------\r\n");
            try
            {

                string[] ImageFileSplited = partitionFile.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> ImageFile_List = new List<String>();
                String image_path = "";
                foreach (string s in ImageFileSplited)
                {
                    string dir = Path.GetDirectoryName(s);
                    string file = Path.GetFileName(s);
                    // A bare first name leaves image_path empty, so the next entry sets it instead
                    // of being compared. Bare names alone therefore send an empty image_path.
                    if (image_path == "")
                    {
                        image_path = dir;
                    }
                    else if (image_path != dir)
                    {
                        UpdateDebugWindow(String.Format("RawProgram file does not in the same directory!"));
                        return false;
                    }
                    ImageFile_List.Add(file);
                }

                if (ImageFile_List.Count == 0)
                {
                    UpdateDebugWindow("Invalid parameters");
                    return false;
                }
                fhl.FHLoaderDownloadFlatBuildRawprogram(ImageFile_List, image_path);
                UpdateDebugWindow("Send data block successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }

        }
                
        /// <summary>
        /// Resolves a bare ImageFile under the build folder, checks that it exists and asks fhl for
        /// a per-file digest, passing DigestperfileDir, partitionNumber and startSector along. An
        /// empty DigestperfileDir is passed as is.
        /// </summary>
        [QTMParameter(ArgumentName = "ImageFile", Description = "Image file on host")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "DigestperfileDir", DefaultValue = "", Description = "If this parameter is empty, then the digest file will be generated in the same directory of image file")]
        public Boolean FHLoader_SingleImageCreateDigestPerFile(string ImageFile, uint partitionNumber, string startSector, string DigestperfileDir)
        {
            UpdateDebugWindow("----------------FHLoader_SingleImageCreateDigestPerFile-----------------\r\n");
            try
            {
                String buildDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out buildDir);
                string dir = Path.GetDirectoryName(ImageFile);
               if (dir.Length == 0)
                {
                    ImageFile = Path.Combine(buildDir, ImageFile);
                }
                if (!File.Exists(ImageFile))
                {
                    UpdateDebugWindow(String.Format("Image File {0} does not exist!",ImageFile));
                    return false;
                }
                
                fhl.FHLoaderSingleImageCreateDigestPerFile(ImageFile, DigestperfileDir, partitionNumber, startSector, 0);
                UpdateDebugWindow("Create digest per file successfully\r\n");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
            


        }


        /// <summary>
        /// Resolves each rawprogram file and fails on the first missing one, then asks fhl to write
        /// partitionInfoXmlFile for the listed partitions. Bare names go under
        /// BINARY_IMAGE_FOLDER_PATH only when it is set. Both lists split on semicolons and commas
        /// but not spaces, so the default partitions string gives three entries: 0:modemst1,
        /// 0:modemst2 and 0:fsg.
        /// </summary>
        [QTMParameter(ArgumentName = "partitions", DefaultValue = "0:modemst1;0:modemst2;0:fsg", Description = "paritiont label string, it's case sensitive")]
        [QTMParameter(ArgumentName = "rawProgramFiles", DefaultValue = "rawprogram_unsparse.xml", Description = "Golden Partition files on localhost")]
        [QTMParameter(ArgumentName = "partitionInfoXmlFile", DefaultValue = "partition.xml", Description = "Partition file to create, which contains only limited partition infomation, if folder is not specified, file will be generated in fh loader working folder")]
        [QTMTest]
        public bool FHLoader_GetPartitionsInformationFormFile(string rawProgramFiles, string partitionInfoXmlFile, string partitions)
        {
            try
            {
                string[] allRawProgramFiles = rawProgramFiles.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] allPartitionNames = partitions.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> allPath = new List<string>();
                foreach (string file in allRawProgramFiles)
                {
                    string path = file;
                    String imageDir;
                    // Read again for every file, although the value does not change within the
                    // loop.
                    GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);
                    string dir = Path.GetDirectoryName(file);
                    if (dir.Length == 0 && imageDir.Length != 0)
                    {
                        path = Path.Combine(imageDir, file);
                    }
                    if (!File.Exists(path))
                    {
                        throw new Exception("Golden rawprogram XML does not exists !\n" + path);
                    }
                    allPath.Add(path);
                }



                fhl.GetPartitionsInformationFormRawProgramFile(partitionInfoXmlFile, allPath.ToArray(), allPartitionNames, true);
                return true;
            }
            catch (Exception e)
            {
                //Notify Debug Window 
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks fhl to build partitionInfoXmlFile for the named partitions from the device, with a
        /// sector size chosen from MemoryName. UFS is chosen only after FHLoader_Configuration has
        /// stored it, since MemoryName starts as EMMC.
        /// </summary>
        [QTMParameter(ArgumentName = "rawProgramFiles", DefaultValue = "rawprogram_unsparse.xml", Description = "Golden Partition files on localhost")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "partitionInfoXmlFile", DefaultValue = "partition_backup.xml", Description = "Partition file to create, which contains only limited partition infomation, if folder is not specified, file will be generated in fh loader working folder")]
        [QTMParameter(ArgumentName = "partitions", DefaultValue = "0:modemst1;0:modemst2;0:fsg", Description = "paritiont label string, it's case sensitive")]
        public bool FHLoader_GetPartitionsInformationFormPhone(string partitionInfoXmlFile, string partitions)
        {
            try
            {
                string[] allPartitionNames = partitions.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                string sectorSizeInBytes = "512"; //Default is 512
                if (MemoryName == "UFS")
                {
                    sectorSizeInBytes = "4096";
                }
                fhl.GetPartitionsInformationFormPhone(partitionInfoXmlFile, allPartitionNames, sectorSizeInBytes, true);

                return true;
            }
            catch (Exception e)
            {
                //Notify Debug Window 
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a record from the QCN file's length and the hex digest in DigestFile, writes it
        /// to a per-port file under C:\TEMP and sends it as an image. The record holds the 8-byte
        /// length, then 6 pad bytes, then the digest bytes, which is the layout
        /// FHUtil_ValidateDigest and FHUtil_GetRawQCNInfo read back. Example: a 64-hex-digit digest
        /// yields 32 bytes, so the record is 8 + 6 + 32 = 46 bytes. An empty digest file returns
        /// false without sending.
        /// </summary>
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "partitionNumber", DefaultValue = "0", Description = "physical partition number, can be a positive number")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number")]
        [QTMParameter(ArgumentName = "ImageFile", Description = "Image file whose size should be sent, if folder name is not specified, will search the file from working folder")]
        [QTMParameter(ArgumentName = "DigestFile", Description = "Digest file for ImageFile to be sent")]
        public Boolean FHUtil_SendImageSizeAndDigest(string ImageQcnFile, uint partitionNumber, uint startSector, string DigestFile)
        {
            UpdateDebugWindow("----------------FHLoader_SendImageSizeAndDigest-----------------\r\n");
            try
            {
                FileInfo fileInfo = new FileInfo(ImageQcnFile);
                Int64 filesize = fileInfo.Length;
                UpdateDebugWindow("ImageFile = " + ImageQcnFile);
                UpdateDebugWindow("ImageFile size = " + filesize + " bytes");

                byte[] digest;
                byte[] padValue;
                string comPort;
                // COMPORT_AT_START names the record file, so steps on different ports write
                // separate files.
                GetGlobalVariable("COMPORT_AT_START", out comPort);
                string snum;
                GetGlobalVariable("SN", out snum);
                if (!File.Exists(DigestFile))
                {
                     UpdateDebugWindow("Digest file " + DigestFile +" does not exist. Please check.");
                     return false;
                }
                if(!File.Exists(ImageQcnFile))
                {
                     UpdateDebugWindow("QCN file " + ImageQcnFile +" does not exist. Please check.");
                     return false;
                }
                String line;
                System.IO.StreamReader file_hash = new System.IO.StreamReader(DigestFile);
                line = file_hash.ReadLine();
                file_hash.Close();
                if (line != null)
                {
                    // Takes the last space-separated token of the first line as the hex digest,
                    // read two characters per byte. An odd-length or non-hex token throws, and the
                    // catch turns that into false.
                    string[] substr = line.Split(' ');
                    string hash = substr[substr.Length - 1];
                    int NumberChars = hash.Length;
                    digest = new byte[NumberChars / 2];
                    for (int i = 0; i < NumberChars; i += 2)
                        digest[i / 2] = Convert.ToByte(hash.Substring(i, 2), 16);
                    // The 6 pad bytes come from the first 12 hex digits of the same token, so they
                    // repeat the digest's first six bytes.
                    int padLength = 12;
                    padValue = new byte[padLength / 2];
                    for (int j = 0; j < padLength; j += 2)
                        padValue[j / 2] = Convert.ToByte(hash.Substring(j, 2), 16);
                        
                    // Any earlier record for this port is removed first, so the new file holds
                    // only this record.
                    if(File.Exists(@"C:\TEMP\size_" + comPort + ".bin"))
                      File.Delete(@"C:\TEMP\size_" + comPort+ ".bin");
                    
                    using (FileStream fs = File.Create(@"C:\TEMP\size_" + comPort + ".bin"))
                    {
                        // BitConverter writes the length in the host's byte order, and
                        // FHUtil_GetRawQCNInfo reads it back with BitConverter the same way.
                        var size_buf = BitConverter.GetBytes(filesize);
                        fs.Write(size_buf, 0, size_buf.GetLength(0));
                        fs.Write(padValue, 0, padValue.GetLength(0));
                        fs.Write(digest, 0, digest.GetLength(0));
                        fs.Close();
                    }
                    // startSector is converted to the string form that FHLoader_SendSingleImage
                    // takes. That method has already logged any failure, so this one just returns
                    // false.
                    if (!FHLoader_SendSingleImage(@"C:\TEMP\size_" + comPort + ".bin", partitionNumber, startSector.ToString()))
                        return false;
                    UpdateDebugWindow("Download image file successfully\r\n");
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }

        }
       
        #endregion //FHLoader Interfaces


        /// <summary>
        /// Output parameter of FHUtil_GetOutputDir, returning the directory that step last built.
        /// </summary>
        [QTMParameter(ParameterIOType.Output, TestList = "FHUtil_GetOutputDir", NumberOfElements = 1, Description = "Firehose output directory", DefaultValue = "")]        
        public string FhOutputDir
        {
            get { return fhOutputDir; }
            set { fhOutputDir = value; }
        }

        /// <summary>
        /// Builds a fixed trace-log directory path ending in COMPORT_ followed by ComPort. For
        /// example, ComPort 5 gives a path ending in \SWDL\COMPORT_5. Nothing is created on disk.
        /// </summary>
        [QTMParameter(ArgumentName = "ComPort", Description = "COM Port at which Firehose mode target is connected")]
        public bool FHUtil_GetOutputDir(string ComPort)
        {
            UpdateDebugWindow("----------------FHLoader_GetGVOutputDir-----------------\r\n");
            try
            {
                fhOutputDir = @"C:\Talvavan\QSPR\TraceLogs\SWDL\COMPORT_" + ComPort;
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Output parameter of FHUtil_GetBackupQCNFilename, returning the last path it built.
        /// </summary>
        [QTMParameter(ParameterIOType.Output, TestList = "FHUtil_GetBackupQCNFilename", NumberOfElements = 1, Description = "Complete QCN file path backed up from mobile")]
        public string QcnFilePath
        {
            get { return qcnFilePath; }
            set { qcnFilePath = value; }
        }

        /// <summary>
        /// When AppendComPort is 1, adds ComPort to the file name just before its extension. Any
        /// other value keeps the path unchanged. Example: C:\q\backup.qcn with ComPort 7 gives
        /// C:\q\backup7.qcn, and a name without an extension just gains the number at its end.
        /// </summary>
        [QTMParameter(ArgumentName = "AppendComPort", Description = "0: Do not append ComPort number to QCN filename, 1: Append ComPort number to QCN filename")]
        [QTMParameter(ArgumentName = "QcnFilePath", Description = "QCN File Path")]
        [QTMParameter(ArgumentName = "ComPort", Description = "COM Port to append to QCN filename")]
        public bool FHUtil_GetBackupQCNFilename(string QcnFilePathOriginal, short AppendComPort, Int32 ComPort)
        {
            UpdateDebugWindow("----------------FHUtil_GetQCNFilename-----------------\r\n");
            try
            {
                if (AppendComPort == 1)
                {
                    string extension = Path.GetExtension(QcnFilePathOriginal);
                    // ChangeExtension with null removes the extension, which is then added back
                    // after the port number.
                    qcnFilePath = Path.ChangeExtension(QcnFilePathOriginal, null) + ComPort + extension;
                    return true;
                }
                else
                {
                    //Don't modify the file name, as is
                    qcnFilePath = QcnFilePathOriginal;
                    return true;
                }
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Compares the digest in a local digest file with the digest bytes of a record read back
        /// from the target, both found under OUTPUT_DIR. The local value is the last
        /// space-separated token of the first line, and the target value is bytes 14 to 45 of the
        /// record written as uppercase hex. The match is exact text, so a local digest in lowercase
        /// never matches, and a digest of any length other than 32 bytes cannot match either.
        /// </summary>
        [QTMParameter(ArgumentName = "TargetDigest", Description = "Target digest file to compare with local digest, if folder name is not specified, will search the file from working folder")]
        [QTMParameter(ArgumentName = "LocalDigest", Description = "Local digest file to compare with target digest, if folder name is not specified, will search the file from working folder")]
        public bool FHUtil_ValidateDigest(string LocalDigest, string TargetDigest)
        {
            UpdateDebugWindow("----------------FHLoader_ValidateDigest-----------------\r\n");
            try
            {
                String imageDir;
                GetGlobalVariable("OUTPUT_DIR", out imageDir);
                // Path.Combine keeps rooted names, so either argument may also be a full path.
                if (File.Exists(Path.Combine(imageDir, LocalDigest)) && File.Exists(Path.Combine(imageDir, TargetDigest)))
                {
                    String line = "", hash="", actual_img_digest = "";
                    System.IO.StreamReader readFile = new System.IO.StreamReader(Path.Combine(imageDir, LocalDigest));
                    line = readFile.ReadLine();
                    readFile.Close();
                    // If the local digest file is empty, hash stays empty. The step then passes
                    // only when the target file has no more than 14 bytes.
                    if (line != null)
                    {
                        string[] substr = line.Split(' ');
                        hash = substr[substr.Length-1];
                    }
                    
                    //Open file which contains the following fields
                    //QCN_FILE_SIZE_IN_BYTES (8 bytes), 
                    //PAD_BYTES (6 bytes), 
                    //QCN_FILE_DIGEST (32-byte SHA256)
                    System.IO.FileStream fileObject = new System.IO.FileStream(Path.Combine(imageDir, TargetDigest), System.IO.FileMode.Open);
                    int fileContent;
                    int bytesRead = 0;
                    while ((fileContent = fileObject.ReadByte()) != -1)
                    {
                        // Collects the bytes at offsets 14 through 45 as uppercase two-digit hex.
                        // Offsets 0 to 7 hold the size field and 8 to 13 the pad of the record
                        // written by FHUtil_SendImageSizeAndDigest.
                        if ((bytesRead >= 14) && (bytesRead < 46))
                        {
                            actual_img_digest += String.Format("{0:X2}", (byte)fileContent);
                        }
                        bytesRead = bytesRead + 1;
                    }
                    // Closed so that the next check of the same record can open it again.
                    fileObject.Close();
                    if (actual_img_digest.Equals(hash))
                    {
                        return true;
                    }
                    else
                    {
                        UpdateDebugWindow(@"Digest written to target does NOT match file digest. Please write again.");
                        return false;
                    }
                }
                else
                {
                    UpdateDebugWindow(@"Either LocalDigest file: "+LocalDigest+" does not exist or TargetDigest file: "+TargetDigest + " does not exist");
                    return false;
                }
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }



        /// <summary>
        /// Output parameter of FHUtil_GetRawQCNInfo, returning the path of the XML it wrote.
        /// </summary>
        [QTMParameter(ParameterIOType.Output, TestList = "FHUtil_GetRawQCNInfo", NumberOfElements = 1, DefaultValue = "", Description = "QCN file path to which QcnPath xml will direct the data blocks when read.")]
        public string QcnInfoXml
        {
            get { return qcnInfoXml; }
            set { qcnInfoXml = value; }
        }

        /// <summary>
        /// Output parameter of FHUtil_GetRawQCNInfo, returning the QCN path it built under
        /// OUTPUT_DIR.
        /// </summary>
        [QTMParameter(ParameterIOType.Output, TestList = "FHUtil_GetRawQCNInfo", NumberOfElements = 1, DefaultValue = "", Description = "xml file containing QCN info for extraction via ReadDataBlocks")]
        public string QcnPath
        {
            get { return qcnPath; }
            set { qcnPath = value; }
        }

        /// <summary>
        /// Reads the QCN size from the first 8 bytes of the record in OUTPUT_DIR and writes a
        /// one-entry XML under c:\Temp describing that many bytes at PartitionNumber and
        /// StartSector, with readQCN_ plus the SN value plus .qcn as the file name. The XML path
        /// and the expected QCN path are stored in qcnInfoXml and qcnPath for the output
        /// properties. A record shorter than 8 bytes makes BitConverter throw, which gives false.
        /// </summary>
        [QTMParameter(ArgumentName = "ComPort", DefaultValue = "0", Description = "ComPort to associate with outputDir")]
        [QTMParameter(ArgumentName = "PartitionNumber", DefaultValue = "0", Description = "physical partition number, can be a positive number")]
        [QTMParameter(ArgumentName = "StartSector", DefaultValue = "0", Description = "start sector index")]
        [QTMTest(Description = "Test expects a FH_Loader initialization.")]
        [QTMParameter(ArgumentName = "BinFile", Description = "Binary filename with QCN size and digest information. File path should be global variable OUTPUT_DIR")]
        public Boolean FHUtil_GetRawQCNInfo(string BinFile, uint PartitionNumber, string StartSector, string ComPort)
        {
            try
            {
                String imageDir;
                GetGlobalVariable("OUTPUT_DIR", out imageDir);
                String digestFilename = Path.Combine(imageDir, BinFile);

                if (File.Exists(digestFilename))
                {
                    // Fixed 512-byte sectors, whatever MemoryName holds.
                    int SECTOR_SIZE_IN_BYTES = 512;
                    qcnInfoXml = "";
                    Int64 fileSize = 0;
                    using (FileStream fs = new FileStream(digestFilename, FileMode.Open, FileAccess.Read))
                    {
                        // The whole record is read although only its first 8 bytes are used. The
                        // loop repeats because a single Read may return fewer bytes than asked.
                        int length = (int)fs.Length;
                        byte[] buffer = new byte[length];
                        int count;
                        int sum = 0;
                        while ((count = fs.Read(buffer, sum, length - sum)) > 0)
                        {
                            sum += count;
                        }
                        fileSize = BitConverter.ToInt64(buffer, 0);
                    }

                    //Read Serial Number to create QCN file name
                    String Serial_Number;
                    GetGlobalVariable("SN", out Serial_Number);
                    // Named by port, so runs on different ports write separate files. The c:\Temp
                    // folder is not created here.
                    string rawInfo = @"c:\Temp\qcnRawInfo_" + ComPort + ".xml";
                    string fileNameOnly = @"readQCN_" + Serial_Number + ".qcn";

                    //Produce program data block with 0 start_byte_hex
                    XmlDocument doc = new XmlDocument();
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);

                    doc.AppendChild(xmldecl);

                    // The XML has one data element holding one program element, whose attributes
                    // describe a single read of the QCN bytes.
                    XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("data"));
                    XmlElement program1 = (XmlElement)root.AppendChild(doc.CreateElement("program"));

                    program1.SetAttribute("SECTOR_SIZE_IN_BYTES", SECTOR_SIZE_IN_BYTES.ToString());
                    program1.SetAttribute("file_sector_offset", "0");
                    program1.SetAttribute("filename", fileNameOnly);
                    // The sector count rounds up so that the last partial sector is read too. Example:
                    // a 300,000-byte size gives 586 sectors (586 × 512 = 300,032), and size_in_KB
                    // becomes 292.
                    program1.SetAttribute("num_partition_sectors", ((fileSize + SECTOR_SIZE_IN_BYTES - 1) / SECTOR_SIZE_IN_BYTES).ToString());
                    program1.SetAttribute("physical_partition_number", PartitionNumber.ToString());
                    // Integer division truncates, so a size under 1,024 bytes gives 0 here even
                    // though the sector count is 1.
                    program1.SetAttribute("size_in_KB", (fileSize / 1024).ToString());
                    program1.SetAttribute("sparse", "false");
                    program1.SetAttribute("start_byte_hex", "0x0");
                    // StartSector is written as given, without parsing or checks.
                    program1.SetAttribute("start_sector", StartSector);
                    
                    doc.Save(rawInfo);
                    
                    qcnInfoXml = rawInfo;
                    qcnPath = Path.Combine(imageDir, fileNameOnly);

                    return true;
                }
                else
                {
                    UpdateDebugWindow("File " + digestFilename + " does not exist.");
                    return false;
                }
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Output parameter of FHUtil_UpdateDigestFilePath, returning the joined path it built.
        /// </summary>
        [QTMParameter(ParameterIOType.Output, TestList = "FHUtil_UpdateDigestFilePath", NumberOfElements = 1, Description = "Complete digest path including filename")]
        public string FullDigestPath
        {
            get { return fullDigestPath; }
            set { fullDigestPath = value; }
        }

        /// <summary>
        /// Joins path and name with the given separator without normalizing either. For example,
        /// C:\out, '\' and x.digest give C:\out\x.digest, and a DigestPath that already ends in a
        /// separator gives two separators in a row.
        /// </summary>
        [QTMParameter(ArgumentName = "DigestFilename", Description = "Digest file name")]
        [QTMParameter(ArgumentName = "DigestPath", Description = "Path to digest file")]
        [QTMParameter(ArgumentName = "PathSeparator", DefaultValue = @"\", Description = "System's path separator")]
        public bool FHUtil_UpdateDigestFilePath(string DigestFilename, string DigestPath, char PathSeparator)
        {
            try
            {
                fullDigestPath =  DigestPath + PathSeparator + DigestFilename;
                return true; 
            }
            catch (Exception e)
            {
                fullDigestPath = "";
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a 10-character serial from the first line of SNFile and appends the upper-cased
        /// PANEL_SPECIFIC global. It then adds the last two digits of the sum of all character
        /// codes as a check value and stores the result in both SN and DUT_INDEX. Example:
        /// ABCDEFGHIJ with PANEL_SPECIFIC 01 sums to 695 + 97 = 792, giving ABCDEFGHIJ0192. There
        /// is no try block, so file or variable errors reach the caller.
        /// </summary>
        [QTMParameter(ArgumentName = "SNFile", Description = "Path to serial number file")]
        public Boolean FHUtil_SetUnitSerialNumber(string SNFile)
        {
            if (System.IO.File.Exists(SNFile))
            {
                System.IO.StreamReader file = new System.IO.StreamReader(SNFile);
                
                string line = file.ReadLine();
                file.Close();

                if (line != null)
                {
                    // The length is checked before upper-casing and counts every character,
                    // including spaces.
                    if (line.Length != 10)
                    {
                        UpdateDebugWindow("Serial number invalid.");
                        return false;
                    }
                    
                    //Read DUT_INDEX
                    string panel_specific;
                    GetGlobalVariable("PANEL_SPECIFIC", out panel_specific);
                    string serialNumber = line.ToUpper() + panel_specific.ToUpper();
                    int sumDigits = 0;
                    for (int i = 0; i < serialNumber.Length; i++ )
                    {
                        // Adds the UTF-16 code of each character, not its digit value, so '0' adds
                        // 48.
                        sumDigits += serialNumber[i];
                    }
                    string sumDigitsString = sumDigits.ToString();
                    // Takes the tens and units digits of the sum. Ten characters with codes of at
                    // least 10 each always give a sum of at least two digits.
                    serialNumber = serialNumber + sumDigitsString[sumDigitsString.Length - 2];
                    serialNumber = serialNumber + sumDigitsString[sumDigitsString.Length - 1];

                    // The same value is written to both SN and DUT_INDEX. FHUtil_GetRawQCNInfo
                    // later reads SN to name the QCN file.
                    SetGlobalVariable("SN", serialNumber);
                    SetGlobalVariable("DUT_INDEX", serialNumber);
                    return true;
                }
                else
                {
                    UpdateDebugWindow("Serial number file " + SNFile + " empty.");
                    return false;
                }
            }
            else
            {
                UpdateDebugWindow("Serial number file " + SNFile + "does not exist.");
                return false;
            }
        }

        [QTMParameter(ArgumentName = "ResultFile", Description = "Path to results file")]
        public Boolean FHUtil_SaveResult(string ResultFile)
        {
            return true;
        }

        /// <summary>
        /// Fill pattern for FHLoader_Empty: ALL_0 writes zero bytes and ALL_1 writes 0xFF bytes.
        /// The value also picks the Zero_Out_ or One_Out_ prefix of the cached file name.
        /// </summary>
        public enum EMPTY_PATTEN
        {
            EMPTY_PATTEN_ALL_0 = 0,
            EMPTY_PATTEN_ALL_1 = 1
        }
    }
    
}
