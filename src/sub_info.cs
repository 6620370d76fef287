/*
 * Maps one row of the SubInfo table, keyed by project code and Sproj, onto public string fields,
 * and reads, inserts or updates that row through ModifyDB. In InseItem and UpdItem, a null field
 * means "leave this column out": a column and its positional parameter are added only for non-null
 * fields. Most text is trimmed, and dates, money, rates and integers are converted through
 * PubTools. Both writers first count rows with the same key, so callers must fill the key fields
 * and any values before calling them. The log list given to the constructor is handed to every
 * ModifyDB these methods create, while ListItem takes its key as arguments and ignores the fields.
 */
using System;
using System.Data;
using System.Data.OleDb ;
using System.Collections ;

namespace Cylalor
{
	/// <summary>
	/// 工程参数类，对应工程明细表
	/// </summary>
	public class sub_info
	{
		#region //public属性
		//项目编码
		public string 	ps_ProjectCode;
		//发包方代号
		public string 	ps_InvoCode;
		//分标代号
		public string 	ps_Sproj;
		//工程名称
		public string 	ps_ProjectNameC;
		//工程地址
		public string 	ps_ProjectAddress;
		//开户账号
		public string 	ps_AccountNo;
		//建设单位
		public string 	ps_owner ;
		//主体工程
		public string 	ps_MainName;
		//预算开工日期
		public string 	ps_BudStart;
		//预算竣工日期
		public string 	ps_BudEnd;
		//实际开工日期
		public string 	ps_ActStart;
		//实际竣工日期
		public string 	ps_ActEnd;
		//合同金额
		public string 	ps_ProjAmt;
		//已付预付款
		public string 	ps_ProjADV;
		//已回收预付款
		public string 	ps_ProjALDV;
		//保留金比率
		public string 	ps_ProjResRate;
		//单位最后修改日期
		public string 	ps_UpdDT;
		//编制预算年份
		public string 	ps_BudYear;
		//施工方式
		public string 	ps_WorkMode;
		//施工单位
		public string 	ps_WorkUnit;
		//投标情况
		public string 	ps_ProjResMemo;
		//决算号
		public string 	ps_CloseNo;
		//开标时间
		public string 	ps_InputDate;
		//定额天
		public string 	ps_Days;
		//保修说明
		public string 	ps_Memo1;
		//投标情况
		public string 	ps_Memo2;
		//扣承包
		public string 	ps_Deduct;
		//决算日
		public string 	ps_CloseDate;
		//备注
		public string 	ps_Remark;
		
		//计价方式（0-预算包干，1-预决算对照包干，2-定额计价，3-市场计价，4-政府计价，5-工料单价，6-实物工程量，7-费率计价）
		public string 	ps_AccMode;
		//送审日期
		public string 	ps_SCloseDate;
		//招标方式
		public string 	ps_BidKind;

		//定额工期
		public string 	ps_WorkDays;
		//实际总工期
		public string 	ps_AllOverDays;
		//结算外超工期
		public string 	ps_unOverDays;
		//其他价格
		public string 	ps_OtherAmt;
		//超工期补偿金额
		public string 	ps_OverAmt;
		
		//预付款扣回方式("F"-按比例回收,"D"-按日期回收)
		public string 	ps_ALDV_Way;
		//预付款起扣日期
		public string 	ps_ALDV_StartDate;
		//预付款终扣日期
		public string 	ps_ALDV_EndDate;
		//预付款回收起始比例
		public string 	ps_ALDV_StartRate;
		//预付款回收结束比例
		public string 	ps_ALDV_EndRate;
		
		//ERP标识（用于卡控-ERP中标的项目不能删除）
		public string 	ps_flag;
		#endregion


		//操作日志
		private ArrayList lal_LogData;


		/// <summary>
		/// Only stores the log list; every field starts null, so if the row exists, a fresh
		/// instance with just the key set makes UpdItem run no statement and return 0.
		/// </summary>
		public sub_info(ArrayList LogData)
		{
			// The same list object is kept by reference, not copied, and is passed to each
			// ModifyDB built by ListItem, InseItem and UpdItem.
			this.lal_LogData = LogData;
		}


		#region //表数据列表化，用于显示;

