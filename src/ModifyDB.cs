using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// The data access of the classes: each call opens its own OleDbConnection on the connection
    /// string "Cylalor" of the application's config file. A failed statement appends its error
    /// text to the caller's log list and returns -1 (DBList an empty table, DBGetValue "").
    /// </summary>
    public class ModifyDB
    {
        // The database that the connection string names.
        public string ls_UseDataBase;

        private ArrayList lal_LogData;
        private string ls_ConnStr;

        public ModifyDB(string prjcode, ArrayList LogData)
        {
            lal_LogData = LogData;
            ls_ConnStr = ConfigurationManager.ConnectionStrings["Cylalor"].ConnectionString;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ls_ConnStr;
            object database;
            if (builder.TryGetValue("Initial Catalog", out database) || builder.TryGetValue("Database", out database))
                ls_UseDataBase = database.ToString();
        }

        public DataTable DBList(string sql)
        {
            return DBList(new OleDbCommand(sql));
        }

        public DataTable DBList(OleDbCommand cmd)
        {
            DataTable dt = new DataTable();
            try
            {
                using (OleDbConnection conn = Open(cmd))
                    new OleDbDataAdapter(cmd).Fill(dt);
            }
            catch (Exception ex)
            {
                Log(ex);
                dt = new DataTable();
            }
            return dt;
        }

        // The first column of the first row; "" where there is no row, or it is NULL.
        public string DBGetValue(string sql)
        {
            return DBGetValue(new OleDbCommand(sql));
        }

        public string DBGetValue(OleDbCommand cmd)
        {
            try
            {
                using (OleDbConnection conn = Open(cmd))
                {
                    object value = cmd.ExecuteScalar();
                    return value == null ? "" : value.ToString();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                return "";
            }
        }

        public int DBCount(string sql)
        {
            string value = DBGetValue(sql);
            return value.Length == 0 ? -1 : PubTools.Str2Int(value);
        }

        public int DBUpd(string sql)
        {
            return DBCmd(new OleDbCommand(sql));
        }

        public int DBDele(string sql)
        {
            return DBCmd(new OleDbCommand(sql));
        }

        public int DBInse(string sql)
        {
            return DBCmd(new OleDbCommand(sql));
        }

        // The number of rows the command affected.
        public int DBCmd(OleDbCommand cmd)
        {
            try
            {
                using (OleDbConnection conn = Open(cmd))
                    return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log(ex);
                return -1;
            }
        }

        // The statement with the values bound as text to its "?" markers, in order.
        public static OleDbCommand Command(string sql, params string[] values)
        {
            OleDbCommand cmd = new OleDbCommand(sql);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.Add(new OleDbParameter("?P" + (i + 1).ToString(), OleDbType.VarChar)).Value = values[i];
            return cmd;
        }

        private OleDbConnection Open(OleDbCommand cmd)
        {
            OleDbConnection conn = new OleDbConnection(ls_ConnStr);
            conn.Open();
            cmd.Connection = conn;
            return conn;
        }

        private void Log(Exception ex)
        {
            lal_LogData.Add(ex.Message);
        }
    }
}
