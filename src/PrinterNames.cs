/*
 * Resolves the printer name choices offered to users into an actual printer name.
 */
using System;
using System.Drawing.Printing;

namespace TELLENOR
{
    public class PrinterNames
    {
        public const string DEFAULT_PRINTER = "Default Printer";
        public const string LAST_USED = "Last Used";
        public const string DEPENDS = "Depends";
        public const string NONE = "";

        /// <summary>
        /// For example, "Last Used" with "Printer A" gives "Printer A", but with null or "" it
        /// gives the system default. Any other name, including DEPENDS and NONE, is returned
        /// unchanged.
        /// </summary>
        public static string GetRealPrinterName(string printerName, string lastUsedPrinterName)
        {
            string realPrinterName;
            if (printerName == PrinterNames.DEFAULT_PRINTER)
            {
                // A new PrinterSettings starts out pointing at the system's default printer.
                realPrinterName = new PrinterSettings().PrinterName;
            }

            else if (printerName == PrinterNames.LAST_USED)
            {
                if (!String.IsNullOrEmpty(lastUsedPrinterName))
                {
                    realPrinterName = lastUsedPrinterName;
                }
                else
                {
                    realPrinterName = new PrinterSettings().PrinterName;
                }
            }
            else
            {
                realPrinterName = printerName;
            }

            return realPrinterName;
        }
    }
}
