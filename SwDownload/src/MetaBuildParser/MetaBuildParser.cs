using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MetaBuildParser
{
    /// <summary>
    /// Reads a meta build's contents.xml: its product flavors (product_flavors/pf/name) and the
    /// builds it is made of (builds_flat/build), each with a root folder (linux_root_path, else
    /// windows_root_path, relative to the contents.xml) and the files it gives for download
    /// (download_file, partition_file, partition_patch_file: file_name and file_path). An entry or
    /// file_path with a storage_type or flavor attribute is used only for that storage type or
    /// flavor; a file_path for the flavor comes before one for every flavor.
    /// </summary>
    public class MetaBuildParser
    {
        public event MetaBuildParserEventHandler OnMetaBuildParserEvent;

        private XmlDocument contents;
        private string contentDirectory;

        private void Report(string information)
        {
            OnMetaBuildParserEvent?.Invoke(this, information);
        }

        public void LoadContentFile(string contentXml)
        {
            if (!File.Exists(contentXml))
                throw new FileNotFoundException("Content file " + contentXml + " does not exist");
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            try
            {
                xml.Load(contentXml);
            }
            catch (XmlException e)
            {
                throw new Exception("Content file " + contentXml + " is not valid XML: " + e.Message);
            }
            if (xml.DocumentElement.Name != "contents")
                throw new Exception("Content file " + contentXml + " has no <contents> root");
            contents = xml;
            contentDirectory = Path.GetDirectoryName(Path.GetFullPath(contentXml));
            Report(string.Format("Loaded {0}: {1} builds", contentXml, contents.SelectNodes("/contents/builds_flat/build").Count));
        }

        private static bool Fits(XmlElement element, string attribute, string wanted)
        {
            return !element.HasAttribute(attribute) || string.Equals(element.GetAttribute(attribute), wanted, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The files of every build for the flavor and storage type, as full paths; the rawprogram
        /// and patch maps take each partition file's path as key and its file name as value.
        /// </summary>
        public List<string> SearchFileForDownload(string productFlavor, string storageType,
            ref Dictionary<string, string> rawPrograms, ref Dictionary<string, string> patches,
            ref Dictionary<string, string> encryptedRawPrograms, ref Dictionary<string, string> encryptedPatches,
            ref Dictionary<string, string> buildIdRawPrograms, ref Dictionary<string, string> buildIdPatches,
            ref long buildIdInContentXml, bool checkFilesExist)
        {
            if (contents == null)
                throw new InvalidOperationException("No content file loaded");
            List<string> flavors = contents.SelectNodes("/contents/product_flavors/pf/name").Cast<XmlNode>().Select(n => n.InnerText.Trim()).ToList();
            if (!flavors.Contains(productFlavor, StringComparer.OrdinalIgnoreCase))
                throw new Exception("Product flavor " + productFlavor + " is not in the content file");

            List<string> files = new List<string>();
            foreach (XmlElement build in contents.SelectNodes("/contents/builds_flat/build"))
            {
                XmlNode rootNode = build.SelectSingleNode("linux_root_path") ?? build.SelectSingleNode("windows_root_path");
                string root = Path.Combine(contentDirectory, (rootNode == null ? "" : rootNode.InnerText.Trim()).Replace('\\', '/'));
                foreach (XmlElement entry in build.SelectNodes("download_file|partition_file|partition_patch_file"))
                {
                    if (!Fits(entry, "storage_type", storageType) || !Fits(entry, "flavor", productFlavor))
                        continue;
                    string name = entry.SelectSingleNode("file_name")?.InnerText.Trim();
                    if (string.IsNullOrEmpty(name))
                        throw new Exception("An entry of build " + build.SelectSingleNode("name")?.InnerText + " has no file_name");
                    XmlNode folder = entry.SelectNodes("file_path").Cast<XmlElement>().Where(p => Fits(p, "flavor", productFlavor))
                        .OrderBy(p => p.HasAttribute("flavor") ? 0 : 1).FirstOrDefault();
                    string file = Path.GetFullPath(Path.Combine(root, (folder == null ? "" : folder.InnerText.Trim()).Replace('\\', '/'), name));
                    if (checkFilesExist && !File.Exists(file))
                        throw new FileNotFoundException("File " + file + " of the content file does not exist");
                    files.Add(file);
                    if (entry.Name == "partition_file")
                        rawPrograms[file] = name;
                    else if (entry.Name == "partition_patch_file")
                        patches[file] = name;
                }
            }
            Report(string.Format("{0} files for flavor {1} and storage {2}", files.Count, productFlavor, storageType));
            return files;
        }

        /// <summary>Copies the files of the flavor and storage type into one folder.</summary>
        public void FlattenMetaBuild(string localDirectory, bool overrideFile, string productFlavor, string storageType)
        {
            Dictionary<string, string> raw = new Dictionary<string, string>(), patch = new Dictionary<string, string>(), none = new Dictionary<string, string>();
            long buildId = 0;
            Directory.CreateDirectory(localDirectory);
            foreach (string file in SearchFileForDownload(productFlavor, storageType, ref raw, ref patch, ref none, ref none, ref none, ref none, ref buildId, true))
            {
                string target = Path.Combine(localDirectory, Path.GetFileName(file));
                if (File.Exists(target) && !overrideFile)
                {
                    Report("Kept " + target);
                    continue;
                }
                File.Copy(file, target, true);
                Report("Copied " + file + " to " + target);
            }
        }
    }
}
