/*
 * Reads, recalculates and writes the per-period rows of the subacc table and the matching
 * line-item amounts handled through submfq, using SQL strings built by concatenation and run
 * through ModifyDB. The public ps_ fields work as a parameter record that persists on the
 * instance: callers set project, sub-project and queue plus any values, then call InseItem or
 * UpdItem, which write only the fields that are non-null, so values left from an earlier call are
 * written again. ReTotal and ReTotal2 recompute amounts in an item DataTable and then update the
 * period row; ReTotal2 ends with CtrInsp, which rewrites the reserve, advance and real-pay
 * figures. Every ListItem result passes through RePrec, which appends running totals in queue
 * order.
 */
namespace Cylalor
{
	/// <summary>
	/// subacc 的摘要描述。
	/// </summary>
	public class sub_acc {		
		/// <summary>
		/// Keeps the log list; every ModifyDB, submfq and sub_ data object the class creates later
		/// gets this same list, except CtrInsp's first sub_info lookup, which builds its own.
		/// </summary>
		public sub_acc(System.Collections.ArrayList LogData)  {					
			lal_LogData = LogData;			
		}

		/// <summary>
		/// Read only by ReTotal2. Null or "0" selects the SubItemB/SubItemC tables. Any other value
		/// is placed unquoted into the query as chgCount, and SubChgItemB/SubChgItemC are read
		/// instead.
		/// </summary>
		public string ps_Issue ;   //變更次數
		/// <summary>
		/// ps_prjcode, ps_subcode and ps_queue together form the row key for InseItem and UpdItem.
		/// Both methods call Trim on them, so all three must be set before either call.
		/// </summary>
		public string ps_prjcode ;
		public string ps_subcode ;
		public string ps_queue ;
		public string ps_accdate ;
		public string ps_accorder ; 
		/// <summary>
		/// Maps to the acctotal column. ReTotal sets it to the sum of the F and S amounts it
		/// computes. InseItem writes "0" when it is empty.
		/// </summary>
		public string ps_total ; //申報金額
		public string ps_reserve ;
		public string ps_realpay ;
		/// <summary>
		/// Maps to this_prec. ReTotal2 sets it to the percentage of this period's total against the
		/// contract amount.
		/// </summary>
		public string ps_this_prec ;
		public string ps_date_insp ; 
		public string ps_date_rece ; 
		/// <summary>
		/// ps_tax through ps_Advancepay are written only by UpdItem, and InseItem ignores them.
		/// They go into the SQL unquoted, so each must hold a numeric literal whenever it is
		/// non-null.
		/// </summary>
		public string ps_tax ; 
		public string ps_deduct ; 
		public string ps_accadd ; 
        public string ps_material; 
        public string ps_indexmat; 
        public string ps_advance; 
        public string ps_Reservertn;
        public string ps_Advancepay;

		/// <summary>
		/// Optional override table for F rows in ReTotal2. A row whose PrintNo equals an F item's
		/// code supplies that item's quantity through this_qty. ReTotal2 adds both columns if they
		/// are missing.
		/// </summary>
		private System.Data.DataTable DTEdit = new System.Data.DataTable();
		private System.Collections.ArrayList lal_LogData;
		
		/// <summary>
		/// Lets callers load DTEdit with PrintNo/this_qty rows before calling ReTotal2. Whatever it
		/// holds stays in effect for later ReTotal2 calls on the same instance.
		/// </summary>
		public System.Data.DataTable _DTEdit
		{
			get { return DTEdit; }
			set { DTEdit = value; }
		}


		/// <summary>
		/// 讀取subacc
		/// </summary>
		/// <param name="WhereStr"></param>
		/// <param name="subcode"></param>
		/// <returns></returns> 
		public System.Data.DataTable ListItem(string WhereStr,string subcode, string prjcode) {
			// Rows with queue 9999 are left out of the base query. A non-empty WhereStr is ANDed
			// on as raw SQL.
			string SQLCmd = "Select * from subacc where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue < 9999 ";
			if (WhereStr.Trim().Length > 0)
				SQLCmd += " and " + WhereStr;
			// The exact text "queue = 9999", after trimming, replaces the whole query so that only
			// that row is returned. Combined with the base "queue < 9999" it could match nothing.
			// A variant without the spaces does not trigger this branch.
			if (WhereStr.Trim() == "queue = 9999" )
                SQLCmd = "Select * from subacc where project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim() + "' and queue = 9999 ";
	  
			// RePrec accumulates running totals in row order, so the order by queue gives each row
			// the totals of all earlier periods.
			SQLCmd += " order by queue";
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			System.Data.DataTable tmp = db.DBList(SQLCmd);
			db = null;

			// Adds the total_ columns. For example, rows with this_prec 10, 15 and 20 get
			// total_prec 10, 25 and 45.
			tmp = RePrec(tmp);
			return tmp ;
		}

		/// <summary>
		/// 讀取指定queue之前的資料
		/// </summary>
		/// <param name="WhereStr"></param>
		/// <param name="subcode"></param>
		/// <returns></returns> 
		public System.Data.DataTable ListItem(string WhereStr,string subcode,string prjcode, string queue) {
			// Returns only periods before the given queue; the queue is compared against the
			// quoted value. CtrInsp takes the last row of this result to get the running advance
			// of earlier periods.
			string SQLCmd = "Select * from subacc where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue < '"+ queue +"' ";			
			if (WhereStr.Trim().Length > 0) 
				SQLCmd += " and " + WhereStr;
			SQLCmd += " order by queue";
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			System.Data.DataTable tmp = db.DBList(SQLCmd);
			db = null;

			tmp = RePrec(tmp);
			return tmp ;
		}

