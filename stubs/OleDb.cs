// Stand-in for the Jet OLE DB provider (System.Data.OleDb, which Mono does not implement): only the
// members UsersRepository calls, handing on to SQLite through Mono.Data.Sqlite on the file that the
// connection string's Data Source names. Jet's database password is not applied. Like Jet, whole
// numbers come back as Int32 and Yes/No columns as Boolean.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal enum OleDbType
    {
        Boolean,
        Integer,
        /// <summary>
        /// The real OleDbType has many more members; here Add treats anything that is neither
        /// Boolean nor Integer as a string.
        /// </summary>
        WChar
    }

    internal class OleDbConnection : IDisposable
    {
        SqliteConnection connection;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is read; the real OleDbConnection loads the provider named by
            // Provider, which this stub ignores.
            string file = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            connection = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
        }

        public void Open() { connection.Open(); }

        public void Close() { connection.Close(); }

        public void Dispose() { connection.Dispose(); }

        public OleDbCommand CreateCommand() { return new OleDbCommand(connection.CreateCommand()); }
    }

    internal class OleDbCommand : IDisposable
    {
        SqliteCommand command;

        public OleDbCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new OleDbParameterCollection(command);
        }

        public string CommandText { get { return command.CommandText; } set { command.CommandText = value; } }

        public OleDbParameterCollection Parameters { get; private set; }

        public void Prepare() { command.Prepare(); }

        public int ExecuteNonQuery() { return command.ExecuteNonQuery(); }

        public object ExecuteScalar() { return OleDbDataReader.AsJet(command.ExecuteScalar()); }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(command.ExecuteReader()); }

        public void Dispose() { command.Dispose(); }
    }

    internal class OleDbParameterCollection
    {
        SqliteCommand command;

        public OleDbParameterCollection(SqliteCommand command) { this.command = command; }

        public DbParameter Add(string name, OleDbType type)
        {
            var parameter = new SqliteParameter(name, type == OleDbType.Boolean ? DbType.Boolean : type == OleDbType.Integer ? DbType.Int32 : DbType.String);
            command.Parameters.Add(parameter);
            return parameter;
        }

        public DbParameter this[string name] { get { return command.Parameters[name]; } }
    }

    internal class OleDbDataReader : IDisposable
    {
        SqliteDataReader reader;

        public OleDbDataReader(SqliteDataReader reader) { this.reader = reader; }

        public bool Read() { return reader.Read(); }

        public string GetString(int i) { return reader.GetString(i); }

        public bool GetBoolean(int i) { return reader.GetBoolean(i); }

        public object this[string name] { get { return AsJet(reader[name]); } }

        public void Dispose() { reader.Dispose(); }

        internal static object AsJet(object value)
        {
            return value is long ? (object)Convert.ToInt32(value) : value;
        }
    }
}
