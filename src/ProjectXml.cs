/*
 * Reads an optional XML file stored next to a project that overrides its connection string,
 * provider and query, then applies any non-empty values to a ProjectConnectionSettings. Loading
 * returns null when the file does not exist, so overrides are applied only when a file was found.
 */
using Common;
using System;
using System.Xml.Serialization;
using System.IO;






namespace TELLENOR
{
    /// <summary>
    /// Use xml serialization to read overriden project definitions
    /// </summary>
    public class ProjectXml
    {
        public static XmlSerializer Serializer = new XmlSerializer(typeof(ProjectXml));

        public string ConnectionString { get; set; }

        public string ProviderName { get; set; }

        public string Query { get; set; }

        /// <summary>
        /// Load xml override file (cdp.override.xml)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ProjectXml TryLoadProjectOverrides(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            string dir = Path.GetDirectoryName(path);

            // For C:\cards\badge.cdp, this looks for C:\cards\badge.override.xml.
            string xmlName = name + ".override.xml";
            string xmlFile = Path.Combine(dir, xmlName);

            if (!File.Exists(xmlFile))
            {
                return null;
            }

            using (StreamReader reader = File.OpenText(xmlFile))
            {
                return (ProjectXml)Serializer.Deserialize(reader);
            }

        }

        /// <summary>
        /// Override project connection settings
        /// </summary>
        /// <param name="projConnSettings"></param>
        public void Override(ProjectConnectionSettings projConnSettings)
        {
            // Null or empty values leave the existing setting untouched, so an override file may
            // replace any subset of the settings.
            if (!String.IsNullOrEmpty(ConnectionString))
            {
                projConnSettings.ConnectionString = ConnectionString;
            }

            if (!String.IsNullOrEmpty(this.ProviderName))
            {
                projConnSettings.ProviderName = ProviderName;
            }

            if (!String.IsNullOrEmpty(Query))
            {
                // The query replaces only the first query string, so the collection must already
                // hold at least one entry.
                projConnSettings.QueryStrings[0] = Query;
            }
        }

      
        

    }
}
