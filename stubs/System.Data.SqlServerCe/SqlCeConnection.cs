// Replacement for SQL Server Compact (System.Data.SqlServerCe), which this machine can't have: the
// .map files are kept as SQLite databases instead, and every call hands on to Mono.Data.Sqlite.
// Only the members that the map library and the map maker call are here.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file, named by "Data Source = path; ..." as SQL Server Compact
    /// names it. Opening a file that does not exist fails, as it does there.
    /// </summary>
    public class SqlCeConnection : IDisposable
    {
        private string mConnectionString;
        private SqliteConnection mConnection = new SqliteConnection();

        public SqlCeConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return mConnectionString; }
            set
            {
                mConnectionString = value;
                mConnection.ConnectionString = "Data Source=" + GetDataSource(value) + ";FailIfMissing=True";
            }
        }

        /// <summary>
        /// The full path of the database file.
        /// </summary>
        public string DataSource
        {
            get { return GetDataSource(mConnectionString); }
        }

        public ConnectionState State
        {
            get { return mConnection.State; }
        }

        internal SqliteConnection SqliteConnection
        {
            get { return mConnection; }
        }

        public void Open()
        {
            mConnection.Open();
        }

        public void Close()
        {
            mConnection.Close();
        }

        /// <summary>
        /// Switches the open connection to another database file.
        /// </summary>
        public void ChangeDatabase(string databaseName)
        {
            mConnection.Close();
            this.ConnectionString = "Data Source = " + databaseName + ";";
            mConnection.Open();
        }

        public void Dispose()
        {
            mConnection.Dispose();
        }

        /// <summary>
        /// Reads the file path out of a connection string; the other keys are left to the engine.
        /// </summary>
        internal static string GetDataSource(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(equals + 1).Trim();
            }
            throw new ArgumentException("The connection string names no Data Source.");
        }
    }

    /// <summary>
    /// Creates database files.
    /// </summary>
    public class SqlCeEngine
    {
        private string mConnectionString;

        public SqlCeEngine(string connectionString)
        {
            mConnectionString = connectionString;
        }

        /// <summary>
        /// Makes an empty database file; fails when the file already exists.
        /// </summary>
        public void CreateDatabase()
        {
            string path = SqlCeConnection.GetDataSource(mConnectionString);
            if (System.IO.File.Exists(path))
                throw new System.IO.IOException("The database file already exists: " + path);
            SqliteConnection.CreateFile(path);
        }
    }
}
