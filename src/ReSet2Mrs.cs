using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// Copies the resource rows of items from one source (BUD, SUB, ...) to another: the
    /// &lt;kind&gt;ProjMrsA rows of their pubCodes and the analysis rows under them in
    /// &lt;kind&gt;ProjMrsB, whose parentCode is the A row's cylalorCode.
    /// </summary>
    public class ReSet2Mrs
    {
        private ArrayList lal_LogData;

        public ReSet2Mrs(ArrayList LogData)
        {
            lal_LogData = LogData;
        }

        /// <summary>
        /// Tables "A" and "B" of the pubCodes in the pubCode column of pubCodes. The connection
        /// already names the database, and the one caller passes 1 for li_mode.
        /// </summary>
        public DataSet GetDataSet(string database, string srcKind, string prjcode, DataTable pubCodes, int li_mode)
        {
            DataSet ds = new DataSet();
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            foreach (DataRow dr in pubCodes.Rows)
            {
                OleDbCommand cmdA = new OleDbCommand("Select * from " + srcKind + "ProjMrsA where projectCode=? and pubCode=?");
                OleDbCommand cmdB = new OleDbCommand("Select * from " + srcKind + "ProjMrsB where projectCode=? and parentCode in "
                    + "(select cylalorCode from " + srcKind + "ProjMrsA where projectCode=? and pubCode=?)");
                cmdA.Parameters.Add(new OleDbParameter("?P1", OleDbType.VarChar)).Value = prjcode.Trim();
                cmdA.Parameters.Add(new OleDbParameter("?P2", OleDbType.Integer)).Value = PubTools.Str2Int(dr["pubCode"]);
                cmdB.Parameters.Add(new OleDbParameter("?P1", OleDbType.VarChar)).Value = prjcode.Trim();
                cmdB.Parameters.Add(new OleDbParameter("?P2", OleDbType.VarChar)).Value = prjcode.Trim();
                cmdB.Parameters.Add(new OleDbParameter("?P3", OleDbType.Integer)).Value = PubTools.Str2Int(dr["pubCode"]);
                DataTable dtA = mySQL.DBList(cmdA);
                DataTable dtB = mySQL.DBList(cmdB);
                dtA.TableName = "A";
                dtB.TableName = "B";
                ds.Merge(dtA);
                ds.Merge(dtB);
            }
            mySQL = null;
            return ds;
        }

        /// <summary>
        /// Writes the rows of GetDataSet into &lt;kind&gt;ProjMrsA and B of the project, each
        /// replacing the row of the same keys. The one caller passes 1 and "" for the last two.
        /// </summary>
        public void InputDataSet(string database, string kind, string prjcode, DataSet ds, int li_mode, string ls_where)
        {
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            foreach (DataTable dt in ds.Tables)
            {
                string[] keys = dt.TableName == "A" ? new string[] { "pubCode", "cylalorCode" } : new string[] { "parentCode", "pubCode" };
                foreach (DataRow dr in dt.Rows)
                {
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = "Delete from " + kind + "ProjMrs" + dt.TableName + " where projectCode=? and " + keys[0] + "=? and " + keys[1] + "=?" + "\r";
                    cmd.Parameters.Add(new OleDbParameter("?P", OleDbType.VarChar)).Value = prjcode.Trim();
                    cmd.Parameters.Add(Parm(dt.Columns[keys[0]], dr));
                    cmd.Parameters.Add(Parm(dt.Columns[keys[1]], dr));
                    string insFld = "";
                    string insFldData = "";
                    foreach (DataColumn dc in dt.Columns)
                    {
                        insFld += dc.ColumnName + ",";
                        insFldData += "?,";
                        if (dc.ColumnName.ToLower() == "projectcode")
                            cmd.Parameters.Add(new OleDbParameter("?P", OleDbType.VarChar)).Value = prjcode.Trim();
                        else
                            cmd.Parameters.Add(Parm(dc, dr));
                    }
                    cmd.CommandText += "insert into " + kind + "ProjMrs" + dt.TableName + " (" + insFld.Substring(0, insFld.Length - 1) + ") values (" + insFldData.Substring(0, insFldData.Length - 1) + ")";
                    mySQL.DBCmd(cmd);
                }
            }
            mySQL = null;
        }

        private static OleDbParameter Parm(DataColumn dc, DataRow dr)
        {
            OleDbType type = OleDbType.VarWChar;
            if (dc.DataType == typeof(double))
                type = OleDbType.Double;
            else if (dc.DataType == typeof(int) || dc.DataType == typeof(long))
                type = OleDbType.Integer;
            OleDbParameter parm = new OleDbParameter("?P", type);
            parm.Value = dr[dc];
            return parm;
        }
    }
}
