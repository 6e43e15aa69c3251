/*
 * Drives a printer by sending raw command strings through RawPrinterHelper. Moving a card sends
 * the insert command and then the init command, while ejecting sends the eject command alone. A
 * failed send becomes an exception that carries RawPrinterHelper's last error text.
 */
using Common;
using System;

namespace TELLENOR
{
    public class OldPrinterHelpers
    {
        private static readonly string COMMAND_INSERT = Convert.ToChar(27) + "" + Convert.ToChar(0) + "" + Convert.ToChar(2) + "S1";
        private static readonly string COMMAND_EJECT = Convert.ToChar(27) + "" + Convert.ToChar(0) + "" + Convert.ToChar(2) + "E1";
        private static readonly string COMMAND_INIT = Convert.ToChar(27) + "" + Convert.ToChar(0) + "" + Convert.ToChar(2) + "i";

        public static void MoveCard(string printerName)
        {
            if (!RawPrinterHelper.SendStringToPrinter(printerName,new string[] {COMMAND_INSERT, COMMAND_INIT}, "EZ Smart card encoding"))
            {
                throw new Exception("Failed to move card. Error is: " + RawPrinterHelper.GetLastError());
            }
        }

        public static void EjectCard(string printerName)
        {
            if (!RawPrinterHelper.SendStringToPrinter(printerName, COMMAND_EJECT, "EZ Eject smart card"))
            {
                throw new Exception("Failed to eject card. Error is: " + RawPrinterHelper.GetLastError());
            }
        }
    }
}
