/*
 * Declares the shared enumerations for card layout, printing, user permissions, logon and import,
 * plus an interface for driving a card printer through stations.
 */
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Xml.Schema;
using log4net;
using Common;
using System.Security.Cryptography;

namespace TELLENOR
{
    public enum MappingMode
    {
        Simple,
        Age
    }

    public enum CardPanelType
    {
        Front,
        Back
    }

    public enum CardControlType
    {
        CardPanel,
        Label
    }

    /// <summary>
    /// A station is typed as object, so whatever CardTypeNameToStation returns can be passed
    /// straight to MoveToStation.
    /// </summary>
    public interface IPrinterController
    {
        bool IsReady();
        void MoveToStation(object station);
        void Eject();

        object CardTypeNameToStation(string cardTypeName);
    }


    public enum PrintJobMode
    {
        ByOperatingSystem,
        BySoftware
    }

    /// <summary>
    /// No values are assigned, so members number from zero in declaration order (OpenProduction is
    /// 0, Export is 8), and inserting a member shifts the numbers of all later ones.
    /// </summary>
    public enum UserPermission
    {
        OpenProduction,
        OpenDesigner,
        Printing,
        CaptureAndSaveImage,
        AddRecords,
        EditRecords,
        DeleteRecords,
        Import,
        Export
    }

    /// <summary>
    /// Values are set explicitly, so reordering these members does not change their numbers.
    /// </summary>
    public enum LogonWays
    {
        Application = 1,
        SmartCard = 2
    }

    public enum ImportType
    {
        InsertUpdate,
        InsertOnly,
        UpdateOnly
    }

    public enum FargoCardType
    {
        ProximityCard,
        MIFARECard,
        MagneticStripeCard,
        iClassCard,
        DESFireCard,
        SmartCard
    }
}
