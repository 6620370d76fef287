/*
 * Reads and writes rows of the subProject table, each identified by a project code plus a sproj
 * code, and checks lock, change and billing state for them. Every method creates its own ModifyDB
 * for the given project code with the shared log list, runs one query or command, then drops that
 * object. InseItem, UpdItem and LockSproj take their values from the public ps_ fields, so those
 * fields must be set before those calls. UpdItem falls back to InseItem when no single matching
 * row exists. Text built into SQL strings goes through SqlLiteral, while the insert, update and
 * delete commands use positional OleDb parameters.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;

namespace Cylalor
{
    public class subProject
    {
        /// <summary>
        /// Inputs for InseItem and UpdItem; each is trimmed there, so a null one throws before any
        /// SQL runs.
        /// </summary>
        public string ps_subcode , ps_subdesc , ps_prjcode , ps_invoice , ps_owner;
        /// <summary>
        /// Main-project values written by LockSproj: its update includes them only when ps_mainCode
        /// is non-null, while its fallback insert always writes all five.
        /// </summary>
        public string ps_mainCode, ps_mainCName, ps_projectNameC, ps_projectNameE, ps_projectAddress;

        /// <summary>
        /// Log list handed to every ModifyDB this class creates, kept as the same reference the
        /// constructor received.
        /// </summary>
        private ArrayList lal_LogData;

        public subProject(ArrayList LogData)
        {
            lal_LogData = LogData;
        }

        // 字串常值內的單引號加倍
        private static string SqlLiteral(string value)
        {
            // Doubling quotes lets ab'c appear as 'ab''c' inside a quoted literal; null passes
            // through, and concatenating null yields an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        // Function: 取 工項描述
        public string GetProjdes(string subcode , string prjcode)
        {
            string selStr,rtn;
            ModifyDB mySQL;

            // Both codes are trimmed inside the query, but ModifyDB still receives prjcode
            // untrimmed.
            selStr = "Select ProjDes from subProject where projectCode = '" + SqlLiteral(prjcode.Trim()) + "' and sproj = '" + SqlLiteral(subcode.Trim()) + "'";
            mySQL = new ModifyDB(prjcode, lal_LogData);
            rtn = mySQL.DBGetValue(selStr);
            mySQL = null;
            if(rtn == null) rtn = "";
            return rtn;
        }
        // Function: 取 欲更新資料
        public string GetValue(string fldname, string subcode , string prjcode)
        {
            DataTable rDt;
            string whereField;
            string rtn;

            whereField = "sproj='" + SqlLiteral(subcode.Trim()) + "' ";

            // Reuses the project-scoped ListItem, so the filter becomes projectCode plus sproj,
            // ordered by sproj.
            rDt = this.ListItem(whereField , prjcode.Trim());
            rtn = "-1";
            // "-1" comes back both when the row count is not exactly one (none or duplicates) and
            // when fldname names no column, because the indexer throws and the catch maps that to
            // "-1".
            if(rDt.Rows.Count == 1)
            {
                try
                {
                    rtn = rDt.Rows[0][fldname.Trim()].ToString();
                }
                catch
                {
                    rtn = "-1";
                }
            }

            rDt = null;
            return rtn;
        }

        // Function: 副目 Lock 與否
        public int ChkLock(string subcode , string prjcode)
        {
            string selStr;
            ModifyDB mySQL;
            int rint;

            // Counts only rows whose flag is 'Y', so the result is 0 for an unlocked or missing
            // sub-item and 1 for a locked one unless duplicate rows exist.
            selStr = "Select count(*) from subProject where flag='Y' and projectCode='" +	SqlLiteral(prjcode.Trim()) + "' and sproj='" + SqlLiteral(subcode.Trim()) + "'";

            mySQL = new ModifyDB(prjcode, lal_LogData);
            rint = PubTools.Str2Int(mySQL.DBGetValue(selStr));
            mySQL = null;
            return rint;
        }
        // Function: 副目 Lock
		public int LockSproj(string subcode , string prjcode)
		{
			string updStr;
			ModifyDB mySQL;
			int	rint;

			updStr = "Update subProject set flag='Y'" ;
            // All five optional assignments test ps_mainCode, so with ps_mainCode set, a null
            // ps_mainCName, for example, is written as an empty string.
            if(ps_mainCode != null)
                updStr = updStr + " ,mainCode='" + SqlLiteral(ps_mainCode) + "'";
      		if(ps_mainCode != null)
				updStr = updStr + " ,mainCName='" + SqlLiteral(ps_mainCName) + "'";
      		if(ps_mainCode != null)
				updStr = updStr + " ,projectNameC='" + SqlLiteral(ps_projectNameC) + "'";
      		if(ps_mainCode != null)
				updStr = updStr + " ,projectNameE='" + SqlLiteral(ps_projectNameE) + "'";
      		if(ps_mainCode != null)
				updStr = updStr + " ,projectAddress='" + SqlLiteral(ps_projectAddress) + "'";

            updStr = updStr + " where projectCode='" + SqlLiteral(prjcode.Trim()) + "' and sproj='" + SqlLiteral(subcode.Trim()) + "'";
			mySQL = new ModifyDB(prjcode, lal_LogData);
			rint = mySQL.DBUpd(updStr);
			// A zero result from the update is taken as no matching row, so the same ModifyDB
			// inserts one already locked, with cmp_no empty, the value UpdItem filters on.
			if(rint == 0)
			{
					updStr = "insert subProject (cmp_no,projectCode,sproj,flag," +
						"mainCode,mainCName,projectNameC,projectNameE,projectAddress) " +
						" values ('','" + SqlLiteral(prjcode.Trim()) + "','" + SqlLiteral(subcode.Trim()) + "','Y','" +
						SqlLiteral(ps_mainCode) + "','" + SqlLiteral(ps_mainCName) + "','" + SqlLiteral(ps_projectNameC) + "','"	+
						SqlLiteral(ps_projectNameE) + "','" + SqlLiteral(ps_projectAddress) + "')";
					rint =mySQL.DBUpd(updStr);
      }

			mySQL = null;
			return rint;
		}
        // Function: 列出 項目檔符合條件 的所有欄位資料
        public DataTable ListItem(string WhereStr , string prjcode)
        {
            string selStr;
            DataTable mDt;
            ModifyDB mySQL;

            // WhereStr is appended verbatim after the project filter, so any values in it must
            // already be quoted and escaped by the caller; a blank string lists every sub-item of
            // the project, and null throws on Trim.
            selStr = "Select * from subProject where projectCode='" + SqlLiteral(prjcode.Trim()) + "' ";
            if(WhereStr.Trim().Length > 0)
                selStr = selStr + " and " + WhereStr;

            selStr = selStr + " order by sproj";
            mySQL = new ModifyDB(prjcode,lal_LogData);
            mDt = mySQL.DBList(selStr);
            mySQL = null;
            return mDt;
        }

        // Function: 列出 副項工程工項檔(subProject) 所有欄位資料  2007.6.19
        public DataTable ListItem(string WhereStr)
        {
            string selStr;
            DataTable mDt;
            ModifyDB mySQL;

            // Joins on projectCode only, so a project appears once per subProject row, or once
            // with a null flag when it has none; WhereStr becomes the whole WHERE clause and must
            // qualify clashing names such as projectCode with a. or b.
            selStr = "SELECT a.*, b.flag AS flag " +
			" FROM pubProject a LEFT OUTER JOIN subProject b " +
			" ON a.projectCode = b.projectCode " ;
            if(WhereStr.Trim().Length > 0)
                selStr = selStr + " where " + WhereStr;

            selStr = selStr + " order by a.projectCode";

            // The query spans all projects, so ModifyDB gets an empty project code.
            mySQL = new ModifyDB("",lal_LogData);
            mDt = mySQL.DBList(selStr);
            mySQL = null;
            return mDt;
        }

        // Function  刪除副項工項目檔and相關連的明細檔
        public int DeleItem(string subcode , string prjcode)
        {
			int rtn;
            ModifyDB mySQL;

            mySQL = new ModifyDB(prjcode, lal_LogData);
			OleDbCommand myOleDbCommand = new OleDbCommand();
			// Six DELETE statements go out as one command text separated by carriage returns:
			// subProject first, then the detail tables, two of which name the project column
			// project instead of projectCode.
			myOleDbCommand.CommandText =  "Delete subProject where projectCode=? and sproj=?" + '\r';
			myOleDbCommand.CommandText += "Delete SubItemA where projectCode=? and sproj=?" + '\r';
			myOleDbCommand.CommandText += "Delete SubItemB where projectCode=? and sproj=?" + '\r';
			myOleDbCommand.CommandText += "Delete SubItemC where projectCode=? and sproj=?" + '\r';
			myOleDbCommand.CommandText += "Delete subacc where project=? and sproj=?" + '\r';
			myOleDbCommand.CommandText += "Delete submfq where project=? and sproj=?" + '\r';
			// OleDb binds ? markers by position, so each pass adds one prjcode/subcode pair in
			// statement order: i=0 gives ?P1 and ?P2 for the subProject delete, and i=5 gives ?P11
			// and ?P12 for submfq. The loop count must match the number of statements.
			for(int i = 0; i < 6; i++)
			{
				myOleDbCommand.Parameters.Add(new OleDbParameter("?P" + (i * 2 + 1).ToString(), OleDbType.VarChar)).Value = prjcode.Trim();
				myOleDbCommand.Parameters.Add(new OleDbParameter("?P" + (i * 2 + 2).ToString(), OleDbType.VarChar)).Value = subcode.Trim();
			}
			rtn = mySQL.DBCmd(myOleDbCommand);

            return rtn;
        }
        //  功用: 增加
        public int InseItem()
        {
            int rtn = 0;
            string selStr;
            ModifyDB mySQL;
            int sCount;

            selStr = "select count(*) from subProject where projectCode='" + SqlLiteral(ps_prjcode.Trim()) + "' and sproj='" + SqlLiteral(ps_subcode.Trim()) + "'";
            mySQL = new ModifyDB(ps_prjcode.Trim(), lal_LogData);
            // The insert runs only when no row has this project code and sproj; otherwise nothing
            // is written and -2 is returned.
            sCount = mySQL.DBCount(selStr);

            if(sCount == 0)
            {
                string insFld;
                string insFldData;
                int insNum ;
                OleDbCommand myCommand;
                OleDbParameter myParm;

                insFld = "";
                insFldData = "";
                insNum = 1;
                myCommand = new OleDbCommand();

                
                // Each block appends a column name, a ? marker and a parameter in the same order,
                // because OleDb matches values to markers by position; the names ?P1 to ?P6 serve
                // only as labels.
                insFld += "projdes,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_subdesc.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "invoice_no,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_invoice.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "owner,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_owner.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "projectCode,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_prjcode.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "sproj,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_subcode.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "cmp_no,";
                insFldData += "?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                // cmp_no is stored empty, matching the insert in LockSproj and the cmp_no filter
                // in UpdItem.
                myParm.Value = "";
                myCommand.Parameters.Add(myParm);

                // Substring drops the trailing comma, giving insert into subProject
                // (projdes,invoice_no,owner,projectCode,sproj,cmp_no) values (?,?,?,?,?,?).
                selStr = "insert into subProject (" + insFld.Substring(0 , insFld.Length-1) + ") values (" + insFldData.Substring(0 , insFldData.Length-1) + ")";

                myCommand.CommandText = selStr;
                rtn = mySQL.DBCmd(myCommand);
                myCommand = null;
            }
            else
                rtn = -2;

            mySQL = null;
            return rtn;
        }

        //  功用: 更 新
        public int UpdItem()
        {
            int rtn = 0; 
            string selStr;
            ModifyDB mySQL;
            int sCount;

            selStr = "select count(*) from subProject where projectCode='" + SqlLiteral(ps_prjcode.Trim()) + "' and sproj='" + SqlLiteral(ps_subcode.Trim()) + "'";
            mySQL = new ModifyDB(ps_prjcode.Trim(), lal_LogData);
            sCount = mySQL.DBCount(selStr);

            // Only an exact single match is updated. With no row, InseItem inserts one; with
            // duplicates, InseItem's own count is nonzero, so sCount 2 ends as -2 and nothing
            // changes.
            if( sCount == 1 )
            {
                string insFld;
                int insNum ;
                OleDbCommand myCommand;
                OleDbParameter myParm;

                insFld = "";
                insNum = 1;
                myCommand = new OleDbCommand();

                insFld += "projdes=?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_subdesc.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "invoice_no=?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_invoice.Trim();
                myCommand.Parameters.Add(myParm);

                insFld += "owner=?,";
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_owner.Trim();
                myCommand.Parameters.Add(myParm);

                // The following parameters fill the WHERE markers, so they come after the three
                // SET values in the order projectCode, sproj, cmp_no.
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_prjcode.Trim();
                myCommand.Parameters.Add(myParm);

                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = ps_subcode.Trim();
                myCommand.Parameters.Add(myParm);

                // Binds to cmp_no=? in the WHERE clause: the empty cmp_no that InseItem writes.
                myParm = new OleDbParameter("?P" + insNum.ToString().Trim(),OleDbType.VarChar);
                insNum = insNum + 1;
                myParm.Direction = ParameterDirection.Input;
                myParm.Value = "";
                myCommand.Parameters.Add(myParm);

                // Only projdes, invoice_no and owner change; a row whose cmp_no is not empty
                // passes the count above but is not matched by this update.
                selStr = "Update subProject set " + insFld.Substring(0 , insFld.Length-1) + " where projectCode=? and sproj=? and cmp_no=? ";

                myCommand.CommandText = selStr;
                rtn = mySQL.DBCmd(myCommand);
                myCommand = null;
            }
            else
                rtn = this.InseItem();

            mySQL = null;
            return rtn;
        }
        // Function: 副目 UnLock
		public int UnLockSproj(string subcode , string prjcode)
		{
			string updStr;
			ModifyDB mySQL;
			int rint;

			// Clears the flag to an empty string instead of deleting the row, and unlike LockSproj
			// inserts nothing when the row is missing; IsCanUnLockSproj is not called here.
			updStr = "Update subProject set flag='' where projectCode='" + SqlLiteral(prjcode.Trim()) + "' and sproj='" + SqlLiteral(subcode.Trim()) + "'";
			mySQL = new ModifyDB(prjcode, lal_LogData);
			rint =mySQL.DBUpd(updStr);
			mySQL = null;
			return rint;

		}

        // 副項工程 Lock 檢核
        private bool  IsAlreadyLock(string subcode , string prjcode)
        {
            bool rBln = false;
            string selStr;
            ModifyDB mD;
            int rCount;
            
            // Same locked-row count as ChkLock, but read through DBCount and reduced to true for
            // any count above zero.
            selStr = "Select Count(*) From subProject Where flag='Y' and projectCode='" + SqlLiteral(prjcode.Trim()) + "' and sproj='" + SqlLiteral(subcode.Trim()) + "'";
            mD = new ModifyDB(prjcode, lal_LogData);
            rCount = mD.DBCount(selStr);
            mD = null;

            if(rCount > 0)  rBln = true;
            return rBln;

        }

        // 副項工程 Unlock  - UnLock 必須檢核是否已有請款,變更...
        //         1.Unlock 必須先檢核是否已Lock
        //         2.檢查是否已有變更工程或請款資料
        public bool IsCanUnLockSproj(string subcode , string prjcode)
        {

            // rBln starts true and only a found change or billing record turns it false; an
            // unlocked sub-item returns false before either table is read.
            bool rBln = true;
            int rCount = 0;

            // 是否為 Flag='Y'
            if(! IsAlreadyLock(subcode , prjcode) ) return false;

            string selStr;
            ModifyDB mD;
            // 變更工程資料
            selStr = "Select Count(*) From subChgMain where projectCode='" + SqlLiteral(prjcode.Trim()) + "' and sProj='" + SqlLiteral(subcode.Trim()) + "'";
            mD = new ModifyDB(prjcode, lal_LogData);
            rCount = rCount + mD.DBCount(selStr);

            // Billing rows are counted only when no change records exist, since either kind alone
            // refuses the unlock; subAcc rows with a queue of 9999 or more are not counted.
            if(rCount <= 0)
            {
                // 請款資料
           	  selStr = "Select Count(*) From subAcc where project='" + SqlLiteral(prjcode.Trim()) + "' and sProj='" + SqlLiteral(subcode.Trim()) + "' and queue < 9999";
            	mD = new ModifyDB(prjcode, lal_LogData);
            	rCount = rCount + mD.DBCount(selStr);
            }
            mD = null;
            if( rCount > 0) rBln = false;
            return rBln;

        }
    }
}
