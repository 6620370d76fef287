using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// The change orders of a sub-project in subChgMain.
    /// </summary>
    public class sub_ChgMain
    {
        private ArrayList lal_LogData;

        public sub_ChgMain(ArrayList LogData)
        {
            lal_LogData = LogData;
        }

        // In chgCount order. WhereStr is appended as raw SQL after "and".
        public DataTable ListItem(string WhereStr, string prjcode, string subcode)
        {
            string sql = "Select * from subChgMain where projectCode=? and sProj=?";
            if (WhereStr.Trim().Length > 0)
                sql += " and " + WhereStr;
            OleDbCommand cmd = ModifyDB.Command(sql + " order by chgCount", prjcode.Trim(), subcode.Trim());
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            DataTable dt = mySQL.DBList(cmd);
            mySQL = null;
            return dt;
        }
    }
}
