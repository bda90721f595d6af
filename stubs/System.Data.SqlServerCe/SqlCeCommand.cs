using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Keeps its text and parameters and runs them as a new SQLite command each time, so its text
    /// can be replaced and run again while a reader it returned is still open.
    /// </summary>
    public class SqlCeCommand
    {
        private SqlCeParameterCollection mParameters = new SqlCeParameterCollection();

        public SqlCeConnection Connection;
        public string CommandText;

        public SqlCeParameterCollection Parameters
        {
            get { return mParameters; }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = createCommand())
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand command = createCommand())
                return command.ExecuteScalar();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(createCommand().ExecuteReader());
        }

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(createCommand().ExecuteReader(behavior));
        }

        private SqliteCommand createCommand()
        {
            SqliteCommand command = new SqliteCommand(this.CommandText, this.Connection.SqliteConnection);
            foreach (SqlCeParameter parameter in mParameters.Items)
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
            return command;
        }
    }

    public class SqlCeParameter
    {
        public string ParameterName;
        public object Value;

        public SqlCeParameter(string parameterName, object value)
        {
            this.ParameterName = parameterName;
            this.Value = value;
        }
    }

    public class SqlCeParameterCollection
    {
        internal List<SqlCeParameter> Items = new List<SqlCeParameter>();

        public SqlCeParameter this[string parameterName]
        {
            get { return Items.Find(delegate(SqlCeParameter p) { return p.ParameterName == parameterName; }); }
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, value);
            Items.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// SQLite keeps each value in the type it is given, so the type is not needed.
        /// </summary>
        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            return Add(parameterName, (object)null);
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(parameterName, value);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    /// <summary>
    /// Reads the rows of one query.
    /// </summary>
    public class SqlCeDataReader
    {
        private SqliteDataReader mReader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            mReader = reader;
        }

        public bool Read() { return mReader.Read(); }
        public void Close() { mReader.Close(); }
        public object GetValue(int i) { return mReader.GetValue(i); }
        public string GetString(int i) { return mReader.GetString(i); }
        public decimal GetDecimal(int i) { return mReader.GetDecimal(i); }
        public short GetInt16(int i) { return mReader.GetInt16(i); }
        public int GetInt32(int i) { return mReader.GetInt32(i); }
    }
}
