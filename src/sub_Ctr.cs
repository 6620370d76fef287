/*
 * Keeps the item rows of one sub-budget (SubItemA, with its link table SubItemB and rate-band
 * table SubItemC) in an OLE DB database. It deletes, inserts and updates single rows, copies items
 * and their cost breakdowns from the project budget, and recomputes roll-up amounts. The public
 * ps_ fields act as one shared row buffer: callers, and the copy and total methods themselves,
 * fill them and then call InseItem or UpdItem, which read them. A value left from an earlier call
 * is therefore written again unless it is reset. ReTotal and ReTotal1 write each recomputed row
 * back through UpdItem, while ReTotal2, ReSetRate and ReSetAmount only change the DataTable passed
 * in.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
namespace Cylalor
{
	/// <summary>
	/// Works on the items of a single sub-project, identified by projectCode and sProj. Within it,
	/// an item is keyed by sNo, while PrintNo holds its outline position. The total methods find a
	/// row's children by PrintNo segments of 4 characters.
	/// </summary>
	public class sub_Ctr
	{
		/// <summary>
		/// The ps_ fields are strings even for numeric columns; InseItem and UpdItem convert them
		/// with PubTools.Str2Int or Str2Double when they build parameters. UpdItem reads a null
		/// field as "leave unchanged", while InseItem trims most fields and so needs them set.
		/// </summary>
		public string ps_prjcode;
        public string ps_subcode;
        public string ps_sno;
        public string ps_printno;
        public string ps_pubcode;
        public string ps_itemno;
        public string ps_levelno;
        public string ps_cname;
        public string ps_ename;
        public string ps_unitname;
        public string ps_kind;
        public string ps_cost;
        public string ps_qty;
        public string ps_amount;
        public string ps_memo;
        public string ps_setdecimal;
        public string ps_mrate;
        public string ps_lrate;
        public string ps_erate;
        public string ps_wrate;
        public string ps_eunit;
        public string ps_rate;
        public string ps_share;  //是否與下級項目合併
        public string ps_dsctlock; // 單價鎖定，在轉檔及鎖單價時需保留
        public string ps_Formula;// 計算公式
        /// <summary>
        /// Only InseItem writes this value; UpdItem has no cylalorCode block, so an update never
        /// changes that column.
        /// </summary>
        public string ps_CylalorCode;
        public string ps_CostDec;// 單價小數設定
        public string ps_AmtDec;// 複價小數設定
        /// <summary>
        /// CopyBudMrsItem passes this to ReSet2Mrs.InputDataSet as the target kind. Nothing in this
        /// class assigns it, so the caller must set it before CopyBudItem runs.
        /// </summary>
        public string ps_srckind;

        /// <summary>
        /// Progress counters used by CopyBudItem. It sets ps_Max to the row count plus ten percent
        /// and resets the other two to 0. It then steps ps_CurrentProgress once per input row and
        /// once more at the end.
        /// </summary>
        public int ps_Max = 0;
		public int ps_Min = 0;
		public int ps_CurrentProgress = 0;

		/// <summary>
		/// Log data passed to every ModifyDB and helper object. CopyBudMrsItem also reads its first
		/// element, so the list must hold at least one entry for that call.
		/// </summary>
		private ArrayList lal_LogData;
		public sub_Ctr(ArrayList  LogData)
		{
			this.lal_LogData = LogData;
		}
        /// <summary>
        /// 刪除預算書項目
        /// </summary>
        /// <param name="subcode">
        /// 子預算書代碼
        /// </param>
        /// <param name="prjcode">
        /// 案號
        /// </param>
        /// <returns>
        /// 刪除筆數
        /// </returns>
        public int DeleItemAll(string subcode, string prjcode)
        {
            // Builds one batch of six DELETE statements separated by carriage returns and runs it
            // with a single DBDele call. Each code is trimmed and its single quotes are doubled
            // before it goes into the SQL text.
            string uf_SqlStr = "";
            uf_SqlStr += " Delete SubItemA where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "'" + "\r";
            uf_SqlStr += " Delete SubItemB where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "'" + "\r";
            uf_SqlStr += " Delete SubItemC where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "'" + "\r";
            // The three SubProjMrs tables are filtered on projectCode alone, so all their rows for
            // the project are deleted, whatever subcode is passed.
            uf_SqlStr += " Delete SubProjMrsA where projectCode='" + prjcode.Trim().Replace("'", "''") + "'" + "\r";
            uf_SqlStr += " Delete SubProjMrsB where projectCode='" + prjcode.Trim().Replace("'", "''") + "'" + "\r";
            uf_SqlStr += " Delete SubProjMrsC where projectCode='" + prjcode.Trim().Replace("'", "''") + "'" + "\r";
            ModifyDB chg_Data = new ModifyDB(prjcode, lal_LogData);
            // The method returns the value that DBDele reports for the whole batch.
            int dele_Cnt = chg_Data.DBDele(uf_SqlStr);
            chg_Data = null;
            return dele_Cnt;
        }
		/// <summary>
		/// Deletes one item by its exact PrintNo within a sub-project. It removes the SubItemA row,
		/// every SubItemB link where the item is parent (ParentCode) or child (ItemCode), and the
		/// item's SubItemC rate bands. Rows whose PrintNo only begins with this value are not
		/// touched, so child items stay in SubItemA.
		/// </summary>
		public int DeleItem(string PrintNo,string subcode,string prjcode)
		{
			string uf_SqlStr="";
			uf_SqlStr+=" Delete SubItemA where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "' and PrintNo='"+PrintNo.Trim().Replace("'", "''")+"' " + "\r";
			uf_SqlStr+=" Delete SubItemB where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "' and ParentCode='"+PrintNo.Trim().Replace("'", "''")+"' " + "\r";
			uf_SqlStr+=" Delete SubItemB where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "' and ItemCode='"+PrintNo.Trim().Replace("'", "''")+"' " + "\r";
			uf_SqlStr+=" Delete SubItemC where projectCode='" + prjcode.Trim().Replace("'", "''") + "' and sproj='" + subcode.Trim().Replace("'", "''") + "' and PrintNo='"+PrintNo.Trim().Replace("'", "''")+"' " + "\r";
			ModifyDB chg_Data = new ModifyDB(prjcode,lal_LogData);
			int dele_Cnt=chg_Data.DBDele(uf_SqlStr);
			chg_Data=null;
			
			return dele_Cnt;
		}
		/// <summary>
		/// Inserts the ps_ fields as a new SubItemA row, but only when no row with the same
		/// projectCode, sProj and sNo exists. It returns the DBCmd result when it inserts, and -2
		/// when such a row is already there. ps_prjcode, ps_subcode and every field trimmed below
		/// must be non-null, or Trim throws.
		/// </summary>
		public int InseItem()
		{
			int iReturn = 0;
			// The existence check puts sNo into the SQL text after converting it with Str2Int; the
			// insert itself uses bound parameters.
			string uf_SqlStr = "select count(*) from subItemA where projectCode='" + ps_prjcode.Trim().Replace("'", "''") + "' and sproj='" + ps_subcode.Trim().Replace("'", "''") + "' and sno=" + PubTools.Str2Int(ps_sno).ToString();
            ModifyDB chg_Data = new ModifyDB(ps_prjcode.Trim(), lal_LogData);
            int Tmp = chg_Data.DBCount(uf_SqlStr);
			if (Tmp == 0)
			{
				string ls_SqlCols="";
				string ls_InserStr="";
				int i=1;
				// Column names and ? markers are collected in two parallel strings, and the
				// parameters are added in the same order. OLE DB binds ? markers by position, so
				// the order of the blocks below is the order of the values. All 28 array slots are
				// filled, so adding a column needs a larger array.
				OleDbCommand odrCmd = new OleDbCommand();
				OleDbParameter[] odrParams = new OleDbParameter[28];
				ls_SqlCols+="PrintNo,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_printno.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="pubcode,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Int(ps_pubcode);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;
				
				ls_SqlCols+="ItemNo,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_itemno.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="levelno,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Int(ps_levelno);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="cname,";
				ls_InserStr+="?,";
				// cname, unitname and memo are bound as VarWChar (Unicode text); the other text
				// columns are bound as VarChar.
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_cname.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="ename,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_ename.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="unitname,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_unitname.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="kind,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_kind.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="cost,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_cost.Trim());
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="qty,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_qty.Trim());
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="amount,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_amount.Trim());
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="memo,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_memo.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="setdecimal,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Int(ps_setdecimal.Trim());
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="mrate,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_mrate);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="lrate,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_lrate);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="erate,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_erate);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;
                
				ls_SqlCols+="wrate,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_wrate);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="eunit,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_eunit.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="rate,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Double(ps_rate);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="share,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_share.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;


				ls_SqlCols+="dsctlock,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_dsctlock.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				// The key columns come after the data columns. For an INSERT this order does not
				// matter, as long as each column name stays paired with its parameter.
				ls_SqlCols+="projectCode,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_prjcode.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="sProj,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_subcode.Trim();
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="sNo,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = PubTools.Str2Int(ps_sno);
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="cylalorCode,";
				ls_InserStr+="?,";
				// CylalorCode and Formula are stored as given, without Trim.
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar, 20);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_CylalorCode;
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="CostDec,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				// A null ps_CostDec or ps_AmtDec is stored as database NULL rather than converted.
				// CopyBudItem sets these fields to null when the budget column is blank.
				if(ps_CostDec != null)
					odrParams[i-1].Value = PubTools.Str2Int(ps_CostDec);
				else
					odrParams[i-1].Value = System.DBNull.Value;
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="AmtDec,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
				odrParams[i-1].Direction = ParameterDirection.Input;
				if(ps_AmtDec!=null)
					odrParams[i-1].Value = PubTools.Str2Int(ps_AmtDec);
				else
					odrParams[i-1].Value = System.DBNull.Value;
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;

				ls_SqlCols+="Formula,";
				ls_InserStr+="?,";
				odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar, 200);
				odrParams[i-1].Direction = ParameterDirection.Input;
				odrParams[i-1].Value = ps_Formula;
				odrCmd.Parameters.Add(odrParams[i-1]);
				i+=1;
                
                
				// Every piece ends with a comma, so Substring drops the last character of both
				// strings. All 28 blocks always run, so neither string is empty here.
				uf_SqlStr="insert into subItemA ("+ls_SqlCols.Substring(0,ls_SqlCols.Length-1)+") values ("+ls_InserStr.Substring(0,ls_InserStr.Length-1)+")";
				odrCmd.CommandText = uf_SqlStr;
				iReturn = chg_Data.DBCmd(odrCmd);
				odrCmd = null;

			}
			else iReturn = -2;
			chg_Data=null;
			return iReturn;
		}
		/// <summary>
		/// Updates the SubItemA row that matches ps_prjcode, ps_subcode and ps_sno, setting only
		/// the columns whose ps_ field is non-null. ps_prjcode and ps_subcode are trimmed for the
		/// count query, so they must be set.
		/// </summary>
		public int UpdItem()
		{
			int uf_return=0;
			string uf_SqlStr = "select count(*) from subItemA where projectCode='" + ps_prjcode.Trim().Replace("'", "''") + "' and sproj='" + ps_subcode.Trim().Replace("'", "''") + "' and sNo=" + PubTools.Str2Int(ps_sno).ToString();
            ModifyDB chg_Data = new ModifyDB(ps_prjcode.Trim(), lal_LogData);
            int Tmp = chg_Data.DBCount(uf_SqlStr);
			// With a count of exactly 1 it updates. With a count of 0, InseItem inserts a new row;
			// with a count of 2, InseItem finds rows on its own check and returns -2.
			if (Tmp == 1)
			{
				string ls_UpdStr="";
				int i=1;
				OleDbCommand odrCmd = new OleDbCommand();
				OleDbParameter[] odrParams = new OleDbParameter[28];
				// Each non-null field adds a "col=?," piece and a parameter, in the same order. At
				// least one of these fields must be non-null, because an empty list makes the
				// Substring below throw.
				if(ps_printno!=null)
				{
					ls_UpdStr+="PrintNo=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_printno.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_pubcode!=null)
				{
					ls_UpdStr+="pubcode=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_pubcode);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_itemno!=null)
				{
					ls_UpdStr+="ItemNo=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_itemno.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_levelno!=null)
				{
					ls_UpdStr+="levelno=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_levelno);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_cname!=null)
				{
					ls_UpdStr+="cname=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_cname.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_ename!=null)
				{
					ls_UpdStr+="ename=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_ename.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_unitname!=null)
				{
					ls_UpdStr+="unitname=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_unitname.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_kind!=null)
				{
					ls_UpdStr+="kind=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_kind.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_cost!=null)
				{
					ls_UpdStr+="cost=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_cost.Trim());
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_qty!=null)
				{
					ls_UpdStr+="qty=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_qty.Trim());
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_amount!=null)
				{
					ls_UpdStr+="amount=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_amount.Trim());
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_memo!=null)
				{
					ls_UpdStr+="memo=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarWChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_memo.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_setdecimal!=null)
				{
					ls_UpdStr+="setdecimal=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_setdecimal.Trim());
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_mrate!=null)
				{
					ls_UpdStr+="mrate=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_mrate);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_lrate!=null)
				{
					ls_UpdStr+="lrate=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_lrate);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_erate!=null)
				{
					ls_UpdStr+="erate=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_erate);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_wrate!=null)
				{
					ls_UpdStr+="wrate=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_wrate);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_eunit!=null)
				{
					ls_UpdStr+="eunit=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_eunit.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_rate!=null)
				{
					ls_UpdStr+="rate=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Double);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Double(ps_rate);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_share!=null)
				{
					ls_UpdStr+="share=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_share.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_dsctlock !=null)
				{
					ls_UpdStr+="dsctlock=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_dsctlock.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				// Unlike InseItem, a null CostDec or AmtDec here leaves the stored value unchanged
				// instead of writing NULL.
				if(ps_CostDec!=null)
				{
					ls_UpdStr+="CostDec=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_CostDec);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_AmtDec!=null)
				{
					ls_UpdStr+="AmtDec=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_AmtDec);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_Formula!=null)
				{
					ls_UpdStr+="Formula=?,";
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_Formula.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				// These values fill the positional WHERE markers, so ps_prjcode, ps_subcode and
				// ps_sno must not be null.
				if(ps_prjcode!=null)
				{
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_prjcode.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_subcode!=null)
				{
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.VarChar);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = ps_subcode.Trim();
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}
				if(ps_sno!=null)
				{
					odrParams[i-1] = new OleDbParameter("?P" + i.ToString().Trim(), OleDbType.Integer);
					odrParams[i-1].Direction = ParameterDirection.Input;
					odrParams[i-1].Value = PubTools.Str2Int(ps_sno);
					odrCmd.Parameters.Add(odrParams[i-1]);
					i+=1;
				}

				// The WHERE markers come last in the text, which matches the last three parameters
				// added. Example: with only ps_cost and ps_qty set, the parameters are cost, qty,
				// project, sub-project and sNo for "set cost=?,qty=? where projectCode=? and
				// sproj=? and sNo=?".
				uf_SqlStr = "Update subItemA set "+ls_UpdStr.Substring(0,ls_UpdStr.Length-1)+" where projectCode=? and sproj=? and sNo=? ";
				odrCmd.CommandText = uf_SqlStr ;
				uf_return = chg_Data.DBCmd(odrCmd);
				odrCmd = null;
			}
			else
				uf_return=InseItem();
			chg_Data = null;
			return uf_return;
		}
		/// <summary>
		/// 鍵結標準子目錄/子預算書項目關連表
		/// </summary>
		public int CopyBudItem(DataTable DT_sNoCode,string subcode,string prjcode)
		{
			// For each sNo in DT_sNoCode, finds the budItemA row of the same project, loads it
			// into the ps_ fields and inserts it with InseItem. It then copies the cost breakdowns
			// of the copied pubCodes through CopyBudMrsItem. The return value adds up the InseItem
			// results, so each row already present adds -2.
			int CopyCnt = 0;
            pubDecimal l_pubDec = new pubDecimal(lal_LogData);
            // Get_SetDec returns the project's decimal settings. Here, entry 0 rounds qty, entry 1
            // rounds cost and entry 2 rounds amount.
            ArrayList rs_SetDec = l_pubDec.Get_SetDec(prjcode.Trim());
            l_pubDec = null;

			// All budget items of the project are read once, and the loop narrows them for each
			// sNo with a RowFilter instead of running one query per row.
			string SqlStr = "Select * from budItemA where projectCode='"+prjcode.Trim().Replace("'", "''")+"' ";
            ModifyDB l_Sql = new ModifyDB(prjcode, lal_LogData);
            DataTable MyTable = l_Sql.DBList(SqlStr);
            l_Sql = null;
			DataView srcDV = MyTable.DefaultView;

            // Collects the pubCode of each row that is actually copied. A requested sNo with no
            // budget row adds nothing, so CopyBudMrsItem only sees items that were copied.
            DataTable dgTable = new DataTable();
            dgTable.Columns.Add("pubCode", System.Type.GetType("System.String"));

			// Example: 50 requested rows give ps_Max = 50 + 5 = 55. The int cast drops fractions,
			// so 9 rows give 9 + 0 = 9.
			this.ps_Max= DT_sNoCode.Rows.Count + (int)(DT_sNoCode.Rows.Count*0.1);
			this.ps_Min = 0;
			this.ps_CurrentProgress=0;
			// A budget memo may carry this note, which marks the unit price as a fixed one set by
			// the owner. It is removed below so that the copied memo keeps only the rest of the
			// text.
			string Chk_Memo = "*注意：此工項單價為業主所定之固定單價";
			string Chk_Memo1 = "";
			foreach(DataRow dr in DT_sNoCode.Rows)
			{
				this.ps_CurrentProgress++;
				// The sno value is placed in the filter without quotes, so it must be numeric
				// text. When several budget rows match, only the first row in view order is used.
				srcDV.RowFilter = "sNo=" + dr["sno"].ToString();
				if(srcDV.Count>=1)
				{
                    Chk_Memo1 = srcDV[0]["memo"].ToString().Trim();
                    // When other text comes before the note, the ", note" form is removed; when
                    // the memo is only the note, it becomes empty. Example: "A,note" becomes "A",
                    // and "note" becomes "".
                    if (Chk_Memo1.IndexOf(Chk_Memo) > -1)
                    {
                        if (Chk_Memo1.Length > Chk_Memo.Length)
                            Chk_Memo1 = Chk_Memo1.Replace("," + Chk_Memo, "");
                        else
                            Chk_Memo1 = Chk_Memo1.Replace(Chk_Memo, "");
                    }

					this.ps_prjcode = prjcode.Trim();
                    this.ps_subcode = subcode.Trim();
					// sno and pubcode pass through Str2Int and back to text, so they are stored in
					// integer form. The other text columns are copied as read.
					this.ps_sno=PubTools.Str2Int(srcDV[0]["sno"].ToString()).ToString();
					this.ps_pubcode =PubTools.Str2Int(srcDV[0]["pubcode"].ToString()).ToString();
					this.ps_printno = srcDV[0]["printno"].ToString().Trim();
					this.ps_itemno = srcDV[0]["itemno"].ToString();
					this.ps_levelno = srcDV[0]["levelno"].ToString();
					this.ps_cname = srcDV[0]["cname"].ToString();  
					this.ps_ename = srcDV[0]["ename"].ToString();
					this.ps_unitname = srcDV[0]["unitname"].ToString();
					this.ps_eunit = srcDV[0]["eunit"].ToString();
					this.ps_kind = srcDV[0]["kind"].ToString();
                    this.ps_memo = Chk_Memo1;
                    // ARound gets the raw column text and the decimal setting. The amount is
                    // rounded as read from the budget; it is not recomputed from the rounded cost
                    // and qty.
                    this.ps_cost = PubTools.ARound(srcDV[0]["cost"].ToString(), rs_SetDec[1].ToString()).ToString();
                    this.ps_qty = PubTools.ARound(srcDV[0]["qty"].ToString(), rs_SetDec[0].ToString()).ToString();
                    this.ps_amount = PubTools.ARound(srcDV[0]["amount"].ToString(), rs_SetDec[2].ToString()).ToString();
					// setdecimal and the rate columns pass through Str2Decimal here; InseItem
					// later parses their text again with Str2Int or Str2Double.
					this.ps_setdecimal = PubTools.Str2Decimal(srcDV[0]["setdecimal"].ToString()).ToString();
					this.ps_mrate = PubTools.Str2Decimal(srcDV[0]["mrate"].ToString()).ToString();
					this.ps_lrate = PubTools.Str2Decimal(srcDV[0]["lrate"].ToString()).ToString();
					this.ps_erate = PubTools.Str2Decimal(srcDV[0]["erate"].ToString()).ToString();
					this.ps_wrate = PubTools.Str2Decimal(srcDV[0]["wrate"].ToString()).ToString();
					this.ps_rate = PubTools.Str2Decimal(srcDV[0]["rate"].ToString()).ToString();
					this.ps_Formula = srcDV[0]["Formula"].ToString();
					this.ps_share = srcDV[0]["share"].ToString();
					this.ps_dsctlock = srcDV[0]["dsctlock"].ToString();
					this.ps_CylalorCode=srcDV[0]["cylalorCode"].ToString();
					// A blank CostDec or AmtDec becomes null, and InseItem then stores database
					// NULL instead of 0.
					if(srcDV[0]["CostDec"].ToString()!="")
						this.ps_CostDec = srcDV[0]["CostDec"].ToString();
					else
						this.ps_CostDec = null;
					if(srcDV[0]["AmtDec"].ToString()!="")
						this.ps_AmtDec=srcDV[0]["AmtDec"].ToString();
					else
						this.ps_AmtDec= null;
					// Every field that InseItem reads has just been set from this budget row, so
					// no value from an earlier row carries over into the insert.
					CopyCnt += InseItem();
                    DataRow dg_Row = dgTable.NewRow();
                    dg_Row["pubCode"] = srcDV[0]["pubcode"].ToString();
                    dgTable.Rows.Add(dg_Row);

				}
				// DoEvents lets the window process pending messages between rows during a long
				// copy.
				Application.DoEvents();
			}
            // Runs once, after the loop, with every copied pubCode; the last progress step below
            // covers this stage.
            CopyBudMrsItem(prjcode, dgTable);

            this.ps_CurrentProgress++;
            Application.DoEvents();
			return CopyCnt;
		}
        /// <summary>
        /// Copies the cost breakdown of the listed pubCodes from the budget side into the kind
        /// named by ps_srckind. ReSet2Mrs.GetDataSet reads them with source "BUD", and InputDataSet
        /// writes them to the same database.
        /// </summary>
        public void CopyBudMrsItem(string sProjectCode, DataTable srcDT)
        {
            ArrayList m_logdata = new ArrayList();
            m_logdata.Clear();
            // The log list for this step holds the caller's first log entry plus the label 契約項目複製
            // (contract item copy). No other entries of lal_LogData are passed on.
            m_logdata.Add(this.lal_LogData[0]);
            m_logdata.Add("契約項目複製");

            // This ModifyDB is built with an empty project code only to read ls_UseDataBase, which
            // is the database name passed to ReSet2Mrs.
            ModifyDB l_Sql = new ModifyDB("", lal_LogData);
            string sDataBase = l_Sql.ls_UseDataBase;
            Cylalor.ReSet2Mrs Re_Mrs = new Cylalor.ReSet2Mrs(m_logdata);
            DataSet MrsDS = Re_Mrs.GetDataSet(sDataBase, "BUD", sProjectCode, srcDT, 1);
            Re_Mrs.InputDataSet(sDataBase, ps_srckind, sProjectCode, MrsDS, 1, "");
        }
		/// <summary>
        /// 由mrs重取成本
		/// </summary>
        public int ReBudCost(string subcode, string prjcode)
        {
            // Refreshes sub-project unit costs from the project budget. Each sub item whose sNo
            // exists in the budget takes the budget cost rounded with setting 1 and keeps its own
            // qty. Its amount becomes cost × qty rounded with setting 3, and the row is written
            // through UpdItem. The matching cost-breakdown rows are updated afterwards. The method
            // returns the sum of the UpdItem results.
            int UpdCnt = 0;
            pubDecimal l_pubDec = new pubDecimal(lal_LogData);
            ArrayList rs_SetDec = l_pubDec.Get_SetDec(prjcode.Trim());
            l_pubDec = null;

            // The sub-project's current items as ListItem returns them; only sNo and Qty are read
            // from them below.
            DataTable subDT = this.ListItem("", subcode.Trim(), prjcode.Trim(), rs_SetDec);

            ItemA l_ItemA = new ItemA(lal_LogData);
            l_ItemA.ps_srckind = "bud";
            // Budget items of the project, read through ItemA with source kind "bud".
            DataTable budDT = l_ItemA.ListItem("", prjcode.Trim());
            l_ItemA = null;
            
            // One MrsBaseA for the sub side is reused for every item, and its cylalorCode and cost
            // are overwritten before each of its UpdItem calls.
            MrsBaseA l_MrsBaseA = new MrsBaseA("", lal_LogData);
            l_MrsBaseA.ps_srckind = "sub";
            l_MrsBaseA.ps_projectcode = prjcode.Trim();

            
            DataView budDV = budDT.DefaultView;
            // Find searches on the sort key, so this Sort must stay on sNo. Find returns -1 when
            // an sNo has no budget row, and that sub item is skipped.
            budDV.Sort = "sNo";
            
            foreach (DataRow dr in subDT.Rows)
            {
                string sNo=dr["sNo"].ToString();
                int fIdx = budDV.Find(sNo);
                if (fIdx > -1)
                {

                    // Only the key, cost, qty and amount are set here. UpdItem also writes every
                    // other ps_ field that is still non-null from an earlier call on this
                    // instance.
                    this.ps_prjcode = prjcode.Trim();
                    this.ps_subcode = subcode.Trim();
                    this.ps_sno = dr["sno"].ToString();

                    this.ps_cost = PubTools.ARound(budDV[fIdx]["cost"].ToString(), rs_SetDec[1].ToString()).ToString();
                    this.ps_qty = dr["Qty"].ToString();
                    // Example: a budget cost of 250 and a sub Qty of 12 give an amount of 3000
                    // before rounding with setting 3.
                    this.ps_amount = PubTools.ARound(PubTools.Str2Double(this.ps_cost) * PubTools.Str2Double(this.ps_qty), PubTools.Str2Int(rs_SetDec[3].ToString())).ToString();
                    UpdCnt += this.UpdItem();
                    // The breakdown cost is updated only for budget items whose cylalorCode is not
                    // blank.
                    if (budDV[fIdx]["cylalorCode"].ToString().Trim().Length > 0)
                    {
                        l_MrsBaseA.ps_cylalorCode = budDV[fIdx]["cylalorCode"].ToString().Trim();
                        l_MrsBaseA.ps_cost = PubTools.ARound(budDV[fIdx]["cost"].ToString(), rs_SetDec[1].ToString()).ToString();
                        l_MrsBaseA.UpdItem();
                    }
                }
            }
            l_MrsBaseA = null;

            string uf_SqlStr = "";
            // Both UPDATE statements run as one batch in a single DBUpd call, with a carriage
            // return between them.
            ModifyDB chg_Data = new ModifyDB("", lal_LogData);   
            // After the item loop, unit costs in both Mrs tables are overwritten from the budget,
            // matched on project, cylalorCode or parentCode, and pubCode.
            uf_SqlStr += "Update SubProjMrsA set Cost = budProjMrsA.Cost "
                + "from SubProjMrsA inner join budProjMrsA On SubProjMrsA.projectCode = budProjMrsA.projectCode"
                + " and SubProjMrsA.cylalorCode = budProjMrsA.cylalorCode"
                + " and SubProjMrsA.pubCode = budProjMrsA.pubCode "
                + "where SubProjMrsA.projectCode = '"+prjcode.Trim().Replace("'", "''")+"'"+ "\r";
            uf_SqlStr += "Update SubProjMrsB set Cost = budProjMrsB.Cost "
                + "from SubProjMrsB inner join budProjMrsB On SubProjMrsB.projectCode = budProjMrsB.projectCode"
                + " and SubProjMrsB.parentCode = budProjMrsB.parentCode"
                + " and SubProjMrsB.pubCode = budProjMrsB.pubCode "
                + "where SubProjMrsB.projectCode = '" + prjcode.Trim().Replace("'", "''") + "'";
            chg_Data.DBUpd(uf_SqlStr);
            chg_Data = null;
            return UpdCnt;
        }
		/// <summary>
		/// Lists the sub-project's items with ListItem and reads the total from them with
		/// GetAmount(DataTable).
		/// </summary>
		public double GetAmount(string subcode,string prjcode)
		{
			double uf_Amount=0;
			DataTable MyTable=this.ListItem("",subcode,prjcode,lal_LogData);
			uf_Amount=GetAmount(MyTable);
			return uf_Amount;
		}
		/// <summary>
		/// Scans from the last row backwards and returns the Amount of the first row that either
		/// has a trimmed PrintNo of 32 nines, or has Kind Z and a 4-character PrintNo. Setting i to
		/// -1 ends the loop, and with no such row the result is 0.
		/// </summary>
		public double GetAmount(DataTable tmp)
		{
			string uf_Amount="0";
			for (int i=tmp.Rows.Count;i>0;i--)
			{
				DataRow dr=tmp.Rows[i-1];
				// Example: in a table sorted by PrintNo, as ListItem returns it, a 32-nine
				// grand-total row comes after the other rows and is found first. Without one, the
				// last 4-character Z row is used.
				if(dr["PrintNo"].ToString().Trim()=="".PadLeft(32,'9'))
				{
					uf_Amount=dr["Amount"].ToString();
					i=-1;
				}
				else if(dr["Kind"].ToString().ToUpper()=="Z" && dr["PrintNo"].ToString().Trim().Length==4)
				{
					uf_Amount=dr["Amount"].ToString();
					i=-1;
				}
			}
			return PubTools.Str2Double(uf_Amount);
		}
		/// <summary>
		/// Reads the sub-project's items with ListItem and passes them to GetOldAmount(DataTable).
		/// </summary>
		public double GetOldAmount(string subcode,string prjcode)
		{
			double uf_Amount=0;
			DataTable MyTable=this.ListItem("",subcode,prjcode,lal_LogData);
			uf_Amount=GetOldAmount(MyTable);
			return uf_Amount;
		}
		/// <summary>
		/// Uses the same search as GetAmount but returns the preCost column of the total row, so
		/// the table must contain that column.
		/// </summary>
		public double GetOldAmount(DataTable tmp)
		{
			string uf_Amount="0";
			for (int i=tmp.Rows.Count;i>0;i--)
			{
				DataRow dr=tmp.Rows[i-1];
				if(dr["PrintNo"].ToString().Trim()=="".PadLeft(32,'9'))
				{
					uf_Amount=dr["preCost"].ToString();
					i=-1;
				}
				else if(dr["Kind"].ToString().ToUpper()=="Z" && dr["PrintNo"].ToString().Trim().Length==4)
				{
					uf_Amount=dr["preCost"].ToString();
					i=-1;
				}
			}
			return PubTools.Str2Double(uf_Amount);
		}
		/// <summary>
		/// Copies the project's budget links (BudItemB) and rate bands (BudItemC) into SubItemB and
		/// SubItemC under the given sub-project code, in one batch. Existing rows are not deleted
		/// first; DeleItemAll is the method here that clears them.
		/// </summary>
		public void ReSet_ItemB_and_ItemC(string subcode,string prjcode)
		{
			string uf_SqlStr;
			// The budget tables have no sub-project column, so the code is supplied as a constant
			// ? column in each SELECT. The two markers are filled in order by the two subcode
			// arguments.
			uf_SqlStr="insert into SubItemB (ProjectCode,Sproj,ParentCode,ItemCode) "
				+" select ProjectCode,? as Sproj,ParentCode,ItemCode from BudItemB "
				+" where ProjectCode='"+prjcode.Trim().Replace("'", "''")+"' " +"\r";
			uf_SqlStr+="insert into SubItemC (ProjectCode,Sproj,PrintNo,Down,Up,Rate) "
				+" select ProjectCode,? as Sproj,PrintNo,Down,Up,Rate from BudItemC "
				+" where ProjectCode='"+prjcode.Trim().Replace("'", "''")+"' " ;
            ModifyDB chg_Data = new ModifyDB(prjcode, lal_LogData);
			// The links and bands belong to the sub-project they are copied to.
			chg_Data.DBCmd(ModifyDB.Command(uf_SqlStr, subcode.Trim(), subcode.Trim()));
			chg_Data = null;
		}
		/// <summary>
		/// Lists a sub-project's items ordered by PrintNo. It adds the budget qty, cost and amount
		/// of the same sNo (BudQty, BudCost, BudAmount), plus CylalorCode and Analysis from
		/// SubProjMrsA matched on pubCode. The left joins keep items that have no budget or
		/// breakdown row, with nulls in those columns.
		/// </summary>
		public DataTable ListItem(string WhereStr,string subcode,string prjcode,ArrayList Set_Dec)
		{
			string SqlStr =  "select a.*,b.qty as BudQty,b.cost as BudCost,b.Amount as BudAmount, " 
							+ " c.CylalorCode as CylalorCode, c.Analysis as Analysis " 
							+ " from SubItema a left outer join BudItemA b " 
							+ " on a.ProjectCode = b.ProjectCode and a.sNo = b.sNo " 
							+ " Left Join SubProjMrsA c " 
							+ " on a.ProjectCode = c.ProjectCode and a.pubCode = c.pubCode " 
							+ " where a.ProjectCode = '"+prjcode.Trim().Replace("'", "''")
							+ "' and a.sProj = ? " ;
			// WhereStr is appended as raw SQL.
			if(WhereStr.Trim().Length > 0)
				SqlStr=SqlStr+" and "+WhereStr;
            SqlStr += " order by a.printno";
            ModifyDB l_Sql = new ModifyDB(prjcode, lal_LogData);
            // sProj is bound as the parameter, while the project code goes into the text with its
            // quotes doubled.
            DataTable MyTable = l_Sql.DBList(ModifyDB.Command(SqlStr, subcode.Trim()));
            l_Sql = null;
			return MyTable;
		}
		/// <summary>
		/// Recomputes every amount of the sub-project in four passes over the table and writes each
		/// changed row to SubItemA through UpdItem right away. The passes handle leaf items, then B
		/// and Z totals, then F and S items, then B and Z again so that they include the F and S
		/// results. The B, Z, F and S sums are read from subitema, so each pass depends on the
		/// writes of the passes before it. The method returns the same table with its cells
		/// changed.
		/// </summary>
		public DataTable ReTotal(DataTable ldt_mytable,string subcode,string prjcode)
		{
			double m_amount=0;

		#region 檢查必要欄位
			// W and L rows get amount = qty × cost rounded to 2 places; double.Parse throws if
			// either cell is blank or not a number. B rows are reset to qty 1, cost 0 and amount 0
			// before they are summed later. Example: qty 12.5 and cost 80 give 1000.
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				switch(dr["kind"].ToString().Trim().ToUpper())
				{
					case "W" :
					{
						double old_qty=0;
						double old_cost=0;
						double new_amt=0;
						old_qty = double.Parse(dr["qty"].ToString());
						old_cost = double.Parse(dr["cost"].ToString());
						new_amt = PubTools.ARound(old_qty * old_cost,2);
						dr["amount"] = new_amt;
						m_amount += new_amt;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=old_qty.ToString();
						this.ps_cost = old_cost.ToString();
						this.ps_amount = new_amt.ToString();
						UpdItem();
						break;
					}
					case "L" :
					{
						double old_qty=0;
						double old_cost=0;
						double new_amt=0;
						old_qty = double.Parse(dr["qty"].ToString());
						old_cost = double.Parse(dr["cost"].ToString());
						new_amt = PubTools.ARound(old_qty * old_cost,2);
						dr["amount"] = new_amt;
						m_amount += new_amt;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=old_qty.ToString();
						this.ps_cost = old_cost.ToString();
						this.ps_amount = new_amt.ToString();
						UpdItem();
						break;
					}
					case "B" :
						dr["amount"] = 0;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty="1";
						this.ps_cost="0";
						this.ps_amount="0";
						UpdItem();
						break;
					case "F" :
						break;
					case "Z" :
						break;
				}
			}
			#endregion
		#region 計算金額
			ModifyDB chg_Data = new ModifyDB(prjcode.ToString(),lal_LogData);
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				switch(dr["kind"].ToString().Trim().ToUpper())
				{
					case "B" :
					
						string uf_PrintNo = dr["printno"].ToString().Trim();
						// A B row's amount is the sum of every non-B, non-Z row whose PrintNo
						// starts with its own, at any depth. A failed or empty sum leaves 0, and a
						// negative sum is raised to 0.
						string uf_SqlStr="select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and printno like '"+uf_PrintNo.Replace("'", "''")+"%' and upper(kind) <>'B' and upper(kind) <>'Z'";
						double uf_Amount = 0;
						try{ uf_Amount = double.Parse(chg_Data.DBGetValue(uf_SqlStr)); }catch{}
						if(uf_Amount<0) uf_Amount=0;
						dr["amount"] = uf_Amount;
						dr["qty"]=1;
						dr["cost"]=uf_Amount;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_Amount.ToString();
						this.ps_amount =uf_Amount.ToString();
						UpdItem();
						break;
					
					case "Z" :
					
						string uf_SqlStrZ = "";
						// A Z row whose PrintNo starts with 9999 totals all rows with a
						// 4-character PrintNo, of any kind. Any other Z row drops its last 4
						// characters and sums the non-B, non-Z rows under that prefix; for
						// example, "00030009" sums under "0003". A PrintNo shorter than 4
						// characters makes Substring throw.
						if(dr["printno"].ToString().Trim().Substring(0,4)=="9999")
							uf_SqlStrZ= "select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and len(rtrim(printno))=4";
						else
						{
							string uf_PrintNo1 = dr["printno"].ToString().Trim().Substring(0,dr["printno"].ToString().Trim().Length-4);
							uf_SqlStrZ = "select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and printno like '"+uf_PrintNo1.Replace("'", "''")+"%' and upper(kind) <>'B' and upper(kind) <>'Z'";
						}
						double uf_AmountZ=0;
						try
						{ 
							uf_AmountZ = double.Parse(chg_Data.DBGetValue(uf_SqlStrZ)); 
						}
						catch{}
						if(uf_AmountZ<0) uf_AmountZ=0;
						dr["amount"] = uf_AmountZ;
						dr["qty"]=1;
						dr["cost"]=uf_AmountZ;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_AmountZ.ToString();
						this.ps_amount =uf_AmountZ.ToString();
						UpdItem();
						break;
				}
			}
		#endregion
		#region 小計
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				switch(dr["kind"].ToString().Trim().ToUpper())
				{
					case "F" :
					
						string uf_PrintNo = dr["printno"].ToString().Trim();
						// F and S rows sum the amounts of their children as listed in the budget
						// link table buditemb (ParentCode = this PrintNo, ItemCode = child
						// PrintNo), not by PrintNo prefix.
						string uf_SqlStrF="select sum(amount) from subitema a right outer join buditemb b "
							+ " on a.projectcode=b.projectcode and a.printno=b.itemcode "
							+ "where a.projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and b.parentcode='"+uf_PrintNo.Replace("'", "''")+"'";
						double uf_Amount = 0;
						try{ uf_Amount = double.Parse(chg_Data.DBGetValue(uf_SqlStrF)); }catch{}
						if(uf_Amount<0) uf_Amount=0;
						double uf_Rate = 0;
						try{ uf_Rate = double.Parse(dr["rate"].ToString()); }catch{}
						if(uf_Rate<0) uf_Rate=0;
						// An F row takes its own rate as a percentage of that sum, rounded to 2
						// places. Example: children totalling 200000 at rate 5 give 10000.
						double uf_totalAmt = PubTools.ARound(uf_Rate*uf_Amount/100,2);
						dr["amount"] = uf_totalAmt;
						dr["qty"]=1;
						dr["cost"]=uf_totalAmt;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_totalAmt.ToString();
						this.ps_amount =uf_totalAmt.ToString();
						UpdItem();
						break;
					case "S" :
					
						string uf_PrintNoS = dr["printno"].ToString().Trim();
						string uf_SqlStrS="select sum(amount) from subitema a right outer join buditemb b "
							+ " on a.projectcode=b.projectcode and a.printno=b.itemcode "
							+ "where a.projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and b.parentcode='"+uf_PrintNoS.Replace("'", "''")+"'";
						double uf_AmountS = 0;
						try{ uf_AmountS = double.Parse(chg_Data.DBGetValue(uf_SqlStrS)); }catch{}
						if(uf_AmountS<0) uf_AmountS=0;

						// An S row looks up the one buditemc band whose down..up range contains
						// the sum (bounds included) and applies that band's rate to the whole sum.
						// Example: a sum of 3000000 in a 1000000–5000000 band at rate 2 gives
						// 60000. If no band is found, the rate stays 0.
						string uf_SqlStrS1="select rate from buditemc where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and down<="+uf_AmountS.ToString()+" and up>="+uf_AmountS.ToString()+" and printno='"+uf_PrintNoS.Replace("'", "''")+"'";
						double uf_RateS = 0;
						try{ uf_RateS = double.Parse(chg_Data.DBGetValue(uf_SqlStrS1)); }catch{}
						if(uf_RateS<0) uf_RateS=0;
						double uf_Round = PubTools.ARound(uf_RateS*uf_AmountS/100,2);

						dr["amount"] = uf_Round;
						dr["qty"]=1;
						dr["cost"]=uf_Round;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_Round.ToString();
						this.ps_amount =uf_Round.ToString();
						UpdItem();
						break;
				}
			}
		#endregion
		#region 合計
			// Repeats the B and Z sums with the same queries, so the F and S amounts written in
			// the previous pass are now included.
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				switch(dr["kind"].ToString().Trim().ToUpper())
				{
					case "B" :
					
						string uf_PrintNo = dr["printno"].ToString().Trim();
						string uf_SqlStr="select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and printno like '"+uf_PrintNo.Replace("'", "''")+"%' and upper(kind) <>'B' and upper(kind) <>'Z'";
						double uf_Amount = 0;
						try{uf_Amount = double.Parse(chg_Data.DBGetValue(uf_SqlStr)); }catch{}
						if(uf_Amount<0) uf_Amount=0;
						dr["amount"] = uf_Amount;
						dr["qty"]=1;
						dr["cost"]=uf_Amount;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_Amount.ToString();
						this.ps_amount =uf_Amount.ToString();
						UpdItem();
						break;
					
					case "Z" :
					
						string uf_SqlStrZ = "";
						if(dr["printno"].ToString().Trim().Substring(0,4)=="9999")
							uf_SqlStrZ= "select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and len(rtrim(printno))=4";
						else
						{
							string uf_PrintNo1 = dr["printno"].ToString().Trim().Substring(0,dr["printno"].ToString().Trim().Length-4);
							uf_SqlStrZ = "select sum(amount) from subitema where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and sproj='"+subcode.Trim().Replace("'", "''")+"' and printno like '"+uf_PrintNo1.Replace("'", "''")+"%' and upper(kind) <>'B' and upper(kind) <>'Z'";
						}
						double uf_AmountZ=0;
						try{ uf_AmountZ = double.Parse(chg_Data.DBGetValue(uf_SqlStrZ));}catch{}
						if(uf_AmountZ<0) uf_AmountZ=0;
						dr["amount"] = uf_AmountZ;
						dr["qty"]=1;
						dr["cost"]=uf_AmountZ;
						this.ps_prjcode=dr["projectcode"].ToString();
						this.ps_subcode=dr["sproj"].ToString();
						this.ps_sno = dr["sno"].ToString();
						this.ps_itemno = dr["itemno"].ToString();
						this.ps_qty=1.ToString();
						this.ps_cost=uf_AmountZ.ToString();
						this.ps_amount =uf_AmountZ.ToString();
						UpdItem();
						break;
				}
			}
			#endregion
			chg_Data=null;
			return ldt_mytable;
		}
		/// <summary>
		/// Recomputes amounts in dependency order and writes each computed row through UpdItem. A
		/// row is computed only once all of its children are marked in a temporary CalcOK column;
		/// rows whose children are unfinished are deferred to a later pass. la_set needs at least
		/// six entries: entry 2 rounds amounts, and entry 1 rounds the children of F and S rows.
		/// Links come from buditemb and S bands from buditemc.
		/// </summary>
		public DataTable ReTotal1(DataTable ldt_mytable,string subcode,string prjcode,ArrayList la_set)
		{
            ModifyDB chg_Data = new ModifyDB(prjcode, lal_LogData);

			double m_amount=0;
			string uf_SqlStr = "";
			bool retry=true;
			int[] ia_set = new int[6];
			for (int i=0;i<6;i++)
				 ia_set[i]=PubTools.Str2Int(la_set[i].ToString());
			// Adding CalcOK throws if the table already has a column of that name; the column is
			// removed again before returning.
			ldt_mytable.Columns.Add("CalcOK",System.Type.GetType("System.String"));
			DataView FiltDV = ldt_mytable.DefaultView;
			// Sorting FiltDV on PrintNo lets Find locate the children that buditemb names by
			// ItemCode.
			FiltDV.Sort="PrintNo";
			// There is no pass limit: the loop ends only after a full pass in which no row was
			// deferred.
			while(retry)
			{
				retry=false;
				foreach(DataRow dr in ldt_mytable.Rows)
				{
					bool CalcOK=true;
					double uf_totalAmt=0;
					string PN = dr["printno"].ToString().Trim();
					// Rows finished in an earlier pass are skipped. Rows finished earlier in the
					// current pass already count as done for the rows that come after them.
					if(dr["CalcOK"].ToString()=="1")
						continue;
				#region 計算金額
					switch(dr["kind"].ToString().Trim().ToUpper())
					{
						case "W" :
						{
							double old_qty=0;
							double old_cost=0;
							double new_amt=0;
							old_qty = PubTools.Str2Double(dr["qty"].ToString());
							old_cost = PubTools.Str2Double(dr["cost"].ToString());
							// W and L amounts are qty × cost rounded with la_set entry 2.
							// Str2Double is used here instead of double.Parse.
							new_amt = PubTools.ARound(old_qty * old_cost, ia_set[2]);
							dr["amount"] = new_amt;
							dr["CalcOK"]="1";
							m_amount += new_amt;
							this.ps_prjcode=dr["projectcode"].ToString();
							this.ps_subcode=dr["sproj"].ToString();
							this.ps_sno = dr["sno"].ToString();
							this.ps_itemno = dr["itemno"].ToString();
							this.ps_qty=old_qty.ToString();
							this.ps_cost = old_cost.ToString();
							this.ps_amount = new_amt.ToString();
							UpdItem();
							break;
						}
						case "L" :
						{
							double old_qty=0;
							double old_cost=0;
							double new_amt=0;
							old_qty = PubTools.Str2Double(dr["qty"].ToString());
							old_cost = PubTools.Str2Double(dr["cost"].ToString());
							new_amt = PubTools.ARound(old_qty * old_cost, ia_set[2]);
							dr["CalcOK"]="1";
							dr["amount"] = new_amt;
							m_amount += new_amt;
							this.ps_prjcode=dr["projectcode"].ToString();
							this.ps_subcode=dr["sproj"].ToString();
							this.ps_sno = dr["sno"].ToString();
							this.ps_itemno = dr["itemno"].ToString();
							this.ps_qty=old_qty.ToString();
							this.ps_cost = old_cost.ToString();
							this.ps_amount = new_amt.ToString();
							UpdItem();
							break;
						}
						// A B row sums every non-B, non-Z row whose PrintNo is longer than its own
						// and begins with it. One child that is not yet done defers the B row and
						// asks for another pass. Each child amount is rounded to 3 places and then
						// to the amount setting before it is added.
						case "B" :
							foreach(DataRow dr_child in ldt_mytable.Rows)
							{
								string ucPN = dr_child["printno"].ToString().Trim();
								string ucK = dr_child["kind"].ToString().Trim().ToUpper();
								// 因單位代碼被包含所以會誤判
								if(PN.Length<ucPN.Length && ucPN.Substring(0,PN.Length)==PN && (ucK!="B" && ucK!="Z"))
								{
									if(dr_child["CalcOK"].ToString()=="1")
										uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(dr_child["amount"].ToString()), 3), ia_set[2]);
									else
									{
										CalcOK=false;
										retry=true;
									}
								}
							}
							if(CalcOK)
							{
								dr["amount"] = uf_totalAmt;
								dr["CalcOK"]="1";
								dr["qty"]=1;
								dr["cost"]=uf_totalAmt;

								this.ps_prjcode=dr["projectcode"].ToString();
								this.ps_subcode=dr["sproj"].ToString();
								this.ps_sno = dr["sno"].ToString();
								this.ps_itemno = dr["itemno"].ToString();
								this.ps_qty=1.ToString();
								this.ps_cost=uf_totalAmt.ToString();
								this.ps_amount =uf_totalAmt.ToString();
								UpdItem();
							}
							break;
						case "Z" :
							// A Z row that has links in buditemb sums the linked children. Without
							// links, the 32-nine row sums every non-Z row with a 4-character
							// PrintNo. Any other Z row sums the non-Z rows of the same length that
							// share its PrintNo minus the last 4 characters; for example,
							// "00010009" sums "00010001" and "00010002".
							uf_SqlStr="select itemcode from budItemb where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and "
								+ "parentcode='"+PN.Replace("'", "''")+"'";
							DataTable chgtable = chg_Data.DBList(uf_SqlStr);
							if(chgtable.Rows.Count==0)
							{
								if(PN=="".PadLeft(32,'9'))
								{
									foreach(DataRow dr_child in ldt_mytable.Rows)
									{
										string ucPN = dr_child["printno"].ToString().Trim();
										string ucK = dr_child["kind"].ToString().Trim().ToUpper();
										// 因單位代碼被包含所以會誤判
										if(ucPN.Length==4 && ucK!="Z")
										{
											if(dr_child["CalcOK"].ToString()=="1")
												uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(dr_child["amount"].ToString()), 3), ia_set[2]);
											else
											{
												CalcOK=false;
												retry=true;
											}
										}
									}
								}
								else
								{
									foreach(DataRow dr_child in ldt_mytable.Rows)
									{
										string ucPN = dr_child["printno"].ToString().Trim();
										string ucK = dr_child["kind"].ToString().Trim().ToUpper();
										// 因單位代碼被包含所以會誤判
										if(PN.Length==ucPN.Length
											&& ucPN.Substring(0,PN.Length-4)==PN.Substring(0,PN.Length-4)
											&& ucK!="Z")
										{
											if(dr_child["CalcOK"].ToString()=="1")
												uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(dr_child["amount"].ToString()), 3), ia_set[2]);
											else
											{
												CalcOK=false;
												retry=true;
											}
										}
									}
								}
							}
							else
							{
								// A linked ItemCode that is missing from the table is skipped
								// rather than deferring the Z row.
								foreach(DataRow dr_child in chgtable.Rows)
								{
									string ucPN = dr_child["itemcode"].ToString().Trim();
									int ufind = FiltDV.Find(ucPN);
									if(ufind>-1)
									{
										if(FiltDV[ufind]["CalcOK"].ToString()=="1")
											uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(FiltDV[ufind]["amount"].ToString()), 3), ia_set[2]);
										else
										{
											CalcOK=false;
											retry=true;
										}
									}
								}
							}
							if(CalcOK)
							{
								dr["CalcOK"]="1";
								dr["amount"] = uf_totalAmt;
								dr["qty"]=1;
								dr["cost"]=uf_totalAmt;

								this.ps_prjcode=dr["projectcode"].ToString();
								this.ps_subcode=dr["sproj"].ToString();
								this.ps_sno = dr["sno"].ToString();
								this.ps_itemno = dr["itemno"].ToString();
								this.ps_qty=1.ToString();
								this.ps_cost=uf_totalAmt.ToString();
								this.ps_amount =uf_totalAmt.ToString();
								UpdItem();
							}
							break;
						// An F row sums its linked children rounded with entry 1, or gets 0 when
						// it has no links. It then takes its rate as a percentage, rounded with
						// entry 2. Example: children of 400000 at rate 3 give 12000.
						case "F" :
							uf_SqlStr="select itemcode from budItemb where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and "
								+ "parentcode='"+PN.Replace("'", "''")+"'";
							DataTable chgtable1 = chg_Data.DBList(uf_SqlStr);
							if(chgtable1.Rows.Count==0)
							{
								uf_totalAmt=0;
							}
							else
							{
								foreach(DataRow dr_child in chgtable1.Rows)
								{
									string ucPN = dr_child["itemcode"].ToString().Trim();
									int ufind = FiltDV.Find(ucPN);
									if(ufind>-1)
									{
										if(FiltDV[ufind]["CalcOK"].ToString()=="1")
											uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(FiltDV[ufind]["amount"].ToString()), 3), ia_set[1]);
										else
										{
											CalcOK=false;
											retry=true;
										}
									}
								}
							}
							if(CalcOK)
							{
								dr["CalcOK"]="1";
								double ss_amt = uf_totalAmt;
								double rate = PubTools.Str2Double(dr["rate"].ToString());
								uf_totalAmt = PubTools.ARound(rate * ss_amt / 100,ia_set[2]);

								dr["amount"] = uf_totalAmt;
								dr["qty"]=1;
								dr["cost"]=uf_totalAmt;

								this.ps_prjcode=dr["projectcode"].ToString();
								this.ps_subcode=dr["sproj"].ToString();
								this.ps_sno = dr["sno"].ToString();
								this.ps_itemno = dr["itemno"].ToString();
								this.ps_qty=1.ToString();
								this.ps_cost=uf_totalAmt.ToString();
								this.ps_amount =uf_totalAmt.ToString();
								UpdItem();
							}
							break;
						case "S" :
							uf_SqlStr="select itemcode from budItemb where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and "
								+ "parentcode='"+PN.Replace("'", "''")+"'";
							DataTable chgtable2 = chg_Data.DBList(uf_SqlStr);
							if(chgtable2.Rows.Count==0)
								uf_totalAmt=0;
							else
							{
								foreach(DataRow dr_child in chgtable2.Rows)
								{
									string ucPN = dr_child["itemcode"].ToString().Trim();
									int ufind = FiltDV.Find(ucPN);
									if(ufind>-1)
									{
										if(FiltDV[ufind]["CalcOK"].ToString()=="1")
											uf_totalAmt += PubTools.ARound(PubTools.ARound(PubTools.Str2Double(FiltDV[ufind]["amount"].ToString()), 3), ia_set[1]);
										else
										{
											CalcOK=false;
											retry=true;
										}
									}
								}
							}
							if(CalcOK)
							{
								dr["CalcOK"]="1";
								// An S row applies progressive bands from buditemc, ordered by
								// down. Each band whose lower bound is below the sum adds
								// (min(sum, up) − down) × rate / 100, rounded per band. Example: a
								// sum of 15000000 with bands 0–5000000 at 3 and 5000000–25000000
								// at 2 gives 150000 + 200000 = 350000.
								uf_SqlStr="select * from buditemc where projectcode='"+prjcode.Trim().Replace("'", "''")+"' and "
									+ "printno='"+PN.Replace("'", "''")+"' order by down";
								DataTable ItemCTable = chg_Data.DBList(uf_SqlStr);
								double ss_amt=uf_totalAmt;
								uf_totalAmt=0;
								foreach(DataRow c_dr in ItemCTable.Rows)
								{
										// A "0" is put in front of each cell before parsing, so a
										// blank band value parses as 0.
										double down = double.Parse("0"+c_dr["down"].ToString().Trim());
										double up   = double.Parse("0"+c_dr["up"].ToString().Trim());
										double rate  = double.Parse("0"+c_dr["rate"].ToString().Trim());
										if(ss_amt>down)
										{
											if(ss_amt>up)
												uf_totalAmt += PubTools.ARound((up-down)*rate/100,ia_set[2]);
											else
												uf_totalAmt += PubTools.ARound((ss_amt-down)*rate/100,ia_set[2]);
										}
								}
								dr["amount"] = uf_totalAmt;
								dr["qty"]=1;
								dr["cost"]=uf_totalAmt;

								this.ps_prjcode=dr["projectcode"].ToString();
								this.ps_subcode=dr["sproj"].ToString();
								this.ps_sno = dr["sno"].ToString();
								this.ps_itemno = dr["itemno"].ToString();
								this.ps_qty=1.ToString();
								this.ps_cost=uf_totalAmt.ToString();
								this.ps_amount =uf_totalAmt.ToString();
								UpdItem();
							}
							break;
						// Kinds not computed here (U) keep their amount, so that their parents
						// can be summed.
						default :
							dr["CalcOK"]="1";
							break;
					}
				#endregion
				}
			}
			ldt_mytable.Columns.Remove("CalcOK");
			return ldt_mytable;
		}
		/// <summary>
		/// Recomputes the table's amounts in memory only, with no UpdItem calls. W and L rows are
		/// computed first and marked in a temporary CalcAmt column; up to 10 passes then fill in B,
		/// Z, F, S and U rows whose children are done. Links and bands come from the sub-project's
		/// own SubItemB and SubItemC. A row that is still not done after 10 passes keeps its
		/// previous amount.
		/// </summary>
		public DataTable ReTotal2(DataTable ldt_mytable,string subcode,string prjcode)
		{
			ldt_mytable.Columns.Add("CalcAmt",System.Type.GetType("System.String"));

			DataSet MrsBaseDS = new DataSet();
			MrsBaseDS.Tables.Add(ldt_mytable.Copy());
			MrsBaseDS.Tables[0].TableName="1";
			double m_amount=0;

			#region 檢查必要欄位
			// W and L amounts are qty × cost rounded to 2 places using double.Parse, which throws
			// on a blank cell. All other kinds start as not done ("0").
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				switch(dr["kind"].ToString().Trim().ToUpper())
				{
					case "W" :
					{
						double old_qty=0;
						double old_cost=0;
						double new_amt=0;
						old_qty = double.Parse(dr["qty"].ToString());
						old_cost = double.Parse(dr["cost"].ToString());
						new_amt = PubTools.ARound(old_qty * old_cost,2);
						dr["amount"] = new_amt;
						dr["CalcAmt"] = "1";
						break;
					}
					case "L" :
					{
						double old_qty=0;
						double old_cost=0;
						double new_amt=0;
						old_qty = double.Parse(dr["qty"].ToString());
						old_cost = double.Parse(dr["cost"].ToString());
						new_amt = PubTools.ARound(old_qty * old_cost,2);
						dr["amount"] = new_amt;
						dr["CalcAmt"] = "1";
						break;
					}
					default :
						dr["CalcAmt"] = "0";
						break;
				}
			}
			MrsBaseDS.Tables.Add(ldt_mytable.Copy());
			MrsBaseDS.Tables[1].TableName="2";
			#endregion
			#region 計算金額
			ModifyDB chg_Data = new ModifyDB(prjcode.ToString(),lal_LogData);
			string uf_SqlStr = "";
			uf_SqlStr = "Select * from SubItemB where ProjectCode='"+prjcode.Trim().Replace("'", "''")+"' and Sproj = '"+subcode.Trim().Replace("'", "''")+"' ";
			DataTable tmpTableB = chg_Data.DBList(uf_SqlStr);
            uf_SqlStr = "Select * from SubItemC where ProjectCode='" + prjcode.Trim().Replace("'", "''") + "' and Sproj = '" + subcode.Trim().Replace("'", "''") + "' ";

			DataTable tmpTableC = chg_Data.DBList(uf_SqlStr);

			bool retry=true;

			// PrintNoDV is the table's own DefaultView, so its RowFilter and Sort shape every
			// lookup below.
			DataView PrintNoDV = ldt_mytable.DefaultView;
			DataView ParentDV = tmpTableB.DefaultView;
			DataView ChildDV = tmpTableC.DefaultView;
			// Each pass visits rows in table order, so a parent listed before its unfinished child
			// waits for the next pass. A chain of such levels needs one pass per level, and more
			// than 10 levels leaves the upper rows uncomputed.
			for (int lb_retry=0;(retry && lb_retry<10);lb_retry++ )
			{
				retry=false;
				
				foreach(DataRow dr in ldt_mytable.Rows)
				{
					if(dr["CalcAmt"].ToString()=="0")
					{					
						string Fil_PN = dr["printno"].ToString().Trim();
						m_amount = 0;
						bool CalcFlag=true;
						switch(dr["kind"].ToString().Trim().ToUpper())
						{
							// A B row sums only its direct children: non-Z rows whose PrintNo
							// begins with its own and is exactly 4 characters longer. Example:
							// "0002" sums "00020001" and "00020002" but not "000200010001". One
							// unfinished child defers the row and ends the scan.
							case "B" :
								// 彙總項目：多重階加總以長度來判定
								PrintNoDV.RowFilter="PrintNo like '"+Fil_PN+"%' and len(trim(PrintNo)) = "+(4+Fil_PN.Length);
								for (int lb_look=0;lb_look<PrintNoDV.Count;lb_look++)
								{
									// Z children are left out so that subtotals are not counted
									// twice.
									string kind = PrintNoDV[lb_look]["Kind"].ToString().ToUpper();
									if(kind!="Z")
									{
										if(PrintNoDV[lb_look]["CalcAmt"].ToString()=="1")
											m_amount += PubTools.Str2Double(PrintNoDV[lb_look]["amount"].ToString());
										else
										{
											retry=true;
											CalcFlag=false;
											break;
										}
									}
								}
								if(CalcFlag)
								{
									dr["Qty"] = 1;
									dr["Cost"] = m_amount;
									dr["Amount"] = m_amount;
									dr["CalcAmt"]="1";
								}
								break;
							// A Z row uses its links in SubItemB when it has any. Without links,
							// the 32-nine row sums all 4-character rows, and any other Z row sums
							// the same-length rows that share its PrintNo minus the last 4
							// characters. Z rows are left out of both sums.
							case "Z" :
								ParentDV.RowFilter="ParentCode ='"+Fil_PN+"' ";
								if(ParentDV.Count>0)
								{
									// Find needs the view sorted on PrintNo, and the ItemCode is
									// trimmed before the search. A linked code that is not in the
									// table is skipped.
									PrintNoDV.Sort = "PrintNo";
									for(int lb_B=0;lb_B<ParentDV.Count;lb_B++)
									{
										int lb_src = PrintNoDV.Find(ParentDV[lb_B]["ItemCode"].ToString().Trim());
										if(lb_src>-1)
										{
											if(PrintNoDV[lb_src]["CalcAmt"].ToString()=="1")
												m_amount += PubTools.Str2Double(PrintNoDV[lb_src]["amount"].ToString());
											else
											{
												retry=true;
												CalcFlag=false;
												break;
											}
										}
									}
								}
								else
								{
									// 特殊處理
									if(Fil_PN=="".PadLeft(32,'9'))
										PrintNoDV.RowFilter=" len(trim(PrintNo)) = 4 ";
									else
									PrintNoDV.RowFilter="PrintNo like '"+Fil_PN.Substring(0,Fil_PN.Length-4)+"%' and len(trim(PrintNo)) = "+Fil_PN.Length;
									for (int lb_look=0;lb_look<PrintNoDV.Count;lb_look++)
									{
										string kind = PrintNoDV[lb_look]["Kind"].ToString().ToUpper();
										if(kind!="Z")
										{
											if(PrintNoDV[lb_look]["CalcAmt"].ToString()=="1")
												m_amount += PubTools.Str2Double(PrintNoDV[lb_look]["amount"].ToString());
											else
											{
												retry=true;
												CalcFlag=false;
												break;
											}
										}
									}
								}
								if(CalcFlag)
								{
									dr["Qty"] = 1;
									dr["Cost"] = m_amount;
									dr["Amount"] = m_amount;
									dr["CalcAmt"]="1";
								}
								break;
							case "F" :
								ParentDV.RowFilter="ParentCode ='"+Fil_PN+"' ";
								PrintNoDV.Sort = "PrintNo";
								for(int lb_b=0;lb_b<ParentDV.Count;lb_b++)
								{
									int lb_src = PrintNoDV.Find(ParentDV[lb_b]["ItemCode"].ToString().Trim());
									if(lb_src>-1)
									{
										if(PrintNoDV[lb_src]["CalcAmt"].ToString()=="1")
											m_amount += PubTools.Str2Double(PrintNoDV[lb_src]["amount"].ToString());
										else
										{
											retry=true;
											CalcFlag=false;
											break;
										}
									}
								}
								if(CalcFlag)
								{
									double ss_amt = m_amount;
									double rate = PubTools.Str2Double(dr["Rate"].ToString());
									m_amount = 0;
									dr["Qty"] = 1;
									// An F row takes its rate as a percentage of the linked
									// children's sum, rounded to whole units. Example: 123456 at
									// rate 5 gives 6172.8, stored as 6173.
									dr["Cost"] = PubTools.ARound(rate * ss_amt / 100,0);
									dr["Amount"]=PubTools.ARound(rate * ss_amt / 100,0);

									dr["CalcAmt"]="1";

								}
								break;
							case "S" :
								ParentDV.RowFilter="ParentCode ='"+Fil_PN+"' ";
								PrintNoDV.Sort = "PrintNo";
								for(int li_b=0;li_b<ParentDV.Count;li_b++)
								{
									int lb_src = PrintNoDV.Find(ParentDV[li_b]["ItemCode"].ToString().Trim());
									if(lb_src>-1)
									{
										if(PrintNoDV[lb_src]["CalcAmt"].ToString()=="1")
											m_amount += PubTools.Str2Double(PrintNoDV[lb_src]["amount"].ToString());
										else
										{
											retry=true;
											CalcFlag=false;
											break;
										}
									}
								}
								if(CalcFlag)
								{
									ChildDV.RowFilter="PrintNo = '"+Fil_PN+"' ";
									double ss_amt = m_amount;
									m_amount = 0;
									// An S row adds each SubItemC band progressively without
									// rounding per band, and rounds the total to whole units once.
									// Each band's share depends only on the sum, so the order of
									// the bands does not change the result.
									for (int lb_len=0;lb_len<ChildDV.Count;lb_len++)
									{
										double down = PubTools.Str2Double(ChildDV[lb_len]["down"].ToString());
										double up = PubTools.Str2Double(ChildDV[lb_len]["up"].ToString());
										double rate  = PubTools.Str2Double(ChildDV[lb_len]["rate"].ToString());
										if(ss_amt>down)
										{
											if(ss_amt>up)
												m_amount += (up-down)*rate/100;
											else
												m_amount += (ss_amt-down)*rate/100;
										}
									}
									dr["Qty"] = 1;
									dr["Cost"] = PubTools.ARound(m_amount,0);
									dr["Amount"]=PubTools.ARound(m_amount,0);

									dr["CalcAmt"]="1";

								}
								break;
							case "U" :
								ParentDV.RowFilter="ParentCode ='"+Fil_PN+"' ";
								PrintNoDV.Sort = "PrintNo";
								for(int li_b=0;li_b<ParentDV.Count;li_b++)
								{
									int lb_src = PrintNoDV.Find(ParentDV[li_b]["ItemCode"].ToString().Trim());
									if(lb_src>-1)
									{
										if(PrintNoDV[lb_src]["CalcAmt"].ToString()=="1")
											m_amount += PubTools.Str2Double(PrintNoDV[lb_src]["amount"].ToString());
										else
										{
											retry=true;
											CalcFlag=false;
											break;
										}
									}
								}
								if(CalcFlag)
								{
									string formula=dr["Formula"].ToString().Trim();
									double Con1 = 1;
									// A U row passes the linked children's sum and its Formula to
									// PubTools.CalcFormula3 and rounds the result to whole units;
									// Con1 is a fixed factor of 1.
									double amt1 = PubTools.CalcFormula3(formula,m_amount);
									m_amount = Con1 * amt1;

									dr["Qty"] = 1;
									dr["Cost"] = PubTools.ARound(m_amount,0);
									dr["Amount"]=PubTools.ARound(m_amount,0);

									dr["CalcAmt"]="1";

								}
								break;
						}
					}
					// Clearing the filters after every row, whether it finished or not, keeps the
					// next row from starting with a narrowed view.
					PrintNoDV.RowFilter="";
					ParentDV.RowFilter="";
					ChildDV.RowFilter="";
				}
			}


			MrsBaseDS.Tables.Add(ldt_mytable.Copy());
			MrsBaseDS.Tables[2].TableName="3";
			chg_Data=null;
			#endregion
			// Removing CalcAmt returns the table to the shape it came in with; the caller gets the
			// same table object back.
			ldt_mytable.Columns.Remove("CalcAmt");

			return ldt_mytable;
		}
		/// <summary>
		/// Adjusts unit costs so that the total read by GetAmount reaches New_Cost. It drops an old
		/// 9998 balancing row, then scales unlocked costs through ReSetRate in up to 10 rounds. Any
		/// gap that remains goes onto the first row with Share "1", or onto a new 9998 row. Only
		/// the DataTable changes; nothing is written to the database here.
		/// </summary>
		public DataTable ReSetAmount(DataTable ldt_mytable,string subcode,string prjcode,double New_Cost)
		{
			int i = ldt_mytable.Rows.Count;
	#region 移除差額項目
			// Only the last row with PrintNo 9998 is removed, and setting i to -1 ends the scan.
			// Removing it first keeps an old balance out of the total that is about to be scaled.
			for(;i>0;i--)
			{
				DataRow dr=ldt_mytable.Rows[i-1];
				if(dr["PrintNo"].ToString().Trim()=="9998")
				{
					ldt_mytable.Rows.Remove(dr);
					i=-1;
				}
			}
	#endregion
			double Amount = this.GetAmount(ldt_mytable);

			int TryCalTimes=0;
			double offset=0;
			for(;;)
			{
				// Scales the unlocked costs by the ratio of target to current total, then
				// recomputes. Example: target 900000 against current 1000000 gives ×0.9. A current
				// total of 0 leaves the costs as they are, and the gap goes to the balancing below.
				double Percent = Amount == 0 ? 1 : New_Cost / Amount;
				ldt_mytable=ReSetRate(ldt_mytable,subcode,prjcode,Percent);
				Amount = this.GetAmount(ldt_mytable);
				TryCalTimes++;

				offset = Math.Abs(New_Cost - Amount);
				// Once the result is within 100 of the target, TryCalTimes is forced past 10 and
				// the loop stops after this round; otherwise it stops after the 10th round.
				// Example: a first round that reaches 899950 for a target of 900000 leaves a gap
				// of 50 and ends the loop.
				if(offset<100)
					TryCalTimes=999;
				if(TryCalTimes>=10)
					break;
			}
			// Any gap that is not exactly zero, even one under 100, is settled below.
			if(offset!=0)
			{
				offset = New_Cost - Amount;
				bool ShareErrFlag=true;
				// Any remaining gap is loaded onto the first row with Share "1" by changing its unit
				// cost. A Qty of 0 divides by zero.
				foreach(DataRow dr in ldt_mytable.Rows)
				{
					if(dr["Share"].ToString()=="1")
					{
						// Example: a gap of 50 on a Share row with amount 12000 and qty 4 sets its
						// cost to 12050 / 4 = 3012.5. ReTotal2 then recomputes the totals.
						double m_qty = PubTools.Str2Double(dr["Qty"].ToString());
						double m_amount = PubTools.Str2Double(dr["Amount"].ToString()) + offset;
						dr["Cost"] = PubTools.ARound(m_amount/m_qty,2);
						ShareErrFlag=false;
						break;
					}
				}
				// 若無合併者時,需加入差額項目
				if(ShareErrFlag)
				{
					// The balancing row is a kind L item with qty 1 and a cost equal to the gap.
					// Its 4-character PrintNo 9998 places it among the top-level rows that the
					// 32-nine total sums, and the next ReSetAmount call removes it again.
					DataRow new_dr = ldt_mytable.NewRow();
					new_dr["ProjectCode"]=prjcode.Trim();
					new_dr["Sproj"]=subcode.Trim();
					new_dr["sno"]=9998;
					new_dr["pubcode"]=0;

					new_dr["printno"]="9998";
					new_dr["itemno"]="";
					new_dr["levelno"] = 1;
					new_dr["cname"] = "差額";
					new_dr["ename"] = "";
					new_dr["unitname"] = "";
					new_dr["eunit"] = "";
					new_dr["kind"] = "L";

					new_dr["memo"] =  "";
					new_dr["cost"] =  New_Cost-Amount;
					new_dr["qty"] = 1;
					new_dr["amount"] = (New_Cost-Amount);

					new_dr["setdecimal"] = 0;
					new_dr["mrate"] = 0;
					new_dr["lrate"] = 0;
					new_dr["erate"] = 0;
					new_dr["rate"] = 0;
					new_dr["share"] = "0";
					new_dr["dsctlock"] = "0";
					ldt_mytable.Rows.Add(new_dr);
				}
				// The table is re-totalled only when a gap was settled; with a gap of exactly 0 it
				// stays as the last ReSetRate left it.
				ldt_mytable = ReTotal2(ldt_mytable,subcode,prjcode);
			}
			return ldt_mytable;
		}
		/// <summary>
		/// Multiplies the cost of every row not marked dsctlock "1" by New_Rate, rounds it to whole
		/// units and re-totals with ReTotal2. Total rows get scaled costs too, but ReTotal2
		/// recomputes those whose children are done. Example: a cost of 1234 at rate 0.9 becomes
		/// 1110.6, stored as 1111.
		/// </summary>
		public DataTable ReSetRate(DataTable ldt_mytable,string subcode,string prjcode,double New_Rate)
		{
			foreach(DataRow dr in ldt_mytable.Rows)
			{
				if(dr["dsctlock"].ToString()!="1")
				{
					double old_cost = PubTools.Str2Double(dr["cost"].ToString());
					double new_cost = PubTools.ARound( old_cost * New_Rate,0);
					dr["cost"] = new_cost;
				}
			}
			ldt_mytable = ReTotal2(ldt_mytable,subcode,prjcode);

			return ldt_mytable;
		}
	}
}
