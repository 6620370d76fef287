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
            string sql = "Select * from " + ps_srckind + "ItemA where projectCode=?";
            if (WhereStr.Trim().Length > 0)
                sql += " and " + WhereStr;
            OleDbCommand cmd = ModifyDB.Command(sql + " order by printNo", prjcode.Trim());
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            DataTable dt = mySQL.DBList(cmd);
            mySQL = null;
            return dt;
        }
    }
}
