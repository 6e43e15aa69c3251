using System.Configuration;
using System.IO;

namespace Common.DB
{
    public static class ConnectionStringUtils
    {
        /// <summary>
        /// The Users database; Users.mdb beside the program unless the caller points it elsewhere
        /// </summary>
        public static string UsersDBFilePath { get; set; } = Path.Combine(ComputerGuard.Common.FileHelpers.GetExeDirectory(), "Users.mdb");

        /// <summary>
        /// The Jet OLE DB connection string for a database file, with the database password from the
        /// UsersDBPassword app setting
        /// </summary>
        public static string ConnectionStringPsw(string path)
        {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Jet OLEDB:Database Password=" + ConfigurationManager.AppSettings["UsersDBPassword"] + ";";
        }
    }
}
