using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// The decimal places a project sets in pubDecimal.
    /// </summary>
    public class pubDecimal
    {
        private ArrayList lal_LogData;

        public pubDecimal(ArrayList LogData)
        {
            lal_LogData = LogData;
        }

        /// <summary>
        /// itemqty, itemcost, itemamt, analysisqty, analysiscost and analysisamt as strings, from
        /// the project's row (the mrsDefault row for an empty code); 3, 2, 0, 3, 2, 2 without one.
        /// </summary>
        public ArrayList Get_SetDec(string prjcode)
        {
            OleDbCommand cmd = ModifyDB.Command("Select * from pubDecimal where projectCode=?", prjcode.Trim().Length == 0 ? "mrsDefault" : prjcode.Trim());
            ModifyDB mySQL = new ModifyDB(prjcode, lal_LogData);
            DataTable dt = mySQL.DBList(cmd);
            mySQL = null;

            ArrayList rtn = new ArrayList(new string[] { "3", "2", "0", "3", "2", "2" });
            if (dt.Rows.Count > 0)
            {
                string[] fields = { "itemqty", "itemcost", "itemamt", "analysisqty", "analysiscost", "analysisamt" };
                for (int i = 0; i < fields.Length; i++)
                    rtn[i] = dt.Rows[0][fields[i]].ToString();
            }
            return rtn;
        }
    }
}
