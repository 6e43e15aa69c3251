// Stand-in for the Windows print spooler and the card printer behind it. A printer is known when a
// folder of its name stands in the spool folder that the PrinterSpoolFolder app setting names
// (relative to the program's folder); each job's raw characters are appended, in order, to raw.prn
// in that printer's folder.
using System;
using System.Configuration;
using System.IO;

namespace Common
{
    public static class RawPrinterHelper
    {
        static string lastError;

        /// <summary>
        /// The folder that holds a printer's spooled jobs and recorded moves
        /// </summary>
        internal static string GetPrinterFolder(string printerName)
        {
            string spool = Path.Combine(ComputerGuard.Common.FileHelpers.GetExeDirectory(), ConfigurationManager.AppSettings["PrinterSpoolFolder"] ?? "spool");
            return Path.Combine(spool, printerName);
        }

        public static bool SendStringToPrinter(string printerName, string data, string docName)
        {
            return SendStringToPrinter(printerName, new string[] { data }, docName);
        }

        public static bool SendStringToPrinter(string printerName, string[] data, string docName)
        {
            string folder = GetPrinterFolder(printerName);
            if (!Directory.Exists(folder))
            {
                lastError = "Printer " + printerName + " was not found (" + docName + ")";
                return false;
            }
            File.AppendAllText(Path.Combine(folder, "raw.prn"), string.Concat(data));
            lastError = null;
            return true;
        }

        public static string GetLastError()
        {
            return lastError;
        }
    }
}