		/// <summary>
		/// 重算各Item的TOM_AMT及QUEUE中的REALPAY
		/// </summary>
		/// <param name="ldt_mytable"></param>
		/// <param name="quecode"></param>
		/// <param name="subcode"></param>
		/// <param name="prjcode"></param>
		/// <returns></returns>
		public System.Data.DataTable ReTotal(System.Data.DataTable ldt_mytable,string quecode,string subcode, string prjcode){
			// Only F and S amounts feed AccTotal. B and Z rows are aggregates and are written to
			// submfq without being counted.
			double AccTotal = 0;			
			submfq dbmf = new submfq(lal_LogData);

			ModifyDB db = new ModifyDB(prjcode.ToString(),lal_LogData);
			// First pass over the B and Z rows. Their sums read amounts already stored in submfq
			// for this queue, not the in-memory table.
			foreach (System.Data.DataRow thisRow in ldt_mytable.Rows) {
				switch (thisRow["kind"].ToString().Trim().ToUpper()) {
					case "B" : // 資料來源 比照分項綱要細目 加總
						string ItemCode = thisRow["itemdes"].ToString().Trim();									
						// For a B row with code "0001", this sums tom_amt of every submfq row in
						// this queue whose itemdes starts with "0001", skipping kinds B and Z
						// taken from the joined subitema. The B row itself is therefore not
						// counted.
						string strSql = "select sum(tom_amt) from submfq a left  outer join subitema b " +
										" on a.project=b.projectcode and a.sproj=b.sproj and a.itemdes=b.printno " +
										" where project='" + prjcode.Trim() + "' and a.sproj='" + subcode.Trim() 
									+ "' and a.itemno=" + quecode.Trim() + " and a.itemdes like '" + ItemCode + "%' and upper(kind) <>'B'  and upper(kind) <>'Z'";
						double Total = 0;
						try{
							// If the value returned cannot be converted, the exception is
							// swallowed and Total stays 0.
							Total = System.Convert.ToDouble(db.DBGetValue(strSql));							
						}catch{}						

						// Negative sums are clamped to 0 before they are stored.
						if ( Total < 0 ) Total = 0 ;
						thisRow["tom_amt"] = Total;

						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = ItemCode ;						
						dbmf.ps_tom_amt = Total.ToString() ;
						dbmf.UpdItem();
						break;
					case "Z" : // 前期未請款金額 分項的上一項目分項金額計算
						string hierarchyPrintNo = "";
                        // itemdes must be at least four characters long, or Substring throws. The
                        // "9999" branch sums every submfq row in this queue with a four-character
                        // itemdes, with no kind filter.
                        if (thisRow["itemdes"].ToString().Substring(0, 4) == "9999")// 若為9999則直接取得所有項目編號
                            strSql = "select sum(tom_amt) from submfq where " +
                                "project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim() + "' and itemno=" + quecode.Trim()
                            + " and len(rtrim(itemdes))=4";
                        else
                        {
                            // Drops the last four characters to get the parent level. For example,
                            // "00010002" gives "0001", and the query sums all non-B, non-Z rows
                            // under "0001".
                            hierarchyPrintNo = thisRow["itemdes"].ToString().Trim().Substring(0, thisRow["itemdes"].ToString().Trim().Length - 4); // 取得本次項目編號的上一層級階層項目編號
                            strSql = "select sum(tom_amt) from submfq a left  outer join subitema b " +
                                " on a.project=b.projectcode and a.sproj=b.sproj and a.itemdes=b.printno " +
                                " where project='" + prjcode.Trim() + "' and a.sproj='" + subcode.Trim()
                            + "' and a.itemno=" + quecode.Trim() + " and a.itemdes like '" + hierarchyPrintNo + "%' and upper(kind) <>'B'  and upper(kind) <>'Z'";
                        }
						Total = 0;
						try{
							Total = System.Convert.ToDouble(db.DBGetValue(strSql));							
						}catch{}						

						if ( Total < 0 ) Total = 0 ;
						thisRow["tom_amt"] = Total;					
						
						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = thisRow["itemdes"].ToString().Trim() ;						
						dbmf.ps_tom_amt = Total.ToString() ;
						dbmf.UpdItem();
						break;
				}				
			}

			//計算F類型
			foreach (System.Data.DataRow thisRow in ldt_mytable.Rows) {
				switch (thisRow["kind"].ToString().Trim().ToUpper()) {
					case "F" : // 請款(子項) 依比率計算金額 開帳預付款
						string ItemCode2 = thisRow["itemdes"].ToString().Trim();									
						string strSql2 = "select sum(tom_amt) from submfq a right outer join buditemb b " +
										 " on a.project=b.projectcode and a.itemdes=b.itemcode" + 
										 " where a.project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim() 
										+ "' and itemno=" + quecode.Trim() + " and b.parentcode='" + ItemCode2 +"'";
						double sTotal2=0;
						try{
							sTotal2 = System.Convert.ToDouble(db.DBGetValue(strSql2));							
						}catch{}						

						// An F row whose acc_prec is exactly "100" gets base 0, so its amount
						// becomes 0.
						if ( thisRow["acc_prec"].ToString().Trim() == "100") sTotal2=0 ;						
						if ( sTotal2 < 0 ) sTotal2 = 0 ;

						// The F rate comes from subitema. A missing or non-numeric rate leaves it
						// at 0.
						strSql2 = "select rate from subitema where projectcode='" + prjcode.Trim() 
								+ "' and sproj='" + subcode.Trim() + "' and printno='" + ItemCode2 + "'"; 

						double sRate2=0;
						try{
							sRate2 = System.Convert.ToDouble(db.DBGetValue(strSql2));							
						}catch{}			

						if ( sRate2 < 0 ) sRate2 = 0 ;

						// The amount is a percentage of the base, rounded to 2 places. For
						// example, rate 5 on base 200000 gives 10000.
						double tmpTotal = PubTools.ARound(sRate2 * sTotal2 / 100, 2);
						thisRow["tom_amt"] = tmpTotal;		

						AccTotal += tmpTotal;

						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = ItemCode2 ;						
						dbmf.ps_tom_amt = tmpTotal.ToString() ;
						dbmf.UpdItem();
						break;
					case "S" : // 請款(子項) 依級別計算金額  已付保留款
						string ItemCode3 = thisRow["itemdes"].ToString().Trim();									
						string strSql3 = "select sum(tom_amt) from submfq a right outer join buditemb b " +
										 " on a.project=b.projectcode and a.itemdes=b.itemcode" +
										 " where a.project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim()
										+ "' and itemno=" + quecode.Trim() + "and b.parentcode='" + ItemCode3 + "'";
						double sTotal3=0;
						try{
							sTotal3 = System.Convert.ToDouble(db.DBGetValue(strSql3));							
						}catch{}						

						if ( sTotal3 < 0 ) sTotal3 = 0 ;
						
						// S uses a single rate from the buditemc bracket whose down..up range
						// contains the base, and applies it to the whole base. For example, base
						// 150000 in a 100000–500000 bracket at rate 3 gives 4500.
						string strSql4 = "select rate from buditemc where projectcode='" + prjcode.Trim() 							
							+ "' and down<="+ sTotal3 +" and up>="+ sTotal3+ " and printno='" + ItemCode3 + "'"; 						
						double sRate3=0;
						try{
							sRate3 = System.Convert.ToDouble(db.DBGetValue(strSql4));							
						}catch{}						

						if ( sRate3 < 0 ) sRate3 = 0 ;							

						double tmpTotal2 = PubTools.ARound(sRate3 * sTotal3 / 100, 2);
						thisRow["tom_amt"] = tmpTotal2;				

						AccTotal += tmpTotal2;

						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = ItemCode3 ;						
						dbmf.ps_tom_amt = tmpTotal2.ToString() ;
						dbmf.UpdItem();
						break;
				}
			}

			//重新將B類型計算一次
			foreach (System.Data.DataRow thisRow in ldt_mytable.Rows) {
				switch (thisRow["kind"].ToString().Trim().ToUpper()) {
					case "B" : // 資料來源 比照分項綱要細目 加總
						string ItemCode = thisRow["itemdes"].ToString().Trim();									
						string strSql = "select sum(tom_amt) from submfq a left  outer join subitema b " +
							" on a.project=b.projectcode and a.sproj=b.sproj and a.itemdes=b.printno " +
							" where project='" + prjcode.Trim() + "' and a.sproj='" + subcode.Trim() 
							+ "' and a.itemno=" + quecode.Trim() + " and a.itemdes like '" + ItemCode + "%' and upper(kind) <>'B'  and upper(kind) <>'Z'";
						double Total = 0;
						try{
							Total = System.Convert.ToDouble(db.DBGetValue(strSql));							
						}catch{}						

						if ( Total < 0 ) Total = 0 ;
						thisRow["tom_amt"] = Total;

						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = ItemCode ;						
						dbmf.ps_tom_amt = Total.ToString() ;
						dbmf.UpdItem();
						break;
					case "Z" : // 前期未請款金額 分項的上一項目分項金額計算
						string hierarchyPrintNo = "";
                        if (thisRow["itemdes"].ToString().Substring(0, 4) == "9999")// 若為9999則直接取得所有項目編號
                            strSql = "select sum(tom_amt) from submfq where " +
                                "project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim() + "' and itemno=" + quecode.Trim()
                            + " and len(rtrim(itemdes))=4";
                        else
                        {
                            hierarchyPrintNo = thisRow["itemdes"].ToString().Trim().Substring(0, thisRow["itemdes"].ToString().Trim().Length - 4); // 取得本次項目編號的上一層級階層項目編號
                            strSql = "select sum(tom_amt) from submfq a left  outer join subitema b " +
                                " on a.project=b.projectcode and a.sproj=b.sproj and a.itemdes=b.printno " +
                                " where project='" + prjcode.Trim() + "' and a.sproj='" + subcode.Trim()
                            + "' and a.itemno=" + quecode.Trim() + " and a.itemdes like '" + hierarchyPrintNo + "%' and upper(kind) <>'B'  and upper(kind) <>'Z'";
                        }
						Total = 0;
						try{
							Total = System.Convert.ToDouble(db.DBGetValue(strSql));							
						}catch{}						

						if ( Total < 0 ) Total = 0 ;
						thisRow["tom_amt"] = Total;							


						//存回submfq
						dbmf.ps_prjcode = prjcode.ToString();
						dbmf.ps_subcode = subcode.ToString();
						dbmf.ps_itemno = quecode.ToString();	
						dbmf.ps_itemdes = thisRow["itemdes"].ToString().Trim() ;						
						dbmf.ps_tom_amt = Total.ToString() ;
						dbmf.UpdItem();
						break;
				}				
			}

			db = null;
			dbmf = null;
			
			//UPDATE subacc
			ps_prjcode = prjcode.ToString();
			ps_subcode = subcode.ToString();
			ps_queue = quecode.ToString();	
			ps_total = AccTotal.ToString() ;
			ps_reserve = "0" ;
			ps_realpay=AccTotal.ToString();
			UpdItem();

			return ldt_mytable;
		}

