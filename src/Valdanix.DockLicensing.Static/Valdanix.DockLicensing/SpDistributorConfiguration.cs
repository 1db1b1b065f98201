/*
 * Reads and writes a distributor settings file in the .config appSettings layout: a configuration
 * root holding appSettings with add key/value entries, one of which carries the distributor base
 * URI. GetConfig and Save default to a path found under the common application data folder.
 * Resolving that path itself creates the folders and, if absent, a file whose base URI is empty.
 * So a first GetConfig() on a clean machine loads that empty-URI file rather than failing. Callers
 * then store a real address through UpdateServerUri or Create, followed by Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Valdanix.DockLicensing
{
    [XmlRoot("configuration")]
    public class SpDistributorConfiguration
    {
        private const string DistributorSettingsFolder = "Sp.Agent.Distributor.Configuration";
        private const string DistributorSettingsFile = "Sp.Agent.Distributor.dll.config";

        public const string DistributorBaseUriKey = "Sp.Agent.Distributor.BaseUri";

        [XmlElement(ElementName = "appSettings")]
        public AppSettings AppSettings { get; set; }

        public static SpDistributorConfiguration GetConfig(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = GetDefaultConfigPath();
            }

            var serializer = new XmlSerializer(typeof(SpDistributorConfiguration));
            // FileMode.Open throws when an explicit path does not exist; the default path never
            // hits this because GetDefaultConfigPath creates the file first.
            using var fs = new FileStream(path, FileMode.Open);
            return serializer.Deserialize(fs) as SpDistributorConfiguration;
        }

        public static SpDistributorConfiguration Create(string serverUri)
        {
            // Builds a configuration with exactly one add entry, keyed by DistributorBaseUriKey,
            // holding serverUri.
            return new SpDistributorConfiguration()
            {
                AppSettings = new AppSettings()
                {
                    Adds = new List<AddElement>()
                    {
                        new()
                        {
                            Key = DistributorBaseUriKey,
                            Value = serverUri
                        }
                    }
                }
            };
        }

        public void UpdateServerUri(string uri)
        {
            // Writes the first add entry without checking its key, so it relies on the base URI
            // being first, as Create lays it out.
            AppSettings.Adds[0].Value = uri;
        }

        public string GetServerUri()
        {
            // Single throws if the base URI key is missing or appears more than once.
            return AppSettings.Adds.Single(x => x.Key == DistributorBaseUriKey).Value;
        }

        public static string GetDefaultConfigPath()
        {
            var cadPrimary = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRELIA", "TOOLS 4 BIM", "2024");
            // Creating the root up front keeps the recursive search below from failing on a
            // missing folder.
            Directory.CreateDirectory(cadPrimary);
            // AllDirectories searches every level below the root, not just direct children.
            var rootDirs = Directory.GetDirectories(cadPrimary, "*", SearchOption.AllDirectories);
            var key = "";
            foreach (var rootDir in rootDirs)
            {
                var rootDirInfo = new DirectoryInfo(rootDir);
                // Keeps the first directory met whose name is exactly 40 characters and entirely
                // lower case; the empty-key check makes later matches ignored. With no match, key
                // stays empty and Path.Combine skips it, so the settings folder sits directly
                // under the root.
                if (rootDirInfo.Name.Length == 40 && rootDirInfo.Name.ToLower() == rootDirInfo.Name && string.IsNullOrEmpty(key))
                {
                    key = rootDirInfo.Name;
                }
            }

            var configFile = Path.Combine(Path.Combine(cadPrimary, key, DistributorSettingsFolder), DistributorSettingsFile);
            // Returning the path therefore has a side effect: the file now exists on disk.
            CreateDistributorUrlFileIfNotExist(configFile);

            return configFile;
        }

        public void Save(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = GetDefaultConfigPath();
            }

            var serializer = new XmlSerializer(typeof(SpDistributorConfiguration));  
            // StreamWriter truncates an existing file, so Save replaces its whole content.
            using var writer = new StreamWriter(path);  
            serializer.Serialize(writer, this);
        }

        private static void CreateDistributorUrlFileIfNotExist(string path)
        {
            if (File.Exists(path))
            {
                return;
            }

            var directoryPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // The placeholder written here has an empty base URI value.
            Create("").Save(path);
        }
    }

    public class AppSettings
    {
        /// <summary>
        /// XmlElement on a list emits one add element per item directly inside appSettings, with no
        /// wrapper element.
        /// </summary>
        [XmlElement(ElementName = "add")]
        public List<AddElement> Adds { get; set; }
    }

    public class AddElement
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
