// Stand-in for System.Data.SqlServerCe (SQL Server Compact, the file database of the Windows
// Mobile device), which no registry serves for this platform. It holds only the members the
// program calls and hands the real work to Mono's SQLite provider, Mono.Data.Sqlite: the database
// is an SQLite file, foreign keys are enforced, and the program's SQL Server Compact dialect is
// turned into SQLite's where the two read a construct differently (see SqlCeDialect).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Creates the empty database file; like SQL Server Compact, refuses an existing one.</summary>
        public void CreateDatabase()
        {
            string path = SqlCeConnection.DataSource(connectionString);
            if (File.Exists(path))
                throw new InvalidOperationException("The database file already exists: " + path);
            SqliteConnection.CreateFile(path);
        }
    }

    public class SqlCeConnection
    {
        private readonly string connectionString;
        private SqliteConnection connection;

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        public ConnectionState State
        {
            get { return connection != null ? ConnectionState.Open : ConnectionState.Closed; }
        }

        /// <summary>The file named by "DataSource=" (or "Data Source=") in a SQL Server Compact connection string.</summary>
        internal static string DataSource(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Replace(" ", string.Empty).Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(equals + 1).Trim();
            }
            throw new ArgumentException("No data source in the connection string.");
        }

        public void Open()
        {
            if (connection != null)
                throw new InvalidOperationException("The connection is already open.");
            string path = DataSource(connectionString);
            if (!File.Exists(path))
                throw new InvalidOperationException("The database file cannot be found: " + path);
            var opened = new SqliteConnection("Data Source=" + path + ";Version=3;BinaryGUID=False");
            opened.Open();
            using (var pragma = new SqliteCommand("PRAGMA foreign_keys = ON", opened))
                pragma.ExecuteNonQuery();
            connection = opened;
        }

        public void Close()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        public SqlCeTransaction BeginTransaction()
        {
            Execute("BEGIN");
            return new SqlCeTransaction(this);
        }

        internal void Execute(string sql)
        {
            using (var command = new SqliteCommand(sql, Inner))
                command.ExecuteNonQuery();
        }

        internal SqliteConnection Inner
        {
            get
            {
                if (connection == null)
                    throw new InvalidOperationException("The connection is not open.");
                return connection;
            }
        }
    }

    public class SqlCeTransaction
    {
        private readonly SqlCeConnection connection;

        internal SqlCeTransaction(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public void Commit()
        {
            connection.Execute("COMMIT");
        }

        public void Rollback()
        {
            connection.Execute("ROLLBACK");
        }
    }

    public class SqlCeParameter
    {
        private readonly string parameterName;

        internal SqlCeParameter(string parameterName, object value)
        {
            this.parameterName = parameterName;
            Value = value;
        }

        internal string ParameterName
        {
            get { return parameterName; }
        }

        public object Value { get; set; }

        /// <summary>The value as the SQLite file keeps it: GUIDs as text, dates as sortable text, bits and enums as integers.</summary>
        internal object StoredValue
        {
            get
            {
                object value = Value;
                if (value == null || value is DBNull)
                    return DBNull.Value;
                if (value is Guid)
                    return value.ToString();
                if (value is DateTime)
                    return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                if (value is bool)
                    return (bool)value ? 1L : 0L;
                if (value is Enum)
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (value is float)
                    return (double)(float)value;
                return value;
            }
        }
    }

    /// <summary>
    /// Parameters are named with or without the leading @ and found again regardless of case, as
    /// SQL Server Compact does.
    /// </summary>
    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> parameters = new List<SqlCeParameter>();

        private static string Normalize(string parameterName)
        {
            return parameterName.StartsWith("@") ? parameterName : "@" + parameterName;
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            var parameter = new SqlCeParameter(Normalize(parameterName), value);
            parameters.Add(parameter);
            return parameter;
        }

        public SqlCeParameter this[string parameterName]
        {
            get
            {
                string name = Normalize(parameterName);
                foreach (SqlCeParameter parameter in parameters)
                    if (string.Equals(parameter.ParameterName, name, StringComparison.OrdinalIgnoreCase))
                        return parameter;
                throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            }
        }

        internal IEnumerable<SqlCeParameter> All
        {
            get { return parameters; }
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        private readonly SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        /// <summary>
        /// SQLite runs every command of the connection inside the transaction that it began, so
        /// the transaction needs no more than naming here.
        /// </summary>
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
        }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Builds the SQLite command for the current text and parameters, or null for a statement
        /// that SQLite needs not run.
        /// </summary>
        private SqliteCommand Prepare()
        {
            string sql = SqlCeDialect.ToSqlite(CommandText);
            if (sql == null)
                return null;
            var command = new SqliteCommand(sql, connection.Inner);
            foreach (SqlCeParameter parameter in parameters.All)
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.StoredValue));
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
                return command == null ? 0 : command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
                return reader.Read() && reader.FieldCount > 0 ? reader[0] : null;
        }

        /// <summary>
        /// Reads the whole result at once, so a reader that is left open never blocks the next
        /// command on the connection, nor its closing.
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            var names = new List<string>();
            var rows = new List<object[]>();
            using (SqliteCommand command = Prepare())
            {
                if (command != null)
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            names.Add(reader.GetName(i));
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
            }
            return new SqlCeDataReader(names, rows);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Values come as SQL Server Compact gives them: uniqueidentifier as Guid, datetime as
    /// DateTime, int as Int32, bit as Boolean, real as Single, text as String, NULL as DBNull.
    /// Mono.Data.Sqlite converts by the declared column types.
    /// </summary>
    public class SqlCeDataReader : IDisposable
    {
        private readonly List<string> names;
        private readonly List<object[]> rows;
        private int current = -1;

        internal SqlCeDataReader(List<string> names, List<object[]> rows)
        {
            this.names = names;
            this.rows = rows;
        }

        internal int FieldCount
        {
            get { return names.Count; }
        }

        public bool Read()
        {
            current++;
            return current < rows.Count;
        }

        internal object this[int ordinal]
        {
            get
            {
                if (current < 0 || current >= rows.Count)
                    throw new InvalidOperationException("No current row.");
                return rows[current][ordinal];
            }
        }

        public object this[string name]
        {
            get
            {
                for (int i = 0; i < names.Count; i++)
                    if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase))
                        return this[i];
                throw new IndexOutOfRangeException(name);
            }
        }

        public void Dispose()
        {
        }
    }
}
