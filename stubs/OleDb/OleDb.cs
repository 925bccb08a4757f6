// Stand-in for System.Data.OleDb and the Microsoft Jet engine behind it, which Mono does not
// have (every OleDb call throws there). Only the members the project calls are here, and the work
// is handed to SQLite through Mono.Data.Sqlite: the .mdb files are SQLite files. What the given
// SQL relies on is done as Jet does it: a bracketed name that is not a column of the database is
// a parameter, bound by position; "UPDATE T SET T.col" works; whole numbers come back as Int32;
// a unique-key violation reports "duplicate values"; a missing file is never created.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Boolean, Date, Double, Integer, VarChar, Variant }

    public class OleDbException : Exception
    {
        public OleDbException(string message, Exception inner) : base(message, inner) { }
    }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;
        internal HashSet<string> Columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public OleDbConnection(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        public void Open()
        {
            string file = Regex.Match(ConnectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True;Default Timeout=30");
            OleDbCommand.Run(connection.Open);
            Sqlite = connection;
            List<string> tables = new List<string>();
            using (OleDbDataReader reader = new OleDbCommand("SELECT name FROM sqlite_master WHERE type = 'table'", this).ExecuteReader())
                while (reader.Read())
                    tables.Add(reader.GetString(0));
            foreach (string table in tables)
                using (OleDbDataReader reader = new OleDbCommand("PRAGMA table_info(\"" + table + "\")", this).ExecuteReader())
                    while (reader.Read())
                        Columns.Add(reader.GetString(1));
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Close();
            Sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameter
    {
        public object Value;

        public OleDbParameter(string Name, OleDbType Type) { }

        public OleDbParameter(string Name, OleDbType Type, int Size) { }

        public OleDbParameter(string Name, object Value)
        {
            this.Value = Value;
        }
    }

    public class OleDbParameterCollection
    {
        List<OleDbParameter> parameters = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter Parameter)
        {
            parameters.Add(Parameter);
            return Parameter;
        }

        public OleDbParameter this[int Index]
        {
            get { return parameters[Index]; }
        }

        internal int Count
        {
            get { return parameters.Count; }
        }
    }

    public class OleDbCommand
    {
        public string CommandText;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();
        OleDbConnection connection;

        public OleDbCommand(string CommandText, OleDbConnection Connection)
        {
            this.CommandText = CommandText;
            connection = Connection;
        }

        public void Prepare() { }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Translate())
                return Run(command.ExecuteNonQuery);
        }

        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
                return reader.Read() ? reader[0] : null;
        }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior Behavior)
        {
            SqliteCommand command = Translate();
            return new OleDbDataReader(Run(() => command.ExecuteReader(Behavior)), command, Behavior == CommandBehavior.SchemaOnly);
        }

        /// <summary>
        /// Jet's SQL as SQLite takes it: the table's name is dropped before the columns of an
        /// UPDATE, and each bracketed name that is no column becomes a "?" that takes the next
        /// parameter in the order they were added.
        /// </summary>
        SqliteCommand Translate()
        {
            string sql = CommandText;
            Match update = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)", RegexOptions.IgnoreCase);
            if (update.Success)
                sql = Regex.Replace(sql, @"\b" + update.Groups[1].Value + @"\.", "", RegexOptions.IgnoreCase);
            SqliteCommand command = connection.Sqlite.CreateCommand();
            command.CommandText = Regex.Replace(sql, @"\[([^\]]+)\]", m =>
            {
                if (connection.Columns.Contains(m.Groups[1].Value))
                    return m.Value;
                if (command.Parameters.Count == Parameters.Count)
                    throw new OleDbException("No value given for one or more required parameters.", null);
                command.Parameters.Add(new SqliteParameter { Value = Parameters[command.Parameters.Count].Value ?? DBNull.Value });
                return "?";
            });
            return command;
        }

        internal static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                if (e.Message.Contains("UNIQUE constraint failed"))
                    throw new OleDbException("The changes you requested were not successful because they would create duplicate values in the index or primary key.", e);
                throw new OleDbException(e.Message, e);
            }
        }
    }

    public class OleDbDataReader : IDisposable
    {
        SqliteDataReader reader;
        SqliteCommand command;
        bool schemaOnly;

        internal OleDbDataReader(SqliteDataReader reader, SqliteCommand command, bool schemaOnly)
        {
            this.reader = reader;
            this.command = command;
            this.schemaOnly = schemaOnly;
        }

        public bool Read()
        {
            return !schemaOnly && OleDbCommand.Run(reader.Read);
        }

        /// <summary>
        /// Jet has no 64-bit integer, so SQLite's whole numbers come back as Int32.
        /// </summary>
        public object this[int Ordinal]
        {
            get
            {
                object value = reader.GetValue(Ordinal);
                return value is long ? (object)Convert.ToInt32(value) : value;
            }
        }

        public int GetInt32(int Ordinal)
        {
            return Convert.ToInt32(this[Ordinal]);
        }

        public float GetFloat(int Ordinal)
        {
            return Convert.ToSingle(this[Ordinal]);
        }

        public string GetString(int Ordinal)
        {
            return (string)this[Ordinal];
        }

        public DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable();
            schema.Columns.Add("ColumnName");
            for (int i = 0; i < reader.FieldCount; i++)
                schema.Rows.Add(reader.GetName(i));
            return schema;
        }

        public void Close()
        {
            reader.Close();
            command.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