		/// <summary>
		/// 表数据列表化，用于显示
		/// </summary>
		/// <param name="subcode">标段编码</param>
		/// <param name="prjcode">工程项目编码</param>
		/// <returns></returns>
		public DataTable ListItem(string subcode,string prjcode)
		{
			// Both key values are trimmed and each single quote doubled before being spliced
			// between quotes, so an input like A'B becomes 'A''B'. A null argument makes Trim
			// throw before any query runs.
			string strsql = "Select * from SubInfo where projectCode='"
				+ prjcode.Trim().Replace("'","''") +  "' and sproj='" + subcode.Trim().Replace("'","''") + "'";

			// The ModifyDB is created per call from the prjcode argument and the shared log list;
			// this instance's ps_ProjectCode is not read here, so the arguments alone pick the
			// row.
			ModifyDB modifydb = new ModifyDB(prjcode,this.lal_LogData) ;
			
			// The table comes straight from DBList; with SELECT * its columns follow the table's
			// own columns rather than this class's fields.
			DataTable dt = modifydb.DBList(strsql) ;
			// Clearing the variable only drops the local reference; nothing is closed or disposed
			// here.
			modifydb = null;
			
			return dt ;
		}

		#endregion //表数据列表化，用于显示;


		# region //插入数据记录：表"SubInfo"