		/// <summary>
		/// 重算各Item的TOM_AMT及QUEUE中的REALPAY
		/// </summary>
		/// <param name="ldt_mytable"></param>
		/// <param name="quecode"></param>
		/// <param name="subcode"></param>
		/// <param name="prjcode"></param>
		/// <returns></returns>
		public System.Data.DataTable ReTotal2(System.Data.DataTable ldt_mytable, 
			string quecode,string subcode, string prjcode)
		{
			//取得小數點

			int iDecimalQty = 2, iDecimalAmt = 0, iDecimalCost = 2;
			//pubDecimal

			string strSql = "";	
			// Decimal places come from pubDecimal for the project, or from the 'mrsDefault' row
			// when prjcode is blank. If there is no row, quantity 2, amount 0 and cost 2 are used.
			if (prjcode.Trim().Length == 0)
				strSql = "Select * from pubDecimal where projectCode='mrsDefault'";
			else
				strSql = "Select * from pubDecimal where projectCode='" 
					+ prjcode.Trim() + "'";

			ModifyDB md = new ModifyDB(prjcode, lal_LogData);
			System.Data.DataTable ldt_mydata = md.DBList(strSql);

			if(ldt_mydata.Rows.Count>0) {
				iDecimalQty = PubTools.Str2Int(ldt_mydata.Rows[0]["itemqty"]);
				iDecimalCost = PubTools.Str2Int(ldt_mydata.Rows[0]["itemcost"]);
				iDecimalAmt = PubTools.Str2Int(ldt_mydata.Rows[0]["itemamt"]);								
			}
			md = null;

			//假如沒有CalcAmt欄位，需要增加
			if(ldt_mytable.Columns.IndexOf("CalcAmt")==-1) 
				ldt_mytable.Columns.Add("CalcAmt",System.Type.GetType("System.String")); 

			//第一次計算，將能直接計算到品項價金[W,L,F,S,U]先算完
			foreach (System.Data.DataRow thisRow in ldt_mytable.Rows)
			{
				// If rounding the quantity throws (for example on a non-numeric cell), the
				// quantity falls back to 1.
				double dbQuantity=0;
				try {
					dbQuantity=PubTools.ARound(thisRow["quantity"],4);
				} catch {
					dbQuantity=1;
				}
				// itemcost must parse as a number, or double.Parse throws and the whole
				// recalculation stops.
				double dbItemCost=double.Parse(thisRow["itemcost"].ToString());
				double dbItemAmt=0;	
				string strItemUnit=thisRow["ItemUnit"].ToString().Trim();

				// Rows already marked "1" keep their amounts. A freshly added CalcAmt column reads
				// as empty, so those rows are computed.
				if(thisRow["CalcAmt"].ToString()!="1")
				{//如果沒有計算過才要算
					switch (thisRow["kind"].ToString().Trim().ToUpper()) 
					{
						case "W" : // 工項
							// Order of the W rules: a 式 item with quantity 1 and a nonzero Tom_Amt
							// keeps that amount; quantity 1 with a zero amount takes the cost;
							// zero cost gives 0; otherwise quantity times the rounded cost. For
							// example, 2.5 × 1234.57 gives 3086.425, then rounded to iDecimalAmt
							// places.
							if (dbQuantity==1 && strItemUnit=="式" && PubTools.Str2Double(thisRow["Tom_Amt"].ToString())!=0)
								dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
							else if (dbQuantity==1 && PubTools.Str2Double(thisRow["Tom_Amt"].ToString())==0)
								dbItemAmt=dbItemCost;
							else if (dbItemCost==0)
								dbItemAmt=0;
							else
							{
								dbItemAmt=PubTools.ARound(dbQuantity*PubTools.ARound(dbItemCost,iDecimalCost),iDecimalAmt);
								// A 式 item with quantity 0 keeps a nonzero Tom_Amt and derives its
								// quantity backwards. For example, amount 500 at cost 2000 gives
								// quantity 0.25, stored rounded to iDecimalQty.
								if (strItemUnit=="式" && dbQuantity==0)
									if (PubTools.Str2Double(thisRow["Tom_Amt"].ToString())!=0 && dbQuantity==0)
									{
										dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
										dbQuantity=dbItemAmt/dbItemCost;
										thisRow["quantity"]=PubTools.ARound(dbQuantity,iDecimalQty);
									}
									else
										dbItemAmt=0;
							}
							
							thisRow["tom_amt"]=dbItemAmt;		
							thisRow["CalcAmt"]="1";	
							break;
						// L, F, S and U share one rule: a 式 item with quantity 1 takes its Tom_Amt
						// as is (even 0); zero cost gives 0; otherwise quantity × cost, rounded.
						case "L" : // 材料
							if (dbQuantity==1 && strItemUnit=="式")
								dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
							else if (dbItemCost==0)
								dbItemAmt=0;
							else
								dbItemAmt=PubTools.ARound(dbQuantity*dbItemCost,iDecimalAmt);
							thisRow["tom_amt"]=dbItemAmt;		
							thisRow["CalcAmt"]="1";
							break;
						// F and S get a provisional amount but stay "0", so the dependency loop
						// recomputes them from their children.
						case "F" : // 開帳預付款
							if (dbQuantity==1 && strItemUnit=="式")
								dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
							else if (dbItemCost==0)
								dbItemAmt=0;
							else
								dbItemAmt=PubTools.ARound(dbQuantity*dbItemCost,iDecimalAmt);
							thisRow["tom_amt"]=dbItemAmt;		
							thisRow["CalcAmt"]="0";
							break;
						case "S" : // 已付保留款
							if (dbQuantity==1 && strItemUnit=="式")
								dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
							else if (dbItemCost==0)
								dbItemAmt=0;
							else
								dbItemAmt=PubTools.ARound(dbQuantity*dbItemCost,iDecimalAmt);
							thisRow["tom_amt"]=dbItemAmt;		
							thisRow["CalcAmt"]="0";
							break;
						case "U" : // 運雜費
							if (dbQuantity==1 && strItemUnit=="式")
								dbItemAmt=PubTools.ARound(PubTools.Str2Double(thisRow["Tom_Amt"].ToString()), iDecimalAmt);
							else if (dbItemCost==0)
								dbItemAmt=0;
							else
								dbItemAmt=PubTools.ARound(dbQuantity*dbItemCost,iDecimalAmt);
							thisRow["tom_amt"]=dbItemAmt;		
							// left to the U pass below, which applies the line's formula
							thisRow["CalcAmt"]="0";
							break;
						// B, Z and any unlisted kind stay pending and are computed only by the
						// loop below.
						default:
							thisRow["CalcAmt"]="0";
							break;
					}
				}
			}		

			//全部設定完畢，進行分項綱要計算
			ModifyDB db = new ModifyDB(prjcode.ToString(),lal_LogData);			

			string strPrice;
			// The item hierarchy (B) and the bracket table (C) come from the change tables when
			// ps_Issue names a change count.
			if (ps_Issue=="0"  || ps_Issue==null)
				strPrice="Select * from SubItemB where ProjectCode='" + prjcode.Trim() + "' and Sproj = '" + subcode.Trim() + "' ";
			else
				strPrice="Select * from SubChgItemB where ProjectCode='" + prjcode.Trim() + "' and Sproj = '" + subcode.Trim() 
					+ "' and chgCount=" + ps_Issue + " " ;
			
			System.Data.DataTable dtitemb=db.DBList(strPrice);

			if (ps_Issue=="0"  || ps_Issue==null)
				strPrice="Select * from SubItemC where ProjectCode='" + prjcode.Trim() + "' and Sproj = '" + subcode.Trim() + "' " ;
			else
				strPrice="Select * from SubChgItemC where ProjectCode='" + prjcode.Trim() + "' and Sproj = '" + subcode.Trim() 
					+ "' and chgCount=" + ps_Issue + " " ;
			
			System.Data.DataTable dtitemc=db.DBList(strPrice);

			// If there are no sub-project brackets, the project-wide budItemC brackets are used.
			if(dtitemc.Rows.Count==0) {
				strPrice="Select * from budItemC where ProjectCode='" + prjcode.Trim() + "'";
				dtitemc=db.DBList(strPrice);
			}
			
			//進行分項綱要計算
			bool CalcOK=true;
			// dvDT is the table's own DefaultView, so the RowFilter and Sort set below act on the
			// rows being iterated. Filters are cleared after each row.
			System.Data.DataView dvDT=ldt_mytable.DefaultView;
			System.Data.DataView dvItemB=dtitemb.DefaultView;
			System.Data.DataView dvItemC=dtitemc.DefaultView;
			double dbValue1=0, dbValue2=0, dbValue3=0, dbValue4=0;
			int iCalcCnt=0;
			// Each pass computes every pending row whose dependencies are all final. If any row
			// had to wait, CalcOK is set and another pass runs, up to 10 passes. Rows still
			// pending after that keep the provisional or earlier tom_amt.
			do{
				iCalcCnt=iCalcCnt+1;
				CalcOK=false;
				foreach (System.Data.DataRow thisRow in ldt_mytable.Rows) 
				{
					if (thisRow["CalcAmt"].ToString()=="0")
					{//還沒有被計算過的
						string ItemCode=thisRow["itemdes"].ToString().Trim();
						double dbSumAmt=0;						
						bool blSkipNext=true;

						switch (thisRow["kind"].ToString().Trim().ToUpper()) 
						{
							case "B" : // 取得資料來源[對應分項綱要編號]						
								dbValue1=PubTools.Str2Double(thisRow["itemcost"]);
								// Direct children only: codes that start with this code and are
								// exactly four characters longer. For "0001", that matches
								// "00010001" but not "000100010001". Z children are skipped, and
								// one pending child postpones the whole row.
								dvDT.RowFilter="Itemdes like '" + ItemCode + "%' and len(trim(Itemdes)) = " + (ItemCode.Length + 4);
								for (int i=0; i<dvDT.Count; i++)
								{
									string strKind=dvDT[i]["Kind"].ToString().ToUpper();
									if (strKind!="Z")
										if (dvDT[i]["CalcAmt"].ToString()=="1")
											dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[i]["tom_amt"].ToString());
										else
										{
											CalcOK=true;
											blSkipNext=false;
											break;
										}
								}
								if (blSkipNext)
								{
									// Quantity is derived as the sum divided by the row's
									// itemcost, or 0 when the cost is 0.
									if (dbValue1!=0)
										thisRow["quantity"]=dbSumAmt/dbValue1;
									else
										thisRow["quantity"]=0;
									thisRow["tom_amt"]=dbSumAmt;
									thisRow["CalcAmt"]="1";
								}
								break;
							case "Z" : // 取得前期未請款金額 分項的上一項目分項金額計算
								dbValue2=PubTools.Str2Double(thisRow["itemcost"]);
								// A Z row first sums the children that SubItemB lists under its
								// code, found by itemdes through the sorted view.
								dvItemB.RowFilter="ParentCode ='" + ItemCode + "' ";
								if(dvItemB.Count>0) {									
									//假如Sort來的快一點
									dvDT.Sort="Itemdes";
									for (int i=0; i<dvItemB.Count; i++)
									{
										// Find returns -1 for a listed child that is not in the
										// table, and that child is skipped silently.
										int iRow=dvDT.Find(dvItemB[i]["ItemCode"].ToString().Trim());
										if (iRow>-1) 
											if (dvDT[iRow]["CalcAmt"].ToString()=="1")
												dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[iRow]["tom_amt"].ToString());
											else
											{
												CalcOK=true;
												blSkipNext=false;
												break;
											}
									}
								} else {																	
									// With no listed children, a Z row sums its siblings instead.
									// A code of 32 nines takes all four-character rows; otherwise
									// rows with the same parent prefix and the same length. For
									// example, "00010003" sums the non-Z rows "0001xxxx". The code
									// must be at least four characters long.
									if (ItemCode=="".PadLeft(32 , '9'))
										dvDT.RowFilter=" len(trim(Itemdes)) = 4 ";
									else
										dvDT.RowFilter="Itemdes like '" + ItemCode.Substring(0,ItemCode.Length-4) + "%' " + 
											"and len(trim(Itemdes)) = " + ItemCode.Length;

									for (int i=0; i<dvDT.Count; i++)
									{
										string strKind=dvDT[i]["Kind"].ToString().ToUpper();
										if (strKind!="Z")
											if (dvDT[i]["CalcAmt"].ToString()=="1")
												dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[i]["tom_amt"].ToString());
											else
											{
												CalcOK=true;
												blSkipNext=false;
												break;
											}
									}
								}
								if (blSkipNext)
								{
									if (dbValue2!=0)
										thisRow["quantity"]=dbSumAmt/dbValue2;
									else
										thisRow["quantity"]=0;
									thisRow["tom_amt"]=dbSumAmt;
									thisRow["CalcAmt"]="1";
								}
								break;
							case "F" : // 請款(子項) 依比率計算金額
								dbValue3=PubTools.Str2Double(thisRow["itemcost"]);
								
								//先尋找DTEdit沒有，再到DataTable來找									
								if (DTEdit.Columns.IndexOf("PrintNo")<0)
									DTEdit.Columns.Add("PrintNo",System.Type.GetType("System.String"));
								if (DTEdit.Columns.IndexOf("this_qty")<0)
									DTEdit.Columns.Add("this_qty",System.Type.GetType("System.Double"));
								
								System.Data.DataView dvTmp=new System.Data.DataView(DTEdit);
								dvTmp.RowFilter = "PrintNo = '" + ItemCode + "'";
								
								if (dvTmp.Count>0)
								{																		
									thisRow["tom_amt"]=PubTools.ARound(PubTools.Str2Double(dvTmp[0]["this_qty"])*dbValue3,iDecimalAmt);
									thisRow["quantity"]=dvTmp[0]["this_qty"];										
									thisRow["CalcAmt"]="1";
									blSkipNext=false;
								}
								else
								{
									dvItemB.RowFilter="ParentCode ='" + ItemCode + "' ";
									dvDT.Sort="Itemdes";
									// When acc_prec is "100" the children are not summed, so
									// dbSumAmt stays 0 and the F amount becomes 0.
									if (thisRow["acc_prec"].ToString().Trim()!="100")
										for (int i=0; i<dvItemB.Count; i++)
										{
											int iRow=dvDT.Find(dvItemB[i]["ItemCode"].ToString().Trim());
											if (iRow>-1) 
												if (dvDT[iRow]["CalcAmt"].ToString()=="1")
													dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[iRow]["tom_amt"].ToString());
												else
												{
													CalcOK=true;
													blSkipNext=false;
													break;
												}
										}
								}

								if (blSkipNext)
								{
									// The amount is the child sum × Rate / 100. For example,
									// 200000 at 5 gives 10000. Quantity is that amount divided by
									// itemcost.
									dbValue4=PubTools.Str2Double(thisRow["Rate"].ToString());
									thisRow["tom_amt"]=PubTools.ARound(dbSumAmt*dbValue4/100,iDecimalAmt);
									if (dbValue3!=0)
										thisRow["quantity"]=PubTools.Str2Double(thisRow["tom_amt"])/dbValue3;
									else
										thisRow["quantity"]=0;									
									thisRow["CalcAmt"]="1";
								}
								break;
							case "S" : // 請款(子項) 依級別計算金額
								dbValue2=PubTools.Str2Double(thisRow["itemcost"]);								
								dvItemB.RowFilter="ParentCode ='" + ItemCode + "' ";
								dvDT.Sort="Itemdes";
								// S sums its listed children. When a child is still pending and
								// the row's FinalPick is "Y", that child's itemcost is added and
								// the row completes now instead of waiting. The break still skips
								// any remaining children.
								for (int i=0; i<dvItemB.Count; i++)
								{
									int iRow=dvDT.Find(dvItemB[i]["ItemCode"].ToString().Trim());
									if (iRow>-1) 
										if (dvDT[iRow]["CalcAmt"].ToString()=="1")
											dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[iRow]["tom_amt"].ToString());
										else
										{
											CalcOK=true;
											blSkipNext=false;
											if (thisRow["FinalPick"].ToString().Trim()=="Y")
											{//一次取半式，本次取得到此比率被設定
												dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[iRow]["itemcost"].ToString());
												blSkipNext=true;
											}
											break;
										}
								}
								if (blSkipNext)
								{
									// Tiered brackets, each applied only to the slice of input
									// above its down value. For example, with 0–100000 at 5 and
									// 100000–500000 at 3, an input of 150000 gives 5000 + 1500 =
									// 6500. An input equal to down adds nothing.
									dvItemC.RowFilter="PrintNo = '" + ItemCode + "' ";	

									double dbInputAmt=dbSumAmt;
									dbSumAmt=0;

									for (int i=0; i<dvItemC.Count; i++)
									{
										double dbDown=PubTools.Str2Double(dvItemC[i]["down"].ToString());
										double dbUp=PubTools.Str2Double(dvItemC[i]["up"].ToString());
										double dbRate=PubTools.Str2Double(dvItemC[i]["rate"].ToString());
										if (dbInputAmt>dbDown)
											if (dbInputAmt>dbUp)
												dbSumAmt=dbSumAmt+(dbUp-dbDown)*dbRate/100;
											else
												dbSumAmt=dbSumAmt+(dbInputAmt-dbDown)*dbRate/100;
									}
									thisRow["tom_amt"]=PubTools.ARound(dbSumAmt,iDecimalAmt);
									if (dbValue2!=0)
										thisRow["quantity"]=PubTools.Str2Double(thisRow["tom_amt"])/dbValue2;
									else
										thisRow["quantity"]=0;
									thisRow["CalcAmt"]="1";
								}
								break;
							case "U" : // 運雜費
								// U passes its child sum through CalcFormula3 with the row's
								// Formula. The result is rounded to 0 places whatever iDecimalAmt
								// is, and quantity is left unchanged.
								dvItemB.RowFilter="ParentCode ='" + ItemCode + "' ";
								dvDT.Sort="Itemdes";
								for (int i=0; i<dvItemB.Count; i++)
								{
									int iRow=dvDT.Find(dvItemB[i]["ItemCode"].ToString().Trim());
									if (iRow>-1) 
										if (dvDT[iRow]["CalcAmt"].ToString()=="1")
											dbSumAmt=dbSumAmt+PubTools.Str2Double(dvDT[iRow]["tom_amt"].ToString());
										else
										{
											CalcOK=true;
											blSkipNext=false;
											break;
										}
								}
								if (blSkipNext)
								{
									string strFormula = thisRow["Formula"].ToString().Trim();
									double dbBaseAmt=1;
									double dbTotalOriginal = PubTools.CalcFormula3(strFormula, dbSumAmt);

									if (dbTotalOriginal == 0)
										dbSumAmt=0;
									else
										dbSumAmt = dbBaseAmt * dbTotalOriginal;

									thisRow["tom_amt"]=PubTools.ARound(dbSumAmt,0);
									thisRow["CalcAmt"]="1";
								}
								break;
						}
					}
					//下一行
					dvDT.RowFilter="";
					dvItemB.RowFilter="";
					dvItemC.RowFilter="";
				}
			} while(CalcOK && iCalcCnt<10);			
			//進行分項綱要計算

			db=null;

			//找出項目的金額比(本次請款/總請款)
			double AccTotal = 0, CtrTotal = 0, dbPrec = 0;
			// AccTotal is this table's grand-total row. CtrTotal is the contract amount in force
			// at this period's inspection date.
			AccTotal=GetAmount(ldt_mytable);
			CtrTotal=CtrAmount(quecode, subcode, prjcode);
			
			// When CtrTotal is 0 the division gives a non-finite value, which the next check
			// replaces with 0. For example, 250000 / 5000000 gives 5.
			dbPrec=PubTools.ARound(AccTotal/CtrTotal*100,2);
			
			if (CtrTotal==0)
				dbPrec=0;
		
			// UpdItem also writes any other non-null ps_ fields left on this instance.
			ps_prjcode = prjcode;
			ps_subcode=subcode;
			ps_queue=quecode;
			ps_this_prec=dbPrec.ToString();
			UpdItem();

			// Reserve, advance and real pay are rebuilt from the same in-memory table, before the
			// caller writes the item rows back.
			CtrInsp(quecode, subcode, prjcode, ldt_mytable);
			
			return ldt_mytable;
		} // function ReTotal2
		
		/// <summary>
		/// Adds eleven total_ columns and fills each row with sums up to and including that row.
		/// Columns.Add throws on a duplicate name, so this can run only once per table.
		/// </summary>
		public System.Data.DataTable RePrec(System.Data.DataTable ldt_mytable) {			
			ldt_mytable.Columns.Add("total_prec",System.Type.GetType("System.Double")); 
			ldt_mytable.Columns.Add("total_AccTotal",System.Type.GetType("System.Double")); 
			ldt_mytable.Columns.Add("total_Advancepay",System.Type.GetType("System.Double")); 
			ldt_mytable.Columns.Add("total_advance",System.Type.GetType("System.Double")); 
			ldt_mytable.Columns.Add("total_reserve",System.Type.GetType("System.Double")); 
			ldt_mytable.Columns.Add("total_Reservertn",System.Type.GetType("System.Double"));
			ldt_mytable.Columns.Add("total_material",System.Type.GetType("System.Double"));
			ldt_mytable.Columns.Add("total_indexmat",System.Type.GetType("System.Double"));
			ldt_mytable.Columns.Add("total_deduct",System.Type.GetType("System.Double"));
			ldt_mytable.Columns.Add("total_accadd",System.Type.GetType("System.Double"));
			ldt_mytable.Columns.Add("total_Realpay",System.Type.GetType("System.Double"));

			double prec=0,acctotal=0,total_Advancepay=0,total_advance=0,total_reserve=0,total_Reservertn=0
				,total_material=0,total_indexmat=0,total_deduct=0,total_accadd=0,total_Realpay=0;

			foreach(System.Data.DataRow dr in ldt_mytable.Rows) {				
				prec=prec+PubTools.Str2Double(dr["this_prec"].ToString() );
				acctotal=acctotal+PubTools.Str2Double(dr["AccTotal"].ToString() );
				total_Advancepay=total_Advancepay+PubTools.Str2Double(dr["Advancepay"].ToString() );
				total_advance=total_advance+PubTools.Str2Double(dr["advance"].ToString() );
				total_reserve=total_reserve+PubTools.Str2Double(dr["reserve"].ToString() );
				total_Reservertn=total_Reservertn+PubTools.Str2Double(dr["Reservertn"].ToString() );
				total_material=total_material+PubTools.Str2Double(dr["material"].ToString() );
				total_indexmat=total_indexmat+PubTools.Str2Double(dr["indexmat"].ToString() );
				total_deduct=total_deduct+PubTools.Str2Double(dr["deduct"].ToString() );
				total_accadd=total_accadd+PubTools.Str2Double(dr["accadd"].ToString() );
				total_Realpay=total_Realpay+PubTools.Str2Double(dr["Realpay"].ToString() );
				dr["total_prec"]=prec;
				dr["total_AccTotal"]=acctotal;
				dr["total_Advancepay"]=total_Advancepay;
				dr["total_advance"]=total_advance;
				dr["total_reserve"]=total_reserve;
				dr["total_Reservertn"]=total_Reservertn;
				dr["total_material"]=total_material;
				dr["total_indexmat"]=total_indexmat;
				dr["total_deduct"]=total_deduct;
				dr["total_accadd"]=total_accadd;
				dr["total_Realpay"]=total_Realpay;
			}

			return ldt_mytable;
		}
        
		#region subacc 的 Dataset 的CRUD 
        /// <summary>
        /// Returns -2 when the key already exists. Otherwise it inserts, and on a result of 1
        /// creates the matching submfq rows for the new queue through Append_New_Queue.
        /// </summary>
        public int InseItem() {
         
            int intReturn = 0 ;
            string SQLCmd = "select count(*) from subacc where project='" + ps_prjcode.Trim() +"' and sproj='"+ ps_subcode.Trim() +"' and queue=" + ps_queue.Trim();
            ModifyDB db = new ModifyDB(ps_prjcode.Trim(),lal_LogData);
            int cou = db.DBCount(SQLCmd);
            if (cou == 0) {
                // cmp_no and num are always inserted as empty strings. accdate and accorder are
                // always present, as '' when null.
                string strSQL1 = "cmp_no,num,project,sproj,queue," ;
                string strSQLNames2 = "'','','" + ps_prjcode.Trim()+ "','" + ps_subcode.Trim() + "'," + ps_queue.Trim() + ",";
				if(ps_accdate!=null) {
					strSQL1+="accdate,";
					strSQLNames2 += "'" + ps_accdate.ToString().Trim() +"',";
				}
				else {
					strSQL1+="accdate,";
					strSQLNames2 += "'',";
				}				

				if(ps_accorder!=null) {
					strSQL1+="accorder,";
					strSQLNames2 += "'" + ps_accorder.ToString().Trim() +"',";
				}
				else {
					strSQL1+="accorder,";
					strSQLNames2 += "'',";
				}
				
				// The numeric fields are included only when non-null, and an empty string becomes
				// 0. The date fields are included only when non-null.
				if(ps_total!=null) {
					strSQL1+="acctotal,";
					if (ps_total.ToString().Length==0)
						strSQLNames2 += "0,";
					else
						strSQLNames2 += ps_total.ToString().Trim() +",";
				}				
				
				if(ps_reserve!=null) {
					strSQL1+="reserve,";
					if (ps_reserve.ToString().Length==0)
						strSQLNames2 += "0,";
					else
						strSQLNames2 += ps_reserve.ToString().Trim() +",";					
				}

				if(ps_realpay!=null) {
					strSQL1+="realpay,";
					if (ps_realpay.ToString().Length==0)
						strSQLNames2 += "0,";
					else
						strSQLNames2 += ps_realpay.ToString().Trim() +",";
				}
				
				if(ps_this_prec!=null) {
					strSQL1+="this_prec,";
					if (ps_this_prec.ToString().Length==0)
						strSQLNames2 += "0,";
					else
						strSQLNames2 += ps_this_prec.ToString().Trim() +",";					
				}
				if(ps_date_insp!=null) {
					strSQL1+="date_insp,";
					strSQLNames2 += "'" + ps_date_insp.ToString().Trim() +"',";
				}
				if(ps_date_rece!=null) {
					strSQL1+="date_rece,";
					strSQLNames2 += "'" + ps_date_rece.ToString().Trim() +"',";
				}

                // Substring drops the trailing comma. The key columns are always present, so
                // neither list is ever empty.
                SQLCmd = "Insert Into subacc (" + strSQL1.Substring(0,strSQL1.Length-1) + ") values (" + strSQLNames2.Substring(0,strSQLNames2.Length-1) + ")";
                intReturn = db.DBInse(SQLCmd);

                if (intReturn == 1) {
                    submfq mfqsub = new submfq(lal_LogData);
					mfqsub.Append_New_Queue(ps_queue.Trim(),ps_subcode.Trim(),ps_prjcode.Trim());
					mfqsub = null;
                }//end of if (intReturn == 1) 
            }
            else{
                intReturn = -2;
            }//end of if (cou == 0) else

            
            db = null;
             
            return intReturn ;

        } // function InseItem

        /// <summary>
        /// Updates only when exactly one row matches the key; 0 or several matches return -2.
        /// Returns 1 without touching the database when there is nothing to set.
        /// </summary>
        public int UpdItem() {
                       
            int intReturn = 0 ;
            string SQLCmd = "select count(*) from subacc where project='" + ps_prjcode.Trim() +"' and sproj='"+ ps_subcode.Trim() +"' and queue=" + ps_queue.Trim();

            ModifyDB db = new ModifyDB(ps_prjcode.Trim(),lal_LogData);
            int cou = db.DBCount(SQLCmd);
            if (cou == 1) {
                string strSQLNames="";

				if(ps_accdate!=null)
					strSQLNames += "accdate='" + ps_accdate.ToString().Trim() + "',";
				
				if(ps_accorder!=null)
					strSQLNames += "accorder='" + ps_accorder.ToString().Trim() + "',";

				// acctotal, reserve, realpay and this_prec are skipped when empty. The fields from
				// tax onward are written whenever they are non-null.
				if(ps_total!=null)
					if (ps_total.ToString().Length>0) 
						strSQLNames += "acctotal=" + ps_total.ToString().Trim() +",";

				if(ps_reserve!=null)
					if (ps_reserve.ToString().Length>0) 
						strSQLNames += "reserve=" + ps_reserve.ToString().Trim() +",";

				if(ps_realpay!=null)
					if (ps_realpay.ToString().Length>0) 
						strSQLNames += "realpay=" + ps_realpay.ToString().Trim() +",";
				
				if(ps_this_prec!=null)
					if (ps_this_prec.ToString().Length>0) 
						strSQLNames += "this_prec=" + ps_this_prec.ToString().Trim() +",";

				if(ps_date_insp!=null)
					strSQLNames += "date_insp='" + ps_date_insp.ToString().Trim() + "',";
				
				if(ps_date_rece!=null)
					strSQLNames += "date_rece='" + ps_date_rece.ToString().Trim() + "',";
				
				if(ps_tax!=null)
					strSQLNames += "tax=" + ps_tax.ToString().Trim() +",";

				if(ps_deduct!=null)
					strSQLNames += "deduct=" + ps_deduct.ToString().Trim() +",";

				if(ps_accadd!=null)
					strSQLNames += "accadd=" + ps_accadd.ToString().Trim() +",";

				if(ps_material!=null)
					strSQLNames += "material=" + ps_material.ToString().Trim() +",";

				if(ps_indexmat!=null)
					strSQLNames += "indexmat=" + ps_indexmat.ToString().Trim() +",";

				if(ps_advance!=null)
					strSQLNames += "advance=" + ps_advance.ToString().Trim() +",";

                if (ps_Reservertn != null)
                    strSQLNames += "Reservertn=" + ps_Reservertn.ToString().Trim() + ",";
                if (ps_Advancepay != null)
                    strSQLNames += "Advancepay=" + ps_Advancepay.ToString().Trim() + ",";
  
                if (strSQLNames.Length>0) {
                    SQLCmd = "Update subacc set " + strSQLNames.Substring(0,strSQLNames.Length-1)
                        + " where project='" + ps_prjcode.Trim() +"' and sproj='"+ ps_subcode.Trim() +"' and queue=" + ps_queue.Trim();
                    intReturn = db.DBUpd(SQLCmd);
                } else intReturn=1;
               
            }
            else
            {
                intReturn = -2;
            }

            
            db = null;
             
            return intReturn ;

        } // function UpdItem
         
        /// <summary>
        /// Removes the period row and then every submfq row for that queue. The return value
        /// reflects only the subacc delete.
        /// </summary>
        public int DeleItem(string quecode,string subcode,string prjcode) {

            string SQLCmd = "Delete subacc where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue=" + quecode.Trim();
            
            ModifyDB db = new ModifyDB(prjcode,lal_LogData);
            int intReturn = db.DBDele(SQLCmd);
            db = null;

			submfq mfq = new submfq(lal_LogData);
			mfq.DeleItemAll(quecode.Trim() ,subcode.Trim() ,prjcode.Trim());
			mfq = null;
            
            return intReturn ;

        } // function DeleItem

		/// <summary>
		/// Deletes every period of the sub-project from subacc only. submfq rows are not touched
		/// here.
		/// </summary>
		public int DeleItemAll(string subcode,string prjcode) {

			string SQLCmd = "Delete subacc where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"'";
            
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			int intReturn = db.DBDele(SQLCmd);
			db = null;
            
			return intReturn ;

		} // function DeleItemAll
		
		//選得MAX(queue)+1
		public string Get_MaxQueue(string subcode,string prjcode) {

			// Gives the next queue number below 9999. An empty result falls back to "1".
			string SQLCmd = "select Max(queue)+1 from subacc where project='" + prjcode.Trim() 
				+"' and sproj='"+ subcode.Trim() +"' and queue < 9999 ";
			ModifyDB md = new ModifyDB(prjcode.Trim(),lal_LogData);

			string sQueue = md.DBGetValue(SQLCmd);			
			if (sQueue.Length==0)
				sQueue="1";
			
			md = null;

			return sQueue;
			
		} // function Get_MaxQueue

		#endregion

		/// <summary>
		/// 修改請款比例
		/// </summary>
		/// <param name="ThisPrec"></param>
		public void SetThisPrec(string quecode, string subcode, string prjcode, double ThisPrec)
		{
			// Decimal places are resolved the same way as in ReTotal2.
			int iDecimalQty=2, iDecimalAmt=0, iDecimalCost=2;

			string strSql = "";	
			if (prjcode.Trim().Length==0)
				strSql = "Select * from pubDecimal where projectCode='mrsDefault'";
			else
				strSql = "Select * from pubDecimal where projectCode='" 
					+ prjcode.Trim() + "'";

			ModifyDB md = new ModifyDB(prjcode, lal_LogData);
			System.Data.DataTable ldt_mydata = md.DBList(strSql);

			if(ldt_mydata.Rows.Count>0) {
				iDecimalQty = PubTools.Str2Int(ldt_mydata.Rows[0]["itemqty"].ToString());
				iDecimalCost = PubTools.Str2Int(ldt_mydata.Rows[0]["itemcost"].ToString());
				iDecimalAmt = PubTools.Str2Int(ldt_mydata.Rows[0]["itemamt"].ToString());								
			}
			md = null;

			submfq mfq = new submfq(lal_LogData);
			System.Data.DataTable mytable = mfq.ListItem("",quecode, subcode, prjcode);
			mytable.Columns.Add("CalcAmt",System.Type.GetType("System.String")); 

			// Kind is compared here case-sensitively and without trimming, unlike in ReTotal2.
			// Every row ends up with CalcAmt "0", so ReTotal2 recomputes all of them.
			foreach (System.Data.DataRow thisRow in mytable.Rows) {
				if ((thisRow["Kind"].ToString() != "Z")&&(thisRow["Kind"].ToString() != "B")) {
					double itemQty = PubTools.Str2Double(thisRow["ItemQty"].ToString());
					string itemUnit = thisRow["itemunit"].ToString().Trim();
					double itemCost = PubTools.ARound(PubTools.Str2Double(thisRow["ItemCost"].ToString()), iDecimalCost);
					double this_qty = 0, this_amt = 0;
					if(thisRow["Kind"].ToString()=="F") {
						if (thisRow["acc_prec"].ToString().Trim() == "100")
							this_qty = 0;
						else
							this_qty = PubTools.ARound(itemQty * ThisPrec / 100, iDecimalQty);

						// Quantity is re-derived from the rounded amount so the two stay
						// consistent. For example, itemQty 120 at 25% gives 30; at cost 33.33 that
						// is 999.9, rounded to 1000, and the quantity becomes 30.00. A cost of 0
						// forces quantity 0.
						this_amt = PubTools.ARound(itemCost * this_qty, iDecimalAmt);
						this_qty = PubTools.ARound(this_amt / itemCost, iDecimalQty);

						if (itemCost == 0) this_qty = 0;
					} else {
						this_qty = PubTools.ARound(itemQty * ThisPrec / 100, iDecimalQty);
						this_amt = PubTools.ARound(itemCost * this_qty, iDecimalAmt);
						this_qty = PubTools.ARound(this_amt / itemCost, iDecimalQty);
						if (itemCost == 0) this_qty = 0;	
					}

					thisRow["quantity"] = this_qty;
					thisRow["tom_amt"] = this_amt;
					thisRow["CalcAmt"]="0";
				} else thisRow["CalcAmt"]="0";
			}

			// ReTotal2 also updates subacc and runs CtrInsp on this table, before the recomputed
			// rows are written back to submfq below.
			mytable=ReTotal2(mytable, quecode,subcode, prjcode);

			//寫回submfq
			foreach (System.Data.DataRow thisRow in mytable.Rows) {					
				// Each row is written back under its own qucode, project and sproj values.
				mfq.ps_quantity = thisRow["quantity"].ToString();				
				mfq.ps_tom_amt = thisRow["tom_amt"].ToString();
				mfq.ps_itemdes = thisRow["itemdes"].ToString();
				mfq.ps_itemno = thisRow["qucode"].ToString();
				mfq.ps_prjcode = thisRow["project"].ToString();
				mfq.ps_subcode = thisRow["sproj"].ToString();
				mfq.UpdItem();
			}
			mfq = null;			
				
		} // function SetThisPrec

		//找出總價
		public double GetAmount(string quecode, string subcode, string prjcode)
		{
			submfq mfq = new submfq(lal_LogData);
			System.Data.DataTable dt=mfq.ListItem("",quecode, subcode, prjcode);
			mfq=null;

			double retAMT=GetAmount(dt);

			return retAMT;

		} // function GetAmount

		//找出總價
		public double GetAmount(System.Data.DataTable tmp)
		{
			string Total="0";

			// Scans from the last row backwards. The first row whose code is 32 nines, or a Z row
			// with a four-character code, supplies the total. If there is no such row the result
			// is 0.
			for (int i=tmp.Rows.Count;i>0;i--)
			{
				System.Data.DataRow thisrow=tmp.Rows[i-1];
				if (thisrow["Itemdes"].ToString().Trim()=="".PadLeft(32 , '9'))
				{
					Total=thisrow["tom_amt"].ToString(); 
					// With i at -1, the loop's decrement leaves it below 1, so the scan stops at
					// the first match.
					i=-1; 
				}
				else if (thisrow["Kind"].ToString().ToUpper()=="Z" && thisrow["Itemdes"].ToString().Trim().Length==4)
				{
					Total=thisrow["tom_amt"].ToString(); 
					i=-1; 
				}
			}

			return PubTools.Str2Double(Total);

		} // function GetAmount

		//進行各項數字檢查
		public bool CtrInsp(string quecode, string subcode, string prjcode)
		{
			bool retval=false;
			submfq mfq = new submfq(lal_LogData);
			System.Data.DataTable dt=mfq.ListItem("",quecode, subcode, prjcode);
			mfq=null;
			retval=CtrInsp(quecode, subcode, prjcode, dt);
			return retval;
		} // function CtrInsp
		
		//進行各項數字檢查
		public bool CtrInsp(string quecode, string subcode, string prjcode, System.Data.DataTable ldt_tmp)
		{
			bool ctrinsp=false;

			System.Collections.ArrayList IS_LogData = new System.Collections.ArrayList();
			IS_LogData.Add("Cylalor");
			IS_LogData.Add("讀取--本期總計");
			sub_info subinfo = new Cylalor.sub_info(IS_LogData);
			System.Data.DataTable projinfo=subinfo.ListItem(subcode, prjcode);
			subinfo=null;
			double ctr_amount=0;
			if (projinfo.Rows.Count>0)
				ctr_amount=System.Convert.ToDouble(projinfo.Rows[0]["ProjADV"].ToString());
			
			int Count_Sub_Acc=0;
			//讀取總表末筆 需使用subacc.ListItem()或是subacc.RePrec() 兩種方法均可 總表末筆有total_advance的值
			double Total_advance=0;
			// Takes the running total_advance of the last period before this queue; the first
			// period gets 0.
			System.Data.DataTable topData=this.ListItem("", subcode ,prjcode,quecode);
			Count_Sub_Acc=topData.Rows.Count;
			if (Count_Sub_Acc>0)
			Total_advance=System.Convert.ToDouble(topData.Rows[Count_Sub_Acc-1]["total_advance"]);
			//讀取總表末筆
            
			double Total_prec=0;
			// total_prec of the last row up to and including this queue is the cumulative claim
			// percentage checked against the ALDV range.
			System.Data.DataTable topData2=this.ListItem("queue<="+quecode, subcode ,prjcode);
			if (topData2.Rows.Count>0)
				Total_prec=PubTools.Str2Double(topData2.Rows[topData2.Rows.Count-1]["total_prec"]);
            
            
			System.Data.DataTable lst=this.ListItem("queue="+quecode, subcode,prjcode);
			// Exactly one period row must exist; otherwise nothing is updated and the result is
			// false.
			if (lst.Rows.Count!=1)
			{
				ctrinsp=false;
				return ctrinsp;
			}
			System.Data.DataRow NewAccdata=lst.Rows[0];
			double sum_ITEM_Amt=GetAmount(ldt_tmp);
			
			sub_info sub_data=new sub_info(lal_LogData);
			System.Data.DataTable projinfo_table=sub_data.ListItem(subcode,prjcode);
			sub_data=null;
			//*****************保留款計算 開始*****************
			//ProjResRate為專案設定保留款的比率
			double projresrate=0;
			
			if (projinfo_table.Rows.Count==1)
			projresrate=PubTools.Str2Double(projinfo_table.Rows[0]["ProjResRate"].ToString());
			double projAldvRate=0;
			if (projinfo_table.Rows.Count==1)
			projAldvRate=PubTools.Str2Double(projinfo_table.Rows[0]["ProjAldv"].ToString());
			double acc_amount=PubTools.Str2Double(NewAccdata["Advancepay"].ToString());

			double autoResRate=0;
			// AutoRes "0" keeps the stored reserve. Otherwise the reserve is the item total ×
			// ProjResRate / 100, rounded. For example, 1000000 at 5 gives 50000.
			if (NewAccdata["AutoRes"].ToString()=="0")
				autoResRate=PubTools.Str2Double(NewAccdata["reserve"].ToString());
			else
				autoResRate=PubTools.ARound(sum_ITEM_Amt*projresrate/100 , 0);
            
			//Reservertn為已付保留款 reserve為保留款
			double Reservertn=0;
			Reservertn=PubTools.Str2Double(NewAccdata["Reservertn"].ToString());

			//*****************保留款計算 結束*****************

			//*******開帳預付款計算 開始*******
			double autoAldvamt=0;
			// AutoAldv "0" keeps the stored advance. Otherwise the method reads
			// projinfo_table.Rows[0], so the sub-project row must exist.
			if (NewAccdata["AutoAldv"].ToString()=="0")
				autoAldvamt=PubTools.Str2Double(NewAccdata["advance"].ToString());
			else
			{
				autoAldvamt=PubTools.ARound(sum_ITEM_Amt * projAldvRate / 100 , 0);

				// Way "2" applies the advance only while the cumulative percentage lies within the
				// start and end rates; way "1" only from ALDV_StartDate on. For later periods the
				// advance is capped so earlier advances plus this one do not exceed ProjADV. For
				// example, cap 300000, earlier 280000 and new 50000 give 20000.
				if (projinfo_table.Rows[0]["ALDV_Way"].ToString().Trim()=="2")
				{
					double ALDV_Start=PubTools.Str2Double(projinfo_table.Rows[0]["ALDV_StartRate"]);
					double ALDV_End=PubTools.Str2Double(projinfo_table.Rows[0]["ALDV_EndRate"]);
					if ((Total_prec >= ALDV_Start) && (Total_prec <= ALDV_End))
						if (quecode.Trim()!= "1")
						{
							if (Total_advance>ctr_amount) 
								autoAldvamt=0  ;
							else 
							{
								double aldvAmt=PubTools.ARound(sum_ITEM_Amt * projAldvRate / 100 , 0);
								if(Total_advance+aldvAmt >ctr_amount) autoAldvamt=ctr_amount-Total_advance  ;
								else autoAldvamt=aldvAmt;
							}
						}
						else
							autoAldvamt=PubTools.ARound(sum_ITEM_Amt * projAldvRate / 100 , 0);
					else
						autoAldvamt=0;  // 起始預付為 0 
				}
				else if (projinfo_table.Rows[0]["ALDV_Way"].ToString().Trim()=="1")
						if (PubTools.Str2DateTime(projinfo_table.Rows[0]["ALDV_StartDate"]) <= PubTools.Str2DateTime(NewAccdata["date_insp"]))
						{
							if (quecode.Trim()!= "1")
							{
								if (Total_advance>ctr_amount) 
									autoAldvamt=0  ;
								else 
								{
									double aldvAmt=PubTools.ARound(sum_ITEM_Amt * projAldvRate / 100 , 0);
									if(Total_advance+aldvAmt >ctr_amount) autoAldvamt=ctr_amount-Total_advance  ;
									else autoAldvamt=aldvAmt;
								}
							} 
							else
							{
								autoAldvamt=PubTools.ARound(sum_ITEM_Amt * projAldvRate / 100 , 0);
								// For queue "1" under way "1", the amount is capped at ProjADV
								// itself.
								if(autoAldvamt>ctr_amount) autoAldvamt=ctr_amount;
							}
						}
						else
							autoAldvamt=0;
			}
			//*******開帳預付款計算 結束*******
			//修改實付款
			double Acc_material=PubTools.Str2Double(NewAccdata["material"].ToString());
			double Acc_indexmat=PubTools.Str2Double(NewAccdata["indexmat"].ToString());
			double Acc_deduct=PubTools.Str2Double(NewAccdata["deduct"].ToString());
			double Acc_accadd=PubTools.Str2Double(NewAccdata["accadd"].ToString());
            
			// Real pay is Advancepay + items − reserve − advance + material + indexmat − deduct +
			// accadd + Reservertn. For example, 0 + 1000000 − 50000 − 30000 + 0 + 0 − 0 + 0 +
			// 20000 gives 940000.
			double Total_Amt_CTR=(acc_amount+sum_ITEM_Amt-
				autoResRate-autoAldvamt
				+Acc_material+Acc_indexmat-Acc_deduct+Acc_accadd+Reservertn);

			//更新總表資料
			ctrinsp=true;
			// tax is forced to 0 and Reservertn is left as stored. The return value reflects only
			// that the period row was found; DBUpd's result is not used.
			string strsql="Update SubAcc set acctotal=" + sum_ITEM_Amt + ",Advancepay=" + acc_amount + ",tax=0,reserve=" + autoResRate + ",deduct=" + Acc_deduct 
				+ ",accadd=" + Acc_accadd + ",material=" + Acc_material + ",indexmat=" + Acc_indexmat + ",advance=" + autoAldvamt 
				+ ",realpay=" + Total_Amt_CTR + " where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue="+ quecode.Trim()+"";
			ModifyDB mm = new ModifyDB(prjcode.Trim(),lal_LogData);
			mm.DBUpd(strsql);
			return ctrinsp;
		}
		
		//主契約增減帳跟主契約契約數量的差異化計算
		public double CtrAmount(string quecode, string subcode, string prjcode)
		{
			double amt=0;
			sub_Ctr ctr=new sub_Ctr(lal_LogData);
			// Starts from the base contract amount of the sub-project.
			amt=ctr.GetAmount(subcode, prjcode);
			ctr=null;
			
			//讀取本期估驗日期
			System.Data.DataTable accdata=this.ListItem("queue = "+quecode,subcode,prjcode);
			if (accdata.Rows.Count==0)
				return amt;

			System.DateTime dtm = PubTools.Str2DateTime(accdata.Rows[0]["Date_Insp"].ToString());
			sub_ChgMain chg = new sub_ChgMain(lal_LogData);
			System.Data.DataTable chgdata=chg.ListItem("", prjcode,subcode);
			chg=null;

			System.DateTime dtm2;
			// Every change agreed on or before the inspection date replaces amt with its postAmt.
			// The last qualifying row, in the order the list returns, wins.
			foreach (System.Data.DataRow dr in chgdata.Rows)
			{
				dtm2 = PubTools.Str2DateTime(dr["chgAgree"].ToString());   
				if (dtm2<=dtm)
					amt=PubTools.Str2Double(dr["postAmt"].ToString());
			}

			return amt;
		}

		//設定自動保留款
		public int SetAutoRes(string mode, string quecode, string subcode, string prjcode)
		{
			// Only "0" (after trimming) means manual; every other value is stored as "1", the
			// automatic mode that CtrInsp reads.
			if ( mode.Trim() == "0" ) mode = "0" ; else mode = "1" ;
			string SQLCmd = "update subacc set AutoRes = '" + mode.Trim() 
				+ "' where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue=" + quecode.Trim();            
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			int intReturn = db.DBUpd(SQLCmd);
			db = null;
			return intReturn ;
		}

		//設定自動開帳預付款
		public int SetAutoAldv(string mode, string quecode, string subcode, string prjcode)
		{			
			if ( mode.Trim() == "0" ) mode = "0" ; else mode = "1" ;
			string SQLCmd = "update subacc set AutoAldv = '" + mode.Trim() 
				+ "' where project='" + prjcode.Trim() +"' and sproj='"+ subcode.Trim() +"' and queue=" + quecode.Trim();            
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			int intReturn = db.DBUpd(SQLCmd);
			db = null;
			return intReturn ;
		}


		//FLAG判斷是否鎖定
		public bool GetLockMode(string quecode, string subcode, string prjcode)
		{
			bool BooFlag=false;
			string strSQL="Select * from subacc where project='" + prjcode.Trim() + "' and sproj='" + subcode.Trim() 
				+ "' and queue = " + quecode;
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			System.Data.DataTable ldt = db.DBList(strSQL);
			db = null;
			// A missing row and any flag other than "1" both count as unlocked.
			if (ldt.Rows.Count==0)
				BooFlag=false;
			else if (ldt.Rows[0]["flag"].ToString().Trim()=="1")
				BooFlag=true;
			else
				BooFlag=false;
			return BooFlag;
		}


		//設定鎖定狀態
		public void SetLockMode(string Mode, string quecode, string subcode, string prjcode)
		{
			// Mode is stored exactly as passed, but GetLockMode treats only "1" as locked.
			string strSQL="update subacc set flag = '" + Mode + "' where project='" 
				+ prjcode.Trim() + "' and sproj='" + subcode.Trim() 
				+ "' and queue = " + quecode;
			ModifyDB db = new ModifyDB(prjcode,lal_LogData);
			db.DBUpd(strSQL);
			db = null;
		}

		//寫入XML
		public int InputXML(System.Data.DataTable AccDT, System.Data.DataTable MfqDT)
		{
			// Needs exactly one AccDT row; otherwise nothing runs and 0 is returned.
			int intReturn = 0;

			ModifyDB md = new ModifyDB("",lal_LogData);
			System.Data.OleDb.OleDbCommand myCmd =new System.Data.OleDb.OleDbCommand();

			if (AccDT.Rows.Count==1)
			{
				System.Data.DataRow thsfil = AccDT.Rows[0];

				string prjcode="", subcode="", quecode="";				
				// Existing rows for the key are deleted first, but only when project, sproj and
				// queue are all columns of AccDT.
				if (AccDT.Columns.IndexOf("project")>-1 && AccDT.Columns.IndexOf("sproj")>-1 && AccDT.Columns.IndexOf("queue")>-1)
				{
					prjcode = thsfil["project"].ToString().Trim();
					subcode = thsfil["sproj"].ToString().Trim();
					quecode = SqlNum(thsfil["queue"]);
					string strTMP = "Delete subacc where project='" + SqlStr(prjcode) + "' and  sproj='" + SqlStr(subcode) + "' and  queue=" + quecode + " ";
					// All statements are gathered into one command text separated by '\r' and sent
					// in a single DBCmd call at the end.
					myCmd.CommandText += strTMP + '\r';
					strTMP = "Delete submfq where project='" + SqlStr(prjcode) + "' and  sproj='" + SqlStr(subcode) + "' and itemno=" + quecode + " ";
					myCmd.CommandText += strTMP + '\r';
				}
				

				string SQLCmd1 = " INSERT INTO subacc("; //起始字串
				string SQLCmd2 = " VALUES("; //起始字串

				// Each subacc column is inserted only if AccDT has it. Strings are quoted through
				// SqlStr, numbers go through SqlNum, and dates are first converted with
				// ChgDateStr.
				if (AccDT.Columns.IndexOf("project")>-1){				
					SQLCmd1 += "project,";
					SQLCmd2 += "'" + SqlStr(thsfil["project"]) + "',";
				}
				if (AccDT.Columns.IndexOf("accdate")>-1){				
					SQLCmd1 += "accdate,";
					SQLCmd2 += "'" + SqlStr(thsfil["accdate"]) + "',";
				}
				if (AccDT.Columns.IndexOf("accorder")>-1){				
					SQLCmd1 += "accorder,";
					SQLCmd2 += "'" + SqlStr(thsfil["accorder"]) + "',";
				}
				if (AccDT.Columns.IndexOf("acctotal")>-1){				
					SQLCmd1 += "acctotal,";
					SQLCmd2 += SqlNum(thsfil["acctotal"]) + ",";
				}
				if (AccDT.Columns.IndexOf("cco")>-1){				
					SQLCmd1 += "cco,";
					SQLCmd2 += SqlNum(thsfil["cco"]) + ",";
				}
				if (AccDT.Columns.IndexOf("tax")>-1){				
					SQLCmd1 += "tax,";
					SQLCmd2 += SqlNum(thsfil["tax"]) + ",";
				}
				if (AccDT.Columns.IndexOf("reserve")>-1){				
					SQLCmd1 += "reserve,";
					SQLCmd2 += SqlNum(thsfil["reserve"]) + ",";
				}
				if (AccDT.Columns.IndexOf("advancepay")>-1){				
					SQLCmd1 += "advancepay,";
					SQLCmd2 += SqlNum(thsfil["advancepay"]) + ",";
				}
				if (AccDT.Columns.IndexOf("deduct")>-1){				
					SQLCmd1 += "deduct,";
					SQLCmd2 += SqlNum(thsfil["deduct"]) + ",";
				}
				if (AccDT.Columns.IndexOf("date_insp")>-1){				
					SQLCmd1 += "date_insp,";
					SQLCmd2 += "'" + SqlStr(PubTools.ChgDateStr(thsfil["date_insp"].ToString())) + "',";
				}
				if (AccDT.Columns.IndexOf("date_rece")>-1){				
					SQLCmd1 += "date_rece,";
					SQLCmd2 += "'" + SqlStr(PubTools.ChgDateStr(thsfil["date_rece"].ToString())) + "',";
				}
				if (AccDT.Columns.IndexOf("queue")>-1){				
					SQLCmd1 += "queue,";
					SQLCmd2 += SqlNum(thsfil["queue"]) + ",";
				}
				if (AccDT.Columns.IndexOf("reservertn")>-1){				
					SQLCmd1 += "reservertn,";
					SQLCmd2 += SqlNum(thsfil["reservertn"]) + ",";
				}
				if (AccDT.Columns.IndexOf("accadd")>-1){				
					SQLCmd1 += "accadd,";
					SQLCmd2 += SqlNum(thsfil["accadd"]) + ",";
				}
				if (AccDT.Columns.IndexOf("id")>-1){				
					SQLCmd1 += "id,";
					SQLCmd2 += "'" + SqlStr(thsfil["id"]) + "',";
				}
				if (AccDT.Columns.IndexOf("material")>-1){				
					SQLCmd1 += "material,";
					SQLCmd2 += SqlNum(thsfil["material"]) + ",";
				}
				if (AccDT.Columns.IndexOf("indexlab")>-1){				
					SQLCmd1 += "indexlab,";
					SQLCmd2 += SqlNum(thsfil["indexlab"]) + ",";
				}
				if (AccDT.Columns.IndexOf("indexmat")>-1){				
					SQLCmd1 += "indexmat,";
					SQLCmd2 += SqlNum(thsfil["indexmat"]) + ",";
				}

				if (AccDT.Columns.IndexOf("id1")>-1){				
					SQLCmd1 += "id1,";
					SQLCmd2 += "'" + SqlStr(thsfil["id1"]) + "',";
				}
				if (AccDT.Columns.IndexOf("realpay")>-1){				
					SQLCmd1 += "realpay,";
					SQLCmd2 += SqlNum(thsfil["realpay"]) + ",";
				}
				if (AccDT.Columns.IndexOf("iou")>-1){				
					SQLCmd1 += "iou,";
					SQLCmd2 += SqlNum(thsfil["iou"]) + ",";
				}
				if (AccDT.Columns.IndexOf("otherpay")>-1){				
					SQLCmd1 += "otherpay,";
					SQLCmd2 += SqlNum(thsfil["otherpay"]) + ",";
				}
				if (AccDT.Columns.IndexOf("advance")>-1){				
					SQLCmd1 += "advance,";
					SQLCmd2 += SqlNum(thsfil["advance"]) + ",";
				}
				if (AccDT.Columns.IndexOf("no_insp")>-1){				
					SQLCmd1 += "no_insp,";
					SQLCmd2 += "'" + SqlStr(thsfil["no_insp"]) + "',";
				}
				if (AccDT.Columns.IndexOf("sproj")>-1){				
					SQLCmd1 += "sproj,";
					SQLCmd2 += "'" + SqlStr(thsfil["sproj"]) + "',";
				}
				if (AccDT.Columns.IndexOf("cmp_no")>-1){				
					SQLCmd1 += "cmp_no,";
					SQLCmd2 += "'" + SqlStr(thsfil["cmp_no"]) + "',";
				}
				if (AccDT.Columns.IndexOf("num")>-1){				
					SQLCmd1 += "num,";
					SQLCmd2 += "'" + SqlStr(thsfil["num"]) + "',";
				}
				if (AccDT.Columns.IndexOf("this_prec")>-1){				
					SQLCmd1 += "this_prec,";
					SQLCmd2 += SqlNum(thsfil["this_prec"]) + ",";
				}
				if (AccDT.Columns.IndexOf("AutoRes")>-1){				
					SQLCmd1 += "AutoRes,";
					SQLCmd2 += "'" + SqlStr(thsfil["AutoRes"]) + "',";
				}
				if (AccDT.Columns.IndexOf("AutoAldv")>-1){				
					SQLCmd1 += "AutoAldv,";
					SQLCmd2 += "'" + SqlStr(thsfil["AutoAldv"]) + "',";
				}

				string SQLCmd = SQLCmd1.Substring(0,SQLCmd1.Length-1) + ") " + SQLCmd2.Substring(0,SQLCmd2.Length-1) + ") ";
				myCmd.CommandText += SQLCmd + '\r';

				//資料檢核
				bool blResult=true;
				string strSql="SELECT printNo,itemNo,cName,eName,unitName,eUnit FROM subItemA "
					+ " where ProjectCode = '" + SqlStr(prjcode) + "' and Sproj = '" + SqlStr(subcode) + "' "
					+ " order by PrintNo ";
				System.Data.DataTable dtChk=md.DBList(strSql);
				System.Data.DataView dvChk=dtChk.DefaultView;
				dvChk.Sort="PrintNo";
				foreach (System.Data.DataRow thisrow in MfqDT.Rows)
				{
					string printNo=thisrow["ItemDes"].ToString().Trim();
					int iFind=dvChk.Find(printNo);
					if (iFind>-1)
					{
						string mCName=thisrow["cname"].ToString().Trim();
						string mUnit=thisrow["ItemUnit"].ToString().Trim();
						string dCName=dvChk[iFind]["cName"].ToString().Trim();
						string dUnit=dvChk[iFind]["unitName"].ToString().Trim();
						if (mCName!=dCName || mUnit!=dUnit) blResult=false;
					} 
					else
						blResult=false;
				}

				//假設工地不同
				blResult=true;
				// Nothing is executed and -2 is returned when ps_prjcode differs from the imported
				// project, ignoring case and surrounding spaces. ps_prjcode must be set before the
				// call.
				if (ps_prjcode.Trim().ToUpper()!=thsfil["project"].ToString().Trim().ToUpper())
					blResult=false;

				if (!blResult)
					return -2;

				//全部匯入
				foreach (System.Data.DataRow thismf in MfqDT.Rows)
				{
					// Every submfq row takes project, sproj and itemno from the AccDT row, not
					// from its own columns. cmp_no, num and itemcode are inserted empty.
					string SQLCmd3 = "cmp_no,num,itemcode,project,sproj,itemno,";
					string SQLCmd4 = "'','','','" + SqlStr(prjcode) + "','"+ SqlStr(subcode) + "'," + quecode + ",";

					// accdate and accorder are always inserted, as '' when the column is missing
					// or DBNull. The remaining columns are added only when present and non-null.
					if (MfqDT.Columns.IndexOf("accdate")>-1 && !thismf["accdate"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "accdate,";
						SQLCmd4 += "'" + SqlStr(thismf["accdate"].ToString().Trim()) + "',";
					}else{				
						SQLCmd3 += "accdate,";
						SQLCmd4 += "'',";
					}

					if (MfqDT.Columns.IndexOf("accorder")>-1 && !thismf["accorder"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "accorder,";
						SQLCmd4 += "'" + SqlStr(thismf["accorder"].ToString().Trim()) + "',";
					}else{				
						SQLCmd3 += "accorder,";
						SQLCmd4 += "'',";
					}

					if (MfqDT.Columns.IndexOf("itemdes")>-1 && !thismf["itemdes"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "itemdes,";
						SQLCmd4 += "'" + SqlStr(thismf["itemdes"].ToString().Trim()) + "',";
					}
					if (MfqDT.Columns.IndexOf("itemunit")>-1 && !thismf["itemunit"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "itemunit,";
						SQLCmd4 += "'" + SqlStr(thismf["itemunit"].ToString().Trim()) + "',";
					}
					if (MfqDT.Columns.IndexOf("itemcost")>-1 && !thismf["itemcost"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "itemcost,";
						SQLCmd4 += PubTools.Str2Double(thismf["itemcost"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("itemqty")>-1 && !thismf["itemqty"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "itemqty,";
						SQLCmd4 += PubTools.Str2Double(thismf["itemqty"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("quantity")>-1 && !thismf["quantity"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "quantity,";
						SQLCmd4 += PubTools.Str2Double(thismf["quantity"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("tom_amt")>-1 && !thismf["tom_amt"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "tom_amt,";
						SQLCmd4 += PubTools.Str2Double(thismf["tom_amt"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("pre_amt")>-1 && !thismf["pre_amt"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "pre_amt,";
						SQLCmd4 += PubTools.Str2Double(thismf["pre_amt"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("acc_qty")>-1 && !thismf["acc_qty"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "acc_qty,";
						SQLCmd4 += PubTools.Str2Double(thismf["acc_qty"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("sno")>-1 && !thismf["sno"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "sno,";
						SQLCmd4 += PubTools.Str2Double(thismf["sno"]).ToString() + ",";
					}
					if (MfqDT.Columns.IndexOf("chgCount")>-1 && !thismf["chgCount"].Equals(System.DBNull.Value)){				
						SQLCmd3 += "chgCount,";
						SQLCmd4 += PubTools.Str2Double(thismf["chgCount"]).ToString() + ",";
					}
					string SQLCmdMF = "Insert Into submfq (" + SQLCmd3.Substring(0,SQLCmd3.Length-1) + ") values (" + SQLCmd4.Substring(0,SQLCmd4.Length-1) + ")";
					myCmd.CommandText += SQLCmdMF + '\r';
                
				} //foreach (System.Data.DataRow thismf in MfqDT.Rows)

				// The deletes and inserts run in one call, and its result is the return value.
				intReturn = md.DBCmd(myCmd);			
			}

			return intReturn;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal. For example,
		/// it's becomes it''s.
		/// </summary>
		private static string SqlStr(object value)
		{
			return value.ToString().Replace("'", "''");
		}

		private static string SqlNum(object value)
		{
			// Formats with the invariant culture, so a value such as 1234.5 is always written as
			// "1234.5" whatever the thread culture.
			return PubTools.Str2Double(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
