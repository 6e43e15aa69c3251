// Stand-in for the Fargo printer SDK (a card printer device): the printer always reports idle, and
// each move is recorded as a line "<station> <hopper>" in moves.txt in the printer's folder of the
// spool folder (see PrinterSpool.cs).
using System;
using System.IO;

namespace Fargo.PrinterSDK
{
    public enum CurrentActivity
    {
        PrinterIdle
    }

    public enum Station
    {
        NoMove,
        StationOne,
        MifareStation,
        IClassStation,
        MagStripeStation
    }

    public class PrinterInfo
    {
        public PrinterInfo(string printerName)
        {
        }

        public CurrentActivity CurrentActivity()
        {
            return Fargo.PrinterSDK.CurrentActivity.PrinterIdle;
        }
    }

    public class Movement
    {
        string printerName;

        public Movement(string printerName)
        {
            this.printerName = printerName;
        }

        public void MoveTo(Station station, int hopper)
        {
            string folder = Common.RawPrinterHelper.GetPrinterFolder(printerName);
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "moves.txt"), station + " " + hopper + Environment.NewLine);
        }
    }
}
