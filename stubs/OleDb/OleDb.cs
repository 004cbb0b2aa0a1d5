// Stand-in for the Jet engine behind System.Data.OleDb, which does not exist off Windows (Mono's
// own OleDb throws "not implemented"). Only the members the program calls, handing on to
// Mono.Data.Sqlite on the file named by "Data Source=" of the Jet connection string. It carries
// the Jet SQL the program uses: #yyyy-MM-dd HH:mm:ss# literals, ? placeholders bound in order,
// Format(value,"yyyy-mm-dd"); integers come back as Int32, as Jet has no 64-bit integer; SQLite
// errors are raised as OleDbException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception inner) : base(message, inner) { }
    }

    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;
        private readonly string m_file;

        public OleDbConnection(string connectionString)
        {
            m_file = Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            Inner = new SqliteConnection("Data Source=" + m_file + ";Version=3");
        }

        /// <summary>
        /// Like Jet, refuses a database file that does not exist instead of creating it.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(m_file))
                throw new OleDbException("Could not find file '" + m_file + "'.", null);
            Jet.Run(() => Inner.Open());
        }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>
        /// OleDb binds by position: the name is ignored.
        /// </summary>
        public void AddWithValue(string parameterName, object value) { Values.Add(value); }
    }

    public class OleDbCommand
    {
        private readonly string m_sql;
        private readonly OleDbConnection m_connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            m_sql = cmdText;
            m_connection = connection;
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        internal SqliteCommand Create()
        {
            var cmd = new SqliteCommand(Jet.Translate(m_sql), m_connection.Inner);
            for (int i = 0; i < Parameters.Values.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, Parameters.Values[i]);
            return cmd;
        }

        public int ExecuteNonQuery() { return Jet.Run(() => Create().ExecuteNonQuery()); }

        public object ExecuteScalar() { return Jet.Value(Jet.Run(() => Create().ExecuteScalar())); }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Jet.Run(() => Create().ExecuteReader())); }
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader m_reader;

        internal OleDbDataReader(SqliteDataReader reader) { m_reader = reader; }

        public bool Read() { return Jet.Run(() => m_reader.Read()); }

        public object this[int i] { get { return Jet.Value(m_reader.GetValue(i)); } }

        public void Close() { m_reader.Close(); }

        /// <summary>
        /// Fills the table with the rows, adding the columns first when it has none.
        /// </summary>
        internal int Load(DataTable table)
        {
            if (table.Columns.Count == 0)
                for (int i = 0; i < m_reader.FieldCount; i++)
                {
                    Type type = m_reader.GetFieldType(i);
                    table.Columns.Add(m_reader.GetName(i), type == typeof(long) ? typeof(int) : type);
                }
            int n = 0;
            var values = new object[m_reader.FieldCount];
            for (; Read(); n++)
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = this[i];
                table.LoadDataRow(values, true);
            }
            Close();
            return n;
        }
    }

    public class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter Inner;
        private readonly OleDbCommand m_select;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            m_select = new OleDbCommand(selectCommandText, selectConnection);
            Inner = new SqliteDataAdapter(m_select.Create());
        }

        public int Fill(DataTable dataTable) { return m_select.ExecuteReader().Load(dataTable); }

        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
            return Fill(table);
        }

        public int Update(DataTable dataTable) { return Jet.Run(() => Inner.Update(dataTable)); }
    }

    public class OleDbCommandBuilder
    {
        private SqliteCommandBuilder m_builder;

        /// <summary>
        /// Makes the adapter's insert, update and delete commands from its select.
        /// </summary>
        public OleDbDataAdapter DataAdapter
        {
            set { m_builder = value == null ? null : new SqliteCommandBuilder(value.Inner); }
        }
    }

    internal static class Jet
    {
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        internal static void Run(Action call) { Run(() => { call(); return 0; }); }

        /// <summary>
        /// Jet has no 64-bit integer.
        /// </summary>
        internal static object Value(object value)
        {
            return value is long ? (object)Convert.ToInt32(value) : value;
        }

        /// <summary>
        /// Jet SQL to SQLite: outside quoted text, #date# becomes a string, the n-th ? becomes @pn
        /// and Format(x,"yyyy-mm-dd") becomes strftime.
        /// </summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, "Format\\(([^,()]+),\\s*\"yyyy-mm-dd\"\\)", "strftime('%Y-%m-%d',$1)", RegexOptions.IgnoreCase);
            var sb = new StringBuilder();
            int n = 0;
            bool quoted = false;
            foreach (char c in sql)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (!quoted && c == '?')
                    sb.Append("@p" + n++);
                else if (!quoted && c == '#')
                    sb.Append('\'');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
