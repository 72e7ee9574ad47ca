/*
 * Builds the command-line argument string for an FHLoader tool from two rule tables and a set of
 * private fields. Each table row names a private field to test and, optionally, a second field
 * whose value becomes the argument's value. GenArg reads both fields by reflection, so the names
 * in the tables must match the declared field names exactly. The operation setters clear the
 * function fields and fill only those their operation needs. Configuration and the two Reset
 * methods manage the configuration fields, which persist between operations. Configuration and two
 * of the setters reset the configuration fields, so SetEnableDryRunArgument and
 * SetEnableVIPArgument only take effect when called after them and before GenFHLoaderArg.
 */
namespace SwDownload
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// One rule for GenArg. CondictionFieldName names the field to test, and CondictionFieldValue
    /// with CondictionFieldResult decide whether the rule fires. FHLoaderArgName is the flag text
    /// emitted, and ValueFieldName, when not null, names the field whose value is appended as
    /// ="value".
    /// </summary>
    internal class ArgumentTableRow
    {
        public string CondictionFieldName;
        /// <summary>
        /// Expected outcome of the case-insensitive comparison, as the text "true" or "false"; null
        /// makes the row fire without any test.
        /// </summary>
        public string CondictionFieldResult;
        /// <summary>
        /// Compared, ignoring case, with the ToString of the tested field; an empty string paired
        /// with the result "false" means the row fires whenever the field is non-empty.
        /// </summary>
        public string CondictionFieldValue;
        public string FHLoaderArgName;
        public string ValueFieldName;

        /// <summary>
        /// Parameters come in the order field, value, result, which differs from the field
        /// declaration order; the tables pass them by position.
        /// </summary>
        public ArgumentTableRow(string condictionFieldName, string condictionFieldValue, string condictionFieldResult, string fhlArgName, string valueFieldName)
        {
            this.CondictionFieldName = condictionFieldName;
            this.CondictionFieldValue = condictionFieldValue;
            this.CondictionFieldResult = condictionFieldResult;
            this.FHLoaderArgName = fhlArgName;
            this.ValueFieldName = valueFieldName;
        }
    }

    internal class FHLoaderCommandGenerater
    {
        /// <summary>
        /// Rules for configuration flags, emitted after the function flags; row order here sets
        /// flag order in the output.
        /// </summary>
        private List<SwDownload.ArgumentTableRow> argCfgTable = new List<SwDownload.ArgumentTableRow>();
        /// <summary>
        /// Rules for the operation flags; several rows may share one condition field, so one
        /// setting can emit more than one flag.
        /// </summary>
        private List<SwDownload.ArgumentTableRow> argFcnTable = new List<SwDownload.ArgumentTableRow>();
        /// <summary>
        /// The constructor resets this to false and DeviceType to "", so both initializers are
        /// overwritten before any use.
        /// </summary>
        private bool ConvertProgramToRead = true;
        private bool CreateDigestTable = false;
        private string DeviceType = "eMMC";
        private string DigestPerFileStr = "";
        private string FlatBuildTo = "";
        private string FlatBuildXmlStr = "";
        private string MaxDigestTableSize = "";
        /// <summary>
        /// 0xc000 is 49152 bytes, the same as Configuration's default. It is emitted only while
        /// UseSpecifiedMaxPayloadSizeInBytes is true, and neither reset method changes it.
        /// </summary>
        private uint MaxPayloadSizeToTargetInBytes = 0xc000;
        private string MetaBuildFlavor = "";
        private string MetaBuildXmlStr = "";
        private string NumberSectors = "";
        private bool NoPrompt = true;
        private uint PacketNumber = 100;
        private string PartitionNumber = "";
        private string Platform = "8x26";
        private string PortStr = "";
        private string SearchPath = "";
        private string SignedDigestTable = "";
        private string ChainedDigestTable = "";
        /// <summary>
        /// Compared by its enum member name: only Always_SHA256_Verify_With_Disk_Image produces
        /// --verify_programming.
        /// </summary>
        private FireHoseValidationMode ValidationMode;
        /// <summary>
        /// Stays 1 after each reset, so --zlpawarehost="1" appears in every generated string while
        /// it holds 1.
        /// </summary>
        private uint ZlpAwareHost = 1;
        private bool UseAckRawDataEveryNumPackets;
        private bool UseAlwaysValidateAttr;
        private bool UseSkipWriteAttr;
        private bool UseSpecifiedMaxPayloadSizeInBytes;
        private bool UseVerboseAttr;
        private string BootPartition = "";
        private bool ResetPhone = false;
        private bool SkipStorageInit = false;
        private bool SkipPatch = false;
        private bool Simulate = false;
        private bool SendNop = false;
        private string SendImage = "";
        private bool ShowPercentageComplete = true;
        private string StartSector = "";
        private string ErasePartitionNumber = "";
        private string GetStorageInfoPartitionNumber = "";

        /// <summary>
        /// The tables are filled before the resets, and the resets then set the starting flag
        /// values, overriding several field initializers.
        /// </summary>
        public FHLoaderCommandGenerater()
        {
            this.LoadConfigurationArgumentTable();
            this.ResetConfigurationArgumentTable();
            this.LoadFunctionArgumentTable();
            this.ResetFunctionArgumentTable();
        }

        /// <summary>
        /// Function flags come first, then configuration flags. Each flag is preceded by a space,
        /// so the result starts with a space when any flag is emitted and is empty when none is.
        /// </summary>
        public string GenFHLoaderArg()
        {
            return (this.GenFunctionArg() + this.GenConfigArg());
        }

        /// <summary>
        /// Builds one flag list from a table, reading every field value through GetFieldValue. A
        /// field name that matches no private instance field throws instead of being silently
        /// dropped.
        /// </summary>
        private string GenArg(List<SwDownload.ArgumentTableRow> argTable)
        {
            string str = "";
            foreach (SwDownload.ArgumentTableRow row in argTable)
            {
                string fieldValue = this.GetFieldValue(row.CondictionFieldName);
                if (fieldValue == null)
                {
                    throw new Exception("Invalid FHLoader argumet configuration");
                }
                // bool.ToString gives "True" or "False", hence the lowercasing on both sides.
                // Example: PortStr holding \\.\COM0 compared with "" yields "false", which matches
                // the row's "false", so the row fires; an empty PortStr yields "true" and the row
                // is skipped. A bool field set to true yields "true" and fires the "true"/"true"
                // rows.
                if ((row.CondictionFieldResult != null) && (((fieldValue.ToLower() == row.CondictionFieldValue.ToLower()).ToString().ToLower() != row.CondictionFieldResult.ToLower())))
                {
                    continue;
                }
                // Once a row fires, its flag is always written. A value field is then appended
                // even when empty, e.g. --start_sector="" when SendImage is set but StartSector is
                // not.
                str = str + " " + row.FHLoaderArgName;
                if (row.ValueFieldName != null)
                {
                    fieldValue = this.GetFieldValue(row.ValueFieldName);
                    if (fieldValue == null)
                    {
                        throw new Exception("Invalid FHLoader argumet configuration");
                    }
                    // The value is wrapped in double quotes as is, e.g. ZlpAwareHost 1 becomes
                    // --zlpawarehost="1".
                    str = str + "=\"" + fieldValue;
                    str = str + "\"";
                }
            }
            return str;
        }

        private string GenConfigArg()
        {
            return this.GenArg(this.argCfgTable);
        }

        private string GenFunctionArg()
        {
            return this.GenArg(this.argFcnTable);
        }

        /// <summary>
        /// Looks up a non-public instance field on the runtime type by exact, case-sensitive name
        /// and returns its ToString, e.g. "1" for a uint 1 and the member name for an enum. Returns
        /// null when no field matches, which GenArg turns into an exception.
        /// </summary>
        private string GetFieldValue(string fieldname)
        {
            Type type = base.GetType();
            foreach (FieldInfo info in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (info.Name == fieldname)
                {
                    return info.GetValue(this).ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Rows with value "" and result "false" fire when their field is non-empty; rows with
        /// "true"/"true" fire when their bool field is true.
        /// </summary>
        private void LoadConfigurationArgumentTable()
        {
            this.argCfgTable.Add(new ArgumentTableRow("NoPrompt", "true", "true", "--noprompt", null));
            this.argCfgTable.Add(new ArgumentTableRow("ShowPercentageComplete", "true", "true", "--showpercentagecomplete", null));
            this.argCfgTable.Add(new ArgumentTableRow("UseSpecifiedMaxPayloadSizeInBytes", "true", "true", "--maxpayloadsizeinbytes", "MaxPayloadSizeToTargetInBytes"));
            this.argCfgTable.Add(new ArgumentTableRow("UseSkipWriteAttr", "true", "true", "--skipwrite", null));
            this.argCfgTable.Add(new ArgumentTableRow("UseAlwaysValidateAttr", "true", "true", "--testvipimpact", null));
            this.argCfgTable.Add(new ArgumentTableRow("UseVerboseAttr", "true", "true", "--verbose", null));
            this.argCfgTable.Add(new ArgumentTableRow("ZlpAwareHost", "1", "true", "--zlpawarehost", "ZlpAwareHost"));
            this.argCfgTable.Add(new ArgumentTableRow("ValidationMode", "Always_SHA256_Verify_With_Disk_Image", "true", "--verify_programming", null));
            // Configuration empties DeviceType for eMMC, so --memoryname is left out in that case.
            this.argCfgTable.Add(new ArgumentTableRow("DeviceType", "", "false", "--memoryname", "DeviceType"));
            this.argCfgTable.Add(new ArgumentTableRow("SkipStorageInit", "true", "true", "--skipstorageinit", null));
            this.argCfgTable.Add(new ArgumentTableRow("CreateDigestTable", "true", "true", "--createdigests", null));
            this.argCfgTable.Add(new ArgumentTableRow("MaxDigestTableSize", "", "false", "--maxdigesttablesizeinbytes", "MaxDigestTableSize"));
            this.argCfgTable.Add(new ArgumentTableRow("SignedDigestTable", "", "false", "--signeddigests", "SignedDigestTable"));
            this.argCfgTable.Add(new ArgumentTableRow("ChainedDigestTable", "", "false", "--chaineddigests", "ChainedDigestTable"));
        }

        /// <summary>
        /// Row order fixes the function flag order, with --port first when PortStr is set.
        /// </summary>
        private void LoadFunctionArgumentTable()
        {
            this.argFcnTable.Add(new ArgumentTableRow("PortStr", "", "false", "--port", "PortStr"));
            this.argFcnTable.Add(new ArgumentTableRow("BootPartition", "", "false", "--setactivepartition", "BootPartition"));
            this.argFcnTable.Add(new ArgumentTableRow("FlatBuildXmlStr", "", "false", "--sendxml", "FlatBuildXmlStr"));
            this.argFcnTable.Add(new ArgumentTableRow("SearchPath", "", "false", "--search_path", "SearchPath"));
            this.argFcnTable.Add(new ArgumentTableRow("MetaBuildXmlStr", "", "false", "--contentsxml", "MetaBuildXmlStr"));
            this.argFcnTable.Add(new ArgumentTableRow("MetaBuildFlavor", "", "false", "--flavor", "MetaBuildFlavor"));
            this.argFcnTable.Add(new ArgumentTableRow("SkipPatch", "true", "true", "--skippatch", null));
            this.argFcnTable.Add(new ArgumentTableRow("FlatBuildTo", "", "false", "--flattenbuildto", "FlatBuildTo"));
            this.argFcnTable.Add(new ArgumentTableRow("DigestPerFileStr", "", "false", "--digestsperfilename", "DigestPerFileStr"));
            // Second rule on DigestPerFileStr: a non-empty digest path emits both
            // --digestsperfilename="path" and the bare --showdigestperfile.
            this.argFcnTable.Add(new ArgumentTableRow("DigestPerFileStr", "", "false", "--showdigestperfile", null));
            this.argFcnTable.Add(new ArgumentTableRow("Simulate", "true", "true", "--simulate", null));
            this.argFcnTable.Add(new ArgumentTableRow("ConvertProgramToRead", "true", "true", "--convertprogram2read", null));
            this.argFcnTable.Add(new ArgumentTableRow("ResetPhone", "true", "true", "--reset", null));
            this.argFcnTable.Add(new ArgumentTableRow("SendNop", "true", "true", "--nop", null));
            // The three SendImage rows fire together. A non-empty SendImage emits --sendimage,
            // --start_sector and --lun, taking their values from SendImage, StartSector and
            // PartitionNumber.
            this.argFcnTable.Add(new ArgumentTableRow("SendImage", "", "false", "--sendimage", "SendImage"));
            this.argFcnTable.Add(new ArgumentTableRow("SendImage", "", "false", "--start_sector", "StartSector"));
            this.argFcnTable.Add(new ArgumentTableRow("SendImage", "", "false", "--lun", "PartitionNumber"));
            this.argFcnTable.Add(new ArgumentTableRow("NumberSectors", "", "false", "--num_sectors", "NumberSectors"));
            this.argFcnTable.Add(new ArgumentTableRow("ErasePartitionNumber", "", "false", "--erase", "ErasePartitionNumber"));
            this.argFcnTable.Add(new ArgumentTableRow("GetStorageInfoPartitionNumber", "", "false", "--getstorageinfo", "GetStorageInfoPartitionNumber"));
        }

        /// <summary>
        /// Resets the configuration fields first, which undoes any earlier SetEnableDryRunArgument
        /// or SetEnableVIPArgument, then stores the given settings. The memory name is matched
        /// ignoring case: "eMMC" clears DeviceType so no --memoryname is emitted, while "UFS" is
        /// stored as "ufs".
        /// </summary>
        public void Configuration(FireHoseValidationMode uiValidationMode, string strMemoryName, string strTargetName, bool bUseSpecifiedMaxPayloadSizeInBytes = false, uint uiMaxPayloadSizeInBytes = 49152, bool bUseAckRawDataEveryNumPackets = false, uint uiAckPacketNumber = 100, bool bUseAlwaysValidateAttr = false, bool bUseSkipWriteAttr = false, bool bUseVerboseAttr = false)
        {
            this.ResetConfigurationArgumentTable();
            this.ValidationMode = uiValidationMode;
            this.MaxPayloadSizeToTargetInBytes = uiMaxPayloadSizeInBytes;
            if (strMemoryName.ToLower() != "emmc")
            {
                this.DeviceType = strMemoryName.ToLower();
            }
            else
            {
                this.DeviceType = "";
            }
            this.Platform = strTargetName;
            this.UseAckRawDataEveryNumPackets = bUseAckRawDataEveryNumPackets;
            this.PacketNumber = uiAckPacketNumber;
            this.UseAlwaysValidateAttr = bUseAlwaysValidateAttr;
            this.UseSpecifiedMaxPayloadSizeInBytes = bUseSpecifiedMaxPayloadSizeInBytes;
            this.UseSkipWriteAttr = bUseSkipWriteAttr;
            this.UseVerboseAttr = bUseVerboseAttr;
        }

        /// <summary>
        /// Changes configuration fields for a UFS command run without resetting the rest:
        /// skip-write on, no validation, and --skipstorageinit. --memoryname="UFS" stays in upper
        /// case, unlike the lowercased names from Configuration. ResetFunctionArgumentTable clears
        /// only function fields, so these settings survive it.
        /// </summary>
        public void SetResetEDLBeforeProvisionCommandArgument(string port, string cmdxmlfilename, string searchpath)
        {
            this.UseSpecifiedMaxPayloadSizeInBytes = false;
            this.UseSkipWriteAttr = true;
            this.DeviceType = "UFS";
            this.ValidationMode = FireHoseValidationMode.No_Validation;
            this.SkipStorageInit = true;
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = cmdxmlfilename;
            this.SearchPath = searchpath;
        }

        /// <summary>
        /// Same settings as SetResetEDLBeforeProvisionCommandArgument, with the provisioning file
        /// sent through --sendxml.
        /// </summary>
        public void SetProvisionArgument(string port, string provisionfilename, string searchpath)
        {
            this.UseSpecifiedMaxPayloadSizeInBytes = false;
            this.UseSkipWriteAttr = true;
            this.DeviceType = "UFS";
            this.ValidationMode = FireHoseValidationMode.No_Validation;
            this.SkipStorageInit = true;
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = provisionfilename;
            this.SearchPath = searchpath;
        }

        /// <summary>
        /// Starts by clearing all function fields, as the other operation setters do, so only the
        /// flags of the latest operation are emitted. Configuration fields are left as they are.
        /// </summary>
        public void SetCmdXmlArgument(string port, string cmdxmlfilename, string searchpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = cmdxmlfilename;
            this.SearchPath = searchpath;
        }

        /// <summary>
        /// A non-empty bootpartition adds --setactivepartition, and resetphone true adds --reset.
        /// </summary>
        public void SetFlatBuildDownloadArgument(string port, string flatbuildstr, string searchpath, string bootpartition, bool resetphone)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = flatbuildstr;
            this.SearchPath = searchpath;
            this.BootPartition = bootpartition;
            this.ResetPhone = resetphone;
        }

        /// <summary>
        /// Runs without a device: the fixed port \\.\COM0 fills --port, Simulate adds --simulate,
        /// and the digest path adds both digest flags.
        /// </summary>
        public void SetFlatBuildCreateDigestPerFileArgument(string flatbuildstr, string searchpath, string digestperfilpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = @"\\.\COM0";
            this.FlatBuildXmlStr = flatbuildstr;
            this.SearchPath = searchpath;
            this.DigestPerFileStr = digestperfilpath;
            this.Simulate = true;
        }

        /// <summary>
        /// Device counterpart of the create variant: takes the real port and adds
        /// --convertprogram2read rather than --simulate.
        /// </summary>
        public void SetFlatBuildReadDigestPerFileArgument(string port, string flatbuildstr, string searchpath, string digestperfilpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = flatbuildstr;
            this.SearchPath = searchpath;
            this.DigestPerFileStr = digestperfilpath;
            this.ConvertProgramToRead = true;
        }

        /// <summary>
        /// Uses --contentsxml and --flavor in place of --sendxml; an empty flavor leaves --flavor
        /// out.
        /// </summary>
        public void SetMetaBuildDownloadArgument(string port, string metabuildstr, string flavor, string searchpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.MetaBuildXmlStr = metabuildstr;
            this.MetaBuildFlavor = flavor;
            this.SearchPath = searchpath;
        }

        /// <summary>
        /// Also resets the configuration fields, clearing any earlier dry-run or VIP setting. It
        /// then sets DeviceType to storagetype exactly as given, not lowercased. DeviceType must be
        /// set after that reset, which would otherwise empty it.
        /// </summary>
        public void SetMetaCreateBuildDigestPerFileArgument(string metabuildstr, string flavor, string storagetype, string searchpath, string digestperfilpath)
        {
            this.ResetConfigurationArgumentTable();
            this.DeviceType = storagetype;
            this.ResetFunctionArgumentTable();
            this.PortStr = @"\\.\COM0";
            this.MetaBuildXmlStr = metabuildstr;
            this.MetaBuildFlavor = flavor;
            this.SearchPath = searchpath;
            this.DigestPerFileStr = digestperfilpath;
            this.Simulate = true;
        }

        /// <summary>
        /// Reads digests from the device for a meta build, using the real port plus
        /// --convertprogram2read.
        /// </summary>
        public void SetMetaReadBuildDigestPerFileArgument(string port, string metabuildstr, string flavor, string searchpath, string digestperfilpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.MetaBuildXmlStr = metabuildstr;
            this.MetaBuildFlavor = flavor;
            this.SearchPath = searchpath;
            this.DigestPerFileStr = digestperfilpath;
            this.ConvertProgramToRead = true;
        }

        /// <summary>
        /// Resets configuration as the create-digest variant does. No port is set, so the output
        /// has no --port, and --flattenbuildto carries the target path.
        /// </summary>
        public void SetMetaBuildFlattenArgument(string metabuildstr, string flavor, string storagetype, string searchpath, string flattenbuildpath)
        {
            this.ResetConfigurationArgumentTable();
            this.DeviceType = storagetype;
            this.ResetFunctionArgumentTable();
            this.MetaBuildXmlStr = metabuildstr;
            this.MetaBuildFlavor = flavor;
            this.SearchPath = searchpath;
            this.FlatBuildTo = flattenbuildpath;
        }

        /// <summary>
        /// Adds --createdigests. It must come after Configuration and the configuration-resetting
        /// setters, which set it back to false.
        /// </summary>
        public void SetEnableDryRunArgument()
        {
            this.CreateDigestTable = true;
        }

        /// <summary>
        /// Each non-empty string adds its own flag, --signeddigests or --chaineddigests, and empty
        /// strings leave them out. The same resets that clear the dry-run flag clear these.
        /// </summary>
        public void SetEnableVIPArgument(string signeddigest, string chaineddigest)
        {
            this.SignedDigestTable = signeddigest;
            this.ChainedDigestTable = chaineddigest;
        }

        /// <summary>
        /// bootpartition becomes decimal text, so even 0 gives the non-empty "0" and emits
        /// --setactivepartition="0".
        /// </summary>
        public void SetBootAndResetArgument(string port, bool resetphone, uint bootpartition)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.BootPartition = bootpartition.ToString();
            this.ResetPhone = resetphone;
        }

        public void SetBootPartitionArgument(string port, uint bootpartition)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.BootPartition = bootpartition.ToString();
        }

        /// <summary>
        /// Among the function flags, only --port and --reset are emitted.
        /// </summary>
        public void SetResetArgument(string port, uint resetdelayInMS)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.ResetPhone = true;
        }

        /// <summary>
        /// With sendNop false, only --port remains among the function flags.
        /// </summary>
        public void SetNopArgument(string port, bool sendNop)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.SendNop = sendNop;
        }

        /// <summary>
        /// A non-empty sendImage emits --sendimage, --start_sector and --lun together; a
        /// partitionNum of 0 still yields --lun="0".
        /// </summary>
        public void SetSendImageArgument(string port, string sendImage, string searchPath, uint partitionNum, string startSector, uint sectorSizeInByte)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.SendImage = sendImage;
            this.SearchPath = searchPath;
            this.StartSector = startSector.ToString();
            this.PartitionNumber = partitionNum.ToString();
        }

        /// <summary>
        /// Adds --num_sectors from sectors, e.g. 8 gives --num_sectors="8", plus
        /// --convertprogram2read.
        /// </summary>
        public void SetReadSectorsArgument(string port, string sendImage, string searchPath, uint partitionNum, string startSector, uint sectors, uint sectorSizeInByte)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.SendImage = sendImage;
            this.SearchPath = searchPath;
            this.StartSector = startSector.ToString();
            this.PartitionNumber = partitionNum.ToString();
            this.NumberSectors = sectors.ToString();
            this.ConvertProgramToRead = true;
        }

        public void SetReadImageArgument(string port, string sendImage, string searchPath, uint partitionNum, string startSector, uint sectorSizeInByte)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.SendImage = sendImage;
            this.SearchPath = searchPath;
            this.StartSector = startSector.ToString();
            this.PartitionNumber = partitionNum.ToString();
            this.ConvertProgramToRead = true;
        }

        /// <summary>
        /// Sends a flat build XML with --convertprogram2read set.
        /// </summary>
        public void SetReadDataBlockArgument(string port, string flatbuildstr, string searchpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.FlatBuildXmlStr = flatbuildstr;
            this.SearchPath = searchpath;
            this.ConvertProgramToRead = true;
        }

        /// <summary>
        /// Uses the same fixed port and --simulate as the other create-digest setters, applied to a
        /// single image with its start sector and LUN.
        /// </summary>
        public void SetSingleImageCreateDigestPerFileArgument(string sendImage, string searchPath, uint partitionNum, string startSector, uint sectorSizeInByte, string digestperfilpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = @"\\.\COM0";
            this.SendImage = sendImage;
            this.StartSector = startSector;
            this.PartitionNumber = partitionNum.ToString();
            this.SearchPath = searchPath;
            this.DigestPerFileStr = digestperfilpath;
            this.Simulate = true;
        }

        public void SetSingleImageReadDigestPerFileArgument(string port, string sendImage, string searchPath, uint partitionNum, string startSector, uint sectorSizeInByte, string digestperfilpath)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.SendImage = sendImage;
            this.StartSector = startSector;
            this.PartitionNumber = partitionNum.ToString();
            this.SearchPath = searchPath;
            this.DigestPerFileStr = digestperfilpath;
            this.ConvertProgramToRead = true;
        }

        /// <summary>
        /// partitionNumber becomes --erase="n"; 0 still counts as set because its text is "0".
        /// </summary>
        public void SetErasePartitionArgument(string port, uint partitionNumber)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.ErasePartitionNumber = partitionNumber.ToString();
        }

        /// <summary>
        /// partitionNumber becomes --getstorageinfo="n", with 0 emitted as "0".
        /// </summary>
        public void SetGetStorageInfoArgument(string port, uint partitionNumber)
        {
            this.ResetFunctionArgumentTable();
            this.PortStr = port;
            this.GetStorageInfoPartitionNumber = partitionNumber.ToString();
        }

        /// <summary>
        /// Sets the configuration defaults: --noprompt, --showpercentagecomplete and
        /// --zlpawarehost="1" stay on, and all other table flags are off.
        /// MaxPayloadSizeToTargetInBytes, UseAlwaysValidateAttr and the fields that only
        /// Configuration sets are not touched here.
        /// </summary>
        private void ResetConfigurationArgumentTable()
        {
            this.NoPrompt = true;
            this.ShowPercentageComplete = true;
            this.UseSpecifiedMaxPayloadSizeInBytes = false;
            this.UseSkipWriteAttr = false;
            this.UseVerboseAttr = false;
            this.ZlpAwareHost = 1;
            this.ValidationMode = FireHoseValidationMode.No_Validation;
            this.DeviceType = "";
            this.SkipStorageInit = false;
            this.MaxDigestTableSize = "";
            this.CreateDigestTable = false;
            this.SignedDigestTable = "";
            this.ChainedDigestTable = "";
        }

        /// <summary>
        /// Clears every field the function table reads, so each of its rules stays off until a
        /// setter fills its field.
        /// </summary>
        private void ResetFunctionArgumentTable()
        {
            this.PortStr = "";
            this.BootPartition = "";
            this.FlatBuildXmlStr = "";
            this.SearchPath = "";
            this.MetaBuildXmlStr = "";
            this.MetaBuildFlavor = "";
            this.SkipPatch = false;
            this.FlatBuildTo = "";
            this.DigestPerFileStr = "";
            this.Simulate = false;
            this.ConvertProgramToRead = false;
            this.ResetPhone = false;
            this.SendNop = false;
            this.SendImage = "";
            this.PartitionNumber = "";
            this.StartSector = "";
            this.NumberSectors = "";
            this.ErasePartitionNumber = "";
            this.GetStorageInfoPartitionNumber = "";
        }
    }
}
