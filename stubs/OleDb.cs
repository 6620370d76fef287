// Stand-in for Microsoft SQL Server reached through System.Data.OleDb, which neither exists here
// nor works under Mono (its OleDb throws NotImplementedException). It holds only the members that
// src/ calls and runs the statements on the SQLite file named by the connection string's
// "Data Source", through Mono.Data.Sqlite. It rewrites only the Transact-SQL forms that src/ uses
// and leaves the rest to SQLite. It is compiled into the library when not building on Windows.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Char, DBDate, Double, Integer, SmallInt, VarChar, VarWChar }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType)
        {
            Size = size;
        }

        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public int Size { get; set; }
        public ParameterDirection Direction { get; set; }
        public object Value { get; set; }

        // The value as the provider sends it: the .NET type of the OleDbType. A DBDate holds no
        // time of day, and a sized text is cut to its size.
        internal object ProviderValue()
        {
            if (Value == null)
                throw new InvalidOperationException("Parameter " + ParameterName + " has no default value.");
            if (Value is DBNull)
                return Value;
            switch (OleDbType)
            {
                case OleDbType.DBDate: return Convert.ToDateTime(Value).Date;
                case OleDbType.Double: return Convert.ToDouble(Value);
                case OleDbType.Integer: return Convert.ToInt32(Value);
                case OleDbType.SmallInt: return Convert.ToInt16(Value);
            }
            string text = Convert.ToString(Value, CultureInfo.InvariantCulture);
            return Size > 0 && text.Length > Size ? text.Substring(0, Size) : text;
        }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter value)
        {
            Items.Add(value);
            return value;
        }
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            Sqlite = new SqliteConnection("Data Source=" + builder["Data Source"]);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    public sealed class OleDbCommand
    {
        public OleDbCommand()
        {
            CommandText = "";
        }

        public OleDbCommand(string commandText)
        {
            CommandText = commandText;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }

        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();
        public OleDbParameterCollection Parameters { get { return parameters; } }

        public int ExecuteNonQuery()
        {
            int rows = 0;
            foreach (SqliteCommand statement in Statements())
                rows += Math.Max(0, statement.ExecuteNonQuery());
            return rows;
        }

        public object ExecuteScalar()
        {
            SqliteCommand last = LastStatement();
            return last == null ? null : last.ExecuteScalar();
        }

        // Runs the statements before the last one and returns that one.
        internal SqliteCommand LastStatement()
        {
            List<SqliteCommand> statements = Statements();
            for (int i = 0; i < statements.Count - 1; i++)
                statements[i].ExecuteNonQuery();
            return statements.Count == 0 ? null : statements[statements.Count - 1];
        }

        private List<SqliteCommand> Statements()
        {
            // String literals are set aside first, so that nothing below reads inside them.
            List<string> literals = new List<string>();
            string masked = Regex.Replace(CommandText, "'(?:[^']|'')*'", delegate(Match m)
            {
                literals.Add(m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0002";
            });
            List<SqliteCommand> statements = new List<SqliteCommand>();
            int marker = 0;
            // A batch holds one statement a line.
            foreach (string line in masked.Split('\r', '\n'))
            {
                if (line.Trim().Length == 0)
                    continue;
                SqliteCommand statement = Connection.Sqlite.CreateCommand();
                StringBuilder text = new StringBuilder();
                foreach (char c in ToSqlite(line.Trim()))
                {
                    if (c != '?')
                    {
                        text.Append(c);
                        continue;
                    }
                    // '?' is bound by position, across the statements of a batch.
                    if (marker >= parameters.Items.Count)
                        throw new InvalidOperationException("No value given for one or more required parameters.");
                    text.Append("@p" + marker);
                    statement.Parameters.Add(new SqliteParameter("@p" + marker, parameters.Items[marker].ProviderValue()));
                    marker++;
                }
                statement.CommandText = Regex.Replace(text.ToString(), "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
                statements.Add(statement);
            }
            return statements;
        }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // The Transact-SQL forms of src/ that SQLite reads otherwise.
        private static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"^delete\s+(?!from\b)", "delete from ", Options);
            sql = Regex.Replace(sql, @"^insert\s+(?!into\b)", "insert into ", Options);
            sql = Regex.Replace(sql, @"^select\s+top\s+(\d+)\s+(.*)$", "select $2 limit $1", Options);
            sql = Regex.Replace(sql, @"^select\s+(\w+)\s*=\s*(case\b.*?\bend)\b", "select $2 as $1", Options);
            sql = Regex.Replace(sql, @"^update\s+(\w+)\s+set\s+(.*?)\s+from\s+\1\s+inner\s+join\s+(\w+)\s+on\s+(.*?)\s+where\s+(.*)$",
                "update $1 set $2 from $3 where $4 and ($5)", Options);
            sql = Regex.Replace(sql, @"\blen\s*\(", "length(", Options);
            // SQL Server reads "3and" as "3 and".
            return Regex.Replace(sql, @"\b(\d+(?:\.\d+)?)(?=(?:and|or)\b)", "$1 ", Options);
        }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            command = selectCommand;
        }

        // Filled as a data adapter fills: columns stay writable and without key information.
        public int Fill(DataTable dataTable)
        {
            return new SqliteDataAdapter(command.LastStatement()).Fill(dataTable);
        }
    }
}
