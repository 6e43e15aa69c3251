/*
 * Walks through the library from a console: registers the host's path service, creates the Users
 * database from Users.sql when it is missing, logs in, reads a project and prints each card's
 * front-panel controls, prints the production settings, then moves a card to a Fargo printer's
 * smart-card station and ejects it. The service is registered first because DIContainer.Resolve
 * throws InvalidOperationException for any type never registered.
 */
using System;
using System.IO;
using Common.DB;
using ComputerGuard.Common;
using Mono.Data.Sqlite;
using TELLENOR;

namespace Example
{
    /// <summary>
    /// The host's part: keeps Globals.xml in the data folder beside the program
    /// </summary>
    class HostingApp : IHostingApp
    {
        public string MapPath(string path)
        {
            // GetExeDirectory ends with a separator, so a name such as Globals.xml maps to
            // <program folder>/data/Globals.xml.
            return Path.Combine(FileHelpers.GetExeDirectory(), "data", path);
        }
    }

    static class Program
    {
        const string PrinterName = "Card Printer";

        static void Main(string[] args)
        {
            string exeDir = FileHelpers.GetExeDirectory();
            DIContainer.Instance.Register<IHostingApp>(new HostingApp());

            // A new SQLite file is filled from Users.sql only when no file exists yet; an existing
            // database is left as it is.
            if (!File.Exists(ConnectionStringUtils.UsersDBFilePath))
            {
                using (var conn = new SqliteConnection("Data Source=" + ConnectionStringUtils.UsersDBFilePath))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    // The whole script is run as one command text.
                    cmd.CommandText = File.ReadAllText(Path.Combine(exeDir, "Users.sql"));
                    cmd.ExecuteNonQuery();
                }
            }
            // UserName is printed only when the login succeeds.
            bool loggedIn = LoginService.Instance.Login("admin", "");
            Console.WriteLine("Login as admin: " + (loggedIn ? "succeeded, user " + LoginService.Instance.UserName : "failed"));

            // GetFullPath resolves a relative argument against the current directory.
            string projectFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(exeDir, "Sample.cdp"));
            Project project = new ProjectReader().Read(projectFile, true, false);
            Console.WriteLine("Project " + project.Name + ", images in " + project.ImagesDirPath);
            // A .cdp lists only its first card; for an .mds the list is replaced by the names of
            // all its projects, which FindCard then looks up.
            string[] cardNames = { project.GetCard(0).Name };
            // Lower-casing lets ".MDS" match too.
            if (Path.GetExtension(projectFile).ToLower() == ".mds")
            {
                var mds = new MultiDesignProject();
                mds.Open(projectFile);
                cardNames = mds.ProjectsNames;
            }
            foreach (string cardName in cardNames)
            {
                Console.WriteLine("Card " + cardName);
                foreach (CardControl control in project.FindCard(cardName).FrontPanel.Controls)
                {
                    Console.WriteLine("  " + control.Type + " size " + control.Size + " at " + control.Location);
                }
            }

            ProjectSettings settings = ProjectSettings.Open(projectFile, ProjectSettingsTypes.Production);
            Console.WriteLine("Production settings: zoom " + settings.PreviewWindowZoom.Get()
                + ", orientation " + settings.PreviewWindowOrientation.Get()
                + ", spool empty timeout " + settings.SpoolEmptyTimeout.Get()
                + ", images directory " + ProjectSettings.GetImagesDirectory(settings));

            IPrinterController printer = new PrinterControllerOnFargoSDK(PrinterName);
            // As the tests' table shows, SmartCard selects StationOne, and an unknown name throws
            // ArgumentException.
            object station = printer.CardTypeNameToStation(FargoCardType.SmartCard.ToString());
            Console.WriteLine(PrinterName + " ready: " + printer.IsReady());
            printer.MoveToStation(station);
            Console.WriteLine("Moved the card to " + station);
            printer.Eject();
            Console.WriteLine("Ejected the card");
        }
    }
}