		/// <summary>
		/// 插入数据记录：表"SubInfo"
		/// </summary>
		/// <returns>表示插入操作成功与否：0-成功；1-失败；-1-参数为空；-2-数据信息已存在</returns>
		public int InseItem()
		{
			// Overwritten on every path: by DBCmd's result, by -2 for an existing key, or by -1
			// for a missing key field.
			int li_return = 0 ;
			// The spaces around the name keep the spliced SQL valid, giving text such as "select
			// count(*) from  SubInfo  where ..." and "insert into  SubInfo  (...)".
			string Tablename= " SubInfo " ;
			// Both key fields must be non-null; an empty string passes this test and is used as a
			// key value. Any other null field is simply left out of the insert.
			if ((this.ps_ProjectCode!= null ) && (this.ps_Sproj != null) )
			{
				// Created only once the key is known to be present, and used for both the
				// existence count and the insert.
				ModifyDB modifydb = new ModifyDB(this.ps_ProjectCode,this.lal_LogData) ;
			
				//判断是否记录已存在
				string cmdText = "select count(*) from "+ Tablename +" where projectcode='"
					+ this.ps_ProjectCode.Trim().Replace("'","''") + "'" + " and Sproj='"+this.ps_Sproj.Trim().Replace("'","''")+"' ";
				// Key values are trimmed and quote-doubled as in ListItem, so " P01 " and "P01"
				// are searched as the same key, matching the trimmed values stored below.
				int li_Count = modifydb.DBCount(cmdText) ;
			
				// Any existing row, not just exactly one, blocks the insert and yields -2.
				if (li_Count == 0) 
				{
					//构造插入语句
					string strField = "";
					// strField and strValue grow in step: each included column adds "name," to one
					// and "?," to the other, so the two lists always hold the same number of
					// entries.
					string strValue = "";
					// Counts the parameters added so far; names run ?P1, ?P2 and so on in the
					// order the columns are appended, with no gaps for skipped fields.
					int li_i = 1;				 
					// The command gets no connection here; it is handed to DBCmd with only its
					// parameters and CommandText set.
					OleDbCommand cmd = new OleDbCommand() ;
				 
					// The two key columns always come first, so they always take ?P1 and ?P2, and
					// the column list is never empty when the trailing comma is cut below.
					strField += "projectCode,";
					strValue += "?,";
					// OLE DB binds "?" markers by position, not by name, so each Parameters.Add
					// must come in the same order as its "?" in strValue; keeping the column text
					// and its parameter in one block preserves that order.
					OleDbParameter parm2 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
					li_i++ ;
					parm2.Direction =ParameterDirection.Input;
					parm2.Value = this.ps_ProjectCode.Trim() ;
					cmd.Parameters.Add(parm2) ;
				
					strField += "Sproj,";
					strValue += "?,";
					OleDbParameter parm3 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
					li_i++ ;
					parm3.Direction =ParameterDirection.Input;
					parm3.Value = this.ps_Sproj.Trim() ;
					cmd.Parameters.Add(parm3) ;
				
					// From here each block runs only if its field is non-null; text is trimmed, so
					// a value of "  " is stored as an empty string rather than left out.
					if (this.ps_ProjectNameC!= null ) 
					{
						strField += "ProjectNameC,";
						strValue += "?,";
						OleDbParameter parm4 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm4.Direction =ParameterDirection.Input;
						parm4.Value = this.ps_ProjectNameC.Trim() ;
						cmd.Parameters.Add(parm4) ;
					}
					
					if (this.ps_ProjectAddress!= null ) 
					{
						strField += "ProjectAddress,";
						strValue += "?,";
						OleDbParameter parm5 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm5.Direction =ParameterDirection.Input;
						parm5.Value = this.ps_ProjectAddress.Trim() ;
						cmd.Parameters.Add(parm5) ;
					}
				
					if (this.ps_AccountNo!= null ) 
					{
						strField += "AccountNo,";
						strValue += "?,";
						OleDbParameter parm6 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm6.Direction =ParameterDirection.Input;
						parm6.Value = this.ps_AccountNo.Trim() ;
						cmd.Parameters.Add(parm6) ;
					}
					
					if (this.ps_owner!= null ) 
					{
						strField += "owner,";
						strValue += "?,";
						OleDbParameter parm7 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm7.Direction =ParameterDirection.Input;
						parm7.Value = this.ps_owner.Trim() ;
						cmd.Parameters.Add(parm7) ;
					}

					if (this.ps_MainName!= null ) 
					{
						strField += "MainName,";
						strValue += "?,";
						OleDbParameter parm8 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm8.Direction =ParameterDirection.Input;
						parm8.Value = this.ps_MainName.Trim() ;
						cmd.Parameters.Add(parm8) ;
					}

					// Date fields get a DBDate parameter whose value comes from
					// PubTools.Str2DateTime; an empty string still reaches that conversion, since
					// only null skips the column.
					if (this.ps_BudStart!= null ) 
					{
						strField += "BudStart,";
						strValue += "?,";
						OleDbParameter parm9 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm9.Direction =ParameterDirection.Input;
						parm9.Value = PubTools.Str2DateTime(this.ps_BudStart) ;
						cmd.Parameters.Add(parm9) ;
					}
				
					if (this.ps_BudEnd!= null ) 
					{
						strField += "BudEnd,";
						strValue += "?,";
						OleDbParameter parm10 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm10.Direction =ParameterDirection.Input;
						parm10.Value = PubTools.Str2DateTime(this.ps_BudEnd) ;
						cmd.Parameters.Add(parm10) ;
					}
					
					if (this.ps_ActStart!= null ) 
					{
						strField += "ActStart,";
						strValue += "?,";
						OleDbParameter parm11 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm11.Direction =ParameterDirection.Input;
						parm11.Value = PubTools.Str2DateTime(this.ps_ActStart) ;
						cmd.Parameters.Add(parm11) ;
					}
				
					if (this.ps_ActEnd!= null ) 
					{
						strField += "ActEnd,";
						strValue += "?,";
						OleDbParameter parm12 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm12.Direction =ParameterDirection.Input;
						parm12.Value = PubTools.Str2DateTime(this.ps_ActEnd) ;
						cmd.Parameters.Add(parm12) ;
					}
					
					// Money fields get a Double parameter whose value comes from
					// PubTools.Str2Decimal.
					if (this.ps_ProjAmt!= null ) 
					{
						strField += "ProjAmt,";
						strValue += "?,";
						OleDbParameter parm13 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm13.Direction =ParameterDirection.Input;
						parm13.Value = PubTools.Str2Decimal(this.ps_ProjAmt) ;
						cmd.Parameters.Add(parm13) ;
					}
					
					if (this.ps_ProjADV!= null ) 
					{
						strField += "ProjADV,";
						strValue += "?,";
						OleDbParameter parm14 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm14.Direction =ParameterDirection.Input;
						parm14.Value = PubTools.Str2Decimal(this.ps_ProjADV) ;
						cmd.Parameters.Add(parm14) ;
					}
				
					if (this.ps_ProjALDV!= null ) 
					{
						strField += "ProjALDV,";
						strValue += "?,";
						OleDbParameter parm15 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm15.Direction =ParameterDirection.Input;
						parm15.Value = PubTools.Str2Decimal(this.ps_ProjALDV) ;
						cmd.Parameters.Add(parm15) ;
					}
	
					if (this.ps_ProjResRate!= null ) 
					{
						strField += "ProjResRate,";
						strValue += "?,";
						OleDbParameter parm16 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm16.Direction =ParameterDirection.Input;
						parm16.Value = PubTools.Str2Decimal(this.ps_ProjResRate) ;
						cmd.Parameters.Add(parm16) ;
					}
				
					// On insert, an empty UpdDT is passed straight to Str2DateTime; only UpdItem
					// replaces an empty value with the current time.
					if (this.ps_UpdDT!= null ) 
					{
						strField += "UpdDT,";
						strValue += "?,";
						OleDbParameter parm17 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm17.Direction =ParameterDirection.Input;
						parm17.Value = PubTools.Str2DateTime(this.ps_UpdDT) ;
						cmd.Parameters.Add(parm17) ;
					}
				
					// BudYear is stored as trimmed text, not converted to a number.
					if (this.ps_BudYear!= null ) 
					{
						strField += "BudYear,";
						strValue += "?,";
						OleDbParameter parm18 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm18.Direction =ParameterDirection.Input;
						parm18.Value = this.ps_BudYear.Trim() ;
						cmd.Parameters.Add(parm18) ;
					}
				
					if (this.ps_WorkMode!= null ) 
					{
						strField += "WorkMode,";
						strValue += "?,";
						OleDbParameter parm19 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm19.Direction =ParameterDirection.Input;
						parm19.Value = this.ps_WorkMode.Trim() ;
						cmd.Parameters.Add(parm19) ;
					}
					
					if (this.ps_WorkUnit!= null ) 
					{
						strField += "WorkUnit,";
						strValue += "?,";
						OleDbParameter parm20 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm20.Direction =ParameterDirection.Input;
						parm20.Value = this.ps_WorkUnit.Trim() ;
						cmd.Parameters.Add(parm20) ;
					}
					
					if (this.ps_ProjResMemo!= null ) 
					{
						strField += "ProjResMemo,";
						strValue += "?,";
						OleDbParameter parm21 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm21.Direction =ParameterDirection.Input;
						parm21.Value = this.ps_ProjResMemo.Trim() ;
						cmd.Parameters.Add(parm21) ;
					}

					// InvoCode is appended after the work and bid fields, so its parameter number
					// depends on how many earlier fields were set; with only the key and InvoCode
					// set, it becomes ?P3.
					if (this.ps_InvoCode!= null ) 
					{
						strField += "InvoCode,";
						strValue += "?,";
						OleDbParameter parm23 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm23.Direction =ParameterDirection.Input;
						parm23.Value = this.ps_InvoCode.Trim() ;
						cmd.Parameters.Add(parm23) ;
					}
				
					// AccMode is converted with PubTools.Str2Int and sent as Integer; the code
					// does not check that the value is one of the listed codes 0 to 7.
					if (this.ps_AccMode!= null ) 
					{
						strField += "AccMode,";
						strValue += "?,";
						OleDbParameter parm24 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm24.Direction =ParameterDirection.Input;
						parm24.Value = PubTools.Str2Int(this.ps_AccMode) ;
						cmd.Parameters.Add(parm24) ;
					}
				
					//预付款扣回方式
					if (this.ps_ALDV_Way!= null ) 
					{
						// ALDV_Way and flag are sent as Char without trimming, unlike the text
						// fields, so any surrounding spaces reach the column.
						strField += "ALDV_Way,";
						strValue += "?,";
						OleDbParameter parm25 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Char) ;
						li_i++ ;
						parm25.Direction =ParameterDirection.Input;
						parm25.Value = this.ps_ALDV_Way ;
						cmd.Parameters.Add(parm25) ;
					}
					
					//预付款起扣日期
					if (this.ps_ALDV_StartDate!= null ) 
					{
						strField += "ALDV_StartDate,";
						strValue += "?,";
						// Start and end dates for advance recovery are converted the same way as
						// the other dates, and either can be set without the other.
						OleDbParameter parm26 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm26.Direction =ParameterDirection.Input;
						parm26.Value = PubTools.Str2DateTime(this.ps_ALDV_StartDate) ;
						cmd.Parameters.Add(parm26) ;
					}

					//预付款终扣日期
					if (this.ps_ALDV_EndDate!= null ) 
					{
						strField += "ALDV_EndDate,";
						strValue += "?,";
						OleDbParameter parm27 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm27.Direction =ParameterDirection.Input;
						parm27.Value = PubTools.Str2DateTime(this.ps_ALDV_EndDate) ;
						cmd.Parameters.Add(parm27) ;
					}

					//预付款回收起始比例
					if (this.ps_ALDV_StartRate!= null ) 
					{
						strField += "ALDV_StartRate,";
						strValue += "?,";
						// The recovery rates use PubTools.Str2Double, while the money fields above
						// use Str2Decimal, although all of them are Double parameters.
						OleDbParameter parm28 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm28.Direction =ParameterDirection.Input;
						parm28.Value = PubTools.Str2Double(this.ps_ALDV_StartRate) ;
						cmd.Parameters.Add(parm28) ;
					}

					//预付款回收结束比例
					if (this.ps_ALDV_EndRate!= null ) 
					{
						strField += "ALDV_EndRate,";
						strValue += "?,";
						OleDbParameter parm29 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm29.Direction =ParameterDirection.Input;
						parm29.Value = PubTools.Str2Double(this.ps_ALDV_EndRate) ;
						cmd.Parameters.Add(parm29) ;
					}
					
					// flag is the last optional column, so when it is set its parameter always
					// carries the highest number.
					if (this.ps_flag!= null ) 
					{
						strField += "flag,";
						strValue += "?,";
						OleDbParameter parm30 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Char) ;
						li_i++ ;
						parm30.Direction =ParameterDirection.Input;
						parm30.Value = this.ps_flag ;
						cmd.Parameters.Add(parm30) ;
					}
					
					// Substring drops the final comma from each list; with the key plus
					// ProjectNameC set, the text is "insert into  SubInfo
					// (projectCode,Sproj,ProjectNameC) values (?,?,?)". Fields such as CloseNo,
					// InputDate, Remark, WorkDays and OverAmt have no block above, so an insert
					// never writes them; only UpdItem does.
					cmdText = "insert into "+ Tablename +" ("+ strField.Substring(0,strField.Length-1) + ") values ("
						+  strValue.Substring(0,strValue.Length-1) + ")" ;
				
					cmd.CommandText = cmdText;
					// The method returns whatever DBCmd reports for the insert, unchanged.
					li_return = modifydb.DBCmd(cmd) ;
				
					// Only the local references are cleared; the command and its parameters are
					// not disposed here.
					cmd = null ;
					modifydb = null ;
				}
				else li_return = -2  ;
			}
			else li_return = -1 ;
			
