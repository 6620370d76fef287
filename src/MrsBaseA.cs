/*
 * Writes a new cost into one row of the <kind>ProjMrsA table chosen by ps_srckind, matching
 * projectCode and cylalorCode.
 */
using System;
using System.Collections;
using System.Data.OleDb;

namespace Cylalor
{
    /// <summary>
    /// One resource of a project in &lt;ps_srckind&gt;ProjMrsA, found by its cylalorCode.
    /// </summary>
    public class MrsBaseA
    {
        public string ps_srckind;
        public string ps_projectcode;
        public string ps_cylalorCode;
        public string ps_cost;

        private string ls_prjcode;
        private ArrayList lal_LogData;

        public MrsBaseA(string prjcode, ArrayList LogData)
        {
            ls_prjcode = prjcode;
            lal_LogData = LogData;
        }

        // Sets the resource's cost; returns the rows updated.
        public int UpdItem()
        {
            OleDbCommand cmd = new OleDbCommand("Update " + ps_srckind + "ProjMrsA set cost=? where projectCode=? and cylalorCode=?");
            // The markers are bound by position, so the order is cost, projectCode, cylalorCode;
            // Str2Double reads null, "" or a non-number as 0, so such a cost is written as 0.
            cmd.Parameters.Add(new OleDbParameter("?P1", OleDbType.Double)).Value = PubTools.Str2Double(ps_cost);
            // ps_projectcode and ps_cylalorCode must be set, since Trim on null throws here,
            // before the try in DBCmd.
            cmd.Parameters.Add(new OleDbParameter("?P2", OleDbType.VarChar)).Value = ps_projectcode.Trim();
            cmd.Parameters.Add(new OleDbParameter("?P3", OleDbType.VarChar)).Value = ps_cylalorCode.Trim();
            ModifyDB mySQL = new ModifyDB(ls_prjcode, lal_LogData);
            int rtn = mySQL.DBCmd(cmd);
            mySQL = null;
            return rtn;
        }
    }
}
