/*
 * Reads, derives and writes rows of the submfq table, where each row holds one item's quantity and
 * amount for one queue (the itemno column) of a project and sub-project (sproj). The three List
 * methods follow one path: read a change count, choose the subItemA join or the subChgItemA join,
 * replace cost and quantity from SubChgItemA when a change applies, add pre/acc percentage columns
 * row by row, and return the table re-sorted by itemdes. The write methods take their key and
 * values from the public ps_ fields, so callers set those fields first, and Append_New_Queue fills
 * them afresh for each row before calling InseItem. SQL is built as text, with strings passed
 * through SqlText and numbers through SqlNumber, and run through a ModifyDB created per call with
 * the shared log list.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Cylalor
{
  /// <summary>
  /// Serves both as a record of one submfq row (the ps_ fields) and as the set of queries over that
  /// table; the ps_ fields are instance state, so calls on one instance see each other's
  /// assignments.
  /// </summary>
  public class submfq
  {
    #region 變數宣告 Property

    /// <summary>
    /// Written to chgCount on insert; an empty string is stored as 0 and any other text must pass
    /// SqlNumber.
    /// </summary>
    public string ps_chgcount;
    /// <summary>
    /// Written to sNo on insert; the change-branch queries match items by this number instead of by
    /// description.
    /// </summary>
    public string ps_sno;
    public string ps_prjcode;
    public string ps_subcode;
    /// <summary>
    /// Queue number, compared with the itemno column; together with project, sproj and itemdes it
    /// forms the key used by InseItem, UpdItem and DeleItem.
    /// </summary>
    public string ps_itemno;
    public string ps_accdate;
    public string ps_accorder;
    /// <summary>
    /// Part of the row key, so UpdItem never changes it; it is trimmed before every use and must
    /// not be null for the write methods.
    /// </summary>
    public string ps_itemdes;
    public string ps_itemunit;
    public string ps_itemcost;
    public string ps_itemqty;
    /// <summary>
    /// Quantity of this queue; the List queries sum this column over queues to get pre_qty and
    /// acc_qty.
    /// </summary>
    public string ps_quantity;
    /// <summary>
    /// Amount of this queue; summed over queues into pre_amt and acc_amt.
    /// </summary>
    public string ps_tom_amt;
    /// <summary>
    /// Inserted only when ps_quantity is also non-null.
    /// </summary>
    public string ps_pre_amt;
    public string ps_acc_qty;
    /// <summary>
    /// Read only by UpdItem; InseItem does not write an acc_amt column.
    /// </summary>
    public string ps_acc_amt;

    public string ps_FinalPick;
    /// <summary>
    /// Written to FinalFlag; on insert an empty string becomes 'F', and DeleItem adds it to the
    /// delete key when non-null.
    /// </summary>
    public string ps_final;
    /// <summary>
    /// Written to AccMode; on insert an empty string becomes '0'.
    /// </summary>
    public string ps_AccMode;

    /// <summary>
    /// Handed unchanged to every ModifyDB and helper class this class creates.
    /// </summary>
    private ArrayList lal_LogData;

    #endregion

    #region 建構函式

    /// <summary>
    /// Keeps a reference to the caller's list, not a copy, so later changes by either side are
    /// shared.
    /// </summary>
    public submfq(ArrayList LogData)
    {
      lal_LogData = LogData;
    }
    #endregion

    /// <summary>
    /// Doubles each single quote so the text can sit inside a '...' literal, e.g. it's becomes
    /// it''s. Null comes back as null, and null concatenated into the SQL text adds nothing.
    /// </summary>
    private static string SqlText(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Lets a number into SQL text only if it parses as a decimal in invariant culture, e.g. " 12.5
    /// " returns "12.5" and "1e3" passes because NumberStyles.Float allows an exponent, while
    /// "1,000" throws FormatException. The trimmed original text is returned, not a re-formatted
    /// number.
    /// </summary>
    private static string SqlNumber(string value)
    {
      if (value == null)
        return null;
      decimal number;
      if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        throw new FormatException("Invalid numeric value: " + value);
      return value.Trim();
    }

    #region 各種列印明細功能 ListItem 列印內容

    /// <summary>
    /// Builds the detail table for one queue (quecode) of a sub-project, with cumulative quantities
    /// and amounts and completion percentages rounded by the project's decimal settings.
    /// </summary>
    public DataTable ListItem(string WhereStr, string quecode, string subcode, string prjcode)
    {
      // Defaults for quantity, amount and cost decimal places, kept when pubDecimal has no row for
      // the project.
      int ps_qtydec = 2;
      int ps_amtdec = 0;
      int ps_costdec = 2;
      string ls_prj = SqlText(prjcode.Trim());
      string ls_sub = SqlText(subcode.Trim());
      string ls_que = SqlNumber(quecode);
      string lss_mycommand = "";
      // An empty project code reads the shared 'mrsDefault' settings row instead.
      if (prjcode.Trim().Length == 0)
        lss_mycommand = "Select * from pubDecimal where projectCode='mrsDefault'";
      else
        lss_mycommand = "Select * from pubDecimal where projectCode='" + ls_prj + "'";

      ModifyDB pubdb = new ModifyDB(prjcode, lal_LogData);
      DataTable decitem = pubdb.DBList(lss_mycommand);

      // Only the first settings row is read.
      if (decitem.Rows.Count > 0)
      {
        ps_qtydec = PubTools.Str2Int(decitem.Rows[0]["itemqty"].ToString());
        ps_costdec = PubTools.Str2Int(decitem.Rows[0]["itemcost"].ToString());
        ps_amtdec = PubTools.Str2Int(decitem.Rows[0]["itemamt"].ToString());
      }

      pubdb = null;

      // Takes one chgCount stored on this queue's rows; the sub-project code goes in as the ?
      // parameter of ModifyDB.Command rather than as spliced text.
      string lss_mycommand1 = "Select top 1 chgCount from submfq Where project='" + SqlText(prjcode) + "' and itemno=" + ls_que + " and sproj=?";

      ModifyDB pubdb1 = new ModifyDB(prjcode, lal_LogData);
      string iitem_no = pubdb1.DBGetValue(ModifyDB.Command(lss_mycommand1, subcode.Trim()));

      // Only the exact text "0" selects the base contract join; any other returned text is spliced
      // into the SQL as b.chgCount.
      if (iitem_no == "0")
      {
        // Sums are matched to each row by itemdes: pre_ covers earlier queues (itemno < quecode)
        // and acc_ includes this one. With quantities 5, 7 and 4 on queues 1, 2 and 3 and quecode
        // 3, pre_qty is 12 and acc_qty is 16. The a.itemno filter sits in WHERE, so only subItemA
        // rows that have a submfq row for this queue come back.
        lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,a.itemqty,a.quantity,"
          + "b.pccescode,b.memo,b.AmtDec,b.printNo,b.CostDec,b.QtyDec,b.pccescode,b.Formula,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount,b.AccMode "
          + " from submfq a right outer join subItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";
      }
      else
      {
        // In the change branch the returned itemdes column is b.printNo, and the sums are matched
        // by sNO instead of by description.
        lss_mycommand = "Select a.project,a.sproj,b.printNo as itemdes,a.itemunit,a.itemcost,a.itemqty,a.quantity,"
          + "b.pccescode,b.memo,b.AmtDec,b.printNo,b.CostDec,b.QtyDec,b.pccescode,b.Formula,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount,b.AccMode "
          + " from submfq a right outer join subChgItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + ""
          + " and b.chgCount=" + iitem_no + " ";
      }

      // WhereStr is appended as raw SQL after " and ", so it must be a valid condition over the a
      // and b aliases.
      if (WhereStr.Trim().Length > 0)
        lss_mycommand = lss_mycommand + " and " + WhereStr;

      // This orders by the submfq column a.itemdes, not by the itemdes column returned, which in
      // the change branch holds printNo.
      lss_mycommand = lss_mycommand + " order by a.itemdes";

      DataTable dt_mytable = pubdb1.DBList(lss_mycommand); //摘要位置

      // When a change applies, each row's itemcost and itemqty are replaced by chgCost and chgQty
      // of the same sNo from SubChgItemA for that change count.
      if (iitem_no != "0")
      {
        // 工項異動部分 chg chgCount ------------------共同
        DataTable dt_chg = pubdb1.DBList(ModifyDB.Command("Select * from SubChgItemA Where ProjectCode='" + SqlText(prjcode) + "' and chgCount=" + iitem_no + " and sProj=?", subcode.Trim()));
        DataView mymaster = dt_chg.DefaultView;
        for (int i = 0; i < dt_mytable.Rows.Count; i++)
        {
          // Each row's sNo must match at least one SubChgItemA row, because mymaster[0] throws on
          // an empty view; with several matches the first is used.
          mymaster.RowFilter = " sNo=" + dt_mytable.Rows[i]["sNo"].ToString();
          dt_mytable.Rows[i]["itemcost"] = mymaster[0]["chgCost"];
          dt_mytable.Rows[i]["itemqty"] = mymaster[0]["chgQty"];
        }
      }

      lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,"
          + "a.itemqty,a.quantity,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode "
          + " from submfq a where a.project='" + ls_prj + "' and a.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";

      lss_mycommand = lss_mycommand + " order by a.itemdes";
      DataTable dt_chgmend = pubdb1.DBList(lss_mycommand);

      pubdb1 = null;

      sub_acc myacc = new sub_acc(lal_LogData);
      DateTime mydate = System.DateTime.Now;

      DataTable dt_acc = myacc.ListItem("queue = " + ls_que, subcode, prjcode);

      if (dt_acc.Rows.Count == 0)
        mydate = System.DateTime.Now;
      else
        mydate = PubTools.Str2DateTime(dt_acc.Rows[0]["Date_Insp"].ToString());

      // Columns added by name alone are string-typed, so the percentages below are stored as text.
      dt_mytable.Columns.Add("pre_prec");
      dt_mytable.Columns.Add("acc_prec");

      // Each row gets a completion percentage: lump-sum rows (unit 式 with itemqty 1, or Kind B or
      // Z) use amount against cost, and all others use quantity against itemqty.
      foreach (DataRow dr_mydata in dt_mytable.Rows)
      {
        //計算欄位是否可帶出 預算表 定相百分比
        if (dr_mydata["itemunit"].ToString().Trim() == "式" && PubTools.Str2Double(dr_mydata["itemqty"].ToString()) == 1 ||
          (dr_mydata["Kind"].ToString().Trim().ToUpper() == "B" || dr_mydata["Kind"].ToString().Trim().ToUpper() == "Z"))
        {
          // Note that && binds tighter than ||, so a Kind B or Z row enters this branch whatever
          // its unit.
          if (dr_mydata["Kind"].ToString().Trim().ToUpper() == "L")
          {
            dr_mydata["Pre_Qty"] = 0;
            dr_mydata["Acc_Qty"] = 0;
          }
          else
          {
            dr_mydata["Pre_Qty"] = 1;
            dr_mydata["Acc_Qty"] = 1;
          }

          // Amounts are rounded to the project's amount places and cost to its cost places before
          // dividing.
          double mypre_amt = PubTools.ARound(PubTools.Str2Double(dr_mydata["pre_amt"].ToString()), ps_amtdec);
          double myacc_amt = PubTools.ARound(PubTools.Str2Double(dr_mydata["acc_amt"].ToString()), ps_amtdec);

          double myitemcost = PubTools.ARound(PubTools.Str2Double(dr_mydata["itemcost"].ToString()), ps_costdec);
          // A zero cost gives 0 percent instead of a division by zero.
          if (myitemcost == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
          else
          {
            // E.g. pre_amt 25000 against itemcost 100000 gives pre_prec 25.
            dr_mydata["pre_prec"] = PubTools.ARound((mypre_amt / myitemcost) * 100, 4);
            dr_mydata["acc_prec"] = PubTools.ARound((myacc_amt / myitemcost) * 100, 4);
          }

          // This test repeats the outer one, so it always runs, and Pre_Qty and Acc_Qty end up as
          // the amount ratio, e.g. 0.25 for the figures above, replacing the values just set.
          if (dr_mydata["itemunit"].ToString().Trim() == "式" && PubTools.Str2Double(dr_mydata["itemqty"].ToString()) == 1 ||
            (dr_mydata["Kind"].ToString().Trim().ToUpper() == "B" || dr_mydata["Kind"].ToString().Trim().ToUpper() == "Z"))
          {
            if (myitemcost == 0)
            {
              dr_mydata["Pre_Qty"] = 0;
              dr_mydata["Acc_Qty"] = 0;
            }
            else
            {
              dr_mydata["Pre_Qty"] = PubTools.ARound(mypre_amt / myitemcost, 4);
              dr_mydata["Acc_Qty"] = PubTools.ARound(myacc_amt / myitemcost, 4);
            }
          }
        }
        else
        {
          //小數計算

          double mypre_qty = PubTools.ARound(PubTools.Str2Double(dr_mydata["pre_qty"].ToString()), ps_qtydec);
          double myacc_qty = PubTools.ARound(PubTools.Str2Double(dr_mydata["acc_qty"].ToString()), ps_qtydec);
          double myitemqty = PubTools.ARound(PubTools.Str2Double(dr_mydata["itemqty"].ToString()), ps_qtydec);
          // E.g. acc_qty 30 against itemqty 120, both rounded to the quantity places, gives
          // acc_prec 25; a zero itemqty gives 0.
          if (myitemqty == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
          else
          {
            dr_mydata["pre_prec"] = PubTools.ARound((mypre_qty / myitemqty) * 100, 4);
            dr_mydata["acc_prec"] = PubTools.ARound((myacc_qty / myitemqty) * 100, 4);
          }
        }

      }
      // The rows are re-sorted by the returned itemdes column, which the SQL ORDER BY does not
      // cover when that column holds printNo.
      DataTable dt_prectable = dt_mytable.Copy();
      //Sort---------------------------------------------

      DataView mydv = dt_prectable.DefaultView;
      mydv.Sort = "itemdes";

      // Clear empties the table but keeps its columns; the sorted rows come from the copy taken
      // above.
      dt_mytable.Clear();
      //In this loop, all rows in the new DataTable are added 
      for (int i = 0; i < mydv.Count; i++)
      {
        DataRow newRow = dt_mytable.NewRow();
        for (int j = 0; j < dt_mytable.Columns.Count; j++)
        {
          // Copying by column index works because the copy has the same columns in the same order.
          newRow[j] = mydv[i][j];
        }
        dt_mytable.Rows.Add(newRow);
      }
      return dt_mytable;
    }

    /// <summary>
    /// Same detail table as ListItem, with chgcost and chgqty columns in both branches, no
    /// pubDecimal lookup, and percentages rounded to two places from unrounded values.
    /// </summary>
    public DataTable ListCloseItem(string WhereStr, string quecode, string subcode, string prjcode)
    {
      string ls_prj = SqlText(prjcode.Trim());
      string ls_sub = SqlText(subcode.Trim());
      string ls_que = SqlNumber(quecode);
      // Unlike ListItem, this takes the highest chgCount over all queues of the sub-project, not a
      // value from this queue.
      string lss_mycommand1 = "Select Max\t(chgCount) as chgCount from submfq Where project='" + SqlText(prjcode) + "' and sproj=? ";

      ModifyDB pubdb = new ModifyDB(prjcode, lal_LogData);
      string iitem_no = pubdb.DBGetValue(ModifyDB.Command(lss_mycommand1, subcode.Trim()));

      string lss_mycommand;
      // Here chgcost and chgqty are plain copies of itemcost and itemqty, so callers find the same
      // column names as in the change branch.
      if (iitem_no == "0")
      {
        lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,a.itemqty,a.quantity,"
          + "b.pccescode as pccescode1, a.itemcost as chgcost,a.itemqty as chgqty,"
          + "b.pccescode,b.printNo,b.memo,b.AmtDec,b.CostDec,b.QtyDec, "
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount  "
          + " from submfq a right outer join subItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";
      }
      else
      {
        // itemcost and itemqty start as the change item's b.cost and b.qty and are then replaced
        // by chgCost and chgQty in the loop below.
        lss_mycommand = "Select a.project,a.sproj,b.printNo as itemdes,a.itemunit,a.quantity,"
          + "b.memo,b.AmtDec,b.CostDec,b.QtyDec, b.cost as itemcost,b.qty as itemqty, b.chgcost as chgCost, b.chgqty as chgqty,"
          + "b.pccescode,b.printNo,b.pccescode as pccescode1, "
          + " (select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount  "
          + " from submfq a right outer join subChgItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + ""
          + " and b.chgCount=" + iitem_no + " ";

      }

      if (WhereStr.Trim().Length > 0)
        lss_mycommand = lss_mycommand + " and " + WhereStr;

      lss_mycommand = lss_mycommand + " order by a.itemdes";

      DataTable dt_mytable = pubdb.DBList(lss_mycommand); //摘要位置

      // Replaces cost and quantity from SubChgItemA by sNo; each sNo must have a matching row or
      // mymaster[0] throws.
      if (iitem_no != "0")
      {
        // 工項異動部分 chg chgCount ------------------共同
        DataTable dt_chg = pubdb.DBList(ModifyDB.Command("Select * from SubChgItemA Where ProjectCode='" + SqlText(prjcode) + "' and chgCount=" + iitem_no + " and sProj=?", subcode.Trim()));
        DataView mymaster = dt_chg.DefaultView;
        for (int i = 0; i < dt_mytable.Rows.Count; i++)
        {
          mymaster.RowFilter = " sNo=" + dt_mytable.Rows[i]["sNo"].ToString();
          dt_mytable.Rows[i]["itemcost"] = mymaster[0]["chgCost"];
          dt_mytable.Rows[i]["itemqty"] = mymaster[0]["chgQty"];
        }
      }

      lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,"
          + "a.itemqty,a.quantity,"
          + "a.itemcost as chgcost,a.itemqty as chgqty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode "
          + " from submfq a where a.project='" + ls_prj + "' and a.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";

      lss_mycommand = lss_mycommand + " order by a.itemdes";
      DataTable dt_chgmend = pubdb.DBList(lss_mycommand);

      pubdb = null;

      sub_acc myacc = new sub_acc(lal_LogData);
      DateTime mydate = System.DateTime.Now;

      DataTable dt_acc = myacc.ListItem("queue = " + ls_que, subcode, prjcode);

      if (dt_acc.Rows.Count == 0)
        mydate = System.DateTime.Now;
      else
        mydate = PubTools.Str2DateTime(dt_acc.Rows[0]["Date_Insp"].ToString());

      // String-typed columns, so each percentage is stored as text.
      dt_mytable.Columns.Add("pre_prec");
      dt_mytable.Columns.Add("acc_prec");

      foreach (DataRow dr_mydata in dt_mytable.Rows)
      {
        //計算欄位是否可帶出 預算表 定相百分比
        if (dr_mydata["itemunit"].ToString().Trim() == "式" && PubTools.Str2Double(dr_mydata["itemqty"].ToString()) == 1 ||
          (dr_mydata["Kind"].ToString().Trim().ToUpper() == "B" || dr_mydata["Kind"].ToString().Trim().ToUpper() == "Z"))
        {
          // Lump-sum rows always get Pre_Qty and Acc_Qty of 1 here; no Kind is treated
          // differently.
          dr_mydata["Pre_Qty"] = 1;
          dr_mydata["Acc_Qty"] = 1;

          // Values are not rounded to project decimals before the division.
          double mypre_amt = PubTools.Str2Double(dr_mydata["pre_amt"].ToString());
          double myacc_amt = PubTools.Str2Double(dr_mydata["acc_amt"].ToString());

          double myitemcost = PubTools.Str2Double(dr_mydata["itemcost"].ToString());

          // Dividing a double by zero gives Infinity or NaN rather than an exception, and the zero
          // test after it replaces the result with 0; otherwise e.g. 30000 against 120000 gives
          // 25.
          dr_mydata["pre_prec"] = PubTools.ARound((mypre_amt / myitemcost) * 100, 2);
          dr_mydata["acc_prec"] = PubTools.ARound((myacc_amt / myitemcost) * 100, 2);
          if (myitemcost == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
        }
        else
        {
          // Non-lump rows use quantity against itemqty, e.g. 45 of 60 gives 75.
          double mypre_qty = PubTools.Str2Double(dr_mydata["pre_qty"].ToString());
          double myacc_qty = PubTools.Str2Double(dr_mydata["acc_qty"].ToString());
          double myitemqty = PubTools.Str2Double(dr_mydata["itemqty"].ToString());

          dr_mydata["pre_prec"] = PubTools.ARound((mypre_qty / myitemqty) * 100, 2);
          dr_mydata["acc_prec"] = PubTools.ARound((myacc_qty / myitemqty) * 100, 2);
          if (myitemqty == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
        }

      }
      // Re-sorts by the returned itemdes column through a copy, the same way as ListItem.
      DataTable dt_prectable = dt_mytable.Copy();
      //Sort---------------------------------------------

      DataView mydv = dt_prectable.DefaultView;
      mydv.Sort = "itemdes";

      dt_mytable.Clear();
      //In this loop, all rows in the new DataTable are added 
      for (int i = 0; i < mydv.Count; i++)
      {
        DataRow newRow = dt_mytable.NewRow();
        for (int j = 0; j < dt_mytable.Columns.Count; j++)
        {
          newRow[j] = mydv[i][j];
        }
        dt_mytable.Rows.Add(newRow);
      }

      return dt_mytable;
    }

    /// <summary>
    /// Like ListCloseItem, with FinalPick and FinalFlag columns, and it also appends the queue's
    /// final-flag rows joined to budItemA.
    /// </summary>
    public DataTable ListFinalItem(string WhereStr, string quecode, string subcode, string prjcode)
    {
      string ls_prj = SqlText(prjcode.Trim());
      string ls_sub = SqlText(subcode.Trim());
      string ls_que = SqlNumber(quecode);
      // Highest chgCount of the sub-project over all queues.
      string lss_mycommand1 = "Select Max\t(chgCount) as chgCount from submfq Where project='" + SqlText(prjcode) + "' and sproj=? ";

      ModifyDB pubdb = new ModifyDB(prjcode, lal_LogData);
      string iitem_no = pubdb.DBGetValue(ModifyDB.Command(lss_mycommand1, subcode.Trim()));

      string lss_mycommand;
      if (iitem_no == "0")
      {
        // Base branch with FinalPick and FinalFlag added; chgcost and chgqty mirror itemcost and
        // itemqty.
        lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,a.itemqty,a.quantity,"
          + "b.pccescode as pccescode1, a.itemcost as chgcost,a.itemqty as chgqty,"
          + "b.pccescode,b.printNo,b.memo,b.AmtDec,b.CostDec,b.QtyDec, "
          + "a.FinalPick, "
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and itemdes = a.itemdes) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and itemdes = a.itemdes) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount,a.FinalFlag  "
          + " from submfq a right outer join subItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";
      }
      else
      {
        // Change branch: itemdes is printNo, cost and quantity come from the change item and are
        // replaced again below.
        lss_mycommand = "Select a.project,a.sproj,b.printNo as itemdes,a.itemunit,a.quantity,"
          + "b.memo,b.AmtDec,b.CostDec,b.QtyDec, b.cost as itemcost,b.qty as itemqty, b.chgcost as chgCost, b.chgqty as chgqty,"
          + "b.pccescode,b.printNo,b.pccescode as pccescode1,a.FinalPick, "
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount,a.FinalFlag "
          + " from submfq a right outer join subChgItemA b "
          + " on a.project=b.projectcode and a.sproj=b.sproj and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj + "' and b.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + ""
          + " and b.chgCount=" + iitem_no + " ";

      }

      if (WhereStr.Trim().Length > 0)
        lss_mycommand = lss_mycommand + " and " + WhereStr;

      lss_mycommand = lss_mycommand + " order by a.itemdes";

      DataTable dt_mytable = pubdb.DBList(lss_mycommand); //摘要位置

      // Each sNo in the result must have a matching SubChgItemA row, as mymaster[0] is read
      // without a check.
      if (iitem_no != "0")
      {
        // 工項異動部分 chg chgCount ------------------共同
        DataTable dt_chg = pubdb.DBList(ModifyDB.Command("Select * from SubChgItemA Where ProjectCode='" + SqlText(prjcode) + "' and chgCount=" + iitem_no + " and sProj=?", subcode.Trim()));
        DataView mymaster = dt_chg.DefaultView;
        for (int i = 0; i < dt_mytable.Rows.Count; i++)
        {
          mymaster.RowFilter = " sNo=" + dt_mytable.Rows[i]["sNo"].ToString();
          dt_mytable.Rows[i]["itemcost"] = mymaster[0]["chgCost"];
          dt_mytable.Rows[i]["itemqty"] = mymaster[0]["chgQty"];
        }
      }

      //取得原始工項數量

      lss_mycommand = "Select a.project,'' as sproj,a.itemdes,a.itemunit,a.itemcost,"
          + "a.itemqty,a.quantity,a.FinalPick, a.itemcost as chgcost,a.itemqty as chgqty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "'  and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "'  and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "'  and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "'  and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode,b.itemno,b.cname,b.kind,b.rate,b.sNo,a.ChgCount,a.FinalFlag  "
          + " from submfq a right outer join budItemA b "
          + " on a.project=b.projectcode and a.sNO=b.sNO "
          + " where b.projectcode='" + ls_prj
          + "' and a.FinalFlag='F' and a.itemno=" + ls_que + "";

      // WhereStr is applied to this second query as well, so its condition must also hold on the
      // columns of submfq a and budItemA b.
      if (WhereStr.Trim().Length > 0)
        lss_mycommand = lss_mycommand + " and " + WhereStr;

      lss_mycommand = lss_mycommand + " order by a.itemdes";

      // This query has no sproj filter: it takes this queue's FinalFlag 'F' rows of the whole
      // project joined to budItemA by sNO, sums over every sub-project, and returns an empty
      // sproj.
      DataTable dt_chgmend_Ori = pubdb.DBList(lss_mycommand);

      //將本次工項中最終數量加入至明細表
      foreach (DataRow fdr_mychild in dt_chgmend_Ori.Rows)
      {
        // Values are copied by column name, so every column of the final-flag query must exist in
        // dt_mytable or the assignment throws. These rows are added after the SubChgItemA
        // replacement, so they keep the cost and quantity read from submfq.
        DataRow newRow = dt_mytable.NewRow();

        foreach (DataColumn fdc_mychild in dt_chgmend_Ori.Columns)
        {
          newRow[fdc_mychild.ColumnName] = fdr_mychild[fdc_mychild.ColumnName];
        }
        dt_mytable.Rows.Add(newRow);
      }

      lss_mycommand = "Select a.project,a.sproj,a.itemdes,a.itemunit,a.itemcost,"
          + "a.itemqty,a.quantity,a.FinalPick, a.itemcost as chgcost,a.itemqty as chgqty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_qty,"
          + "(select Sum(quantity) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_qty,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno < " + ls_que + " and sNO=a.sNO) as pre_amt,"
          + "(select Sum(tom_amt) from submfq where project='" + ls_prj + "' and sproj='" + ls_sub + "' and itemno <= " + ls_que + " and sNO=a.sNO) as acc_amt,a.tom_amt,"
          + "a.itemno as qucode "
          + " from submfq a where a.project='" + ls_prj + "' and a.sproj='" + ls_sub
          + "' and a.itemno=" + ls_que + "";

      lss_mycommand = lss_mycommand + " order by a.itemdes";
      DataTable dt_chgmend = pubdb.DBList(lss_mycommand);

      pubdb = null;

      sub_acc myacc = new sub_acc(lal_LogData);
      DateTime mydate = System.DateTime.Now;

      DataTable dt_acc = myacc.ListItem("queue = " + ls_que, subcode, prjcode);

      if (dt_acc.Rows.Count == 0)
        mydate = System.DateTime.Now;
      else
        mydate = PubTools.Str2DateTime(dt_acc.Rows[0]["Date_Insp"].ToString());

      // String-typed percentage columns, filled for the appended final rows as well as the others.
      dt_mytable.Columns.Add("pre_prec");
      dt_mytable.Columns.Add("acc_prec");

      foreach (DataRow dr_mydata in dt_mytable.Rows)
      {
        //計算欄位是否可帶出 預算表 定相百分比
        if (dr_mydata["itemunit"].ToString().Trim() == "式" && PubTools.Str2Double(dr_mydata["itemqty"].ToString()) == 1 ||
          (dr_mydata["Kind"].ToString().Trim().ToUpper() == "B" || dr_mydata["Kind"].ToString().Trim().ToUpper() == "Z"))
        {
          // Lump-sum rows get Pre_Qty and Acc_Qty of 1, and a percentage from amount against cost.
          dr_mydata["Pre_Qty"] = 1;
          dr_mydata["Acc_Qty"] = 1;

          double mypre_amt = PubTools.Str2Double(dr_mydata["pre_amt"].ToString());
          double myacc_amt = PubTools.Str2Double(dr_mydata["acc_amt"].ToString());

          double myitemcost = PubTools.Str2Double(dr_mydata["itemcost"].ToString());

          // The division can give Infinity or NaN for a zero cost, and the test below then sets
          // both percentages to 0.
          dr_mydata["pre_prec"] = PubTools.ARound((mypre_amt / myitemcost) * 100, 2);
          dr_mydata["acc_prec"] = PubTools.ARound((myacc_amt / myitemcost) * 100, 2);
          if (myitemcost == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
        }
        else
        {
          // Other rows use quantity against itemqty, rounded to two places.
          double mypre_qty = PubTools.Str2Double(dr_mydata["pre_qty"].ToString());
          double myacc_qty = PubTools.Str2Double(dr_mydata["acc_qty"].ToString());
          double myitemqty = PubTools.Str2Double(dr_mydata["itemqty"].ToString());

          dr_mydata["pre_prec"] = PubTools.ARound((mypre_qty / myitemqty) * 100, 2);
          dr_mydata["acc_prec"] = PubTools.ARound((myacc_qty / myitemqty) * 100, 2);
          if (myitemqty == 0)
          {
            dr_mydata["pre_prec"] = 0;
            dr_mydata["acc_prec"] = 0;
          }
        }

      }
      // Re-sorts all rows, appended ones included, by the returned itemdes column.
      DataTable dt_prectable = dt_mytable.Copy();
      //Sort---------------------------------------------

      DataView mydv = dt_prectable.DefaultView;
      mydv.Sort = "itemdes";

      dt_mytable.Clear();
      //In this loop, all rows in the new DataTable are added 
      for (int i = 0; i < mydv.Count; i++)
      {
        DataRow newRow = dt_mytable.NewRow();
        for (int j = 0; j < dt_mytable.Columns.Count; j++)
        {
          newRow[j] = mydv[i][j];
        }
        dt_mytable.Rows.Add(newRow);
      }

      return dt_mytable;
    }

    /// <summary>
    /// Recomputes pre and acc quantities, amounts and percentages in place on a table the caller
    /// supplies, reading earlier totals from the database and this queue's own values from each
    /// row.
    /// </summary>
    public DataTable RePrec(DataTable ldt_mytable)
    {
      // The project of the first row picks the database for every row, so all rows are read from
      // that project's database.
      ModifyDB pubdb = new ModifyDB("",lal_LogData);
      if (ldt_mytable.Rows.Count > 0)
        pubdb = new ModifyDB(ldt_mytable.Rows[0]["project"].ToString().Trim(), lal_LogData);
      string lss_mycommand;
      string lss_check;
      double lfl_qty;
      double lfl_pre;
      double lfl_acc;
      double lfl_itemqty;
      double lfl_prec;

      foreach (DataRow dr_child in ldt_mytable.Rows)
      {
        // Earlier totals are matched by itemdes and queues before the row's qucode; qucode must
        // pass SqlNumber or the loop throws.
        lss_mycommand = "select sum(quantity) from submfq where project='" + SqlText(dr_child["project"].ToString().Trim())
                        + "' and sproj='" + SqlText(dr_child["sproj"].ToString().Trim())
                        + "' and itemno<" + SqlNumber(dr_child["qucode"].ToString())
                        + " and itemdes='" + SqlText(dr_child["itemdes"].ToString().Trim()) + "'";

        lss_check = pubdb.DBGetValue(lss_mycommand);
        // Any result that does not parse as a number is treated as 0, so a row with no earlier
        // queues gets pre_qty 0.
        try { float.Parse(lss_check); }
        catch { lss_check = "0"; }

        dr_child["pre_qty"] = lss_check;

        // acc is the earlier total plus this row's own quantity, not a database sum, e.g. 12 + 4
        // gives 16; quantity must parse with double.Parse in the current culture.
        lfl_qty = double.Parse(lss_check) + double.Parse(dr_child["quantity"].ToString());

        dr_child["acc_qty"] = lfl_qty.ToString();

        lss_mycommand = "select sum(tom_amt) from submfq where project='" + SqlText(dr_child["project"].ToString().Trim())
                        + "' and sproj='" + SqlText(dr_child["sproj"].ToString().Trim())
                        + "' and itemno<" + SqlNumber(dr_child["qucode"].ToString())
                        + " and itemdes='" + SqlText(dr_child["itemdes"].ToString().Trim()) + "'";

        lss_check = pubdb.DBGetValue(lss_mycommand);
        try  {float.Parse(lss_check);}
        catch {lss_check = "0";}

        dr_child["pre_amt"] = lss_check;

        // Same step for amounts: acc_amt is the earlier tom_amt total plus this row's tom_amt.
        lfl_qty = double.Parse(lss_check) + double.Parse(dr_child["tom_amt"].ToString());

        dr_child["acc_amt"] = lfl_qty.ToString();

        //計算百分比

        lfl_pre = double.Parse(dr_child["pre_qty"].ToString());
        lfl_acc = double.Parse(dr_child["acc_qty"].ToString());
        lfl_itemqty = double.Parse(dr_child["itemqty"].ToString());

        // A zero itemqty gives "0" for both percentages.
        if (lfl_itemqty == 0)
        {
          dr_child["pre_prec"] = "0";
          dr_child["acc_prec"] = "0";
        }
        else
        {
          // The ratio is rounded to four places before multiplying by 100, so 1 of 3 gives 0.3333
          // and then 33.33.
          lfl_prec = PubTools.ARound(lfl_pre / lfl_itemqty, 4) * 100;
          if (lfl_itemqty == 0) lfl_prec = 0;
          dr_child["pre_prec"] = lfl_prec.ToString();


          lfl_prec = PubTools.ARound(lfl_acc / lfl_itemqty, 4) * 100;
          if (lfl_itemqty == 0) lfl_prec = 0;
          dr_child["acc_prec"] = lfl_prec.ToString();
        }
      }
      pubdb = null;
      return ldt_mytable;
    }
    #endregion

    #region 刪除目前選擇的工項DeleItem
    /// <summary>
    /// Deletes the rows matching the key in ps_prjcode, ps_subcode, ps_itemno and ps_itemdes; those
    /// fields must be set, as the text ones are trimmed.
    /// </summary>
    public int DeleItem()
    {
      int myreturn = 0;
      string mystring;

      mystring = "Delete submfq where project='" + SqlText(this.ps_prjcode.Trim())
        + "' and sproj='" + SqlText(this.ps_subcode.Trim())
        + "' and itemno=" + SqlNumber(this.ps_itemno)
        + "  and itemdes='" + SqlText(this.ps_itemdes.Trim())
        + "' ";

      // A non-null ps_final also limits the delete to rows with that FinalFlag.
      if (this.ps_final != null)
        mystring = mystring + " and FinalFlag='" + SqlText(this.ps_final) + "' ";

      ModifyDB pubdb = new ModifyDB(this.ps_prjcode, lal_LogData);
      // Returns whatever DBDele reports for the statement.
      myreturn = pubdb.DBDele(mystring);
      pubdb = null;

      return myreturn;
    }

    #endregion

    #region 新增工項與單位InseItem
    /// <summary>
    /// Inserts one submfq row from the ps_ fields unless a row with the same project, sproj, queue
    /// and itemdes already exists.
    /// </summary>
    public int InseItem()
    {
      int myreturn = 0;
      string mystring;
      string mystring1;

      // Counts rows with the same four-part key that the insert would create.
      mystring = "select count(*) from submfq where "
        + "project='" + SqlText(this.ps_prjcode.Trim())
        + "' and sproj='" + SqlText(this.ps_subcode.Trim())
        + "' and itemno=" + SqlNumber(this.ps_itemno)
        + " and itemdes='" + SqlText(this.ps_itemdes.Trim()) + "'";

      ModifyDB pubdb = new ModifyDB(this.ps_prjcode.Trim(), lal_LogData);

      int num = pubdb.DBCount(mystring);

      // Inserts only when no match exists; with any existing row the method returns -2 without
      // writing.
      if (num == 0)
      {
        // cmp_no, num and itemcode are always written as empty strings.
        mystring = "cmp_no,num,itemcode,project,sproj,itemno,";
        mystring1 = "'','','','" + SqlText(this.ps_prjcode.Trim()) + "','" + SqlText(this.ps_subcode.Trim()) + "'," + SqlNumber(this.ps_itemno) + ",";

        // accdate and accorder are always listed, with '' when their field is null.
        if (this.ps_accdate != null)
        {
          mystring = mystring + "accdate,";
          mystring1 = mystring1 + "'" + SqlText(this.ps_accdate.ToString().Trim()) + "',";
        }
        else
        {
          mystring = mystring + "accdate,";
          mystring1 = mystring1 + "'',";
        }

        if (this.ps_accorder != null)
        {
          mystring = mystring + "accorder,";
          mystring1 = mystring1 + "'" + SqlText(this.ps_accorder.ToString().Trim()) + "',";
        }
        else
        {
          mystring = mystring + "accorder,";
          mystring1 = mystring1 + "'',";
        }

        // The remaining columns are listed only when their field is non-null, so a null field
        // leaves that column to the database.
        if (this.ps_itemdes != null)
        {
          mystring = mystring + "itemdes,";
          mystring1 = mystring1 + "'" + SqlText(this.ps_itemdes.ToString().Trim()) + "',";
        }

        if (this.ps_itemunit != null)
        {
          mystring = mystring + "itemunit,";
          mystring1 = mystring1 + "'" + SqlText(this.ps_itemunit.ToString().Trim()) + "',";
        }

        // For numeric columns an empty string is stored as 0; any other text must pass SqlNumber
        // or the method throws before anything is written.
        if (this.ps_itemcost != null)
        {
          mystring = mystring + "itemcost,";

          if (this.ps_itemcost.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_itemcost) + ",";
        }

        if (this.ps_itemqty != null)
        {
          mystring = mystring + "itemqty,";

          if (this.ps_itemqty.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_itemqty) + ",";
        }

        if (this.ps_quantity != null)
        {
          mystring = mystring + "quantity,";
          if (this.ps_quantity.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_quantity) + ",";
        }

        if (this.ps_tom_amt != null)
        {
          mystring = mystring + "tom_amt,";

          if (this.ps_tom_amt.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_tom_amt) + ",";
        }

        // pre_amt is written only when ps_quantity is non-null as well.
        if (this.ps_quantity != null && this.ps_pre_amt != null)
        {
          mystring = mystring + "pre_amt,";
          if (this.ps_pre_amt.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_pre_amt) + ",";
        }

        if (this.ps_acc_qty != null)
        {
          mystring = mystring + "acc_qty,";
          if (this.ps_acc_qty.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_acc_qty) + ",";
        }

        if (this.ps_sno != null)
        {
          mystring = mystring + "sNo,";
          if (this.ps_sno.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_sno) + ",";
        }

        if (this.ps_chgcount != null)
        {
          mystring = mystring + "chgCount,";
          if (this.ps_chgcount.ToString().Length == 0)
            mystring1 = mystring1 + "0,";
          else
            mystring1 = mystring1 + SqlNumber(this.ps_chgcount) + ",";
        }

        // An empty ps_final is stored as 'F'.
        if (this.ps_final != null)
        {
          mystring = mystring + "FinalFlag,";
          if (this.ps_final.ToString().Length == 0)
            mystring1 = mystring1 + "'F',";
          else
            mystring1 = mystring1 + "'" + SqlText(this.ps_final.ToString().Trim()) + "',";
        }

        if (this.ps_AccMode != null)
        {
          mystring = mystring + "AccMode,";
          if (this.ps_AccMode.ToString().Length == 0)
            mystring1 = mystring1 + "'0',";
          else
            mystring1 = mystring1 + "'" + SqlText(this.ps_AccMode.ToString().Trim()) + "',";
        }

        // FinalPick is written as given, even when empty.
        if (this.ps_FinalPick != null)
        {
          mystring = mystring + "FinalPick,";
          mystring1 = mystring1 + "'" + SqlText(this.ps_FinalPick.ToString().Trim()) + "',";
        }

        // Each column and value was added with a trailing comma; dropping the last one gives e.g.
        // "Insert Into submfq (cmp_no,...,FinalPick) values ('',...,'x')".
        mystring = "Insert Into submfq (" + mystring.Substring(0, mystring.Length - 1)
          + ") values (" + mystring1.Substring(0, mystring1.Length - 1) + ")";

        myreturn = pubdb.DBInse(mystring);
      }
      else
        myreturn = -2;
      pubdb = null;
      return myreturn;
    }

    #endregion

    #region 更新工項資料UpdItem

    /// <summary>
    /// Updates the row matching the four-part key with every ps_ field that is set; key fields,
    /// sNo, chgCount, FinalFlag, AccMode and FinalPick are never changed here.
    /// </summary>
    public int UpdItem()
    {
      int myreturn = 0;

      string mystring = "";

      // Text fields are written when non-null, even when empty.
      if (this.ps_accdate != null)
        mystring = mystring + "accdate='" + SqlText(this.ps_accdate.ToString().Trim()) + "',";

      if (this.ps_accorder != null)
        mystring = mystring + "accorder='" + SqlText(this.ps_accorder.ToString().Trim()) + "',";

      if (this.ps_itemunit != null)
        mystring = mystring + "itemunit='" + SqlText(this.ps_itemunit.ToString().Trim()) + "',";

      // Numeric fields are skipped when null or empty, so an empty string leaves the stored value
      // as it is.
      if (this.ps_itemcost != null)
      {
        if (this.ps_itemcost.ToString().Length > 0)
          mystring = mystring + "itemcost=" + SqlNumber(this.ps_itemcost) + ",";
      }

      if (this.ps_itemqty != null)
      {
        if (this.ps_itemqty.ToString().Length > 0)
          mystring = mystring + "itemqty=" + SqlNumber(this.ps_itemqty) + ",";
      }

      if (this.ps_quantity != null)
      {
        if (this.ps_quantity.ToString().Length > 0)
          mystring = mystring + "quantity=" + SqlNumber(this.ps_quantity) + ",";
      }

      if (this.ps_tom_amt != null)
      {
        if (this.ps_tom_amt.ToString().Length > 0)
          mystring = mystring + "tom_amt=" + SqlNumber(this.ps_tom_amt) + ",";
      }

      if (this.ps_pre_amt != null)
      {
        if (this.ps_pre_amt.ToString().Length > 0)
          mystring = mystring + "pre_amt=" + SqlNumber(this.ps_pre_amt) + ",";
      }

      if (this.ps_acc_qty != null)
      {
        if (this.ps_acc_qty.ToString().Length > 0)
          mystring = mystring + "acc_qty=" + SqlNumber(this.ps_acc_qty) + ",";
      }

      if (this.ps_acc_amt != null)
      {
        if (this.ps_acc_amt.ToString().Length > 0)
          mystring = mystring + "acc_amt=" + SqlNumber(this.ps_acc_amt) + ",";
      }

      // With nothing to set, the method returns 1 without touching the database.
      if (mystring.Length > 0)
      {
        string mystring1 = "select count(*) from submfq where "
          + "project='" + SqlText(this.ps_prjcode.Trim())
          + "' and sproj='" + SqlText(this.ps_subcode.Trim()) + "'"
          + " and itemno=" + SqlNumber(this.ps_itemno)
          + " and itemdes='" + SqlText(this.ps_itemdes.Trim()) + "'";

        ModifyDB pubdb = new ModifyDB(this.ps_prjcode.Trim(), lal_LogData);
        int mycount = pubdb.DBCount(mystring1);
        // Updates only when exactly one row matches; no match and duplicate matches both return
        // -2.
        if (mycount == 1)
        {
          // The last trailing comma is removed before the WHERE clause is added.
          mystring = "Update submfq set " + mystring.Substring(0, mystring.Length - 1) + " where "
            + "project='" + SqlText(this.ps_prjcode.Trim())
            + "' and sproj='" + SqlText(this.ps_subcode.Trim()) + "'"
            + " and itemno=" + SqlNumber(this.ps_itemno) + ""
            + " and itemdes='" + SqlText(this.ps_itemdes.Trim()) + "'"
            ;

          myreturn = pubdb.DBUpd(mystring);
        }
        else
          myreturn = -2;

        pubdb = null;
      }
      else
        myreturn = 1;

      return myreturn;
    }

    #endregion

    #region subMfq 的 Method 自訂刪除所有項目DeleItemAll(string quecode,string subcode,string prjcode)
    /// <summary>
    /// Deletes the rows of one queue, or of every queue of the sub-project when quecode is blank,
    /// and returns DBDele's result.
    /// </summary>
    public int DeleItemAll(string quecode, string subcode, string prjcode)
    {
      string mystring = "";

      // A blank quecode widens the delete to the whole sub-project; quecode must not be null, as
      // it is trimmed.
      if (quecode.Trim().Length == 0)
        mystring = "Delete submfq where project='" + SqlText(prjcode.Trim())
          + "' and sproj='" + SqlText(subcode.Trim()) + "'";
      else
        mystring = "Delete submfq where project='" + SqlText(prjcode.Trim())
          + "' and sproj='" + SqlText(subcode.Trim())
          + "' and itemno=" + SqlNumber(quecode);

      ModifyDB myfunction = new ModifyDB(prjcode, lal_LogData);
      int count = myfunction.DBDele(mystring);
      myfunction = null;
      return count;
    }
    #endregion

		/// <summary>
		/// Seeds submfq rows for a new queue from the contract items in force on the queue's
		/// inspection date, with cost and quantity rounded and all progress values 0.
		/// </summary>
		public void Append_New_Queue(string quecode,string subcode,string prjcode)
		{			
			// Defaults in index order: item qty, item cost, item amount, analysis qty, analysis
			// cost, analysis amount decimals; this method reads [0] and [1], and the whole list
			// goes to sub_Ctr.ListItem.
			ArrayList lal_SetDec = new ArrayList();
			lal_SetDec.Add("3");
			lal_SetDec.Add("2");
			lal_SetDec.Add("0");
			lal_SetDec.Add("3");
			lal_SetDec.Add("2");
			lal_SetDec.Add("2");
			string lss_mycommand = "";
			if (prjcode.Trim().Length==0)
				lss_mycommand = "Select * from pubDecimal where projectCode='mrsDefault'";
			else
				lss_mycommand = "Select * from pubDecimal where projectCode='" + SqlText(prjcode.Trim()) + "'";
			
			ModifyDB lmdb_db = new ModifyDB(prjcode, lal_LogData);
			DataTable ldt_decitem = lmdb_db.DBList(lss_mycommand);
			
			// A pubDecimal row replaces all six defaults in the same order.
			if (ldt_decitem.Rows.Count > 0)
			{				
				lal_SetDec.Clear();
				lal_SetDec.Add(ldt_decitem.Rows[0]["itemqty"].ToString());
				lal_SetDec.Add(ldt_decitem.Rows[0]["itemcost"].ToString());
				lal_SetDec.Add(ldt_decitem.Rows[0]["itemamt"].ToString());
				lal_SetDec.Add(ldt_decitem.Rows[0]["analysisqty"].ToString());
				lal_SetDec.Add(ldt_decitem.Rows[0]["analysiscost"].ToString());
				lal_SetDec.Add(ldt_decitem.Rows[0]["analysisamt"].ToString());
			}
			// Stays at the current time unless the queue has an inspection date.
			DateTime date_insp = DateTime.Now;
			
			sub_acc subaccount = new sub_acc(lal_LogData);
			DataTable ldt_subacc = subaccount.ListItem("queue = " + SqlNumber(quecode),subcode,prjcode);
			subaccount=null;

			// The inspection date is used only when exactly one sub_acc row is found for the
			// queue.
			if (ldt_subacc.Rows.Count==1)
			{				
				date_insp = PubTools.Str2DateTime(ldt_subacc.Rows[0]["Date_Insp"].ToString());
			}			
				
			sub_ChgMain tSubChgMain = new sub_ChgMain(lal_LogData);
			DataTable ldt_chgmain = tSubChgMain.ListItem("",prjcode,subcode);
			tSubChgMain=null;

			string iitem_no="0";
			DateTime idate_type;
			// The last change in row order whose chgAgree is on or before the inspection date
			// wins, e.g. changes 1 and 2 agreed before it and 3 after give "2" if the rows come in
			// that order; with none, "0" remains.
			foreach (DataRow fdr_mychild in ldt_chgmain.Rows)
			{
				idate_type = PubTools.Str2DateTime(fdr_mychild["chgAgree"].ToString());
				if(idate_type <= date_insp)
					iitem_no = fdr_mychild["ChgCount"].ToString();
			}

			DataTable ldt_subCtr;
			// "0" reads the base contract items; otherwise the items of that change count.
			if (iitem_no == "0")
			{
				sub_Ctr lsub_Ctr=new sub_Ctr(lal_LogData);
				// sub_Ctr.ListItem takes subcode before prjcode, while Sub_ChgItemA.ListItem below
				// takes prjcode first.
				ldt_subCtr = lsub_Ctr.ListItem("",subcode.Trim(),prjcode.Trim(),lal_SetDec);
				lsub_Ctr=null;
			}
			else
			{
				Sub_ChgItemA lSubChgItemA = new Sub_ChgItemA(lal_LogData);
				ldt_subCtr = lSubChgItemA.ListItem("",prjcode.Trim(),subcode.Trim(),iitem_no);
				lSubChgItemA=null;
			}
			
			double idouble_itemcost;
			double idouble_itemqty;
			
			// Each contract item becomes one submfq row for this queue.
			foreach (DataRow fdr_mychild in ldt_subCtr.Rows)  //更新最新資訊
			{
				// Cost is rounded to the cost places at [1] and quantity to the quantity places at
				// [0], e.g. 12.3456 with 2 places gives 12.35 if ARound rounds to nearest.
				idouble_itemcost = PubTools.ARound(PubTools.Str2Double(fdr_mychild["cost"].ToString()), PubTools.Str2Int(lal_SetDec[1].ToString()));
				idouble_itemqty = PubTools.ARound(PubTools.Str2Double(fdr_mychild["qty"].ToString()), PubTools.Str2Int(lal_SetDec[0].ToString()));						
				
				// These assignments overwrite the instance's ps_ fields; fields not set here, such
				// as ps_final, ps_FinalPick, ps_accdate and ps_accorder, keep earlier values and
				// flow into every insert.
				ps_prjcode = prjcode.Trim();
				ps_subcode = subcode.Trim();
				ps_itemno = quecode.Trim();
				ps_itemdes = fdr_mychild["printno"].ToString().Trim();
				ps_itemunit = fdr_mychild["unitname"].ToString();
				ps_itemcost = idouble_itemcost.ToString();
				ps_itemqty = idouble_itemqty.ToString();
				ps_AccMode = fdr_mychild["AccMode"].ToString();

				// Zeros make InseItem write 0 for quantity, tom_amt, pre_amt and acc_qty.
				ps_quantity = "0";
				ps_tom_amt = "0";
				ps_pre_amt = "0";
				ps_acc_qty = "0";
				ps_acc_amt = "0";

				ps_sno = fdr_mychild["sno"].ToString();
				ps_chgcount = iitem_no;
				// InseItem skips items whose key already exists, so running this again adds no
				// duplicates; its return value is not checked.
				InseItem();
			}				 					 
		}
  }
}
