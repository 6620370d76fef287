using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// The items of a project in &lt;ps_srckind&gt;ItemA: bud, bid or sub.
    /// </summary>
    public class ItemA
    {
        public string ps_srckind;

        private ArrayList lal_LogData;

        public ItemA(ArrayList LogData)
        {
            lal_LogData = LogData;
        }

        // WhereStr is appended as raw SQL after "and".
        public DataTable ListItem(string WhereStr, string prjcode)
        {
            OleDbCommand cmd = new OleDbCommand("Select * from " + ps_srckind + "ItemA where projectCode=?");
            if (WhereStr.Trim().Length > 0)
                cmd.CommandText += " and " + WhereStr;
            cmd.CommandText += " order by printNo";
            cmd.Parameters.Add(new OleDbParameter("?P1", OleDbType.VarChar)).Value = prjcode.Trim();
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            DataTable dt = mySQL.DBList(cmd);
            mySQL = null;
            return dt;
        }
    }
}
