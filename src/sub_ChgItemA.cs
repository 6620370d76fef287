/*
 * Reads, recalculates and writes change-order item rows (table SUBChgItemA) for one project,
 * sub-project (Sproj) and change count. Each public method opens its own ModifyDB with the project
 * code and the shared log list, builds SQL text and returns a DataTable or the database's result
 * count. ABERT_STOP_ListItem merges base items with every change up to a count, and ListItem2
 * lists items of the source chosen by ps_srckind with filled-in names and decimal places.
 * ReCalcCost1 loads the change rows through ListItem and settles derived totals over repeated
 * passes. It writes each settled row back through DeleItem or InseItem and ends by storing the
 * before and after totals in subChgMain.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Collections;


namespace Cylalor
{
    public class Sub_ChgItemA
    {
        /// <summary>
        /// Log list passed unchanged to every ModifyDB this class creates; the class only keeps the
        /// reference given to the constructor.
        /// </summary>
        private ArrayList lal_LogData;
		/// <summary>
		/// Chooses the source tables in ListItem2 (BUD, BID, SUB or SUBCHG, compared upper-case);
		/// the other methods test it too, but both of their branches yield SUB.
		/// </summary>
		public string ps_srckind="SUB";
		public Sub_ChgItemA(ArrayList LogData)
		{lal_LogData=LogData;}

        /// <summary>
        /// Returns every column of the change rows for one project, sub-project and change count,
        /// ordered by Printno; ReCalcCost1 relies on this order when it inspects the last row.
        /// </summary>
        public DataTable ListItem(string WhereStr,string ProjectCode, string sProjectCode, string ChgCount)
        {
			string lss_tableName="";
			// Both branches give SUB, so the query always reads SUBChgItemA whatever ps_srckind
			// holds.
			if(ps_srckind.ToUpper()=="SUB")
				lss_tableName="SUB";
			else
				lss_tableName="SUB";

            // ProjectCode and sProjectCode are trimmed and quoted, while ChgCount is spliced in
            // bare as a number, so it must be numeric text.
            string lssql = "Select * from "+lss_tableName+"ChgItemA where projectcode = '" + ProjectCode.Trim() + "' and ChgCount = "+ChgCount+" and Sproj = '" + sProjectCode.Trim() + "' order by Printno ";
			ModifyDB lModifyDB=new ModifyDB(ProjectCode,this.lal_LogData);
			DataTable ldt_temp=lModifyDB.DBList(lssql);
			return ldt_temp;
        }
		/// <summary>
		/// Builds the item list as it stands at change count ChgCount. Earlier changes are folded
		/// into the base qty, cost and Amount, and the requested change fills chgqty, chgcost and
		/// chgAmount. Items that exist only as change rows are appended, and the result is ordered
		/// by printno.
		/// </summary>
		public DataTable ABERT_STOP_ListItem(string WhereStr,string ProjectCode, string sProjectCode, string ChgCount)
		{
			string lss_tableName="";
			if(ps_srckind.ToUpper()=="SUB")
				lss_tableName="SUB";
			else
				lss_tableName="SUB";

			// The 000000000000.0000 literals create zero-valued chgqty, chgcost and chgAmount
			// columns for the loop below to write into; BudProjMrsA supplies pccescode and
			// analysis data by pubcode and may be null through the outer join.
			string lssql= "Select a.*,000000000000.0000 as chgqty,000000000000.0000 as chgcost,000000000000.0000 as chgAmount,b.pccescode,b.analysis,b.analysisqty from "+lss_tableName+"ItemA a left outer join BudProjMrsA b on a.projectcode=b.projectcode  and a.pubcode= b.pubcode where a.projectcode = '" + ProjectCode.Trim() + "' and Sproj = '" + sProjectCode.Trim() + "' ";
			// WhereStr is appended as raw SQL after "and", so it must be a complete condition;
			// blank or whitespace-only text adds nothing.
			if(WhereStr.Trim().Length>0)
				lssql=lssql+" and "+WhereStr;
			lssql=lssql+" order by a.printno";
			ModifyDB lModifyDB=new ModifyDB(ProjectCode,this.lal_LogData);
			DataTable ldt_temp=lModifyDB.DBList(lssql);
			DataView ldv_dt=ldt_temp.DefaultView;
			// Sorting the view by sNo is what lets Find locate a base row by sNo below; the view
			// also tracks rows added to ldt_temp later in the loop.
			ldv_dt.Sort="sNo";
            // Reads change rows for every count up to and including ChgCount in ascending order,
            // so a later change to the same sNo overwrites an earlier one.
            lssql = "Select * from " + lss_tableName + "ChgItemA where projectcode = '" + ProjectCode.Trim() + "' and ChgCount <= " + ChgCount + " and Sproj = '" + sProjectCode.Trim() + "' order by ChgCount";
			DataTable ldt_temp2=lModifyDB.DBList(lssql);
			foreach(DataRow tmprow in ldt_temp2.Rows)
			{
				string lss_sno=tmprow["sno"].ToString();
				int li_ChgCount=PubTools.Str2Int(tmprow["ChgCount"].ToString());
				
				// Find returns -1 when no row in the view has this sNo.
				int li_row=ldv_dt.Find(lss_sno);
				if(li_row>-1)
				{
					// A row from an earlier count replaces the base qty, cost and Amount; a row
					// from ChgCount itself, the only other count the query returns, fills the chg
					// columns. Example: sNo 5 changed to chgqty 10 in count 1 and to 12 in count
					// 2, listed at count 2, ends with qty 10 and chgqty 12.
					if(li_ChgCount<PubTools.Str2Int(ChgCount))
					{
						ldv_dt[li_row]["qty"]=tmprow["chgqty"];
						ldv_dt[li_row]["cost"]=tmprow["chgcost"];
						ldv_dt[li_row]["Amount"]=tmprow["chgAmount"];

					}
					else
					{
						ldv_dt[li_row]["chgqty"]=tmprow["chgqty"];
						ldv_dt[li_row]["chgcost"]=tmprow["chgcost"];
						ldv_dt[li_row]["chgAmount"]=tmprow["chgAmount"];
					}
				}
				else
				{
					// No base row means the item was added by a change, so a new row is copied
					// from the change row with both base and change values. The sorted view picks
					// up the new row, so a later count for the same sNo updates it instead of
					// adding a second copy.
					DataRow tmprow2=ldt_temp.NewRow();
					tmprow2["projectCode"]=tmprow["projectCode"];
					tmprow2["sProj"]=tmprow["sProj"];
					tmprow2["sNo"]=tmprow["sNo"];
					tmprow2["printNo"]=tmprow["printNo"].ToString().Trim();
					tmprow2["pubCode"]=tmprow["pubCode"];
					tmprow2["itemNo"]=tmprow["itemNo"];
					tmprow2["levelNo"]=tmprow["levelNo"];
					tmprow2["cName"]=tmprow["cName"];
					tmprow2["eName"]=tmprow["eName"];
					tmprow2["unitName"]=tmprow["unitName"];
					tmprow2["kind"]=tmprow["kind"];
					tmprow2["cost"]=tmprow["cost"];
					tmprow2["qty"]=tmprow["qty"];
					tmprow2["amount"]=tmprow["amount"];
					tmprow2["memo"]=tmprow["memo"];
					tmprow2["eUnit"]=tmprow["eUnit"];
					tmprow2["chgQty"]=tmprow["chgQty"];
					tmprow2["chgAmount"]=tmprow["chgAmount"];
					tmprow2["chgCost"]=tmprow["chgCost"];
					ldt_temp.Rows.Add(tmprow2);
				}
			}
			lModifyDB=null;
			
			// Rows are rebuilt in PrintNo order: a copy is sorted by PrintNo, the original is
			// cleared, and each sorted row is copied back column by column. This places appended
			// items at their printed position in the returned table's Rows.
			DataTable dt_temp=ldt_temp.Copy();
			ldv_dt=dt_temp.DefaultView;
			ldv_dt.Sort="PrintNo";

			ldt_temp.Clear();

			for(int li_loop=0;li_loop<ldv_dt.Count;li_loop++)
			{
				DataRow tmprow3=ldt_temp.NewRow();
				// Copying by column index works because the copy has the same schema as ldt_temp.
				for(int li_loop2=0;li_loop2<ldt_temp.Columns.Count;li_loop2++)
					tmprow3[li_loop2]=ldv_dt[li_loop][li_loop2];
				ldt_temp.Rows.Add(tmprow3);
			}
				
			return ldt_temp;
		}

		/// <summary>
		/// Lists item rows joined to their resource rows for the source chosen by ps_srckind. It
		/// then fills display names, rate and decimal places per row kind, using the project's
		/// pubDecimal settings as defaults.
		/// </summary>
		public DataTable ListItem2(string WhereStr,string prjcode, string sProjectCode, string ChgCount)
		{
			// pccescode comes from the resource side (b) for kind W and from the item otherwise.
			// The item's own names, unit and rate are read under the aliases acname, aename,
			// aunitname, aeunit and arate, so the switch below can copy them over b's columns.
			string lssql="Select pccescode = case(Upper(a.kind))   When 'W' Then b.cylalorCode   Else a.cylalorCode   End,b.analysis,b.analysisQty, a.cName as acname, a.eName as aename,a.unitName as aunitname,a.eUnit as aeunit,";
			lssql=lssql+"a.projectCode, a.sNo, a.printNo, a.pubCode, a.itemNo, a.levelNo, b.cName, b.eName, b.unitName, a.kind, a.cost as cost, a.qty, a.amount, a.memo, a.setDecimal,b.eUnit, a.share, a.dsctLock, a.Formula, a.SubProjectCode,a.ShareSno,A.rate as arate,a.ShareCost,a.LockCost, a.ModLock,b.cost as bcost,a.QtyDec,a.CostDec,a.AmtDec,a.chgQty, a.chgCost, a.chgAmount, ";
			// sproj and srcCode columns are selected only for the SUB and SUBCHG sources.
			if(this.ps_srckind.ToUpper()=="SUBCHG" || this.ps_srckind.ToUpper()=="SUB")
				lssql=lssql+"a.sproj,a.srcCode,";
			lssql=lssql+"b.resCode,b.resType,b.mRate,b.lRate,b.eRate,b.wRate,b.analysis,b.analysisQty,b.rate,b.costKind,b.accountCode1,b.accountCode2,b.xNameE,b.xNameC,b.extendCode,";
			lssql=lssql+"b.QtyDec as bQtyDec,b.CostDec as bCostDec,b.AmtDec as bAmtDec,a.PrintToAnalysis,(select count(*) from ";
			// ShareCount counts SubChgItemA rows in this project whose ShareSno points at the
			// row's sno; both branches name the same table.
			if(this.ps_srckind.ToUpper()=="SUBCHG")
				lssql=lssql+" SubChgItemA ";
			else
				lssql=lssql+" SubChgItemA ";
			lssql=lssql+" where projectCode='"+prjcode.Trim()+"' and ShareSno = a.sno ) as ShareCount";

			lssql=lssql+" from ";
			// Picks the item and resource tables per source; SUBCHG also matches the resource row
			// on chgCount so each change count joins its own resource rows.
			if(this.ps_srckind.ToUpper()=="BUD")
				lssql=lssql+" budItemA a left outer join budProjMrsA b  on a.pubcode=b.pubcode and a.projectcode=b.projectcode ";
			else if(this.ps_srckind.ToUpper()=="BID")
				lssql=lssql+" bidItemA a left outer join bidProjMrsA b  on a.pubcode=b.pubcode and a.projectcode=b.projectcode ";
			else if(this.ps_srckind.ToUpper()=="SUB")
				lssql += " SubItemA a left outer join SubProjMrsA b  on a.pubcode=b.pubcode and a.projectcode=b.projectcode ";
			else if(this.ps_srckind.ToUpper()=="SUBCHG")
				lssql += " SubChgItemA a left outer join SubChgProjMrsA b  on a.pubcode=b.pubcode and a.projectcode=b.projectcode  and a.chgCount=b.ChgCount ";
			lssql=lssql+" where a.projectCode='"+prjcode.Trim()+"'";
			// Only SUBCHG narrows the list to one change count, with ChgCount spliced in as a bare
			// number.
			if(this.ps_srckind.ToUpper()=="SUBCHG")
				lssql=lssql+" and a.chgCount=" + ChgCount;
			// For SUB and SUBCHG the sub-project goes in as the single ? parameter, bound when the
			// command is built below.
			bool lb_sproj=this.ps_srckind.ToUpper()=="SUBCHG" || this.ps_srckind.ToUpper()=="SUB";
			if(lb_sproj)
				lssql=lssql+" and a.sproj=?";

			if(WhereStr.Trim().Length>0)
			{
				// WhereStr gets a table prefix by its content: text containing PCCESCODE (any
				// case) goes after "b.", text containing CNAME after "a.", and anything else is
				// unprefixed. Example: "cname like '%x%'" becomes "a.cname like '%x%'".
				if(WhereStr.ToUpper().IndexOf("PCCESCODE")>-1)
					lssql=lssql+" and b."+WhereStr;
				else if(WhereStr.ToUpper().IndexOf("CNAME")>-1)
					lssql=lssql+" and a."+WhereStr;
				else
					lssql=lssql+" and "+WhereStr;
			}
			lssql=lssql+" order by printno";

			ModifyDB lModifyDB=new ModifyDB(prjcode,this.lal_LogData);
			DataTable dt_temp=lModifyDB.DBList(lb_sproj ? ModifyDB.Command(lssql,sProjectCode.Trim()) : ModifyDB.Command(lssql));
			
			// Decimal defaults come from pubDecimal for this project, or from its mrsDefault row
			// when the project code is blank.
			if(prjcode.Trim().Length==0)
				lssql="Select * from pubDecimal where projectCode='mrsDefault'";
			else
				lssql="Select * from pubDecimal where projectCode='"+prjcode.Trim()+"'";
			DataTable dt_temp2=lModifyDB.DBList(lssql);
			int[] li_Dec=new int[3];
			// Only the first pubDecimal row is read; li_Dec holds places for quantity, cost and
			// amount in that order, and with no row they default to 2, 0 and 0.
			if(dt_temp2.Rows.Count>0)
			{
				li_Dec[0]=PubTools.Str2Int(dt_temp2.Rows[0]["itemqty"].ToString());
				li_Dec[1]=PubTools.Str2Int(dt_temp2.Rows[0]["itemcost"].ToString());
				li_Dec[2]=PubTools.Str2Int(dt_temp2.Rows[0]["itemamt"].ToString());
			}
			else
			{
				li_Dec[0]=2;
				li_Dec[1]=0;
				li_Dec[2]=0;
			}

			foreach(DataRow tmprow in dt_temp.Rows)
			{
				switch (tmprow["Kind"].ToString().ToUpper())
				{
					case "W":
						// For a W row with CostKind "$", the item's own cost is kept and only
						// missing decimal places are filled. With any other CostKind, cost is
						// taken from the resource (bcost) and the resource's decimals are
						// preferred over the defaults. Names stay as b's in both cases.
						if(tmprow["CostKind"].ToString()=="$")
						{
							if(tmprow["QtyDec"].Equals(DBNull.Value))
								tmprow["QtyDec"]=li_Dec[0];
							if(tmprow["CostDec"].Equals(DBNull.Value))
								tmprow["CostDec"]=li_Dec[1];
							if(tmprow["AmtDec"].Equals(DBNull.Value))
								tmprow["AmtDec"]=li_Dec[2];
						}
						else
						{
							tmprow["cost"]=tmprow["bcost"];
							if(tmprow["bQtyDec"].Equals(DBNull.Value))
								tmprow["QtyDec"]=li_Dec[0];
							else
								tmprow["QtyDec"]=tmprow["bQtyDec"];
							if(tmprow["bCostDec"].Equals(DBNull.Value))
								tmprow["CostDec"]=li_Dec[1];
							else
								tmprow["CostDec"]=tmprow["bCostDec"];
							if(tmprow["bAmtDec"].Equals(DBNull.Value))
								tmprow["AmtDec"]=li_Dec[2];
							else
								tmprow["AmtDec"]=tmprow["bAmtDec"];
						}
						break;
					// B and Z rows show the item's own names, unit and rate and always take the
					// project defaults, overwriting any stored QtyDec, CostDec and AmtDec.
					case "B":
						tmprow["cname"]=tmprow["acname"];
						tmprow["ename"]=tmprow["aename"];
						tmprow["unitname"]=tmprow["aunitname"];
						tmprow["eunit"]=tmprow["aeunit"];
						tmprow["rate"]=tmprow["arate"];
						tmprow["QtyDec"]=li_Dec[0];
						tmprow["CostDec"]=li_Dec[1];
						tmprow["AmtDec"]=li_Dec[2];
						break;
					case "Z":
						tmprow["cname"]=tmprow["acname"];
						tmprow["ename"]=tmprow["aename"];
						tmprow["unitname"]=tmprow["aunitname"];
						tmprow["eunit"]=tmprow["aeunit"];
						tmprow["rate"]=tmprow["arate"];
						tmprow["QtyDec"]=li_Dec[0];
						tmprow["CostDec"]=li_Dec[1];
						tmprow["AmtDec"]=li_Dec[2];
						break;
					// Other kinds also show the item's own names, unit and rate but keep any
					// stored decimal places, filling in only those that are null.
					default:
						tmprow["cname"]=tmprow["acname"];
						tmprow["ename"]=tmprow["aename"];
						tmprow["unitname"]=tmprow["aunitname"];
						tmprow["eunit"]=tmprow["aeunit"];
						tmprow["rate"]=tmprow["arate"];
						if(tmprow["QtyDec"].Equals(DBNull.Value))
							tmprow["QtyDec"]=li_Dec[0];
						if(tmprow["CostDec"].Equals(DBNull.Value))
							tmprow["CostDec"]=li_Dec[1];
						if(tmprow["AmtDec"].Equals(DBNull.Value))
							tmprow["AmtDec"]=li_Dec[2];
						 break;
				}
			}

			lModifyDB=null;
			return dt_temp;
		}
		
		/// <summary>
		/// Deletes the change row keyed by project, sub-project, change count and sNo, and returns
		/// what DBDele returns. ChgCount and sNo are spliced in unquoted, so both must be numeric
		/// text.
		/// </summary>
		public int DeleItem(string ProjectCode, string sProjectCode, string ChgCount, string sNo)
		{
			string lss_tableName="";
			if(ps_srckind.ToUpper()=="SUB")
				lss_tableName="SUB";
			else
				lss_tableName="SUB";

            string lssql = "Delete from " + lss_tableName + "ChgItemA where projectcode='" + ProjectCode.Trim() + "' and Sproj = '" + sProjectCode.Trim() + "' and chgCount=" + ChgCount + " and sno=" + sNo;
			ModifyDB lModifyDB=new ModifyDB(ProjectCode,this.lal_LogData);
			int li_result=lModifyDB.DBDele(lssql);
			lModifyDB=null;

			return li_result;
		}

		/// <summary>
		/// Writes dr1 as the change row for this count and sNo, replacing any row already stored
		/// under that key. The delete uses the sNo argument but the insert takes dr1's sNo and
		/// sProj, so callers pass matching values. dr1 must carry every column named below.
		/// </summary>
		public int InseItem(string ProjectCode, string sProjectCode, string ChgCount, string sNo, DataRow dr1)//新增工項
		{
			string lss_tableName="";
			if(ps_srckind.ToUpper()=="SUB")
				lss_tableName="SUB";
			else
				lss_tableName="SUB";

            // The existing row is read before it is deleted so that its rate can be carried into
            // the new row below.
            string lssql = "select * From " + lss_tableName + "ChgItemA where projectcode='" + ProjectCode.Trim() + "' and Sproj = '" + sProjectCode.Trim() + "' and chgCount=" + ChgCount + " and sno=" + sNo;
			ModifyDB lModifyDB=new ModifyDB(ProjectCode,this.lal_LogData);
			DataTable dt_tmp=lModifyDB.DBList(lssql);
			if(dt_tmp.Rows.Count>0)
			{
                lssql = "delete From " + lss_tableName + "ChgItemA where projectcode='" + ProjectCode.Trim() + "' and Sproj = '" + sProjectCode.Trim() + "' and chgCount=" + ChgCount + " and sno=" + sNo;
				lModifyDB.DBDele(lssql);
			}	

			// lssql2 collects column names and lssql3 the matching values, each followed by a
			// comma. chgCount goes in as a literal, and every other value as a ? parameter.
			string lssql2 = "chgCount,";
			string lssql3 = ChgCount + ",";
			int inti = 1;
			
			// OleDb binds ? placeholders by position, so each parameter must be added in the same
			// order as its column; the ?P names are not matched against the SQL text.
			OleDbCommand cmd=new OleDbCommand();//添加參數
			// The array is sized from dr1's column count but 23 slots are filled, so dr1's table
			// needs at least 23 columns or an index error is thrown.
			OleDbParameter[] sqlparam=new OleDbParameter [dr1.Table.Columns.Count];
			//---------------------------------	
			lssql2=lssql2+"projectCode,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["ProjectCode"];
			cmd.Parameters.Add(sqlparam[inti-1]);
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"sProj,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["sProj"];
			cmd.Parameters.Add(sqlparam[inti-1]);
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"sNo,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Integer);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["sNo"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"PrintNo,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["PrintNo"].ToString().Trim();
			cmd.Parameters.Add(sqlparam[inti-1]);
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"pubCode,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Integer);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["pubCode"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"itemNo,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["itemNo"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"levelNo,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Integer);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["levelNo"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"cName,";
			lssql3=lssql3+"?,";
			// cName, unitName and memo are sent as VarWChar (Unicode text), while eName, itemNo,
			// kind, eUnit and Formula are sent as VarChar.
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarWChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["cName"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"eName,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["eName"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"unitName,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarWChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["unitName"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"kind,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["kind"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"cost,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["cost"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"qty,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["qty"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"amount,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["amount"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"memo,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarWChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["memo"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"eUnit,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["eUnit"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"chgQty,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["chgQty"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"chgAmount,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["chgAmount"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"chgCost,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;

			sqlparam[inti-1].Value=dr1["chgCost"];
			cmd.Parameters.Add(sqlparam[inti-1]);
			inti=inti+1;
			//-------------------------------
			lssql2=lssql2+"rate,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Double);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			// When an existing row was replaced, its stored rate wins; only a new row takes dr1's
			// rate.
			sqlparam[inti-1].Value=dt_tmp.Rows.Count>0?dt_tmp.Rows[0]["rate"]:dr1["rate"];
			cmd.Parameters.Add(sqlparam[inti-1]);
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"setDecimal,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.SmallInt);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["setDecimal"];
			cmd.Parameters.Add(sqlparam[inti-1]);		
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"shareSno,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.Integer);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["shareSno"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;
			//--------------------------------
			lssql2=lssql2+"Formula,";
			lssql3=lssql3+"?,";
			sqlparam[inti-1]=new OleDbParameter("?P"+inti.ToString().Trim(), OleDbType.VarChar);
			sqlparam[inti-1].Direction=ParameterDirection.Input;
			sqlparam[inti-1].Value=dr1["Formula"];
			cmd.Parameters.Add(sqlparam[inti-1]);	
			inti=inti+1;

			// Cuts the trailing comma from each list, giving 24 columns against 24 values:
			// chgCount plus the 23 parameters.
			lssql="insert into "+lss_tableName+"ChgItemA ("+lssql2.Substring(0,lssql2.Length-1)+") values ("+lssql3.Substring(0,lssql3.Length-1)+")";

			cmd.CommandText=lssql;
			// Returns DBCmd's result for the insert.
			int li_result=lModifyDB.DBCmd(cmd);
			cmd=null;
			lModifyDB=null;

			return li_result;
		}

		/// <summary>
		/// 變更計價＃1
		/// </summary>
        /// <param name="prjcode"></param>
        /// <param name="sProjectCode"></param>
        /// <param name="ChgCount"></param>
        /// <returns></returns>
		public int ReCalcCost1(string prjcode, string sProjectCode, string ChgCount)
		{
			// Recomputes the changed amounts of derived rows (kinds B, Z, F, S and U) for one
			// change count from the rows beneath them and writes each result back. Returns 0 when
			// the change has no rows, 1 when every row settled, and -1 when some were still
			// waiting after the last pass.
			ModifyDB lModifyDB=new ModifyDB(prjcode,this.lal_LogData);
			string lss_tableName="";
			if(ps_srckind.ToUpper()=="SUB")
				lss_tableName="SUB";
			else
				lss_tableName="SUB";

			// ListItem returns rows in Printno order, so the last row holds the highest print
			// number.
			DataTable ldt_temp=ListItem("",prjcode,sProjectCode,ChgCount);

			if(ldt_temp.Rows.Count==0)
				return 0;

			DataRow ldr_temp=ldt_temp.Rows[ldt_temp.Rows.Count-1]; // 最後一筆
			// A 4-character Z row at the end is left as is. Otherwise, unless the last row already
			// has the all-nines print number, a Z total row is inserted through sub_Ctr with that
			// number, sNo 9999 and qty 1. The list is then reloaded so the insert can be picked
			// up.
			if(ldr_temp["kind"].ToString().Trim().ToUpper()=="Z" && ldr_temp["printNo"].ToString().Trim().Length==4)
			{
			}
			else if(ldr_temp["printNo"].ToString().Trim()!="".PadLeft(32,'9')) // 最後一筆
			{
				sub_Ctr lsub_Ctr=new sub_Ctr(lal_LogData);
				lsub_Ctr.ps_prjcode=prjcode;
				lsub_Ctr.ps_subcode=sProjectCode;
				lsub_Ctr.ps_printno="".PadLeft(32,'9');
				lsub_Ctr.ps_cname="總計";
				lsub_Ctr.ps_qty="1";				
				lsub_Ctr.ps_sno="9999";				
				lsub_Ctr.ps_kind="Z";				
				// InseItem writes every field: the rest go in empty.
				lsub_Ctr.ps_itemno=lsub_Ctr.ps_ename=lsub_Ctr.ps_unitname=lsub_Ctr.ps_memo=lsub_Ctr.ps_eunit=lsub_Ctr.ps_share=lsub_Ctr.ps_dsctlock=lsub_Ctr.ps_CylalorCode=lsub_Ctr.ps_Formula="";
				lsub_Ctr.ps_cost=lsub_Ctr.ps_amount=lsub_Ctr.ps_setdecimal="0";
				lsub_Ctr.InseItem();				
				lsub_Ctr=null;
	
				ldt_temp.Clear();
				ldt_temp=ListItem("",prjcode,sProjectCode,ChgCount);													 
			}

//2.資料整合
			ldt_temp.Columns.Add("CalcOK",System.Type.GetType("System.String"));

			// CalcOK marks a row as settled (1) or pending (0). W and L rows settle at once with
			// amount = cost × qty, for example qty 3 at cost 25 giving 75, and chgqty 4 at chgcost
			// 25 giving chgamount 100. Each value is rewritten as the text of the number
			// Str2Double parsed.
			foreach(DataRow ldr_temp2 in ldt_temp.Rows)
			{
				switch (ldr_temp2["kind"].ToString().Trim().ToUpper())
				{
					case "W":
						double ld_qty=PubTools.Str2Double(ldr_temp2["qty"].ToString());
						double ld_cost=PubTools.Str2Double(ldr_temp2["cost"].ToString());
						ldr_temp2["cost"]=ld_cost.ToString();
						ldr_temp2["qty"]=ld_qty.ToString();
						ldr_temp2["amount"]=(ld_cost*ld_qty).ToString();

						double ld_chgqty=PubTools.Str2Double(ldr_temp2["chgqty"].ToString());
						double ld_chgcost=PubTools.Str2Double(ldr_temp2["chgcost"].ToString());
						ldr_temp2["chgcost"]=ld_chgcost.ToString();
						ldr_temp2["chgqty"]=ld_chgqty.ToString();
						ldr_temp2["chgamount"]=(ld_chgcost*ld_chgqty).ToString();				

						ldr_temp2["CalcOK"]="1";
						break;
					case "L":
						ld_qty=PubTools.Str2Double(ldr_temp2["qty"].ToString());
						ld_cost=PubTools.Str2Double(ldr_temp2["cost"].ToString());
						ldr_temp2["cost"]=ld_cost.ToString();
						ldr_temp2["qty"]=ld_qty.ToString();
						ldr_temp2["amount"]=(ld_cost*ld_qty).ToString();

						ld_chgqty=PubTools.Str2Double(ldr_temp2["chgqty"].ToString());
						ld_chgcost=PubTools.Str2Double(ldr_temp2["chgcost"].ToString());
						ldr_temp2["chgcost"]=ld_chgcost.ToString();
						ldr_temp2["chgqty"]=ld_chgqty.ToString();
						ldr_temp2["chgamount"]=(ld_chgcost*ld_chgqty).ToString();				

						ldr_temp2["CalcOK"]="1";
						break;
					// F, S and U are left to the passes below, which apply their rate, bands or formula.
					case "F":
						ld_qty=PubTools.Str2Double(ldr_temp2["qty"].ToString());
						ld_cost=PubTools.Str2Double(ldr_temp2["cost"].ToString());
						ldr_temp2["cost"]=ld_cost.ToString();
						ldr_temp2["qty"]=ld_qty.ToString();
						ldr_temp2["amount"]=(ld_cost*ld_qty).ToString();

						ld_chgqty=PubTools.Str2Double(ldr_temp2["chgqty"].ToString());
						ld_chgcost=PubTools.Str2Double(ldr_temp2["chgcost"].ToString());
						ldr_temp2["chgcost"]=ld_chgcost.ToString();
						ldr_temp2["chgqty"]=ld_chgqty.ToString();
						ldr_temp2["chgamount"]=(ld_chgcost*ld_chgqty).ToString();				

						ldr_temp2["CalcOK"]="0";
						break;
					case "S":
						ld_qty=PubTools.Str2Double(ldr_temp2["qty"].ToString());
						ld_cost=PubTools.Str2Double(ldr_temp2["cost"].ToString());
						ldr_temp2["cost"]=ld_cost.ToString();
						ldr_temp2["qty"]=ld_qty.ToString();
						ldr_temp2["amount"]=(ld_cost*ld_qty).ToString();

						ld_chgqty=PubTools.Str2Double(ldr_temp2["chgqty"].ToString());
						ld_chgcost=PubTools.Str2Double(ldr_temp2["chgcost"].ToString());
						ldr_temp2["chgcost"]=ld_chgcost.ToString();
						ldr_temp2["chgqty"]=ld_chgqty.ToString();
						ldr_temp2["chgamount"]=(ld_chgcost*ld_chgqty).ToString();				

						ldr_temp2["CalcOK"]="0";
						break;
					case "U":
						ld_qty=PubTools.Str2Double(ldr_temp2["qty"].ToString());
						ld_cost=PubTools.Str2Double(ldr_temp2["cost"].ToString());
						ldr_temp2["cost"]=ld_cost.ToString();
						ldr_temp2["qty"]=ld_qty.ToString();
						ldr_temp2["amount"]=(ld_cost*ld_qty).ToString();

						ld_chgqty=PubTools.Str2Double(ldr_temp2["chgqty"].ToString());
						ld_chgcost=PubTools.Str2Double(ldr_temp2["chgcost"].ToString());
						ldr_temp2["chgcost"]=ld_chgcost.ToString();
						ldr_temp2["chgqty"]=ld_chgqty.ToString();
						ldr_temp2["chgamount"]=(ld_chgcost*ld_chgqty).ToString();				

						ldr_temp2["CalcOK"]="0";
						break;
					// B, Z and any other kind start pending; of these, only B, Z, F, S and U are
					// computed in the loop below.
					default:
						ldr_temp2["CalcOK"]="0";
						break;
				}
				
			}
						
			// ldv_temp is sorted by printno so Z, F, S and U can find a child row from an itemcode
			// read out of SUBItemb.
			bool lb_ReCalc=true;
			DataView ldv_temp=ldt_temp.DefaultView;
			ldv_temp.Sort="printno";
			
						
//3.計算 ReCalcOK shareitem share=1
			int Cnt_tt=0;
			string printno_st="";
			double lf_ShareCost=0;
			string sqlst="";

			// Each pass walks pending rows in list order. A row settles only when every row it
			// sums is settled, including rows settled earlier in the same pass; otherwise
			// lb_ReCalc requests another pass. A B row's print number is a prefix of its
			// descendants', so it sorts before them and waits a pass while they are pending.
			while (lb_ReCalc)
			{
				Cnt_tt=Cnt_tt+1;
				lb_ReCalc=false;
				foreach(DataRow StepRow in ldt_temp.Rows)
				{
					if(StepRow["CalcOK"].ToString()=="0")
					{
						bool b_calcOK=true;
						string s_printno=StepRow["printno"].ToString().Trim();	
						double f_amt=0;
						// setdecimal gives the number of places used to round the F, S and U
						// results.
						int li_setDec=PubTools.Str2Int(StepRow["setdecimal"].ToString());

						switch (StepRow["kind"].ToString().Trim().ToUpper())
						{
					/// <summary>
					/// 計算全部項目
					/// 計算全部階層
					/// 計算大項
					/// </summary>
						case "B":
							// Here and below, a row with a changed quantity or price counts at its
							// changed amount, even when that is 0; a row with neither at its amount.
							foreach(DataRow TmpRow in ldt_temp.Rows)
							{	
								string tmp_prtno=TmpRow["printno"].ToString().Trim();
								string Kind=TmpRow["kind"].ToString().Trim().ToUpper();							

								// Descendants are rows whose print number starts with this one and
								// is longer. B and Z rows are skipped so nested subtotals are not
								// counted twice, because their leaves are counted directly.
								// Example: B 01 over B 0101 and leaves 010101 (amount 100) and
								// 010102 (chgamount 60) totals 160.
								if(s_printno.Length<tmp_prtno.Length && s_printno==tmp_prtno.Substring(0,s_printno.Length))									
									if(Kind!="B" && Kind!="Z")									
										if(TmpRow["CalcOK"].ToString()=="1")
											if(PubTools.Str2Double(TmpRow["chgqty"].ToString())!=0 || PubTools.Str2Double(TmpRow["chgcost"].ToString())!=0)
												f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["chgamount"].ToString()),3);									
											else
												f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["amount"].ToString()),3);									
										else
										{
											b_calcOK=false;
											lb_ReCalc=true;
										}
							}
							if(b_calcOK)
							{
								string sno="";
								StepRow["CalcOK"]="1";
								StepRow["chgamount"]=f_amt;								
								StepRow["chgqty"]=1;
								StepRow["chgcost"]=f_amt;							
								sno = StepRow["sno"].ToString();
								// The total is stored as qty 1 at cost f_amt. When that equals the
								// row's stored qty and cost, the change row is deleted because it
								// changes nothing; otherwise it is written through InseItem.
								// Example: stored qty 1 at cost 160 with a new total of 160 is
								// deleted. DeleItem and InseItem each open their own ModifyDB.
								if(PubTools.Str2Double(StepRow["chgqty"].ToString())==PubTools.Str2Double(StepRow["qty"].ToString())
									&& PubTools.Str2Double(StepRow["chgcost"].ToString())==PubTools.Str2Double(StepRow["cost"].ToString()))
									DeleItem(prjcode,sProjectCode,ChgCount,sno);
								else
									InseItem(prjcode,sProjectCode,ChgCount,sno,StepRow);
							}
							break;
						case "Z": 
							string s_code="";
							
							// SUBItemb lists the item codes grouped under this print number, with
							// the sub-project bound as the ? parameter.
							sqlst="select itemcode from "+lss_tableName+"Itemb where projectcode='"+prjcode.Trim()+"' and sproj=? and parentcode='"+s_printno+"'";
							DataTable lt_temp=lModifyDB.DBList(ModifyDB.Command(sqlst,sProjectCode.Trim()));
							if(lt_temp.Rows.Count==0)
							{
								// The all-nines total row with no SUBItemb children sums every
								// non-Z row with a 4-character print number, that is, the
								// top-level items.
								if(s_printno=="".PadLeft(32,'9'))
								{
									foreach(DataRow TmpRow in ldt_temp.Rows)
									{	
										string tmp_prtno=TmpRow["printno"].ToString().Trim();
										string Kind=TmpRow["kind"].ToString().Trim().ToUpper();							

										if(tmp_prtno.Length==4 && Kind!="Z")
											if(TmpRow["CalcOK"].ToString()=="1")
												if(PubTools.Str2Double(TmpRow["chgqty"].ToString())!=0 || PubTools.Str2Double(TmpRow["chgcost"].ToString())!=0)
													f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["chgamount"].ToString()),3);									
												else
													f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["amount"].ToString()),3);									
											else
											{
												b_calcOK=false;
												lb_ReCalc=true;
											}
									}
								}
								else
								{					
									foreach(DataRow TmpRow in ldt_temp.Rows)
									{	
										string tmp_prtno=TmpRow["printno"].ToString().Trim();
										string Kind=TmpRow["kind"].ToString().Trim().ToUpper();							

										// Any other Z row with no SUBItemb children sums non-Z
										// rows of the same length that share all but the last four
										// characters. Example: Z 01029999 sums 01020001 and
										// 01020002. A print number shorter than four characters
										// makes Substring throw.
										if(s_printno.Length==tmp_prtno.Length && tmp_prtno.Substring(0,s_printno.Length-4)==s_printno.Substring(0,s_printno.Length-4)) //同類                 
											if(Kind!="Z")									
												if(TmpRow["CalcOK"].ToString()=="1")
													if(PubTools.Str2Double(TmpRow["chgqty"].ToString())!=0 || PubTools.Str2Double(TmpRow["chgcost"].ToString())!=0)
														f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["chgamount"].ToString()),3);									
													else
														f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(TmpRow["amount"].ToString()),3);									
												else
												{
													b_calcOK=false;
													lb_ReCalc=true;
												}
									}
								}
							}
							else //#要將C的工項先行算出(Z的來源於B,C)將C工項的變更計價金額算出來加總
							{	
								// With SUBItemb children, only codes found in ldv_temp are summed;
								// a code with no matching row is passed over and does not hold the
								// row back.
								foreach(DataRow tmpdr in lt_temp.Rows)
								{
									s_code=tmpdr["itemcode"].ToString().Trim();
									int i_index=ldv_temp.Find(s_code);
									if(i_index>-1)
									{
										if(ldv_temp[i_index]["CalcOK"].ToString()=="1")
											if(PubTools.Str2Double(ldv_temp[i_index]["chgqty"].ToString())!=0 || PubTools.Str2Double(ldv_temp[i_index]["chgcost"].ToString())!=0)
												f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["chgamount"].ToString()),3);									
											else
												f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["amount"].ToString()),3);									
										else
										{
											b_calcOK=false;
											lb_ReCalc=true;
										}
									}
								}
							}	
							
							// Same delete-or-write rule as for B rows.
							if(b_calcOK)
							{
								StepRow["CalcOK"]="1";
								StepRow["chgamount"]=f_amt;
								StepRow["chgqty"]=1;
								StepRow["chgcost"]=f_amt;							
								string sno = StepRow["sno"].ToString();
								if(PubTools.Str2Double(StepRow["chgqty"].ToString())==PubTools.Str2Double(StepRow["qty"].ToString())
									&& PubTools.Str2Double(StepRow["chgcost"].ToString())==PubTools.Str2Double(StepRow["cost"].ToString()))
									DeleItem(prjcode,sProjectCode,ChgCount,sno);
								else
									InseItem(prjcode,sProjectCode,ChgCount,sno,StepRow);

									/// <summary>
									/// 造價=全部項目
									/// </summary>
								if(s_printno=="".PadLeft(32,'9'))
								{
									// For the all-nines total, subChgMain records the amount
									// before this change (preAmt) and after it (postAmt, which is
									// this total).
									string s_preAmt="";
									string s_postAmt=f_amt.ToString();
									
									// For count 1, the amount before the change is the contract
									// amount sub_Ctr.GetAmount returns, called with the
									// sub-project first and the project second.
									if(PubTools.Str2Int(ChgCount)==1)
									{		
										sub_Ctr lsub_Ctr=new sub_Ctr(lal_LogData);
										s_preAmt=lsub_Ctr.GetAmount(sProjectCode,prjcode).ToString();
										lsub_Ctr=null;
									}
									else
									{
										sub_ChgMain lsub_ChgMain=new sub_ChgMain(lal_LogData);
										DataTable lt_subchg=lsub_ChgMain.ListItem("",prjcode,sProjectCode);
										lsub_ChgMain=null;
									
										// Scans the change list backwards for the entry with this
										// count. The entry one position before it supplies
										// postamt, and when this count is the list's first entry
										// the contract amount is used. With no matching entry,
										// s_preAmt stays empty text.
										for(int i=lt_subchg.Rows.Count;i>0;i--)
										{
											DataRow ldr_subchg=lt_subchg.Rows[i-1];
											if(PubTools.Str2Int(ldr_subchg["chgCount"].ToString())==PubTools.Str2Int(ChgCount))
											{
												if(i>1)
												{
													s_preAmt=lt_subchg.Rows[i-2]["postamt"].ToString();//抓前次變更後金額
												}
												else
												{//第一次變更前			
													sub_Ctr lsub_Ctr=new sub_Ctr(lal_LogData);
													s_preAmt=lsub_Ctr.GetAmount(sProjectCode,prjcode).ToString();
													lsub_Ctr=null;
												}	
											}
										}
									}

									// subChgMain is named directly rather than through
									// lss_tableName, and both amounts are re-parsed with
									// Str2Double before going into the SQL text.
									sqlst="update subChgMain set preAmt="+PubTools.Str2Double(s_preAmt).ToString()+",postAmt="+PubTools.Str2Double(s_postAmt).ToString()+" where projectcode='"+prjcode.Trim()+"' and chgCount="+ChgCount+" and sProj=? ";
									lModifyDB.DBCmd(ModifyDB.Command(sqlst,sProjectCode.Trim()));
								}
							}
							break;
						///計算複價
						case "F": 
							string s_code2="";
							// As for Z, the rows this F row applies to are the SUBItemb children
							// of its print number, looked up in ldv_temp.
							sqlst="select itemcode from "+lss_tableName+"Itemb where projectcode='"+prjcode.Trim()+"' and sproj=? and parentcode='"+s_printno+"'";
							DataTable lt_temp2=lModifyDB.DBList(ModifyDB.Command(sqlst,sProjectCode.Trim()));
							
							foreach(DataRow tmpdr in lt_temp2.Rows)
							{
								s_code2=tmpdr["itemcode"].ToString().Trim();
								int i_index=ldv_temp.Find(s_code2);
								if(i_index>-1)
								{
									if(ldv_temp[i_index]["CalcOK"].ToString()=="1")
										if(PubTools.Str2Double(ldv_temp[i_index]["chgqty"].ToString())!=0 || PubTools.Str2Double(ldv_temp[i_index]["chgcost"].ToString())!=0)
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["chgamount"].ToString()),3);									
										else
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["amount"].ToString()),3);									
									else
									{
										b_calcOK=false;
										lb_ReCalc=true;
									}
								}
							}
							
							if(b_calcOK)
							{					
								// rate is a percentage of the children's total: rate 5 on children
								// totalling 2000 gives 100, before rounding to setdecimal places.
								double ld_rate=PubTools.Str2Double(StepRow["rate"].ToString());
								double f_amt2=f_amt;
								
								f_amt=ld_rate*f_amt2/100;

								double f_amt_new=PubTools.ARound(f_amt,li_setDec);
								// lf_ShareCost accumulates the difference lost or gained by
								// rounding, and printno_st keeps the print number of the last row
								// flagged share 1.
								lf_ShareCost=lf_ShareCost+(f_amt - f_amt_new);

								if(StepRow["share"].ToString().Trim()=="1")//SHARE SIGN
									printno_st=StepRow["printno"].ToString().Trim();

								StepRow["CalcOK"]="1";
								StepRow["chgamount"]=f_amt_new;											
								StepRow["chgqty"]=1;
								StepRow["chgcost"]=f_amt_new;							
								string sno = StepRow["sno"].ToString();
								if(PubTools.Str2Double(StepRow["chgqty"].ToString())==PubTools.Str2Double(StepRow["qty"].ToString())
									&& PubTools.Str2Double(StepRow["chgcost"].ToString())==PubTools.Str2Double(StepRow["cost"].ToString()))
									DeleItem(prjcode,sProjectCode,ChgCount,sno);
								else
									InseItem(prjcode,sProjectCode,ChgCount,sno,StepRow);
							}							 
							break;
						///計算詳單
						case "S":
							string s_code3="";
							// S rows first total their SUBItemb children in the same way as F
							// rows, then apply the SUBItemC bands below to that total.
							sqlst="select itemcode from "+lss_tableName+"Itemb where projectcode='"+prjcode.Trim()+"' and sproj=? and parentcode='"+s_printno+"'";
							DataTable lt_temp3=lModifyDB.DBList(ModifyDB.Command(sqlst,sProjectCode.Trim()));
							
							foreach(DataRow tmpdr in lt_temp3.Rows)
							{
								s_code3=tmpdr["itemcode"].ToString().Trim();
								int i_index=ldv_temp.Find(s_code3);
								if(i_index>-1)
								{
									if(ldv_temp[i_index]["CalcOK"].ToString()=="1")
										if(PubTools.Str2Double(ldv_temp[i_index]["chgqty"].ToString())!=0 || PubTools.Str2Double(ldv_temp[i_index]["chgcost"].ToString())!=0)
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["chgamount"].ToString()),3);									
										else
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["amount"].ToString()),3);									
									else
									{
										b_calcOK=false;
										lb_ReCalc=true;
									}
								}
							}
							
							if(b_calcOK)
							{						
								string 	s_no="";
								// The bands for this print number come from SUBItemC ordered by
								// their lower bound (down).
								sqlst="select * from "+lss_tableName+"ItemC where projectcode='"+prjcode.Trim()+"' and sproj=? and printno='"+s_printno+"' order by down";
								DataTable lt_temp4=lModifyDB.DBList(ModifyDB.Command(sqlst,sProjectCode.Trim()));

								double f_amt2=f_amt;
								f_amt=0;
								// Each band adds the part of the base above its down and up to its
								// up, times its rate/100. Example: a base of 1,500,000 with bands
								// 0–1,000,000 at 2 and 1,000,000–5,000,000 at 1.5 gives 20,000 +
								// 7,500 = 27,500. A band whose down is at or above the base adds
								// nothing.
								foreach(DataRow tmpdr in lt_temp4.Rows)
								{
									// Prefixing "0" makes an empty field parse as 0 and leaves a
									// plain number such as 12.5 unchanged; any other non-numeric
									// text makes double.Parse throw.
									double ld_down=double.Parse("0"+tmpdr["down"].ToString().Trim());
									double ld_up=double.Parse("0"+tmpdr["up"].ToString().Trim());
									double ld_rate=double.Parse("0"+tmpdr["rate"].ToString().Trim());
									if(f_amt2>ld_down)
									{
										if(f_amt2>ld_up)
											f_amt=f_amt+(ld_up-ld_down)*ld_rate/100;
										else
											f_amt=f_amt+(f_amt2-ld_down)*ld_rate/100;
									}
								}

								double f_amt_new=PubTools.ARound(f_amt,li_setDec);
								lf_ShareCost=lf_ShareCost+(f_amt - f_amt_new);

								if(StepRow["share"].ToString().Trim()=="1")//SHARE SIGN
									printno_st=StepRow["printno"].ToString().Trim();

								StepRow["CalcOK"]="1";
								StepRow["chgamount"]=f_amt_new;											
								StepRow["chgqty"]=1;
								StepRow["chgcost"]=f_amt_new;							
								s_no = StepRow["sno"].ToString();
								if(PubTools.Str2Double(StepRow["chgqty"].ToString())==PubTools.Str2Double(StepRow["qty"].ToString())
									&& PubTools.Str2Double(StepRow["chgcost"].ToString())==PubTools.Str2Double(StepRow["cost"].ToString()))
									DeleItem(prjcode,sProjectCode,ChgCount,s_no);
								else
									InseItem(prjcode,sProjectCode,ChgCount,s_no,StepRow);
							}							
							break;
						// FORMULA=[A35+A34]+0.167+0.025 
						/// <summary>
						/// 計算特別項
						/// </summary>
						case "U":							
							string s_code4="";
							//求出特別項依附的itemcode(項目代號)
							sqlst="select itemcode from "+lss_tableName+"Itemb where projectcode='"+prjcode.Trim()+"' and sproj=? and parentcode='"+s_printno+"'";
							DataTable lt_temp5=lModifyDB.DBList(ModifyDB.Command(sqlst,sProjectCode.Trim()));
							
							foreach(DataRow tmpdr in lt_temp5.Rows)
							{
								s_code4=tmpdr["itemcode"].ToString().Trim();
								int i_index=ldv_temp.Find(s_code4);
								if(i_index>-1)
								{
									if(ldv_temp[i_index]["CalcOK"].ToString()=="1")
										if(PubTools.Str2Double(ldv_temp[i_index]["chgqty"].ToString())!=0 || PubTools.Str2Double(ldv_temp[i_index]["chgcost"].ToString())!=0)
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["chgamount"].ToString()),3);									
										else
											f_amt=f_amt+PubTools.ARound(PubTools.Str2Double(ldv_temp[i_index]["amount"].ToString()),3);									
									else
									{
										b_calcOK=false;
										lb_ReCalc=true;
									}
								}
							}
							
							if(b_calcOK)
							{
								string s_formula=StepRow["Formula"].ToString().Trim();

								double ld_rate=1;
								double f_amt2=f_amt;
								// PubTools.CalcFormula evaluates the row's Formula text using the
								// children's total; ld_rate is fixed at 1, so the result is not
								// scaled.
								f_amt=PubTools.CalcFormula(s_formula,f_amt2)*ld_rate;

								double f_amt_new=PubTools.ARound(f_amt,li_setDec);
								lf_ShareCost=lf_ShareCost+(f_amt - f_amt_new);

								if(StepRow["share"].ToString().Trim()=="1")//SHARE SIGN
									printno_st=StepRow["printno"].ToString().Trim();

								StepRow["CalcOK"]="1";
								StepRow["chgamount"]=f_amt_new;											
								StepRow["chgqty"]=1;
								StepRow["chgcost"]=f_amt_new;							
								string sno = StepRow["sno"].ToString();
								if(PubTools.Str2Double(StepRow["chgqty"].ToString())==PubTools.Str2Double(StepRow["qty"].ToString())
									&& PubTools.Str2Double(StepRow["chgcost"].ToString())==PubTools.Str2Double(StepRow["cost"].ToString()))
									DeleItem(prjcode,sProjectCode,ChgCount,sno);
								else
									InseItem(prjcode,sProjectCode,ChgCount,sno,StepRow);
							}
							break;
						}	
					}
				}
				// The loop stops after the eleventh pass even with rows pending, so a row waiting
				// on one that never settles cannot loop forever.
				if(Cnt_tt>10)
				{				
					break;
				}				
			}

			int li_rt=0;
			// A pass that ended with lb_ReCalc still set means some row stayed pending, reported
			// as -1.
			if(lb_ReCalc)
				li_rt=-1;
			else
				li_rt=1;

			lModifyDB=null;
			return li_rt;
		}
	}
}
