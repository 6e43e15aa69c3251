/*
 * Provides three IPrinterController implementations that share one contract: report readiness, map
 * a card type name to a station, move the card to a station and eject it. The Fargo SDK version
 * asks the printer for its current activity and moves the card through the SDK. The old-printer
 * version sends raw commands and always reports ready. The demo version moves nothing and becomes
 * ready on every fourth poll.
 */
using log4net;
using System;
using Fargo.PrinterSDK;
using Common;
using System.Configuration;

namespace TELLENOR
{
    /// <summary>
    /// Use Fargo SDK to control the printer logic
    /// </summary>
    public class PrinterControllerOnFargoSDK : IPrinterController
    {
        string printerName;

        Fargo.PrinterSDK.PrinterInfo printerInfo;

        Fargo.PrinterSDK.Movement movement;

        public PrinterControllerOnFargoSDK(string printerName)
        {
            this.printerName = printerName;


            printerInfo = new PrinterInfo(this.printerName);

            movement = new Movement(this.printerName);
        }


        public bool IsReady()
        {
            // The printer counts as ready only while it reports that it is idle, and any other
            // activity counts as busy.
            return this.printerInfo.CurrentActivity() == Fargo.PrinterSDK.CurrentActivity.PrinterIdle;
        }

        public void MoveToStation(object station)
        {
            int whichHopper = int.Parse(ConfigurationManager.AppSettings["WhichHopper"]);
            Logger.Debug("PrinterControllerOnFargoSDK.MoveToStation: " + whichHopper);

            movement.MoveTo((Station)station, 0);

        }

        public void Eject()
        {
            Logger.Debug("PrinterControllerOnFargoSDK.Eject");

            int whichHopper = int.Parse(ConfigurationManager.AppSettings["WhichHopper"]);

            // Ejecting passes NoMove together with the hopper number read from the WhichHopper app
            // setting. int.Parse throws if that setting is missing or is not a number.
            movement.MoveTo(Station.NoMove, whichHopper);
        }

        public object CardTypeNameToStation(string cardTypeName)
        {
            // Enum.Parse is case-sensitive here and throws for any name that is not a
            // FargoCardType member.
            FargoCardType cardType = (FargoCardType)Enum.Parse(typeof(FargoCardType), cardTypeName);

            if (cardType == FargoCardType.DESFireCard)
            {
                // DESFire, MIFARE and proximity cards all map to MifareStation, while only
                // SmartCard maps to StationOne.
                return Station.MifareStation;
            }
            else if (cardType == FargoCardType.iClassCard)
            {
                return Station.IClassStation;
            }
            else if (cardType == FargoCardType.MagneticStripeCard)
            {
                return Station.MagStripeStation;
            }
            else if (cardType == FargoCardType.MIFARECard)
            {
                return Station.MifareStation;
            }
            else if (cardType == FargoCardType.ProximityCard)
            {
                return Station.MifareStation;
            }
            else if (cardType == FargoCardType.SmartCard)
            {
                return Station.StationOne;
            }
            else
            {
                throw new Exception("Unexpected FargoCardType " + cardType);
            }
        }



        public ILog Logger
        {
            get { return Common.Logger.Instance; }
        }  

       
    }

    /// <summary>
    /// Old API printer logic
    /// </summary>
    public class PrinterControllerOnOldPrinter : IPrinterController
    {
        string printerName;

        public PrinterControllerOnOldPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        public bool IsReady()
        {
            return true;

        }

        public void MoveToStation(object station)
        {
            Logger.Debug("PrinterControllerOnOldPrinter.MoveToStation: " + station); 
            // The requested station is only logged, and the card is always moved with the same raw
            // commands.
            OldPrinterHelpers.MoveCard(printerName);
        }

        public void Eject()
        {
            Logger.Debug("PrinterControllerOnOldPrinter.Eject");
            OldPrinterHelpers.EjectCard(printerName);
        }
        public object CardTypeNameToStation(string cardTypeName)
        {
            // This returns null because this controller ignores the station passed to
            // MoveToStation.
            return null;
        }

        public ILog Logger
        {
            get { return Common.Logger.Instance; }
        }  
    }

    public class PrinterControllerDemo : IPrinterController
    {
        /// <summary>
        /// This counts IsReady calls. Because of the pre-increment, calls 1 to 3 return false and
        /// call 4 returns true, and then the cycle repeats.
        /// </summary>
        int readyCount = 0;
        public bool IsReady()
        {
            //be ready on every 4th call

            if (++readyCount % 4 == 0)
            {
                return true;
            }
            return false;
        }

        public void MoveToStation(object station)
        {

        }

        public void Eject()
        {

        }
        public object CardTypeNameToStation(string cardTypeName)
        {
            return null;
        }
    }
}
