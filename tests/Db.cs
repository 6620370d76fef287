using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cylalor.Tests
{
    // The tests share one database, made anew from schema.sql through the library once a run;
    // each test class keeps to project codes of its own. Rows are made and read straight on the
    // SQLite file that the connection string names.
    public static class Db
    {
        private static string file;

        public static ArrayList Log()
        {
            if (file == null)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = ConfigurationManager.ConnectionStrings["Cylalor"].ConnectionString;
                file = builder["Data Source"].ToString();
                File.Delete(file);
                ArrayList log = new ArrayList();
                new ModifyDB("", log).DBUpd(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
                Assert.Empty(log);
            }
            return new ArrayList { "tests" };
        }

        private static SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (object value in values)
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            return cmd;
        }

        // Values bind to the ? of sql in order.
        public static void Run(string sql, params object[] values)
        {
            Log();
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        // A contract item of sub-project S1 unless another is named, its pubCode 100 + sno.
        public static void Item(string prj, int sno, string printNo, string kind, string unit, double qty, double cost, double rate = 0, string sproj = "S1")
        {
            Run("insert into SubItemA (projectCode, sProj, sNo, printNo, pubCode, itemNo, levelNo, cName, unitName, kind, cost, qty, amount, "
                + "rate, setDecimal, share, dsctLock, Formula, AccMode) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                prj, sproj, sno, printNo, 100 + sno, "", 1, "Item " + printNo, unit, kind, cost, qty, qty * cost, rate, 2, "0", "0", "", "0");
        }

        public static DataTable Rows(string sql, params object[] values)
        {
            Log();
            DataTable dt = new DataTable();
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                new SqliteDataAdapter(Command(conn, sql, values)).Fill(dt);
            }
            return dt;
        }
    }
}
