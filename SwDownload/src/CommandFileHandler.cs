/*
 * Builds a firehose command XML document in memory under a single "data" root and writes it to the
 * file path given at construction. InitializeCommandFile must run before any import or insert,
 * because it creates the root node that every other method appends to. SaveCommandFile then writes
 * whatever has been appended so far. Entries come from copying existing command files, from
 * picking one program entry by "physical_partition_number:label", or from building new elements
 * out of GPT partition data or a name plus attribute dictionary. Entries are appended in call
 * order with no de-duplication.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace SwDownload
{
    /// <summary>
    /// This class is to handle firehose command xml file.
    /// </summary>
    class CommandFileHandler
    {
        // XML mothod parameter
        private XmlDocument CmdXmlDoc;
        /// <summary>
        /// Null until InitializeCommandFile runs, so any import or insert called earlier fails with
        /// a NullReferenceException.
        /// </summary>
        private XmlElement RootNode;

        // Fixed value
        private string CmdFileName = "";

        /// <summary>
        /// constructor of ComamndFileHandler
        /// </summary>
        /// <param name="filename">Command XML file will be saved to filename</param>
        public CommandFileHandler(string filename)
        {
            // The path is only stored here; nothing is read or written until SaveCommandFile.
            CmdFileName = filename;
            CmdXmlDoc = new XmlDocument();
        }

        /// <summary>
        /// This function clear XML and add root node.
        /// </summary>
        public void InitializeCommandFile()
        {
            // Clearing first lets the method be called again to start over; a document already
            // holding a root element cannot take a second one.
            this.CmdXmlDoc.RemoveAll();
            CmdXmlDoc.AppendChild(CmdXmlDoc.CreateXmlDeclaration("1.0", null, null));
            // The root name "data" is also what ImportDownloadCommand requires of the files it
            // reads.
            RootNode = CmdXmlDoc.CreateElement("data");
            this.CmdXmlDoc.AppendChild(RootNode);
        }

        /// <summary>
        /// Save XML to file
        /// </summary>
        public void SaveCommandFile()
        {
            // Writes the current in-memory document, creating or overwriting the file at the
            // stored path.
            this.CmdXmlDoc.Save(CmdFileName);
        }

        /// <summary>
        /// Import download information into command XML.
        /// </summary>
        public void ImportDownloadCommand(string org_rawprogram, bool requireValidation, bool onlyProgram)
        {
            XmlDocument org_cmdXmlDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the input file are not
            // fetched.
            org_cmdXmlDoc.XmlResolver = null;
            if (!File.Exists(org_rawprogram))
            {
                throw new Exception("Command xml file is not exist:" + org_rawprogram);
            }
            org_cmdXmlDoc.Load(org_rawprogram);
            XmlNode org_RootNode = org_cmdXmlDoc.DocumentElement;
            // The root name is compared case-insensitively; any other root makes the whole call
            // throw before anything is appended.
            if (org_RootNode != null && org_RootNode.Name.ToLower() == "data")
            {
                XmlNodeList CmdDescripNodeList = org_RootNode.ChildNodes;
                // ChildNodes also yields comments and text nodes, so these take the non-program
                // branch and are copied too when onlyProgram is false.
                foreach (XmlNode CmdDescripNode in CmdDescripNodeList)
                {
                    if (CmdDescripNode.Name.ToLower() == "program")
                    {
                        XmlAttributeCollection os_cmdAttr = CmdDescripNode.Attributes;
                        if (os_cmdAttr != null)
                        {
                            XmlNode filenameNode = os_cmdAttr.GetNamedItem("filename");
                            // A program entry with a missing or empty filename is dropped, even
                            // when onlyProgram is false.
                            if (filenameNode != null && (filenameNode.Value) != "")
                            {
                                // A node from another document cannot be appended directly, so it
                                // is deep-copied into this document first.
                                XmlNode newEntry = this.CmdXmlDoc.ImportNode(CmdDescripNode, true);
                                this.RootNode.AppendChild(newEntry);

                                if (requireValidation)
                                {
                                    // Each read entry sits right after its program and carries
                                    // identical attributes, so a program with filename,
                                    // start_sector and num_partition_sectors yields a read with
                                    // those same three.
                                    XmlNode verifyNode = this.CmdXmlDoc.CreateElement("read");
                                    // Add program attributes to verification for matching
                                    foreach (XmlAttribute node in newEntry.Attributes)
                                    {
                                        XmlAttribute newAttr;
                                        newAttr = this.CmdXmlDoc.CreateAttribute(node.Name);
                                        newAttr.Value = node.Value;
                                        verifyNode.Attributes.Append(newAttr);
                                    }
                                    this.RootNode.AppendChild(verifyNode);
                                } // end if (requireValidation)
                            }
                        }
                    }
                    else
                    {
                        if (onlyProgram == false)
                        {
                            // Non-program entries keep their original order relative to the copied
                            // program entries.
                            this.RootNode.AppendChild(this.CmdXmlDoc.ImportNode(CmdDescripNode, true));
                        }
                    }
                } // end of loop (XmlNode CmdDescripNode in CmdDescripNodeList)
            }
            else
            {
                throw new Exception("Invalid firehose command xml file");
            }

        }

        /// <summary>
        /// Copy program informations from input file via specific partition into command XML.
        /// </summary>
        public void InsertSpecificProgramCommand(string[] org_rawprogramarray, string partitionlabel)
        {
            // One document is reused; each Load replaces what the previous file put in it.
            XmlDocument org_cmdXmlDoc = new XmlDocument();
            org_cmdXmlDoc.XmlResolver = null;
            // Files are searched in array order and the first match returns, so a missing file is
            // only reported if it comes before the file holding the match.
            foreach (string org_rawprogram in org_rawprogramarray)
            {
                if (!File.Exists(org_rawprogram))
                {
                    throw new Exception("Command xml file is not exist:" + org_rawprogram);
                }

                org_cmdXmlDoc.Load(org_rawprogram);
                XmlNodeList nodeList;
                XmlAttributeCollection attributes = null;

                // select all program node
                nodeList = org_cmdXmlDoc.GetElementsByTagName("program");
                // read node and look for the specified partition
                foreach (XmlNode node in nodeList)
                {
                    attributes = node.Attributes;
                    if (attributes != null)
                    {
                        // Get original program node attributes
                        XmlNode physical_partition_numberNode = attributes.GetNamedItem("physical_partition_number");
                        XmlNode labelNode = attributes.GetNamedItem("label");
                        XmlNode filenameNode = attributes.GetNamedItem("filename");
                        // lookup specific partition
                        if (labelNode != null && physical_partition_numberNode != null && filenameNode != null &&
                            (labelNode.Value) != "" && (physical_partition_numberNode.Value) != "" && partitionlabel == physical_partition_numberNode.Value + ":" + labelNode.Value)
                        {
                            // specified partition is found.
                            string targetFilename = physical_partition_numberNode.Value + "_" + labelNode.Value;
                            // construct new program node
                            XmlNode newEntry = this.CmdXmlDoc.ImportNode(node, true);
                            // set node attributes
                            newEntry.Attributes.GetNamedItem("filename").Value = targetFilename;
                            this.RootNode.AppendChild(newEntry);
                            return;
                        }
                    }
                }
            }
            // specified partition was not found. 
            throw new Exception("Partition is not found:" + partitionlabel);
        }

        #region insert new command
        /// <summary>
        /// Insert new program node into command XML
        /// </summary>
        public void InsertNewProgramCommand(uint phyPartiIndex, GPTParser.partition_info_t partition, string sectorSizeInByte)
        {
            XmlElement newProgramNode = CmdXmlDoc.CreateElement("program");

            // construct new program node <program label=...>
            XmlAttribute labelAttr;
            labelAttr = this.CmdXmlDoc.CreateAttribute("label");
            labelAttr.Value = partition.PartitionName;
            newProgramNode.Attributes.Append(labelAttr);


            // <program filename=...>
            XmlAttribute fileNameAttr;
            fileNameAttr = CmdXmlDoc.CreateAttribute("filename");
            // For example, index 1 and partition "modem" give "1_modem".
            fileNameAttr.Value = phyPartiIndex.ToString() + "_" + partition.PartitionName;
            newProgramNode.Attributes.Append(fileNameAttr);

            // <program physical_partition_number=...>
            XmlAttribute ppnAttr;
            ppnAttr = CmdXmlDoc.CreateAttribute("physical_partition_number");
            ppnAttr.Value = phyPartiIndex.ToString();
            newProgramNode.Attributes.Append(ppnAttr);

            // <program start_sector=...>
            XmlAttribute startSectorAttr;
            startSectorAttr = CmdXmlDoc.CreateAttribute("start_sector");
            startSectorAttr.Value = partition.StartingLBA.ToString();
            newProgramNode.Attributes.Append(startSectorAttr);

            // num_partition_sectors
            XmlAttribute num_sectorsAttr;
            num_sectorsAttr = CmdXmlDoc.CreateAttribute("num_partition_sectors");
            // The LBA range is inclusive: StartingLBA 34 and EndingLBA 2047 give 2014 sectors.
            num_sectorsAttr.Value = (partition.EndingLBA - partition.StartingLBA + 1).ToString();
            newProgramNode.Attributes.Append(num_sectorsAttr);

            // SECTOR_SIZE_IN_BYTES
            XmlAttribute sectorSizeAttr;
            sectorSizeAttr = CmdXmlDoc.CreateAttribute("SECTOR_SIZE_IN_BYTES");
            // The sector size is written exactly as passed, with no parsing or checking.
            sectorSizeAttr.Value = sectorSizeInByte;
            newProgramNode.Attributes.Append(sectorSizeAttr);

            // don't look for previous node, append it
            this.RootNode.AppendChild(newProgramNode);
        }

        /// <summary>
        /// Insert new command to command XML file
        /// </summary>
        public void InsertNewCommand(string cmd, Dictionary<string, string> parameters)
        {
            // Create new <cmd>
            XmlElement cmdNode = CmdXmlDoc.CreateElement(cmd);
            // Attributes are added in dictionary enumeration order, and a null dictionary throws
            // here after the element has been created but before anything is appended.
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                XmlAttribute Attr;
                Attr = CmdXmlDoc.CreateAttribute(kvp.Key);
                Attr.Value = kvp.Value;
                cmdNode.Attributes.Append(Attr);
            }

            // Like every other insert, this appends after everything already under the root.
            this.RootNode.AppendChild(cmdNode);
        }
        #endregion
    }
}
