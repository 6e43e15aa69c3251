using Common;
using System;



using System.Linq;

namespace TELLENOR
{
    /// <summary>
    /// Used to hold options which relate to controlling the way Fargo
    /// extracts column headings and data from text files.
    /// Currently Fargo supports only delimited and positional text files.
    /// </summary>
    [Serializable]
    public class SeparatorOptions 
    {

        /// <summary>
        /// Data is seperated by a tab character.
        /// </summary>
        public bool SeparatedByTab { get; set; }

        /// <summary>
        /// Data is seperated by a semicolon character.
        /// </summary>
        public bool SeparatedBySemicolon { get; set; }

        /// <summary>
        /// Data is seperated by a comma character.
        /// </summary>
        public bool SeparatedByComma { get; set; }

        /// <summary>
        /// Data is seperated by a space character.
        /// </summary>
        public bool SeparatedBySpace { get; set; }

        /// <summary>
        /// Data is seperateed by some other character which is defined by a string
        /// in OtherSeparator.
        /// </summary>
        public bool SeparatedByOther { get; set; }

        /// <summary>
        /// Trims leading and tailing white space chracters previous to data
        /// being returned.
        /// </summary>
        public bool TrimWhiteSpaces { get; set; }

        /// <summary>
        /// Contains the seperator characters should only be
        /// applicable where text file is delimited and 
        /// OtherSeperator is true.
        /// </summary>
        public string OtherSeparator { get; set; }

        /// <summary>
        /// Indicates that the text file is positional not delimited.
        /// </summary>
        public bool FixedWidth { get; set; }

        /// <summary>
        /// Number Decimal Seperator
        /// </summary>
        public string DecimalSeparator { get; set; }

        /// <summary>
        /// Number Group Separator
        /// </summary>
        public string ThousandsSeparator { get; set; }

        /// <summary>
        /// Date Format
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        /// Text Delimiter
        /// </summary>
        public string TextDelimiter { get; set; }

      
        /// <summary>
        /// CTOR
        /// </summary>
        public SeparatorOptions()
        {    
            // The comma is the field separator and also the decimal separator by default, with a
            // dot as the thousands separator. The separator flags are independent, and nothing
            // here stops several being true at once.
            this.SeparatedByComma = true;
            this.DecimalSeparator = ",";
            this.ThousandsSeparator = ".";
            // Dates default to day first, then month, then a four-digit year.
            this.DateFormat = "dd/MM/yyyy";
            this.TextDelimiter = "";
        }

        /// <summary>
        /// Set fields from another SeparatorOptions instance
        /// </summary>
        /// <param name="options"></param>
        public void Set(SeparatorOptions options)
        {
            // Copies every field. ImportSettingsXml.Set does not touch SeparatorOptions, so
            // separator settings are copied with this method.
            this.SeparatedByTab = options.SeparatedByTab;
            this.SeparatedBySemicolon = options.SeparatedBySemicolon;
            this.SeparatedByComma = options.SeparatedByComma;
            this.SeparatedBySpace = options.SeparatedBySpace;
            this.SeparatedByOther = options.SeparatedByOther;
            this.TrimWhiteSpaces = options.TrimWhiteSpaces;
            this.OtherSeparator = options.OtherSeparator;
            this.FixedWidth = options.FixedWidth;
            this.DecimalSeparator = options.DecimalSeparator;
            this.ThousandsSeparator = options.ThousandsSeparator;
            this.DateFormat = options.DateFormat;
            this.TextDelimiter = options.TextDelimiter;
        }
    }
}
