/*
 * Reads and writes rows of the SubDudect table, where each row is keyed by project, sproj, queue
 * and ListNo. The public ps_ string fields serve as a shared one-record buffer. Callers, or
 * DeleteData and UpdateData copying from a DataTable row, fill them and then call InseItem,
 * UpdItem or DeleItem, each of which counts the matching rows before it builds a command from
 * whichever fields are non-null. The query methods build SELECT text and get a DataTable or an
 * integer back through ModifyDB, which always receives the log list given to the constructor. Text
 * values in WHERE clauses have their quotes doubled by SqlText, and queue and ListNo are put into
 * the SQL as integers from PubTools.Str2Int.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.OleDb;
using budc;
using stdc;

namespace Cylalor
{
    /// <summary>
    /// An instance holds one record's values at a time, and the row-copying methods overwrite them
    /// on each pass. Fields that a caller does not reset, such as ps_flag, keep their values from
    /// earlier calls.
    /// </summary>
    public class Sub_Dudect
    {
        #region 构建区
            /// <summary>
            /// A null field means the column is left out of the INSERT or UPDATE. The four key
            /// fields (project, sproj, queue, ListNo) must all be non-null before InseItem, UpdItem
            /// or DeleItem will touch the database.
            /// </summary>
            public string ps_project;		// 工程编号
            public string ps_sproj;		    // 子工程编号
            public string ps_queue;	    	// QUEUE
            public string ps_Dudect_Date;	// 日期
            public string ps_desc;          // 摘要
            public string ps_qty;	    	// 数量
            public string ps_cost;          // 单价
            public string ps_Amount;        // 合计金额
            public string ps_state;	    	// 状态
            public string ps_ins_usr;	    	// 建档人员
            public string ps_ins_dt;    		// 建档时间
            public string ps_ud_usr;    		// 异动人员
            public string ps_ud_dt;	    	// 异动时间
            public string ps_ListNo;	        // 序号
            public string ps_Unit;	        // 单位
            /// <summary>
            /// When set, ListItem filters on it and InseItem writes it. UpdItem never writes it,
            /// and DeleteData and UpdateData never assign it, so it keeps whatever value the caller
            /// gave it.
            /// </summary>
            public string ps_flag;	        // 记录标签旗标

            /// <summary>
            /// Passed to every ModifyDB this class creates. The constructor stores the reference it
            /// is given rather than building a new list.
            /// </summary>
            ArrayList lal_LogData;

        #endregion

         public Sub_Dudect(ArrayList LogData)
         { lal_LogData=LogData; }

         /// <summary>
         /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
         /// becomes O''Neil. A null value throws, but every caller trims the value first, so a null
         /// key already fails at Trim.
         /// </summary>
         private static string SqlText(string value)
         {
             return value.Replace("'", "''");
         }

        #region 查询区
         /// <summary>
         /// Returns all columns of the rows for one project, sub-project and queue, ordered by
         /// ListNo. For prjcode "P1", subcode "S1" and queue "2" the text starts: Select * from
         /// SubDudect where project='P1' and sproj='S1' and queue =2. A null prjcode, subcode or
         /// WhereStr throws at Trim.
         /// </summary>
         public System.Data.DataTable ListItem(string WhereStr, string subcode, string prjcode,string ls_Queue)
         {
            //取出符合要求集合
			    string ls_Select;
                ls_Select = "Select * from SubDudect where project='"+SqlText(prjcode.Trim())+"' and sproj='"+SqlText(subcode.Trim())+"' and queue ="+PubTools.Str2Int(ls_Queue);
                // The flag filter comes from instance state rather than a parameter, so the same
                // call can return different rows depending on what was assigned to ps_flag
                // earlier.
                if(ps_flag!=null)
                ls_Select = ls_Select + " and flag = '"+SqlText(ps_flag)+"'";
                // WhereStr is appended as given, so it must already be a complete SQL condition;
                // an empty or all-blank string adds nothing.
                if (WhereStr.Trim().Length > 0)
                    ls_Select = ls_Select+" and "+WhereStr;
                ls_Select = ls_Select+" order by ListNo ";
			    ModifyDB LObj;
			    System.Data.DataTable Dt;
			    // The project code goes to ModifyDB here, whereas the write methods below pass an
			    // empty string.
			    LObj = new ModifyDB(prjcode,lal_LogData);
			    Dt = LObj.DBList(ls_Select);
			    LObj = null;
			    return Dt;	
         }

         /// <summary>
         /// Despite the name, this overload returns the number of matching rows, not a maximum: for
         /// stored ListNo values 1, 2 and 5 it returns 3. Unlike ListItem, it does not apply the
         /// ps_flag filter.
         /// </summary>
         public int MaxListNo(string WhereStr, string subcode, string prjcode,string ls_Queue)
         {
            //取出符合要求集合
			    string ls_Select;
                ls_Select = "Select * from SubDudect where project='"+SqlText(prjcode.Trim())+"' and sproj='"+SqlText(subcode.Trim())+"' and queue ="+PubTools.Str2Int(ls_Queue);
                if( WhereStr.Trim().Length > 0 )
                    ls_Select = ls_Select+" and "+WhereStr;				
                ls_Select = ls_Select+" order by ListNo ";
			    ModifyDB LObj;
			    System.Data.DataTable Dt;
                LObj = new ModifyDB(prjcode, lal_LogData);
			    Dt = LObj.DBList(ls_Select);
                // The whole result set is fetched only to read its row count.
                int li_count = Dt.Rows.Count;
			    LObj = null;
			    return li_count;	
         }

         /// <summary>
         /// Returns the largest ListNo for the project, sub-project and queue, e.g. 5 when the
         /// stored values are 1, 2 and 5.
         /// </summary>
         public int MaxListNo(string subcode, string prjcode, string ls_Queue)
         {
             //取出符合要求集合
             string ls_Select;
             ls_Select = "Select Max(ListNo) as ListNo from SubDudect where project='" + SqlText(prjcode.Trim()) + "' and sproj='" + SqlText(subcode.Trim()) + "' and queue =" + PubTools.Str2Int(ls_Queue);
             ModifyDB LObj;
             System.Data.DataTable Dt;
             LObj = new ModifyDB(prjcode, lal_LogData);
             Dt = LObj.DBList(ls_Select);
             // An aggregate query normally yields exactly one row, so the Rows.Count value stored
             // here is replaced by the converted maximum on the next line.
             int li_count = Dt.Rows.Count;
             if (Dt.Rows.Count > 0)
                 li_count = PubTools.Str2Int(Dt.Rows[0]["ListNo"]);
             LObj = null;
             return li_count;
         }

        #endregion

        #region 计算区
            /// <summary>
            /// Copies the key and data columns of each row into the ps_ fields and calls DeleItem,
            /// one row at a time. Rows must not be in the Deleted state, because reading a deleted
            /// row's current values throws.
            /// </summary>
            public int DeleteData(System.Data.DataTable dt)
            {
                int li_InseResult = 1;
                foreach(System.Data.DataRow dr in dt.Rows)
                {
                    // DBNull.ToString() gives an empty string, not null, so every column copied
                    // here passes the null checks in the write methods. A column missing from the
                    // table throws.
                    ps_project = dr["project"].ToString();		// 工程编号
                    ps_sproj = dr["sproj"].ToString();		    // 子工程编号
                    ps_queue = dr["queue"].ToString();		    // QUEUE
                    ps_Dudect_Date = dr["Dudect_Date"].ToString();		// 日期
                    ps_desc = dr["desc"].ToString();		        // 摘要
                    ps_qty = dr["qty"].ToString();			    // 数量
                    ps_cost = dr["cost"].ToString();			    // 单价
                    ps_Amount = dr["Amount"].ToString();			// 合计金额
                    ps_ListNo = dr["ListNo"].ToString();		    // 序号
                    ps_Unit = dr["Unit"].ToString();		        // 单位
                    DeleItem();
                }
                // Returns 1 whatever each DeleItem call returned, so a missing row does not show
                // in the result.
                return li_InseResult;
            }

            /// <summary>
            /// Saves a DataTable's pending changes row by row: Modified rows go to UpdItem and
            /// Added rows go to InseItem. The return value is 1 regardless of what those calls
            /// return.
            /// </summary>
            public int UpdateData(System.Data.DataTable dt)
            {
                int li_InseResult = 1;
                foreach(System.Data.DataRow dr in dt.Rows)
                {
                    // Rows in any other state, such as Unchanged or Deleted, fall through the
                    // switch and are skipped.
                    switch(dr.RowState)
                    {
                        case System.Data.DataRowState.Modified:
                            ps_project = dr["project"].ToString();		// 工程编号
                            ps_sproj = dr["sproj"].ToString();		    // 子工程编号
                            ps_queue = dr["queue"].ToString();		    // QUEUE
                            ps_Dudect_Date = dr["Dudect_Date"].ToString();		// 日期
                            ps_desc = dr["desc"].ToString();		        // 摘要
                            ps_qty = dr["qty"].ToString();			    // 数量
                            ps_cost = dr["cost"].ToString();			    // 单价
                            ps_Amount = dr["Amount"].ToString();			// 合计金额
                            ps_ListNo = dr["ListNo"].ToString();		    // 序号
                            ps_Unit = dr["Unit"].ToString();		    // 单位
                            // UpdItem matches the row by the key just copied, so a change to a key
                            // column in the grid is looked up under its new value.
                            UpdItem();
                            break;
                        case System.Data.DataRowState.Added:		// 新的资料列
                            ps_project = dr["project"].ToString();		// 工程编号
                            ps_sproj = dr["sproj"].ToString();		    // 子工程编号
                            ps_queue = dr["queue"].ToString();		    // QUEUE
                            ps_Dudect_Date = dr["Dudect_Date"].ToString();		// 日期
                            ps_desc = dr["desc"].ToString();		        // 摘要
                            ps_qty = dr["qty"].ToString();			    // 数量
                            ps_cost = dr["cost"].ToString();			    // 单价
                            ps_Amount = dr["Amount"].ToString();			// 合计金额
                            ps_ListNo = dr["ListNo"].ToString();		    // 序号
                            ps_Unit = dr["Unit"].ToString();		    // 单位
                            // InseItem also writes ps_flag, which this loop does not set from the
                            // row.
                            InseItem();
                            break;
                    }
                }
                return li_InseResult;
            }

        //*****************************************************************修改记录
		    public int UpdItem()
		    {
			    // Returns -1 when any key field is null and -2 when the count of rows with that
			    // key is not exactly 1. Otherwise it returns whatever ModifyDB.DBCmd returns for
			    // the UPDATE.
			    int li_InseResult = 0;	//返回值
                if (ps_project!=null && ps_sproj!=null && ps_queue!=null && ps_ListNo!=null)
                {

                    // 检查是否有该资料
                    string ls_Select;
                    ls_Select="Select count(*) from SubDudect where project='"+SqlText(ps_project.Trim())+"' and sproj='"+SqlText(ps_sproj.Trim())+"' and queue ="+PubTools.Str2Int(ps_queue)+" and ListNo = "+PubTools.Str2Int(ps_ListNo)+" ";
                    ModifyDB LObj;
                    int li_Count;
                    LObj = new ModifyDB("",lal_LogData);
                    // This count and the later UPDATE are two separate round trips through the
                    // same ModifyDB object.
                    li_Count = LObj.DBCount(ls_Select);

                    // 检查有没有该档案
                    if (li_Count == 1)
                    {
                        string ls_Update;	//UPDATE语句的变量
                        ls_Update="";
                        // Numbers the parameter names ?P1, ?P2 and so on. OleDb binds "?" markers
                        // by position, so each Parameters.Add must happen in the same order as its
                        // marker is appended to the SET text.
                        int li_SerialNo = 1;
                        OleDbCommand Mycmd;	//Command对象的实例化声明
                        Mycmd = new OleDbCommand();
                        if(ps_Dudect_Date!=null)
                        {
                            ls_Update = ls_Update +"Dudect_Date=?,";
                            OleDbParameter Param2;
                            // When a date, qty and desc are set, the SET text becomes
                            // Dudect_Date=?,[desc]=?,Qty=?, and the parameters are ?P1 to ?P3 in
                            // that same order.
                            Param2 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.DBDate);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param2.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            // The update passes the date as a trimmed string and leaves its
                            // conversion to OleDb. Qty, cost and amount go through Str2Double.
                            Param2.Value=ps_Dudect_Date.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param2);				//将参数对象传入cmd对象中
                        }
                        if(ps_desc!=null)
                        {
                            // desc and Unit are bracketed because they can clash with SQL
                            // keywords.
                            ls_Update = ls_Update +"[desc]=?,";
                            OleDbParameter Param3;
                            Param3 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.VarChar);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param3.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            Param3.Value=ps_desc.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param3);				//将参数对象传入cmd对象中
                        }
                        if(ps_qty!=null)
                        {
                            ls_Update = ls_Update +"Qty=?,";
                            OleDbParameter Param4;
                            Param4 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.Double);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param4.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            Param4.Value=PubTools.Str2Double(ps_qty);					//将值放入参数中
                            Mycmd.Parameters.Add(Param4);				//将参数对象传入cmd对象中
                        }
                        if(ps_cost!=null)
                        {
                            ls_Update = ls_Update +"Cost=?,";
                            OleDbParameter Param5;
                            Param5 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.Double);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param5.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            Param5.Value=PubTools.Str2Double(ps_cost);					//将值放入参数中
                            Mycmd.Parameters.Add(Param5);				//将参数对象传入cmd对象中
                        }
                        if(ps_Amount!=null)
                        {
                            ls_Update = ls_Update +"Amount=?,";
                            OleDbParameter Param6;
                            Param6 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.Double);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param6.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            Param6.Value=PubTools.Str2Double(ps_Amount);					//将值放入参数中
                            Mycmd.Parameters.Add(Param6);				//将参数对象传入cmd对象中
                        }
                        if(ps_Unit!=null)
                        {
                            ls_Update = ls_Update +"[Unit]=?,";
                            OleDbParameter Param8;
                            Param8 = new OleDbParameter("?P"+li_SerialNo.ToString().Trim(),OleDbType.VarChar);	//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param8.Direction=System.Data.ParameterDirection.Input;	//传入参数
                            Param8.Value=ps_Unit.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param8);				//将参数对象传入cmd对象中
                        }
                        

                        // Substring drops the trailing comma. At least one of date, desc, qty,
                        // cost, Amount or Unit must be non-null, since an empty SET list makes
                        // Substring(0, -1) throw ArgumentOutOfRangeException. The key columns stay
                        // in the WHERE clause and are never updated.
                        ls_Update="update SubDudect set "+ls_Update.Substring(0,ls_Update.Length-1)+" where project='"+SqlText(ps_project.Trim())+"' and sproj='"+SqlText(ps_sproj.Trim())+"' and queue ="+PubTools.Str2Int(ps_queue)+" and ListNo = "+PubTools.Str2Int(ps_ListNo)+" ";
                        Mycmd.CommandText=ls_Update;
                        // The UPDATE runs on the same ModifyDB that did the count, and its result
                        // becomes the method's return value.
                        li_InseResult=LObj.DBCmd(Mycmd);
                        Mycmd=null;
                        LObj=null;
                    }
                    else
                        li_InseResult = -2;
                }
                else
                    li_InseResult = -1;
		        return li_InseResult;
		    }

            //*****************************************************************添加记录
            public int InseItem()
            {
                // Returns -1 when any key field is null and -2 when a row with that key already
                // exists. Otherwise it returns the result of ModifyDB.DBCmd for the INSERT.
                int li_InseResult = 0;	//返回值
                if (ps_project != null && ps_sproj != null && ps_queue != null && ps_ListNo!=null)
                {
                    // 检查是否有该资料
                    string ls_Select;
                    ls_Select = "Select count(*) from SubDudect where project='" + SqlText(ps_project.Trim()) + "' and sproj='" + SqlText(ps_sproj.Trim()) + "' and queue =" + PubTools.Str2Int(ps_queue) + " and ListNo = " + PubTools.Str2Int(ps_ListNo) + " ";
                    ModifyDB LObj;
                    int li_Count;
                    LObj = new ModifyDB("", lal_LogData);
                    li_Count = LObj.DBCount(ls_Select);

                    // 检查有没有该档案
                    if (li_Count == 0)
                    {
                        string ls_Update;	//VALUES部分的变量
                        string ls_Insert;
                        ls_Insert = "";
                        ls_Update = "";
                        // ls_Insert collects the column names and ls_Update collects one "?" per
                        // column. Both lists and the parameter list grow in step, so position n in
                        // each refers to the same value.
                        int li_SerialNo = 1;
                        OleDbCommand Mycmd;	//Command对象的实例化声明
                        Mycmd = new OleDbCommand();
                        if (ps_Dudect_Date != null)
                        {
                            ls_Insert = ls_Insert + "Dudect_Date,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param2;
                            Param2 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.DBDate);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param2.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            // Here the date goes through Str2DateTime and qty, cost and amount
                            // through Str2Double.
                            Param2.Value = PubTools.Str2DateTime(ps_Dudect_Date.Trim());					//将值放入参数中
                            Mycmd.Parameters.Add(Param2);				//将参数对象传入cmd对象中
                        }
                        if (ps_desc != null)
                        {
                            ls_Insert = ls_Insert + "[desc],";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param3;
                            Param3 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.VarChar);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param3.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param3.Value = ps_desc.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param3);				//将参数对象传入cmd对象中
                        }
                        if (ps_qty != null)
                        {
                            ls_Insert = ls_Insert + "Qty,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param4;
                            Param4 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Double);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param4.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param4.Value = PubTools.Str2Double(ps_qty);					//将值放入参数中
                            Mycmd.Parameters.Add(Param4);				//将参数对象传入cmd对象中
                        }
                        if (ps_cost != null)
                        {
                            ls_Insert = ls_Insert + "Cost,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param5;
                            Param5 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Double);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param5.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param5.Value = PubTools.Str2Double(ps_cost);					//将值放入参数中
                            Mycmd.Parameters.Add(Param5);				//将参数对象传入cmd对象中
                        }
                        if (ps_Amount != null)
                        {
                            ls_Insert = ls_Insert + "Amount,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param6;
                            Param6 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Double);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param6.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param6.Value = PubTools.Str2Double(ps_Amount);					//将值放入参数中
                            Mycmd.Parameters.Add(Param6);				//将参数对象传入cmd对象中
                        }
                        // These four key blocks always run, because the guard above already
                        // required the key fields to be non-null.
                        if (ps_project != null)
                        {
                            ls_Insert = ls_Insert + "Project,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param7;
                            Param7 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.VarChar);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param7.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param7.Value = ps_project.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param7);				//将参数对象传入cmd对象中
                        }
                        if (ps_sproj != null)
                        {
                            ls_Insert = ls_Insert + "Sproj,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param7;
                            Param7 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.VarChar);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param7.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param7.Value = ps_sproj.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param7);				//将参数对象传入cmd对象中
                        }
                        if (ps_queue != null)
                        {
                            ls_Insert = ls_Insert + "Queue,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param7;
                            // Queue and ListNo are bound as integers after Str2Int, matching how
                            // the WHERE clauses compare them.
                            Param7 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Integer);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param7.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param7.Value = PubTools.Str2Int(ps_queue);					//将值放入参数中
                            Mycmd.Parameters.Add(Param7);				//将参数对象传入cmd对象中
                        }
                        if (ps_ListNo != null)
                        {
                            ls_Insert = ls_Insert + "ListNo,";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param7;
                            Param7 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Integer);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param7.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param7.Value = PubTools.Str2Int(ps_ListNo);					//将值放入参数中
                            Mycmd.Parameters.Add(Param7);				//将参数对象传入cmd对象中
                        }
                        if (ps_Unit != null)
                        {
                            ls_Insert = ls_Insert + "[Unit],";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param8;
                            Param8 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.VarChar);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param8.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param8.Value = ps_Unit.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param8);				//将参数对象传入cmd对象中
                        }
                        if (ps_flag != null)
                        {
                            ls_Insert = ls_Insert + "[flag],";
                            ls_Update = ls_Update + "?,";
                            OleDbParameter Param8;
                            // Flag is the only parameter bound as Char. It is written only on
                            // insert.
                            Param8 = new OleDbParameter("?P" + li_SerialNo.ToString().Trim(), OleDbType.Char);		//声明一个参数对象且实例化
                            li_SerialNo = li_SerialNo + 1;					//将计数放入?pNo中
                            Param8.Direction = System.Data.ParameterDirection.Input;	//传入参数
                            Param8.Value = ps_flag.Trim();					//将值放入参数中
                            Mycmd.Parameters.Add(Param8);				//将参数对象传入cmd对象中
                        }

                        // Both lists always contain at least the four key columns, so trimming the
                        // trailing comma cannot fail here. With only the keys set, the text
                        // becomes: insert into SubDudect (Project,Sproj,Queue,ListNo) values
                        // (?,?,?,?).
                        ls_Update = "insert into SubDudect (" + ls_Insert.Substring(0, ls_Insert.Length - 1) + ") values (" + ls_Update.Substring(0, ls_Update.Length - 1) + ")";
                        Mycmd.CommandText = ls_Update;
                        li_InseResult = LObj.DBCmd(Mycmd);
                        Mycmd = null;
                        LObj = null;
                    }
                    else
                        li_InseResult = -2;
                }
                else
                    li_InseResult = -1;
                return li_InseResult;
            }

            //*****************************************************************删除记录
            public int DeleItem()
            {
                // Returns -1 when any key field is null and -2 when the count of rows with that
                // key is not exactly 1. Otherwise it returns 0 once the DELETE has been issued.
                int li_InseResult = 0;	//返回值
                if (ps_project != null && ps_sproj != null && ps_queue != null && ps_ListNo !=null)
                {
                    // 检查是否有该资料
                    string ls_Select;
                    ls_Select = "Select count(*) from SubDudect where project='" + SqlText(ps_project.Trim()) + "' and sproj='" + SqlText(ps_sproj.Trim()) + "' and queue =" + PubTools.Str2Int(ps_queue) + " and ListNo = " + PubTools.Str2Int(ps_ListNo) + " ";
                    ModifyDB LObj;
                    int li_Count;
                    LObj = new ModifyDB("", lal_LogData);
                    li_Count = LObj.DBCount(ls_Select);

                    // 检查有没有该档案
                    if (li_Count == 1)
                    {
                        string ls_Delete;	//Delete语句的变量
                        // The whole key is built as literal SQL, with the text parts passed
                        // through SqlText and the numbers through Str2Int, so this statement needs
                        // no parameters.
                        ls_Delete="delete SubDudect where project='"+SqlText(ps_project.Trim())+"' and sproj='"+SqlText(ps_sproj.Trim())+"' and queue ="+PubTools.Str2Int(ps_queue)+" and ListNo = "+PubTools.Str2Int(ps_ListNo)+" ";
                        // The result of DBDele is not stored, so the method's return value does
                        // not depend on how the delete went.
                        LObj.DBDele(ls_Delete);
                        LObj = null;
                    }
                    else
                        li_InseResult = -2;
                }
                else
                    li_InseResult = -1;
                return li_InseResult;
            }
        #endregion

    }
}
