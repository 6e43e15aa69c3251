using System;
using System.Drawing.Printing;
using System.IO;
using Fargo.PrinterSDK;
using TELLENOR;
using Xunit;

namespace TELLENOR.Tests
{
    public class PrinterTests
    {
        /// <summary>
        /// A new printer's folder in the stand-ins' spool folder (tests/App.config)
        /// </summary>
        static string NewPrinterFolder()
        {
            // The folder's last part is the printer's name; a GUID keeps tests from sharing files.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spool", "Printer " + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void OldPrinterSendsRawCommandsToTheNamedPrinter()
        {
            string folder = NewPrinterFolder();
            // The old printer needs the folder to exist, because SendStringToPrinter returns false
            // for a missing one.
            Directory.CreateDirectory(folder);
            IPrinterController printer = new PrinterControllerOnOldPrinter(Path.GetFileName(folder));

            printer.MoveToStation(null);
            printer.Eject();

            string command = "\u001b\0\u0002";
            // Commands are appended in the order sent, each behind the same three-character
            // prefix, with nothing between jobs.
            Assert.Equal(command + "S1" + command + "i" + command + "E1", File.ReadAllText(Path.Combine(folder, "raw.prn")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OldPrinterFailureCarriesTheError()
        {
            // No folder is created, so the printer is unknown and the send fails.
            string printer = Path.GetFileName(NewPrinterFolder());

            // Assert.Throws demands exactly Exception, not a derived type.
            Exception error = Assert.Throws<Exception>(() => OldPrinterHelpers.MoveCard(printer));

            // The message wraps the spooler's last error, which names the printer.
            Assert.StartsWith("Failed to move card. Error is: Printer " + printer + " was not found", error.Message);
        }

        [Fact]
        public void FargoPrinterMovesAndEjectsToTheConfiguredHopper()
        {
            string folder = NewPrinterFolder();
            IPrinterController printer = new PrinterControllerOnFargoSDK(Path.GetFileName(folder));

            Assert.True(printer.IsReady());
            printer.MoveToStation(printer.CardTypeNameToStation("MagneticStripeCard"));
            printer.Eject();

            // The move lands in hopper 0, while Eject is recorded as a NoMove to hopper 2.
            Assert.Equal(new[] { "MagStripeStation 0", "NoMove 2" }, File.ReadAllLines(Path.Combine(folder, "moves.txt")));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Several card types share MifareStation.
        /// </summary>
        [Theory]
        [InlineData("ProximityCard", Station.MifareStation)]
        [InlineData("MIFARECard", Station.MifareStation)]
        [InlineData("MagneticStripeCard", Station.MagStripeStation)]
        [InlineData("iClassCard", Station.IClassStation)]
        [InlineData("DESFireCard", Station.MifareStation)]
        [InlineData("SmartCard", Station.StationOne)]
        public void CardTypeSelectsItsStation(string cardType, Station station)
        {
            Assert.Equal(station, new PrinterControllerOnFargoSDK("any").CardTypeNameToStation(cardType));
        }

        [Fact]
        public void UnknownCardTypeIsRefused()
        {
            // Exactly ArgumentException is expected.
            Assert.Throws<ArgumentException>(() => new PrinterControllerOnFargoSDK("any").CardTypeNameToStation("Paper"));
        }

        [Fact]
        public void DemoPrinterIsReadyOnEveryFourthCall()
        {
            var printer = new PrinterControllerDemo();

            // Readiness comes back on the fourth call and is gone again on the fifth.
            Assert.Equal(new[] { false, false, false, true, false }, new[] { printer.IsReady(), printer.IsReady(), printer.IsReady(), printer.IsReady(), printer.IsReady() });
        }

        [Fact]
        public void RealPrinterNameResolvesDefaultAndLastUsed()
        {
            // A new PrinterSettings names the system's default printer.
            string defaultPrinter = new PrinterSettings().PrinterName;

            Assert.Equal(defaultPrinter, PrinterNames.GetRealPrinterName(PrinterNames.DEFAULT_PRINTER, "Last"));
            Assert.Equal("Last", PrinterNames.GetRealPrinterName(PrinterNames.LAST_USED, "Last"));
            // With no last-used name, LAST_USED falls back to the default printer; any other name
            // passes through unchanged.
            Assert.Equal(defaultPrinter, PrinterNames.GetRealPrinterName(PrinterNames.LAST_USED, ""));
            Assert.Equal("Card Printer", PrinterNames.GetRealPrinterName("Card Printer", "Last"));
        }
    }
}
