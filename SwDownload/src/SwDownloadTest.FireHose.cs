/*
 * Wraps Firehose operations of the phone object as test steps. Each step logs a banner, checks its
 * inputs, makes one phone call and turns any exception into a logged false result. Steps that take
 * file names read the BINARY_IMAGE_FOLDER_PATH global variable and look up names with no directory
 * part in that folder before calling the phone. The meta build step parses a content XML into
 * fixed-size name tables, and the empty step builds or reuses a fill-pattern image file under
 * rawprogram_mutex before uploading it. The validation, logging, delay, reset, bootable-drive and
 * erase steps forward their arguments after at most a cast or a choice of a constant byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Runtime.InteropServices;
using System.Management;
using System.IO.Ports;
using System.Threading;

using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;

using QC.QMSLPhone;
using MetaBuildParser;

namespace SwDownload
{
    public partial class SwDownloadTest : QSPRTest
    {
        #region fire hose upload images test

        /// <summary>
        /// Resolves up to ten raw program and patch file pairs and programs them through the phone
        /// in one call, returning the reported image size and throughput. Each non-empty name with
        /// no directory part is joined to the image folder and must exist, or the step logs and
        /// returns false. Names with a directory part are passed on as given, without an existence
        /// check, and empty names are passed on empty. NumberOfFiles is passed through unchanged. A
        /// null name throws on .Length, and the catch turns that into false.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcImages_FireHose(
           string rawprogramfile1,
           string patchfile1,
           string rawprogramfile2,
           string patchfile2,
           string rawprogramfile3,
           string patchfile3,
           string rawprogramfile4,
           string patchfile4,
           string rawprogramfile5,
           string patchfile5,
           string rawprogramfile6,
           string patchfile6,
           string rawprogramfile7,
           string patchfile7,
           string rawprogramfile8,
           string patchfile8,
           string rawprogramfile9,
           string patchfile9,
           string rawprogramfile10,
           string patchfile10,
           int NumberOfFiles,
           out float imageSizeInMB,
           out float throughput)
        {
            // Out parameters must be assigned before any return, including the early false returns
            // below, so both start at zero. The phone call later overwrites them through ref.
            imageSizeInMB = 0;
            throughput = 0;
            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcImages_FireHose------------------------\r\n");

            try
            {
                string imageDir;
                // The image folder comes from a global variable; if it does not name an existing
                // directory, the step fails before any file is checked.
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    UpdateDebugWindow("Build directory does not exists !" + imageDir);
                    return false;
                }



                // sDir only holds the directory part of the name being checked and is reused for
                // all twenty names; an empty value marks a bare file name. For example,
                // rawprogram0.xml becomes Path.Combine(imageDir, "rawprogram0.xml") and must
                // exist, while sub\rawprogram0.xml is left exactly as it is.
                string sDir = ""; ;
                if (rawprogramfile1.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile1);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile1 = System.IO.Path.Combine(imageDir, rawprogramfile1);
                        if (System.IO.File.Exists(rawprogramfile1) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile1));
                            return false;
                        }
                    }
                }

                // Patch names follow the same rule as raw program names. The two names in a pair
                // are resolved independently, so one may be bare while the other carries a
                // directory.
                if (patchfile1.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile1);
                    if (sDir.Length == 0)
                    {


                        patchfile1 = System.IO.Path.Combine(imageDir, patchfile1);
                        if (System.IO.File.Exists(patchfile1) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", patchfile1));
                            return false;
                        }

                    }
                }




                // Pairs two to ten repeat the same check. A failure on any name stops before the
                // phone is called, so nothing is programmed unless every bare name resolved to an
                // existing file.
                if (rawprogramfile2.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile2);
                    if (sDir.Length == 0)
                    {

                        rawprogramfile2 = System.IO.Path.Combine(imageDir, rawprogramfile2);

                        if (System.IO.File.Exists(rawprogramfile2) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile2));
                            return false;
                        }
                    }
                }

                if (patchfile2.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile2);
                    if (sDir.Length == 0)
                    {


                        patchfile2 = System.IO.Path.Combine(imageDir, patchfile2);

                        if (System.IO.File.Exists(patchfile2) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", patchfile2));
                            return false;
                        }
                    }
                }


                if (rawprogramfile3.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile3);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile3 = System.IO.Path.Combine(imageDir, rawprogramfile3);

                        if (System.IO.File.Exists(rawprogramfile3) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile3));
                            return false;
                        }
                    }
                }

                if (patchfile3.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile3);
                    if (sDir.Length == 0)
                    {


                        patchfile3 = System.IO.Path.Combine(imageDir, patchfile3);

                        if (System.IO.File.Exists(patchfile3) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile3));
                            return false;
                        }
                    }
                }


                if (rawprogramfile4.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile4);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile4 = System.IO.Path.Combine(imageDir, rawprogramfile4);

                        if (System.IO.File.Exists(rawprogramfile4) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  rawprogramfile4));
                            return false;
                        }
                    }
                }

                if (patchfile4.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile4);

                    if (sDir.Length == 0)
                    {


                        patchfile4 = System.IO.Path.Combine(imageDir, patchfile4);

                        if (System.IO.File.Exists(patchfile4) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", patchfile4));
                            return false;
                        }

                    }
                }

                if (rawprogramfile5.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile5);

                    if (sDir.Length == 0)
                    {


                        rawprogramfile5 = System.IO.Path.Combine(imageDir, rawprogramfile5);

                        if (System.IO.File.Exists(rawprogramfile5) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile5));
                            return false;
                        }
                    }
                }



                if (patchfile5.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile5);


                    if (sDir.Length == 0)
                    {
                        patchfile5 = System.IO.Path.Combine(imageDir, patchfile5);

                        if (System.IO.File.Exists(patchfile5) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile5));
                            return false;
                        }

                    }
                }




                if (rawprogramfile6.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile6);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile6 = System.IO.Path.Combine(imageDir, rawprogramfile6);

                        if (System.IO.File.Exists(rawprogramfile6) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile6));
                            return false;
                        }
                    }
                }

                if (patchfile6.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile6);
                    if (sDir.Length == 0)
                    {


                        patchfile6 = System.IO.Path.Combine(imageDir, patchfile6);

                        if (System.IO.File.Exists(patchfile6) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile6));
                            return false;
                        }
                    }
                }


                if (rawprogramfile7.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile7);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile7 = System.IO.Path.Combine(imageDir, rawprogramfile7);

                        if (System.IO.File.Exists(rawprogramfile7) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile7));
                            return false;
                        }
                    }
                }

                if (patchfile7.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile7);
                    if (sDir.Length == 0)
                    {


                        patchfile7 = System.IO.Path.Combine(imageDir, patchfile7);

                        if (System.IO.File.Exists(patchfile7) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile7));
                            return false;
                        }
                    }
                }


                if (rawprogramfile8.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile8);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile8 = System.IO.Path.Combine(imageDir, rawprogramfile8);

                        if (System.IO.File.Exists(rawprogramfile8) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile8));
                            return false;
                        }
                    }
                }

                if (patchfile8.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile8);
                    if (sDir.Length == 0)
                    {


                        patchfile8 = System.IO.Path.Combine(imageDir, patchfile8);

                        if (System.IO.File.Exists(patchfile8) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile8));
                            return false;
                        }
                    }
                }


                if (rawprogramfile9.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile9);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile9 = System.IO.Path.Combine(imageDir, rawprogramfile9);

                        if (System.IO.File.Exists(rawprogramfile9) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile9));
                            return false;
                        }
                    }
                }

                if (patchfile9.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile9);
                    if (sDir.Length == 0)
                    {


                        patchfile9 = System.IO.Path.Combine(imageDir, patchfile9);

                        if (System.IO.File.Exists(patchfile9) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile9));
                            return false;
                        }
                    }
                }


                if (rawprogramfile10.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(rawprogramfile10);
                    if (sDir.Length == 0)
                    {


                        rawprogramfile10 = System.IO.Path.Combine(imageDir, rawprogramfile10);

                        if (System.IO.File.Exists(rawprogramfile10) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!", rawprogramfile10));
                            return false;
                        }
                    }
                }

                if (patchfile10.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(patchfile10);
                    if (sDir.Length == 0)
                    {


                        patchfile10 = System.IO.Path.Combine(imageDir, patchfile10);

                        if (System.IO.File.Exists(patchfile10) == false)
                        {
                            UpdateDebugWindow(string.Format("File {0} does not exist!",  patchfile10));
                            return false;
                        }
                    }
                }



                // All twenty names, resolved or not, go to the phone in pair order together with
                // NumberOfFiles. The phone fills imageSizeInMB and throughput through ref. An
                // exception thrown here skips the success messages below and becomes a false
                // result.
                phone.QPHONEMS_UploadEmmcImages_FireHose(
                    rawprogramfile1,
                    patchfile1,
                    rawprogramfile2,
                    patchfile2,
                    rawprogramfile3,
                    patchfile3,
                    rawprogramfile4,
                    patchfile4,
                    rawprogramfile5,
                    patchfile5,
                    rawprogramfile6,
                    patchfile6,
                    rawprogramfile7,
                    patchfile7,
                    rawprogramfile8,
                    patchfile8,
                    rawprogramfile9,
                    patchfile9,
                    rawprogramfile10,
                    patchfile10, ref imageSizeInMB, ref throughput, NumberOfFiles);


                // These messages run only when the phone call returned without throwing, and they
                // show the values it reported.
                UpdateDebugWindow("\r\n imageSizeInMB = " + imageSizeInMB);
                UpdateDebugWindow("\r\n throughput = " + throughput);
                UpdateDebugWindow("\r\n Files programmed successfully into the device in Firehose");
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion

        #region Meta build in FH

        /// <summary>
        /// Parses a meta build content XML for the given product flavor and storage type. It copies
        /// the selected raw program, patch and search file names into the fixed-size tables of a
        /// SWDL_eMMC_MetaBuild_ContentFileList and hands that structure to the phone to program.
        /// Every validation failure throws inside the try, so the catch logs the message and
        /// returns false, with imageSizeInMB and throughput left at zero.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_UploadEmmcMetaBuildContent_FireHose(
            string contentXML, 
            string productFlavor, 
            string storageType, 
                    out float imageSizeInMB,
          out float throughput)
        {
            imageSizeInMB = 0;
            throughput = 0;
            UpdateDebugWindow("------------------------QPHONEMS_UploadEmmcMetaBuildContent_FireHose------------------------\r\n");
            try
            {
                string imageDir="";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    // Throwing rather than returning lets the shared catch log the message and
                    // produce false, the same outcome as the early returns in the ten-pair step.
                    throw new Exception("Build directory does not exists !" + imageDir);
                }

                

                string sDir = ""; ;
                // A bare content XML name is joined to the image folder and checked here; a name
                // with a directory part is kept as given.
                if (contentXML.Length > 0)
                {
                    sDir = System.IO.Path.GetDirectoryName(contentXML);
                    if (sDir.Length == 0)
                    {
                        contentXML = System.IO.Path.Combine(imageDir, contentXML);
                        if (System.IO.File.Exists(contentXML) == false)
                        {
                            throw new Exception(string.Format("File {0} does not exist!", contentXML));
                        }
                    }
                }



                // This second check also covers names that kept their directory part, which the
                // block above does not check, so every content XML must exist before parsing.
                if (System.IO.File.Exists(contentXML) == false)
                {
                    throw new Exception("Failed to find the file " + contentXML);
                }

                MetaBuildParser.MetaBuildParser metaBuilder = new MetaBuildParser.MetaBuildParser();
                // The parser's events are routed to phone_OnSwDownloadEvent before the content
                // file is loaded. Any event raised while loading or searching therefore reaches
                // the same handler the step uses for download events.
                metaBuilder.OnMetaBuildParserEvent += new MetaBuildParser.MetaBuildParserEventHandler(phone_OnSwDownloadEvent);
                metaBuilder.LoadContentFile(contentXML);

                

                long buildIdInContentXml = 0;
                Dictionary<string, string> rawPrograms = new Dictionary<string, string>();
                Dictionary<string, string> patches = new Dictionary<string, string>();
                Dictionary<string, string> encryptedRawPrograms = new Dictionary<string, string>();
                Dictionary<string, string> encryptedPatches = new Dictionary<string, string>();
                Dictionary<string, string> buildIdRawPrograms = new Dictionary<string, string>();
                Dictionary<string, string> buildIdPatches = new Dictionary<string, string>();


                // SearchFileForDownload returns the search file names and fills the dictionaries
                // through ref. Only rawPrograms, patches and the returned list are used to build
                // the structure below.
                List<string> fileListForDownload = metaBuilder.SearchFileForDownload(productFlavor, storageType, ref rawPrograms, ref patches, ref encryptedRawPrograms, ref encryptedPatches, ref buildIdRawPrograms, ref buildIdPatches, ref buildIdInContentXml, false);

                // The three limit checks keep every later index inside the fixed arrays. The
                // search table holds MAX_META_BUILD_SEARCH_FILE_ENTRY names and the partition
                // table holds MAX_EMMC_USER_PARTITION_ENTRY pairs.
                if (fileListForDownload.Count > MAX_META_BUILD_SEARCH_FILE_ENTRY)
                {
                    throw new Exception("Too many files in content.xml, maximum file supported is " + MAX_META_BUILD_SEARCH_FILE_ENTRY.ToString());
                }

                if ((rawPrograms.Count > MAX_EMMC_USER_PARTITION_ENTRY) || (patches.Count > MAX_EMMC_USER_PARTITION_ENTRY))
                {
                    throw new Exception("Too many rawprogram or patch files in content.xml, maximum file supported is " + MAX_EMMC_USER_PARTITION_ENTRY.ToString());
                }

                // Raw program and patch files are paired by position, so their counts must match;
                // for example, three raw programs with two patches are rejected.
                if (rawPrograms.Count != patches.Count)
                {
                    throw new Exception("Rawprogram file number is not equal to patch files in content.xml, not allowed");
                }

               


               Phone.SWDL_eMMC_MetaBuild_ContentFileList contentFileList = new Phone.SWDL_eMMC_MetaBuild_ContentFileList();
                // Both tables are allocated at their full maximum size, however many entries are
                // used. The counts set later tell the phone how many entries are filled.
                contentFileList.pSearchFileList.swdl_searchfileentry = new Phone.SWDL_eMMC_MetaBuild_SearchFileEntry[MAX_META_BUILD_SEARCH_FILE_ENTRY];
                contentFileList.pUserPartitionFileList.swdl_eMMC_userpartitionentry = new Phone.SWDL_eMMC_UserPartitionEntry[MAX_EMMC_USER_PARTITION_ENTRY];

                // The partition count is rawPrograms.Count, which the check above made equal to
                // patches.Count.
                contentFileList.pUserPartitionFileList.iNumOfPartitionEntry = rawPrograms.Count;

                int arrayIndex = 0;
                //Initialize to be empty
                for (arrayIndex = 0; arrayIndex < MAX_EMMC_USER_PARTITION_ENTRY; arrayIndex++)
                {
                    // Unused slots hold empty strings rather than null before any names are copied
                    // in.
                    contentFileList.pUserPartitionFileList.swdl_eMMC_userpartitionentry[arrayIndex].sRawProgramFileName = "";
                    contentFileList.pUserPartitionFileList.swdl_eMMC_userpartitionentry[arrayIndex].sPatchFileName = "";
                    contentFileList.pSearchFileList.swdl_searchfileentry[arrayIndex].sSearchFileName = "";
                }

                arrayIndex = 0;
                // Entry i receives the i-th raw program value in the dictionary's enumeration
                // order. The patch loop below fills sPatchFileName the same way, so entry i pairs
                // the i-th value of each dictionary. Only the values are stored; the keys serve
                // only for lookup.
                foreach (string key in rawPrograms.Keys)
                {
                    contentFileList.pUserPartitionFileList.swdl_eMMC_userpartitionentry[arrayIndex].sRawProgramFileName = rawPrograms[key];
                    arrayIndex++;
                }

                 arrayIndex = 0;
                foreach (string key in patches.Keys)
                {
                    contentFileList.pUserPartitionFileList.swdl_eMMC_userpartitionentry[arrayIndex].sPatchFileName = patches[key];
                    arrayIndex++;
                }


                // Clears every search slot across the full search table length before the slots
                // are filled from the front.
                for (arrayIndex = 0; arrayIndex < MAX_META_BUILD_SEARCH_FILE_ENTRY; arrayIndex++)
                {
                    contentFileList.pSearchFileList.swdl_searchfileentry[arrayIndex].sSearchFileName = "";
                }

                 arrayIndex=0;
                foreach (String file in fileListForDownload)
                {
                   // Names longer than 256 characters are rejected before being stored; a name of
                   // exactly 256 characters is accepted.
                   if (file.Length > 256)
                    {
                        throw new Exception("File name is too long: " + file);
                    }

                    contentFileList.pSearchFileList.swdl_searchfileentry[arrayIndex].sSearchFileName = file;

                    arrayIndex++;
                }

                // After the loop, arrayIndex equals the number of search names written, so it
                // becomes the search count. For five names the count is 5, and slots 5 onward stay
                // empty.
                contentFileList.pSearchFileList.iNumOfSearchFileEntry = arrayIndex;

              
                // The phone programs from the filled structure and reports size and throughput
                // through ref. Unlike the ten-pair step, this step logs no success message.
                phone.QPHONEMS_UploadEmmcMetaBuildContent_FireHose(contentFileList, ref imageSizeInMB, ref throughput);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion

        #region trusted load
        /// <summary>
        /// Resolves the digest table to sign, and an optional chained digest table, against the
        /// image folder. It passes both, with maxDigestTableSize, to the phone's VIP enable call.
        /// The table to sign must exist or the step fails. A chained table that cannot be found is
        /// only logged, and its name is still passed on. An empty chained name logs that none is
        /// needed and is passed on empty.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
      public bool QPHONEMS_EnableVIP(uint maxDigestTableSize, string digestTableToSign, string chainedDigestTable)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableVIP------------------------\r\n");

            try
            {
                string imageDir="";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    throw new Exception("Build directory does not exists !" + imageDir);
                }



                // Unlike the upload steps, the existence check below applies whether or not the
                // name had a directory part.
                string sDir = System.IO.Path.GetDirectoryName(digestTableToSign);
                if (sDir.Length == 0)
                {


                    digestTableToSign = System.IO.Path.Combine(imageDir, digestTableToSign);
                }
                if (System.IO.File.Exists(digestTableToSign) == false)
                {
                    throw new Exception("Failed to find the file: " + digestTableToSign);
                }

                if (chainedDigestTable.Length == 0)
                {
                    UpdateDebugWindow("Chained Digest Table is not required");
                }
                else
                {
                    sDir = System.IO.Path.GetDirectoryName(chainedDigestTable);
                    if (sDir.Length == 0)
                    {


                        chainedDigestTable = System.IO.Path.Combine(imageDir, chainedDigestTable);
                    }

                    // A missing chained table does not throw, so the phone call still runs with
                    // that path as resolved.
                    if (System.IO.File.Exists(chainedDigestTable) == false)
                    {
                        UpdateDebugWindow("Failed to find the file: " + chainedDigestTable);
                    }
                }



                phone.QPHONEMS_EnableVIP_FireHose(maxDigestTableSize, digestTableToSign, chainedDigestTable);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Resolves a command XML name against the image folder, requires the file to exist and has
        /// the phone execute it; any failure becomes a logged false.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_ExecuteCommandXML_FireHose(string commandXml)
        {


            UpdateDebugWindow("------------------------QPHONEMS_ExecuteCommandXML_FireHose------------------------\r\n");

            try
            {
                string imageDir="";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    throw new Exception("Build directory does not exists !" + imageDir);
                }



                string sDir = System.IO.Path.GetDirectoryName(commandXml);
                if (sDir.Length == 0)
                {


                    commandXml = System.IO.Path.Combine(imageDir, commandXml);
                }
                if (System.IO.File.Exists(commandXml) == false)
                {
                    throw new Exception("Failed to find the file: " + commandXml);
                }

                phone.QPHONEMS_ExecuteCommandXML_FireHose(commandXml);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves the digest tables the same way as QPHONEMS_EnableVIP but checks only that each
        /// table's directory exists. The table files themselves may therefore be absent when the
        /// phone's dry run call is made. For a bare name, sDir is recomputed from the joined path,
        /// which yields the image folder itself.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_EnableDryRun(uint maxDigestTableSize, string digestTableToSign, string chainedDigestTable)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableDryRun------------------------\r\n");

            try
            {
                string imageDir="";
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    throw new Exception("Build directory does not exists !" + imageDir);
                }



                string sDir = System.IO.Path.GetDirectoryName(digestTableToSign);
                if (sDir.Length == 0)
                {


                    digestTableToSign = System.IO.Path.Combine(imageDir, digestTableToSign);
                    sDir = System.IO.Path.GetDirectoryName(digestTableToSign);
                }
                // For a name with its own directory part, this checks that directory; for a bare
                // name, it rechecks the image folder, which already passed above.
                if (System.IO.Directory.Exists(sDir) == false)
                {
                    throw new Exception("Failed to find the directory: " + sDir);
                }

                // As in QPHONEMS_EnableVIP, an empty chained table name means none is used.
                if (chainedDigestTable.Length == 0)
                {
                    UpdateDebugWindow("Chained Digest Table is not required");
                }
                else
                {
                    sDir = System.IO.Path.GetDirectoryName(chainedDigestTable);
                    if (sDir.Length == 0)
                    {

                        chainedDigestTable = System.IO.Path.Combine(imageDir, chainedDigestTable);
                        sDir = System.IO.Path.GetDirectoryName(chainedDigestTable);
                    }
                    // Unlike QPHONEMS_EnableVIP, a chained table whose directory is missing throws
                    // and fails the step.
                    if (System.IO.Directory.Exists(sDir) == false)
                    {
                        throw new Exception("Failed to find the directory: " + sDir);
                    }
                }

                phone.QPHONEMS_EnableDryRun_FireHose(maxDigestTableSize, digestTableToSign, chainedDigestTable);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }
        #endregion

        #region fire hose upload validation option test

        /// <summary>
        /// Turns read data validation on or off through the phone's validation call: true sends
        /// 0x01 and false sends 0x00. The two SHA256 steps and QPHONEMS_SetReadbackMode_Firehose
        /// use the same call and differ only in the byte sent.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_EnableReadDataValidation_Firehose(bool enabled)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableReadDataValidation_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\nenabled = " + enabled.ToString());

                if (enabled)
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x01);
                }
                else
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x00);
                }


                UpdateDebugWindow("\r\n Read data validation in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same as the plain validation step, except that true sends 0x04; false sends the same
        /// 0x00.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_EnableReadDataWithSHA256Validation_Firehose(bool enabled)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableReadDataWithSHA256Validation_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\nenabled = " + enabled.ToString());

                if (enabled)
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x04);
                }
                else
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x00);
                }


                UpdateDebugWindow("\r\n Read data validation in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }


        /// <summary>
        /// True sends 0x03 through the same validation call; false sends 0x00.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_EnableReadSHA256Validation_Firehose(bool enabled)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableReadSHA256Validation_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\nenabled = " + enabled.ToString());

                if (enabled)
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x03);
                }
                else
                {
                    phone.QPHONEMS_EnableReadDataValidation_FireHose(0x00);
                }


                UpdateDebugWindow("\r\n Read data validation in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Sends the ReadbackMode value, cast to a byte, through the same validation call, so a
        /// mode can be chosen directly instead of through one of the boolean steps.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SetReadbackMode_Firehose(ReadbackMode mode)
        {


            UpdateDebugWindow("------------------------QPHONEMS_SetReadbackMode_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\nread back mode = " + mode.ToString());


                phone.QPHONEMS_EnableReadDataValidation_FireHose((byte)mode);


                UpdateDebugWindow("\r\n Read data validation in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion



        #region fire hose upload data to file test

        /// <summary>
        /// Passes the flag unchanged to the phone's data log option, logging the value first.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_EnableDataLogToFile_Firehose(bool enabled)
        {


            UpdateDebugWindow("------------------------QPHONEMS_EnableDataLogToFile_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\nenabled = " + enabled);


                phone.QPHONEMS_EnableDataLogToFile_FireHose(enabled);


                UpdateDebugWindow("\r\n Binary log to file option in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion

        #region fire hose configure

        /// <summary>
        /// Passes the delay in milliseconds unchanged to the phone. The value is logged before the
        /// call, so a value that makes the call fail still appears in the log.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_SetSendDataDelay_Firehose(int timeinMilliSeconds)
        {


            UpdateDebugWindow("------------------------QPHONEMS_SetSendDataDelay_Firehose------------------------\r\n");


            try
            {

                UpdateDebugWindow("\r\ntimeinMilliSeconds = " + timeinMilliSeconds);


                phone.QPHONEMS_SetSendDataDelay_FireHose(timeinMilliSeconds);


                UpdateDebugWindow("\r\n Delay between the writes in Firehose set successfully");

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion

        #region fire hose power test

        /// <summary>
        /// Forwards the Action string and delay to the phone's power call. DelayInSeconds defaults
        /// to 0 and is cast to uint, so a negative value wraps; for example, -1 becomes 4294967295.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(ArgumentName = "DelayInSeconds", DefaultValue = "0", Description = "Postpone the reset or off by several seconds")]
        public bool QPHONEMS_FireHose_Reset(string Action, int DelayInSeconds)
        {
            UpdateDebugWindow("------------------------QPHONEMS_FireHose_Reset------------------------\r\n");


            try
            {
                phone.QPHONEMS_FireHosePower_WithDelay(Action, (uint)DelayInSeconds);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }

        #endregion


        #region fire hose bootable test

        [QTMParameter(ArgumentName = "DelayInSeconds", DefaultValue = "0", Description = "Set bootable driver")]
        [QTMTest(Description = "Test expects a non QPST connection.")]
        public bool QPHONEMS_FireHoseSetBootableStorageDrive(string DriverNumber)
        {
            UpdateDebugWindow("------------------------QPHONEMS_FireHoseSetBootableStorageDrive------------------------\r\n");


            try
            {
                // DriverNumber is passed to the phone as the same string, with no parsing here.
                phone.QPHONEMS_FireHoseSetBootableStorageDrive(DriverNumber);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }
        #endregion


        #region fire hose erase test

        /// <summary>
        /// Erases the given drive through the phone, waiting up to Timeout for the response.
        /// Timeout defaults to 8000 and, like the reset delay, is cast from int to uint, so
        /// negative values wrap.
        /// </summary>
        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(ArgumentName = "Timeout", DefaultValue = "8000", Description = "Time out for the erase command response")]
        [QTMParameter(ArgumentName = "DriveNumber", DefaultValue = "0", Description = "This erase feature is only available on the USER partition, which is physical partition number 0.")]
        public bool QPHONEMS_FireHose_Erase(string DriveNumber, int Timeout)
        {
            UpdateDebugWindow("------------------------QPHONEMS_FireHose_Erase------------------------\r\n");


            try
            {
                phone.QPHONEMS_FireHoseErase(DriveNumber, (uint)Timeout);

                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
        }


        #endregion


        #region fire hose empty test
        /// <summary>
        /// Fills a sector range with all-zero or all-0xFF bytes. It builds a pattern file in the
        /// image folder, checks its size and content, and uploads it as a single image to the given
        /// physical partition and start sector. The file name encodes the pattern, startSector,
        /// sector count and sector size, so a later call with the same arguments reuses the file
        /// instead of rewriting it. File creation and checking run under rawprogram_mutex; the
        /// upload runs after the mutex is released.
        /// </summary>
        [QTMParameter(ArgumentName = "numPartitionSectors", DefaultValue = "256", Description = "empty sector number")]
        [QTMParameter(ArgumentName = "sectorSizeInBytes", DefaultValue = "512", Description = "sector size in bytes")]
        [QTMTest(Description = "Test expects a non QPST connection.")]
        [QTMParameter(ArgumentName = "patten", DefaultValue = "EMPTY_PATTEN.EMPTY_PATTEN_ALL_0", Description = "empty patten, specify zero out or one out")]
        [QTMParameter(ArgumentName = "physicalPartitionNumber", DefaultValue = "0", Description = "the physical partition number of emmc")]
        [QTMParameter(ArgumentName = "startSector", DefaultValue = "0", Description = "start sector index, can be a positive number or NUM_DISK_SECTORS-n")]

        public bool QPHONEMS_FireHose_Empty(
            EMPTY_PATTEN patten,
            uint physicalPartitionNumber,
            string startSector,
            uint numPartitionSectors,
            uint sectorSizeInBytes,
            out float imageSizeInMB,
            out float throughput)
        {
            imageSizeInMB = 0;
            throughput = 0;
            UpdateDebugWindow("------------------------QPHONEMS_FireHose_Empty------------------------\r\n");
            // Records whether this call holds rawprogram_mutex. The finally block releases the
            // mutex only when an exception left it held; the normal path releases it earlier and
            // clears the flag.
            bool mutexLock = false;
            try
            {
                string imageDir;
                GetGlobalVariable("BINARY_IMAGE_FOLDER_PATH", out imageDir);

                if (Directory.Exists(imageDir) == false)
                {
                    throw new Exception("Image directory does not exists !" + imageDir);
                }

                // Example: with startSector "0", 256 sectors of 512 bytes and the all-zero
                // pattern, the name is Zero_Out_0_256_512.bin and the file must be 131072 bytes.
                // startSector is inserted verbatim, so a value such as NUM_DISK_SECTORS-256
                // appears in the name exactly as given.
                string filename;
                if (patten == SwDownloadTest.EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                {
                    filename = System.IO.Path.Combine(imageDir, "Zero_Out_" + startSector + "_" + numPartitionSectors.ToString() + "_" + sectorSizeInBytes.ToString() + ".bin");
                }
                else
                {
                    filename = System.IO.Path.Combine(imageDir, "One_Out_" + startSector + "_" + numPartitionSectors.ToString() + "_" + sectorSizeInBytes.ToString() + ".bin");
                }

                // The mutex serializes creating and checking the pattern file. Two callers using
                // rawprogram_mutex that need the same name therefore neither write it at the same
                // time nor read it while it is only partly written.
                rawprogram_mutex.WaitOne();
                mutexLock = true;

                // The file is written only when absent; an existing file, even one left by an
                // earlier run, goes straight to the checks below.
                if (System.IO.File.Exists(filename) == false)
                {
                    UpdateDebugWindow("The empty section file does not exists, create it");
                    using (System.IO.FileStream fs = System.IO.File.OpenWrite(filename))
                    {
                        // One sector-sized buffer holds the pattern and is written
                        // numPartitionSectors times, so memory use stays at one sector whatever
                        // the range size.
                        byte[] data = new byte[sectorSizeInBytes];

                        if (patten == SwDownloadTest.EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                        {
                            Array.Clear(data, 0, (int)sectorSizeInBytes);
                        }
                        else
                        {
                            memset(data, 0xFF, (int)sectorSizeInBytes);
                        }

                        for (uint i = 0; i < numPartitionSectors; i++)
                        {

                            fs.Write(data, 0, (int)sectorSizeInBytes);

                        }

                        fs.Close();
                    }
                }

                // The file is checked whether it was just written or already existed: first its
                // total length, then every sector against a buffer filled with the expected
                // pattern.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);

                    // The expected length is sectorSizeInBytes times numPartitionSectors; any
                    // other length, such as a file cut short, throws.
                    if (fileInfo.Length != sectorSizeInBytes * numPartitionSectors)
                    {
                        throw new Exception("empty section file size is not correct");
                    }


                    byte[] sampleData = new byte[sectorSizeInBytes];

                    if (patten == SwDownloadTest.EMPTY_PATTEN.EMPTY_PATTEN_ALL_0)
                    {
                        Array.Clear(sampleData, 0, (int)sectorSizeInBytes);
                    }
                    else
                    {
                        memset(sampleData, 0xFF, (int)sectorSizeInBytes);
                    }

                    byte[] data = new byte[sectorSizeInBytes];
                    for (uint i = 0; i < numPartitionSectors; i++)
                    {
                        // Each read fills one sector-sized buffer, which memcmp compares with the
                        // pattern over sectorSizeInBytes bytes. A nonzero result throws and
                        // reports the zero-based sector index.
                        fs.Read(data, 0, (int)sectorSizeInBytes);

                        if (memcmp(data, sampleData, (UIntPtr)sectorSizeInBytes) != 0)
                        {
                            throw new Exception("empty section file data is not valid index " + i.ToString());
                        }
                    }

                    fs.Close();
                }

                // The mutex is released before the upload, so other callers can prepare files
                // while this one transfers. Clearing the flag keeps the finally block from
                // releasing the mutex a second time.
                rawprogram_mutex.ReleaseMutex();
                mutexLock = false;

                // The range is written from the verified file, and the phone reports the image
                // size and throughput through ref.
                phone.QPHONEMS_UploadEmmcSingleImage_FireHose(physicalPartitionNumber, startSector, numPartitionSectors, sectorSizeInBytes, filename, ref imageSizeInMB, ref throughput);
                return true;
            }
            catch (Exception e)
            {
                UpdateDebugWindow(e.Message);
                return false;
            }
            finally
            {
                if (mutexLock)
                {
                    rawprogram_mutex.ReleaseMutex();
                }
            }
        }


        #endregion
    }
}
