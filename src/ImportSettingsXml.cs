/*
 * Carries the options for a data import, with defaults set in the constructor: the first line is a
 * header, previews show 100 lines, the character set is the system default encoding's name, data
 * is comma-separated and the mapping is empty. An instance can be copied shallowly or can take a
 * subset of its values from another instance.
 */
using System;
using System.Linq;
using System.Text;

namespace TELLENOR
{
   /// <summary>
    /// Data import settings
   /// </summary>
   [Serializable]
    public class ImportSettingsXml
    {

        public bool FirstLineIsHeader { get; set; }
        public string CharacterSet { get; set; }
        public ImportType ImportType { get; set; }
        public bool PreviewEnabled { get; set; }
        public int PreviewLineCount { get; set; }
        public TELLENOR.SeparatorOptions SeparatorOptions { get; set; }
        public SchemaMappingXml Mapping { get; set; }

        public bool EnableMSAccessOptimization { get; set; }
       
        public string FilePath { get; set; }

   
        /// <summary>
        /// CTOR
        /// </summary>
        public ImportSettingsXml()
        {
            this.CharacterSet = Encoding.Default.EncodingName;
            this.FirstLineIsHeader = true;

            this.PreviewEnabled = true;
            this.PreviewLineCount = 100;

            SeparatorOptions = new SeparatorOptions();
            Mapping = new SchemaMappingXml();
        }

        /// <summary>
        /// Clone the settings
        /// </summary>
        /// <returns></returns>
        public ImportSettingsXml Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same SeparatorOptions and
            // Mapping objects with this instance.
            return (ImportSettingsXml)this.MemberwiseClone();
        }

        /// <summary>
        /// Set the serttings from a different object
        /// </summary>
        /// <param name="settings"></param>
        public void Set(ImportSettingsXml settings)
        {
            // Only the five scalar options are copied. SeparatorOptions, Mapping, FilePath and
            // EnableMSAccessOptimization keep their current values.
            this.FirstLineIsHeader = settings.FirstLineIsHeader;
            this.CharacterSet = settings.CharacterSet;
            this.ImportType = settings.ImportType;
            this.PreviewEnabled = settings.PreviewEnabled;
            this.PreviewLineCount = settings.PreviewLineCount;
        }
	

    }
}
