// Stand-in for the framework's System.Data.OleDb, compiled into welviZo only off Windows, where there is
// no OLE DB and no Jet provider. It takes the members that the program calls and hands the work on to
// SQLite (Mono.Data.Sqlite): the file named by "Data Source" is a SQLite database.
// As in OLE DB, parameters bind by position: the n-th @name marker takes the n-th parameter added.
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        VarChar,
        Integer,
        Currency,
        TinyInt,
        Date
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection m_conn;

        public OleDbConnection(string connectionString)
        {
            string dataSource = "";
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    dataSource = part.Substring(eq + 1).Trim();
            }
            m_conn = new SqliteConnection("Data Source=" + dataSource + ";Version=3;FailIfMissing=True");
        }

        public void Open()
        {
            m_conn.Open();
        }

        /// <summary>Tables: a TABLE_NAME row for each user table.</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable tables = new DataTable("Tables");
            using (SqliteCommand command = new SqliteCommand("SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name", m_conn))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
                adapter.Fill(tables);
            return tables;
        }

        public void Dispose()
        {
            m_conn.Dispose();
        }
    }

    public sealed class OleDbParameter
    {
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> m_items = new List<OleDbParameter>();

        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            m_items.Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string name, OleDbType type, int size)
        {
            return Add(name, type);
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter parameter = Add(name, OleDbType.VarChar);
            parameter.Value = value;
            return parameter;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private static readonly Regex Marker = new Regex(@"@\w+");
        private readonly string m_sql;
        private readonly OleDbConnection m_connection;

        public OleDbCommand(string sql, OleDbConnection connection)
        {
            m_sql = sql;
            m_connection = connection;
        }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        internal SqliteCommand Prepare()
        {
            int n = 0;
            SqliteCommand command = new SqliteCommand(Marker.Replace(m_sql, m => "@p" + n++), m_connection.m_conn);
            for (int i = 0; i < Parameters.m_items.Count; i++)
                command.Parameters.AddWithValue("@p" + i, Parameters.m_items[i].Value ?? DBNull.Value);
            return command;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Prepare().ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
                return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The SQLite reader behind a DbDataReader (DataTable.Load takes it); the typed getters convert
    /// the stored value as OLE DB converts Jet's column types.
    /// </summary>
    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly SqliteDataReader m_reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            m_reader = reader;
        }

        public override string GetString(int i) { return (string)GetValue(i); }
        public override int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public override float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public override DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }

        /// <summary>A row for each column; its first column is the column's name.</summary>
        public override DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            for (int i = 0; i < m_reader.FieldCount; i++)
                schema.Rows.Add(m_reader.GetName(i));
            return schema;
        }

        public override bool Read() { return m_reader.Read(); }
        public override bool HasRows { get { return m_reader.HasRows; } }
        public override int RecordsAffected { get { return m_reader.RecordsAffected; } }
        public override int FieldCount { get { return m_reader.FieldCount; } }
        public override int GetOrdinal(string name) { return m_reader.GetOrdinal(name); }
        public override object GetValue(int i) { return m_reader.GetValue(i); }
        public override bool IsDBNull(int i) { return m_reader.IsDBNull(i); }
        public override string GetName(int i) { return m_reader.GetName(i); }
        public override Type GetFieldType(int i) { return m_reader.GetFieldType(i); }
        public override string GetDataTypeName(int i) { return m_reader.GetDataTypeName(i); }
        public override int GetValues(object[] values) { return m_reader.GetValues(values); }
        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return m_reader.Depth; } }
        public override bool IsClosed { get { return m_reader.IsClosed; } }
        public override void Close() { m_reader.Close(); }
        public override bool NextResult() { return m_reader.NextResult(); }
        public override System.Collections.IEnumerator GetEnumerator() { return m_reader.GetEnumerator(); }
        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) { return m_reader.GetBytes(i, offset, buffer, bufferOffset, length); }
        public override char GetChar(int i) { return m_reader.GetChar(i); }
        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) { return m_reader.GetChars(i, offset, buffer, bufferOffset, length); }
        public override Guid GetGuid(int i) { return m_reader.GetGuid(i); }
        public override short GetInt16(int i) { return m_reader.GetInt16(i); }
        public override long GetInt64(int i) { return m_reader.GetInt64(i); }
        public override double GetDouble(int i) { return m_reader.GetDouble(i); }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand m_command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            m_command = command;
        }

        public int Fill(DataTable table)
        {
            using (SqliteCommand command = m_command.Prepare())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
                return adapter.Fill(table);
        }
    }
}