			return li_return ;
		}

		# endregion  // 插入数据记录：表"SubInfo"


		# region //修改数据记录：表"SubInfo"

		/// <summary>
		/// 修改数据记录：表"SubInfo"
		/// </summary>
		/// <returns>表示修改操作成功与否：0-成功；1-失败；-1-参数为空；-2-数据信息不存在</returns>
		public int UpdItem()
		{
			// Stays 0 when the row exists but no field is set, because no statement runs in that
			// case.
			int li_return = 0 ;
			string Tablename= " SubInfo " ;
			
			// Same key guard as InseItem: the key fields pick the row and are never in the SET
			// list, so this method cannot change a row's key.
			if ((this.ps_ProjectCode!= null ) && (this.ps_Sproj != null) )
			{
				ModifyDB modifydb = new ModifyDB(this.ps_ProjectCode,this.lal_LogData) ;
			
				//判断是否记录已存在
				string cmdText = "select count(*) from "+ Tablename +" where projectcode='"
					+ this.ps_ProjectCode.Trim().Replace("'","''")+ "'" + " and Sproj='"+this.ps_Sproj.Trim().Replace("'","''") + "' " ;
				// Counts rows with the trimmed, quote-doubled key, the same way InseItem does.
				int li_Count = modifydb.DBCount(cmdText) ;
			
				// Exactly one matching row is required; both zero rows and duplicate rows give -2,
				// and nothing is changed.
				if (li_Count == 1) 
				{
					//构造update语句
					string strvalue = "" ;
					// Numbering restarts at 1 and again counts only set fields, so a field can
					// carry a different parameter name here than in InseItem.
					int li_i = 1;				 
					OleDbCommand cmd = new OleDbCommand() ;
					
					// Unlike the insert, the keys are not parameters here, so ProjectNameC takes
					// ?P1 when it is set; each block appends "Column=?," and its parameter
					// together to keep positional binding aligned.
					if (this.ps_ProjectNameC!= null ) 
					{
						strvalue += "ProjectNameC=?," ;
						OleDbParameter parm1 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm1.Direction =ParameterDirection.Input;
						parm1.Value = this.ps_ProjectNameC.Trim() ;
						cmd.Parameters.Add(parm1) ;
					}
				
				
					if (this.ps_ProjectAddress!= null ) 
					{
						strvalue += "ProjectAddress=?," ;
						OleDbParameter parm2 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm2.Direction =ParameterDirection.Input;
						parm2.Value = this.ps_ProjectAddress.Trim() ;
						cmd.Parameters.Add(parm2) ;
					}
				
					if (this.ps_AccountNo!= null ) 
					{
						strvalue += "AccountNo=?," ;
						OleDbParameter parm3 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm3.Direction =ParameterDirection.Input;
						parm3.Value = this.ps_AccountNo.Trim() ;
						cmd.Parameters.Add(parm3) ;
					}
				
					if (this.ps_owner!= null )
					{
						strvalue += "owner=?," ;
						OleDbParameter parm4 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm4.Direction =ParameterDirection.Input;
						parm4.Value = this.ps_owner.Trim() ;
						cmd.Parameters.Add(parm4) ;
					}
					
					if (this.ps_MainName!= null ) 
					{
						strvalue += "MainName=?," ;
						OleDbParameter parm5 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm5.Direction =ParameterDirection.Input;
						parm5.Value = this.ps_MainName.Trim() ;
						cmd.Parameters.Add(parm5) ;
					}
					
					// Dates are converted by Str2DateTime as in InseItem; an empty string is
					// passed on rather than skipped.
					if (this.ps_BudStart!= null ) 
					{
						strvalue += "BudStart=?," ;
						OleDbParameter parm6 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm6.Direction =ParameterDirection.Input;
						parm6.Value = PubTools.Str2DateTime(this.ps_BudStart) ;
						cmd.Parameters.Add(parm6) ;
					}
					
					if (this.ps_BudEnd!= null ) 
					{
						strvalue += "BudEnd=?," ;
						OleDbParameter parm7 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm7.Direction =ParameterDirection.Input;
						parm7.Value = PubTools.Str2DateTime(this.ps_BudEnd) ;
						cmd.Parameters.Add(parm7) ;
					}
					
					if (this.ps_ActStart!= null ) 
					{
						strvalue += "ActStart=?," ;
						OleDbParameter parm8 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm8.Direction =ParameterDirection.Input;
						parm8.Value = PubTools.Str2DateTime(this.ps_ActStart) ;
						cmd.Parameters.Add(parm8) ;
					}
					
					if (this.ps_ActEnd!= null ) 
					{
						strvalue += "ActEnd=?," ;
						OleDbParameter parm9 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm9.Direction =ParameterDirection.Input;
						parm9.Value = PubTools.Str2DateTime(this.ps_ActEnd) ;
						cmd.Parameters.Add(parm9) ;
					}
					
					if (this.ps_ProjAmt!= null ) 
					{
						strvalue += "ProjAmt=?," ;
						OleDbParameter parm10 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm10.Direction =ParameterDirection.Input;
						parm10.Value = PubTools.Str2Decimal(this.ps_ProjAmt) ;
						cmd.Parameters.Add(parm10) ;
					}
				
					if (this.ps_ProjADV!= null ) 
					{
						strvalue += "ProjADV=?," ;
						OleDbParameter parm11 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm11.Direction =ParameterDirection.Input;
						parm11.Value = PubTools.Str2Decimal(this.ps_ProjADV) ;
						cmd.Parameters.Add(parm11) ;
					}
					
					if (this.ps_ProjALDV!= null ) 
					{
						strvalue += "ProjALDV=?," ;
						OleDbParameter parm12 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm12.Direction =ParameterDirection.Input;
						parm12.Value = PubTools.Str2Decimal(this.ps_ProjALDV) ;
						cmd.Parameters.Add(parm12) ;
					}
					
					if (this.ps_ProjResRate!= null ) 
					{
						strvalue += "ProjResRate=?," ;
						OleDbParameter parm13 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm13.Direction =ParameterDirection.Input;
						parm13.Value = PubTools.Str2Decimal(this.ps_ProjResRate) ;
						cmd.Parameters.Add(parm13) ;
					}
					
					if (this.ps_UpdDT!= null ) 
					{
						// An empty UpdDT is replaced with the current time as text before
						// conversion. This writes back to the field, so after the call ps_UpdDT
						// holds that timestamp string, and a later call on the same instance sends
						// that stored time again rather than a fresh one.
						if (this.ps_UpdDT == "" ) this.ps_UpdDT = System.DateTime.Now.ToString();
						strvalue += "UpdDT=?," ;
						OleDbParameter parm14 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm14.Direction =ParameterDirection.Input;
						parm14.Value = PubTools.Str2DateTime(this.ps_UpdDT) ;
						cmd.Parameters.Add(parm14) ;
					}
				
					if (this.ps_BudYear!= null ) 
					{
						strvalue += "BudYear=?," ;
						OleDbParameter parm15 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm15.Direction =ParameterDirection.Input;
						parm15.Value = this.ps_BudYear.Trim() ;
						cmd.Parameters.Add(parm15) ;
					}
				
					if (this.ps_WorkMode!= null ) 
					{
						strvalue += "WorkMode=?," ;
						OleDbParameter parm16 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm16.Direction =ParameterDirection.Input;
						parm16.Value = this.ps_WorkMode.Trim() ;
						cmd.Parameters.Add(parm16) ;
					}
				
					if (this.ps_WorkUnit!= null ) 
					{
						strvalue += "WorkUnit=?," ;
						OleDbParameter parm17 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm17.Direction =ParameterDirection.Input;
						parm17.Value = this.ps_WorkUnit.Trim() ;
						cmd.Parameters.Add(parm17) ;
					}
					
					if (this.ps_ProjResMemo!= null ) 
					{
						strvalue += "ProjResMemo=?," ;
						OleDbParameter parm18 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm18.Direction =ParameterDirection.Input;
						parm18.Value = this.ps_ProjResMemo.Trim() ;
						cmd.Parameters.Add(parm18) ;
					}
					
					// CloseNo, InputDate, Days, Memo1, Memo2, Deduct, CloseDate, Remark,
					// SCloseDate, BidKind and the day and extra-amount fields appear only in this
					// method's column list.
					if (this.ps_CloseNo!= null ) 
					{
						strvalue += "CloseNo=?," ;
						OleDbParameter parm19 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm19.Direction =ParameterDirection.Input;
						parm19.Value = this.ps_CloseNo.Trim() ;
						cmd.Parameters.Add(parm19) ;
					}
					
					if (this.ps_InputDate!= null ) 
					{
						strvalue += "InputDate=?," ;
						OleDbParameter parm20 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm20.Direction =ParameterDirection.Input;
						parm20.Value = PubTools.Str2DateTime(this.ps_InputDate) ;
						cmd.Parameters.Add(parm20) ;
					}
					
					// Days is sent as trimmed text, while WorkDays, AllOverDays and unOverDays
					// below are converted to Integer.
					if (this.ps_Days!= null ) 
					{
						strvalue += "Days=?," ;
						OleDbParameter parm21 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm21.Direction =ParameterDirection.Input;
						parm21.Value = this.ps_Days.Trim() ;
						cmd.Parameters.Add(parm21) ;
					}
					
					if (this.ps_Memo1!= null ) 
					{
						strvalue += "Memo1=?," ;
						OleDbParameter parm22 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm22.Direction =ParameterDirection.Input;
						parm22.Value = this.ps_Memo1.Trim() ;
						cmd.Parameters.Add(parm22) ;
					}
					
					if (this.ps_Memo2!= null ) 
					{
						strvalue += "Memo2=?," ;
						OleDbParameter parm23 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm23.Direction =ParameterDirection.Input;
						parm23.Value = this.ps_Memo2.Trim() ;
						cmd.Parameters.Add(parm23) ;
					}
					
					if (this.ps_Deduct!= null ) 
					{
						strvalue += "Deduct=?," ;
						// Deduct uses PubTools.Str2Double, unlike ProjAmt and the other money
						// fields above, which use Str2Decimal.
						OleDbParameter parm24 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm24.Direction =ParameterDirection.Input;
						parm24.Value = PubTools.Str2Double(this.ps_Deduct) ;
						cmd.Parameters.Add(parm24) ;
					}
					
					if (this.ps_CloseDate!= null ) 
					{
						strvalue += "CloseDate=?," ;
						OleDbParameter parm25 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm25.Direction =ParameterDirection.Input;
						parm25.Value = PubTools.Str2DateTime(this.ps_CloseDate) ;
						cmd.Parameters.Add(parm25) ;
					}
					
					if (this.ps_Remark!= null ) 
					{
						strvalue += "Remark=?," ;
						OleDbParameter parm26 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm26.Direction =ParameterDirection.Input;
						parm26.Value = this.ps_Remark.Trim() ;
						cmd.Parameters.Add(parm26) ;
					}

					if (this.ps_InvoCode!= null ) 
					{
						strvalue += "InvoCode=?," ;
						OleDbParameter parm28 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.VarChar) ;
						li_i++ ;
						parm28.Direction =ParameterDirection.Input;
						parm28.Value = this.ps_InvoCode.Trim() ;
						cmd.Parameters.Add(parm28) ;
					}
				
					if (this.ps_AccMode!= null ) 
					{
						strvalue += "AccMode=?," ;
						OleDbParameter parm29 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm29.Direction =ParameterDirection.Input;
						parm29.Value = PubTools.Str2Int(this.ps_AccMode) ;
						cmd.Parameters.Add(parm29) ;
					}
					
					if (this.ps_SCloseDate!= null ) 
					{
						strvalue += "SCloseDate=?," ;
						OleDbParameter parm30 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm30.Direction =ParameterDirection.Input;
						parm30.Value = PubTools.Str2DateTime(this.ps_SCloseDate) ;
						cmd.Parameters.Add(parm30) ;
					}
					
					if (this.ps_BidKind!= null ) 
					{
						strvalue += "BidKind=?," ;
						// BidKind is converted to Integer by PubTools.Str2Int, like AccMode.
						OleDbParameter parm31 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm31.Direction =ParameterDirection.Input;
						parm31.Value = PubTools.Str2Int(this.ps_BidKind) ;
						cmd.Parameters.Add(parm31) ;
					}
					
					if (this.ps_WorkDays!= null ) 
					{
						strvalue += "WorkDays=?," ;
						OleDbParameter parm32 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm32.Direction =ParameterDirection.Input;
						parm32.Value = PubTools.Str2Int(this.ps_WorkDays) ;
						cmd.Parameters.Add(parm32) ;
					}
				
					if (this.ps_AllOverDays!= null ) 
					{
						strvalue += "AllOverDays=?," ;
						OleDbParameter parm33 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm33.Direction =ParameterDirection.Input;
						parm33.Value = PubTools.Str2Int(this.ps_AllOverDays) ;
						cmd.Parameters.Add(parm33) ;
					}
				
					if (this.ps_unOverDays!= null ) 
					{
						strvalue += "unOverDays=?," ;
						OleDbParameter parm34 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Integer) ;
						li_i++ ;
						parm34.Direction =ParameterDirection.Input;
						parm34.Value = PubTools.Str2Int(this.ps_unOverDays) ;
						cmd.Parameters.Add(parm34) ;
					}
					
					if (this.ps_OtherAmt!= null ) 
					{
						strvalue += "OtherAmt=?," ;
						// OtherAmt and OverAmt go through Str2Double, the same as the rates below.
						OleDbParameter parm35 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm35.Direction =ParameterDirection.Input;
						parm35.Value = PubTools.Str2Double(this.ps_OtherAmt) ;
						cmd.Parameters.Add(parm35) ;
					}
				
					if (this.ps_OverAmt!= null ) 
					{
						strvalue += "OverAmt=?," ;
						OleDbParameter parm36 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm36.Direction =ParameterDirection.Input;
						parm36.Value = PubTools.Str2Double(this.ps_OverAmt) ;
						cmd.Parameters.Add(parm36) ;
					}
				
					//预付款扣回方式
					if (this.ps_ALDV_Way!= null ) 
					{
						strvalue += "ALDV_Way=?," ;
						// As in InseItem, ALDV_Way and flag are sent untrimmed as Char.
						OleDbParameter parm37 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Char) ;
						li_i++ ;
						parm37.Direction =ParameterDirection.Input;
						parm37.Value = this.ps_ALDV_Way ;
						cmd.Parameters.Add(parm37) ;
					}
					
					//预付款起扣日期
					if (this.ps_ALDV_StartDate!= null ) 
					{
						strvalue += "ALDV_StartDate=?," ;
						OleDbParameter parm38 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm38.Direction =ParameterDirection.Input;
						parm38.Value = PubTools.Str2DateTime(this.ps_ALDV_StartDate) ;
						cmd.Parameters.Add(parm38) ;
					}

					//预付款终扣日期
					if (this.ps_ALDV_EndDate!= null ) 
					{
						strvalue += "ALDV_EndDate=?," ;
						OleDbParameter parm39 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.DBDate) ;
						li_i++ ;
						parm39.Direction =ParameterDirection.Input;
						parm39.Value = PubTools.Str2DateTime(this.ps_ALDV_EndDate) ;
						cmd.Parameters.Add(parm39) ;
					}

					//预付款回收起始比例
					if (this.ps_ALDV_StartRate!= null ) 
					{
						strvalue += "ALDV_StartRate=?," ;
						OleDbParameter parm40 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm40.Direction =ParameterDirection.Input;
						parm40.Value = PubTools.Str2Double(this.ps_ALDV_StartRate) ;
						cmd.Parameters.Add(parm40) ;
					}

					//预付款回收结束比例
					if (this.ps_ALDV_EndRate!= null ) 
					{
						strvalue += "ALDV_EndRate=?," ;
						OleDbParameter parm41 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Double) ;
						li_i++ ;
						parm41.Direction =ParameterDirection.Input;
						parm41.Value = PubTools.Str2Double(this.ps_ALDV_EndRate) ;
						cmd.Parameters.Add(parm41) ;
					}
					
					if (this.ps_flag!= null ) 
					{
						strvalue += "flag=?," ;
						OleDbParameter parm42 = new OleDbParameter("?P"+li_i.ToString().Trim(), OleDbType.Char) ;
						li_i++ ;
						parm42.Direction =ParameterDirection.Input;
						parm42.Value = this.ps_flag ;
						cmd.Parameters.Add(parm42) ;
					}
				
					// The key values are spliced into the WHERE clause with single quotes doubled,
					// while the changed values travel as parameters. Every parameter's position
					// therefore refers only to the SET list. With nothing to set, nothing is run.
					if (strvalue.Length > 0)
					{
						// With only Remark set, the text becomes "update  SubInfo  set Remark=?
						// where projectcode='P01' and Sproj='S1' " with a single parameter, ?P1.
						cmdText = "update "+ Tablename +" set "
							+ strvalue.Substring(0,strvalue.Length-1) 
							+ " where projectcode='" + this.ps_ProjectCode.Trim().Replace("'","''") + "'"
							+ " and Sproj='" + this.ps_Sproj.Trim().Replace("'","''") + "' ";
				
						cmd.CommandText = cmdText;
						// The result of DBCmd replaces the initial 0; when no field was set, this
						// line is skipped and 0 is returned without touching the database.
						li_return = modifydb.DBCmd(cmd) ;
					}
				
					// Only the local references are cleared; the command is not disposed here.
					cmd = null ;
					modifydb = null ;
				}
				else li_return = -2  ;
			}
			else li_return = -1 ;
			
			return li_return ;
		}

		#endregion // 修改数据记录：表"SubInfo"

	}
}
