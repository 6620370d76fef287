/*
 * Builds a fresh database from schema.sql, then enters one sub-project (P001/S01) with its
 * settings, four contract items and one claim period, and prints the contract and claim figures.
 * Every object shares one log list, to which ModifyDB appends each failed statement's message, so
 * an error doesn't stop the run and is printed at the end. The steps run in order: the items are
 * inserted before ReTotal1, and the claim row before SetThisPrec, ReTotal2 and the reads of that
 * period.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using Cylalor;

// The library's one short example: what the forms of the larger program do with a new
// sub-project, on a new database made from schema.sql through the SQL Server stand-in.
class Program
{
    static void Main()
    {
        // The log starts with a marker entry, so the loop at the end skips index 0 and prints only
        // what was appended after it.
        ArrayList log = new ArrayList { "example" };
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
        builder.ConnectionString = ConfigurationManager.ConnectionStrings["Cylalor"].ConnectionString;
        // Removes the file named by the connection string's Data Source, so schema.sql builds on
        // an empty database.
        File.Delete(builder["Data Source"].ToString());
        // A schema error does not throw: DBCmd appends it to the log and returns -1.
        new ModifyDB("", log).DBUpd(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));

        subProject sp = new subProject(log);
        sp.ps_prjcode = "P001";
        sp.ps_subcode = "S01";
        sp.ps_subdesc = "Steel frame";
        sp.ps_invoice = "INV-01";
        sp.ps_owner = "City Hall";
        sp.InseItem();

        sub_info info = new sub_info(log);
        info.ps_ProjectCode = "P001";
        info.ps_Sproj = "S01";
        info.ps_ProjResRate = "5";
        info.ps_ProjADV = "10000";
        info.ps_ProjALDV = "10";
        info.ps_ALDV_Way = "2";
        info.ps_ALDV_StartRate = "0";
        info.ps_ALDV_EndRate = "100";
        info.InseItem();

        AddItem(log, "1", "0001", "B", "Steel works", "1", "0");
        AddItem(log, "2", "00010001", "W", "Columns", "120", "85.5");
        AddItem(log, "3", "00010002", "W", "Beams", "40", "310");
        // The total row: a printNo of 32 nines, the same value the tests give their total row,
        // with kind Z.
        AddItem(log, "4", "".PadLeft(32, '9'), "Z", "Total", "1", "0");

        sub_Ctr ctr = new sub_Ctr(log);
        // Get_SetDec reads P001's pubDecimal row, or gives 3, 2, 0, 3, 2, 2 where there is none.
        ctr.ReTotal1(ctr.ListItem("", "S01", "P001", null), "S01", "P001", new pubDecimal(log).Get_SetDec("P001"));
        Console.WriteLine("Contract total:          {0,12:N2}", new sub_Ctr(log).GetAmount("S01", "P001"));

        sub_acc acc = new sub_acc(log);
        acc.ps_prjcode = "P001";
        acc.ps_subcode = "S01";
        acc.ps_queue = new sub_acc(log).Get_MaxQueue("S01", "P001");
        acc.ps_accdate = acc.ps_date_insp = DateTime.Today.ToString("yyyy/MM/dd");
        acc.InseItem();
        acc.SetThisPrec(acc.ps_queue, "S01", "P001", 25);
        acc.ReTotal2(new submfq(log).ListItem("", acc.ps_queue, "S01", "P001"), acc.ps_queue, "S01", "P001");

        // The queue number is appended as raw SQL to the where clause.
        DataRow period = acc.ListItem("queue = " + acc.ps_queue, "S01", "P001").Rows[0];
        Console.WriteLine("Claim period:            {0,12}", period["queue"]);
        Console.WriteLine("This period's amount:    {0,12:N2}", acc.GetAmount(acc.ps_queue, "S01", "P001"));
        Console.WriteLine("Claimed of the contract: {0,11:N2}%", period["this_prec"]);
        Console.WriteLine("Retention:               {0,12:N2}", period["reserve"]);
        Console.WriteLine("Advance recovered:       {0,12:N2}", period["advance"]);
        Console.WriteLine("Real pay:                {0,12:N2}", period["realpay"]);
        for (int i = 1; i < log.Count; i++)
            Console.WriteLine("Error: " + log[i]);
    }

    static void AddItem(ArrayList log, string sno, string printNo, string kind, string name, string qty, string cost)
    {
        sub_Ctr item = new sub_Ctr(log);
        item.ps_prjcode = "P001"; item.ps_subcode = "S01"; item.ps_sno = sno; item.ps_printno = printNo;
        item.ps_pubcode = "0"; item.ps_itemno = ""; item.ps_levelno = "1"; item.ps_cname = name; item.ps_ename = "";
        item.ps_unitname = "t"; item.ps_eunit = ""; item.ps_kind = kind; item.ps_qty = qty; item.ps_cost = cost;
        item.ps_amount = "0"; item.ps_memo = ""; item.ps_setdecimal = "2"; item.ps_share = "0"; item.ps_dsctlock = "0";
        item.ps_CylalorCode = ""; item.ps_Formula = "";
        item.InseItem();
    }
}
