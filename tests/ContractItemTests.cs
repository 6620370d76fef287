/*
 * Tests drive sub_Ctr, the contract items of sub-project S1, against the Db helper. Bud, Link and
 * Band seed budget rows, links and bands, and Tree copies a fixed tree of them into S1 with
 * CopyBudItem and then ReSet_ItemB_and_ItemC. Tests cover item editing, the copy with its resource
 * rows, ReBudCost, and the three total routines ReTotal, ReTotal1 and ReTotal2. They also cover
 * rescaling with ReSetRate and ReSetAmount, and GetAmount reading the total either from a table or
 * from the stored total row.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    // Contract items of a sub-project: editing, the copy from the budget, cost refresh, totals and
    // rescaling. Figures in comments are worked out by hand.
    public class ContractItemTests
    {
        /// <summary>
        /// Print number of the total row, kind Z.
        /// </summary>
        private const string Total = "99999999999999999999999999999999";
        /// <summary>
        /// Memo text that CopyBudItem strips: "Steel," followed by it becomes "Steel", and the note
        /// alone becomes empty.
        /// </summary>
        private const string FixedPriceNote = "*注意：此工項單價為業主所定之固定單價";

        /// <summary>
        /// Inserts a budget row: pubCode 100 + sno, itemNo "I" + sno, cName "Item " + printNo,
        /// amount qty x cost, setDecimal 2 and share "0".
        /// </summary>
        private static void Bud(string prj, int sno, string printNo, string kind, double qty, double cost, double rate = 0,
            string formula = "", string memo = "", string cylalor = "", string dsctLock = "0")
        {
            Db.Run("insert into budItemA (projectCode, sNo, printNo, pubCode, itemNo, levelNo, cName, eName, unitName, eUnit, kind, "
                + "cost, qty, amount, memo, setDecimal, rate, share, dsctLock, cylalorCode, Formula) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                prj, sno, printNo, 100 + sno, "I" + sno, 1, "Item " + printNo, "", "m", "m", kind, cost, qty, qty * cost, memo, 2, rate, "0",
                dsctLock, cylalor, formula);
        }

        private static void Link(string prj, string parent, string item)
        {
            Db.Run("insert into budItemB (projectCode, parentCode, itemCode) values (?, ?, ?)", prj, parent, item);
        }

        private static void Band(string prj, string printNo, double down, double up, double rate)
        {
            Db.Run("insert into budItemC (projectCode, printNo, down, up, rate) values (?, ?, ?, ?, ?)", prj, printNo, down, up, rate);
        }

        // W, L, B, F, S, U and the 32-nines total, copied from the budget with its links and bands.
        private static DataTable Tree(string prj)
        {
            // Decimal settings in the column order of the insert; the item amount takes 2.
            Db.Run("insert into pubDecimal (projectCode, itemqty, itemcost, itemamt, analysisqty, analysiscost, analysisamt) values (?, ?, ?, ?, ?, ?, ?)", prj, 3, 3, 2, 3, 2, 2);
            Bud(prj, 1, "0001", "B", 1, 0);
            // 10 x 12.345 = 123.45.
            Bud(prj, 2, "00010001", "W", 10, 12.345);
            // Locked row: 3 x 100 = 300.
            Bud(prj, 3, "00010002", "W", 3, 100, dsctLock: "1");
            // L row: 2 x 50.5 = 101, the only row linked to U.
            Bud(prj, 4, "00010003", "L", 2, 50.5);
            Bud(prj, 5, "0002", "F", 1, 0, rate: 10);
            Bud(prj, 6, "0003", "S", 1, 0);
            // U's formula names A1. With 0004 linked to the 101 of the L row, ReTotal2 gives 101 x
            // 0.1 + 5.
            Bud(prj, 7, "0004", "U", 1, 20, formula: "[A1]*0.1+5");
            Bud(prj, 8, Total, "Z", 1, 0);
            Link(prj, "0002", "00010001");
            Link(prj, "0002", "00010002");
            Link(prj, "0003", "0001");
            Link(prj, "0004", "00010003");
            // Bands of 0003: 0 to 300 at 5%, and 300 to 1000 at 2%.
            Band(prj, "0003", 0, 300, 5);
            Band(prj, "0003", 300, 1000, 2);

            // The sno table lists which budget rows to copy; all 8 are listed here.
            DataTable sNo = new DataTable();
            sNo.Columns.Add("sno");
            for (int i = 1; i <= 8; i++)
                sNo.Rows.Add(i.ToString());
            sub_Ctr ctr = new sub_Ctr(Db.Log());
            ctr.ps_srckind = "SUB";
            Assert.Equal(8, ctr.CopyBudItem(sNo, "S1", prj));
            // Links and bands are copied after the items, giving S1 four links and two bands.
            new sub_Ctr(Db.Log()).ReSet_ItemB_and_ItemC("S1", prj);
            return new sub_Ctr(Db.Log()).ListItem("", "S1", prj, null);
        }

        /// <summary>
        /// Builds an unsaved item with every field set as a string. The amount is "0", so totals
        /// come from the routines under test.
        /// </summary>
        private static sub_Ctr Item(string prj, string sno, string printNo, string kind, string qty, string cost)
        {
            sub_Ctr ctr = new sub_Ctr(Db.Log());
            ctr.ps_prjcode = prj; ctr.ps_subcode = "S1"; ctr.ps_sno = sno; ctr.ps_printno = printNo; ctr.ps_pubcode = "0";
            ctr.ps_itemno = ""; ctr.ps_levelno = "1"; ctr.ps_cname = "Item " + sno; ctr.ps_ename = ""; ctr.ps_unitname = "m";
            ctr.ps_kind = kind; ctr.ps_cost = cost; ctr.ps_qty = qty; ctr.ps_amount = "0"; ctr.ps_memo = ""; ctr.ps_setdecimal = "2";
            ctr.ps_eunit = ""; ctr.ps_share = "0"; ctr.ps_dsctlock = "0"; ctr.ps_CylalorCode = ""; ctr.ps_Formula = "";
            return ctr;
        }

        private static DataRow Row(DataTable dt, string printNo)
        {
            return dt.Select("printNo='" + printNo + "'")[0];
        }

        [Fact]
        public void AddUpdateListDelete()
        {
            // The budget counterpart, 4 x 25 = 100, shows up in the listing as BudQty, BudCost and
            // BudAmount.
            Bud("CT1", 1, "0001", "W", 4, 25);
            Assert.Equal(1, Item("CT1", "1", "0001", "W", "5", "20").InseItem());
            // The same sub-project and sNo is refused with -2.
            Assert.Equal(-2, Item("CT1", "1", "0001", "W", "5", "20").InseItem());
            // the key is the sub-project's: another one's item 1 goes in and stays out of S1's jobs
            sub_Ctr other = Item("CT1", "1", "0001", "W", "3", "20");
            other.ps_subcode = "S2";
            Assert.Equal(1, other.InseItem());
            Assert.Equal(1, Item("CT1", "2", "0002", "L", "1", "8").InseItem());

            sub_Ctr change = new sub_Ctr(Db.Log());
            // Only qty, CostDec and Formula are set. The checks below show that cost and cname
            // keep their values.
            change.ps_prjcode = "CT1"; change.ps_subcode = "S1"; change.ps_sno = "1"; change.ps_qty = "6";
            change.ps_CostDec = "3"; change.ps_Formula = "[0002]*2";
            Assert.Equal(1, change.UpdItem());
            DataTable dt = new sub_Ctr(Db.Log()).ListItem("", "S1", "CT1", null);
            Assert.Equal(2, dt.Rows.Count);
            DataRow first = Row(dt, "0001");
            Assert.Equal(6.0, first["qty"]);
            Assert.Equal(20.0, first["cost"]);
            Assert.Equal("Item 1", first["cname"]);
            Assert.Equal(3, first["CostDec"]);
            Assert.Equal("[0002]*2", first["Formula"]);
            Assert.Equal(4.0, first["BudQty"]);
            Assert.Equal(25.0, first["BudCost"]);
            Assert.Equal(100.0, first["BudAmount"]);

            // an update of a missing item inserts it
            Assert.Equal(1, Item("CT1", "3", "0003", "W", "1", "1").UpdItem());

            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CT1", "S1", "0001", "0002");
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CT1", "S1", "0003", "0001");
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CT1", "S1", "0003", "0002");
            Db.Run("insert into SubItemC (projectCode, sproj, printNo) values (?, ?, ?)", "CT1", "S1", "0001");
            // Four rows go: item 0001, the two links naming 0001 as parent or child, and its band.
            // The link from 0003 to 0002 stays.
            Assert.Equal(4, new sub_Ctr(Db.Log()).DeleItem("0001", "S1", "CT1"));
            Assert.Equal(1, Db.Rows("select * from SubItemB where projectCode=?", "CT1").Rows.Count);
            Assert.Equal(2, new sub_Ctr(Db.Log()).ListItem("", "S1", "CT1", null).Rows.Count);

            Db.Run("insert into SubProjMrsA (projectCode, pubCode) values (?, ?)", "CT1", 1);
            // Afterwards only S2's item is left in SubItemA.
            Assert.Equal(4, new sub_Ctr(Db.Log()).DeleItemAll("S1", "CT1"));
            Assert.Equal("S2", Db.Rows("select * from SubItemA where projectCode=?", "CT1").Rows[0]["sProj"]);
        }

        [Fact]
        public void CopyFromTheBudget()
        {
            // Quantities to 1 place, costs to 2, and amounts to 0.
            Db.Run("insert into pubDecimal (projectCode, itemqty, itemcost, itemamt, analysisqty, analysiscost, analysisamt) values (?, ?, ?, ?, ?, ?, ?)", "CT2", 1, 2, 0, 3, 2, 2);
            Bud("CT2", 1, "0001", "W", 2.25, 10.456, memo: "Steel," + FixedPriceNote, cylalor: "R1");
            Bud("CT2", 2, "0002", "W", 1, 5, memo: FixedPriceNote, cylalor: "R2");
            Bud("CT2", 3, "0003", "W", 1, 5);
            Db.Run("insert into budProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT2", 101, "R1", 10.456);
            Db.Run("insert into budProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT2", 102, "R2", 5);
            Db.Run("insert into budProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT2", 103, "R3", 5);
            Db.Run("insert into budProjMrsB (projectCode, parentCode, pubCode, cost) values (?, ?, ?, ?)", "CT2", "R1", 900, 3.5);
            Db.Run("insert into budProjMrsB (projectCode, parentCode, pubCode, cost) values (?, ?, ?, ?)", "CT2", "R3", 901, 1);
            // An existing sub-project resource for pubCode 101, at cost 99.
            Db.Run("insert into SubProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT2", 101, "R1", 99);
            Db.Run("update budItemA set wRate=? where projectCode=? and sNo=?", 2.5, "CT2", 1);

            DataTable sNo = new DataTable();
            sNo.Columns.Add("sno");
            sNo.Rows.Add("1");
            sNo.Rows.Add("2");
            // sno 7 has no budget row, so 2 items are copied. ps_Max is the 3 rows given.
            sNo.Rows.Add("7");
            sub_Ctr ctr = new sub_Ctr(Db.Log());
            ctr.ps_srckind = "SUB";
            ctr.ps_wrate = "7";
            Assert.Equal(2, ctr.CopyBudItem(sNo, "S1", "CT2"));
            Assert.Equal(3, ctr.ps_Max);
            Assert.Equal(4, ctr.ps_CurrentProgress);

            DataTable items = Db.Rows("select * from SubItemA where projectCode=? order by sNo", "CT2");
            Assert.Equal(2, items.Rows.Count);
            Assert.Equal("S1", items.Rows[0]["sProj"]);
            Assert.Equal("Steel", items.Rows[0]["memo"]);
            Assert.Equal("", items.Rows[1]["memo"]);
            // 10.456 becomes 10.46 and 2.25 becomes 2.3; 2.3 x 10.46 = 24.058 becomes 24.
            Assert.Equal(10.46, items.Rows[0]["cost"]);
            Assert.Equal(2.3, items.Rows[0]["qty"]);
            Assert.Equal(24.0, items.Rows[0]["amount"]);
            Assert.Equal(DBNull.Value, items.Rows[0]["CostDec"]);
            // the rates are the budget row's
            Assert.Equal(2.5, items.Rows[0]["wRate"]);
            Assert.Equal(0.0, items.Rows[1]["wRate"]);

            DataTable mrsA = Db.Rows("select pubCode, cost from SubProjMrsA where projectCode=? order by pubCode", "CT2");
            Assert.Equal(2, mrsA.Rows.Count);
            // The sub resource cost of 99 becomes the budget's 10.456. R3 is not copied because
            // its item was not selected.
            Assert.Equal(10.456, mrsA.Rows[0]["cost"]);
            Assert.Equal(102, mrsA.Rows[1]["pubCode"]);
            DataTable mrsB = Db.Rows("select parentCode, cost from SubProjMrsB where projectCode=?", "CT2");
            // Only R1's sub-resource row is copied.
            Assert.Single(mrsB.Rows);
            Assert.Equal("R1", mrsB.Rows[0]["parentCode"]);
        }

        [Fact]
        public void CopyTakesTheBudgetsLinksAndBands()
        {
            Tree("CT3");
            Assert.Equal(4, Db.Rows("select * from SubItemB where projectCode=? and sproj=?", "CT3", "S1").Rows.Count);
            Assert.Equal(2, Db.Rows("select * from SubItemC where projectCode=? and sproj=?", "CT3", "S1").Rows.Count);
        }

        [Fact]
        public void RefreshCostsFromTheBudget()
        {
            Bud("CT4", 1, "0001", "W", 3, 10, cylalor: "R1");
            Bud("CT4", 2, "0002", "W", 2, 7, cylalor: "R2");
            Item("CT4", "1", "0001", "W", "4", "10").InseItem();
            Item("CT4", "2", "0002", "W", "2", "7").InseItem();
            // The budget costs are raised after the items were entered.
            Db.Run("update budItemA set cost=? where projectCode=? and sNo=?", 12.345, "CT4", 1);
            Db.Run("update budItemA set cost=? where projectCode=? and sNo=?", 8, "CT4", 2);
            Db.Run("insert into SubProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT4", 101, "R1", 10);
            Db.Run("insert into SubProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT4", 102, "R2", 7);
            Db.Run("insert into budProjMrsA (projectCode, pubCode, cylalorCode, cost) values (?, ?, ?, ?)", "CT4", 102, "R2", 8.5);
            Db.Run("insert into SubProjMrsB (projectCode, parentCode, pubCode, cost) values (?, ?, ?, ?)", "CT4", "R2", 900, 1);
            Db.Run("insert into budProjMrsB (projectCode, parentCode, pubCode, cost) values (?, ?, ?, ?)", "CT4", "R2", 900, 1.5);

            // both items are updated
            Assert.Equal(2, new sub_Ctr(Db.Log()).ReBudCost("S1", "CT4"));

            // no pubDecimal row: cost to 2 places, the amount to index 3 (3 places)
            DataTable items = Db.Rows("select cost, qty, amount from SubItemA where projectCode=? order by sNo", "CT4");
            // 12.345 becomes 12.35; 4 x 12.35 = 49.4, and 2 x 8 = 16.
            Assert.Equal(12.35, items.Rows[0]["cost"]);
            Assert.Equal(4.0, items.Rows[0]["qty"]);
            Assert.Equal(49.4, items.Rows[0]["amount"]);
            Assert.Equal(16.0, items.Rows[1]["amount"]);
            DataTable mrs = Db.Rows("select cost from SubProjMrsA where projectCode=? order by pubCode", "CT4");
            // R1 has no budget resource row and ends at the item's new cost of 12.35. R2 takes the
            // budget's 8.5.
            Assert.Equal(12.35, mrs.Rows[0]["cost"]);
            Assert.Equal(8.5, mrs.Rows[1]["cost"]);
            Assert.Equal(1.5, Db.Rows("select cost from SubProjMrsB where projectCode=?", "CT4").Rows[0]["cost"]);
        }

        [Fact]
        public void ReTotal2ComputesTheTreeInMemory()
        {
            // Recomputes the listed tree in the returned table only.
            DataTable dt = new sub_Ctr(Db.Log()).ReTotal2(Tree("CT5"), "S1", "CT5");
            // Section 123.45 + 300 + 101 = 524.45.
            Assert.Equal(524.45, (double)Row(dt, "0001")["amount"], 6);
            // F: (123.45 + 300) * 10% = 42.345 -> 42
            Assert.Equal(42.0, Row(dt, "0002")["amount"]);
            // S: 300 * 5% + 224.45 * 2% = 19.489 -> 19
            Assert.Equal(19.0, Row(dt, "0003")["amount"]);
            // U: 101 * 0.1 + 5 = 15.1 -> 15
            Assert.Equal(15.0, Row(dt, "0004")["amount"]);
            // 524.45 + 42 + 19 + 15 = 600.45, read from the table.
            Assert.Equal(600.45, new sub_Ctr(Db.Log()).GetAmount(dt), 6);
            // nothing is written
            Assert.Equal(0.0, Db.Rows("select amount from SubItemA where projectCode=? and printNo=?", "CT5", Total).Rows[0][0]);
        }

        [Fact]
        public void ReTotal1RoundsToTheSettings()
        {
            DataTable tree = Tree("CT6");
            // Six rounding settings are passed in. The W amount goes to 1 place, 123.45 to 123.5,
            // so the section is 123.5 + 300 + 101.
            ArrayList settings = new ArrayList { "2", "2", "1", "3", "2", "2" };
            DataTable dt = new sub_Ctr(Db.Log()).ReTotal1(tree, "S1", "CT6", settings);
            Assert.Equal(123.5, Row(dt, "00010001")["amount"]);
            Assert.Equal(524.5, Row(dt, "0001")["amount"]);
            // F: (123.5 + 300) * 10% = 42.35 -> 42.4
            Assert.Equal(42.4, Row(dt, "0002")["amount"]);
            // S over bands: 15 + 224.5 * 2% = 15 + 4.49 -> 4.5
            Assert.Equal(19.5, Row(dt, "0003")["amount"]);
            // U is not computed here and keeps 20
            Assert.Equal(606.4, new sub_Ctr(Db.Log()).GetAmount("S1", "CT6"), 6);
            // ReTotal1 writes back. The stored total is 524.5 + 42.4 + 19.5 + 20 = 606.4.
            Assert.Equal(42.4, Db.Rows("select amount from SubItemA where projectCode=? and printNo=?", "CT6", "0002").Rows[0][0]);
        }

        [Fact]
        public void ReTotalWritesFlatBandRates()
        {
            // ReTotal rounds amounts to 2 places, so the fee's 42.345 becomes 42.35.
            DataTable dt = new sub_Ctr(Db.Log()).ReTotal(Tree("CT7"), "S1", "CT7");
            Assert.Equal(123.45, Row(dt, "00010001")["amount"]);
            Assert.Equal(42.35, Row(dt, "0002")["amount"]);
            // S: the one band holding 524.45 is 2%: 10.489 -> 10.49
            Assert.Equal(10.49, Row(dt, "0003")["amount"]);
            // 524.45 + 42.35 + 10.49 + 20 = 597.29, with U keeping 20.
            Assert.Equal(597.29, new sub_Ctr(Db.Log()).GetAmount("S1", "CT7"), 6);
            // GetOldAmount reads preCost of the total row.
            Db.Run("update SubItemA set preCost=? where projectCode=? and printNo=?", 555, "CT7", Total);
            Assert.Equal(555, new sub_Ctr(Db.Log()).GetOldAmount("S1", "CT7"));
        }

        /// <summary>
        /// An unlocked 10 x 20 = 200 carrying the given share flag, a locked 5 x 100 = 500, and the
        /// total row. ReTotal2 sums them to 700.
        /// </summary>
        private static DataTable Pair(string prj, string share)
        {
            Item(prj, "1", "0001", "W", "10", "20").InseItem();
            sub_Ctr locked = Item(prj, "2", "0002", "W", "5", "100");
            locked.ps_dsctlock = "1";
            locked.InseItem();
            Item(prj, "3", Total, "Z", "1", "0").InseItem();
            Db.Run("update SubItemA set share=? where projectCode=? and sNo=?", share, prj, 1);
            return new sub_Ctr(Db.Log()).ReTotal2(new sub_Ctr(Db.Log()).ListItem("", "S1", prj, null), "S1", prj);
        }

        [Fact]
        public void RescaleKeepsLockedPricesAndBalances()
        {
            sub_Ctr ctr = new sub_Ctr(Db.Log());
            // Rate 0.5 scales only the unlocked cost, 20 to 10, so the total is 100 + 500 = 600.
            DataTable dt = ctr.ReSetRate(Pair("CT8", "0"), "S1", "CT8", 0.5);
            Assert.Equal(10.0, Row(dt, "0001")["cost"]);
            Assert.Equal(100.0, Row(dt, "0002")["cost"]);
            Assert.Equal(600.0, ctr.GetAmount(dt));

            // 700 to 900: x1.2857 makes cost 26 (total 760), x1.1842 makes 31 (810), 90 is left
            dt = ctr.ReSetAmount(Pair("CT9", "0"), "S1", "CT9", 900);
            Assert.Equal(31.0, Row(dt, "0001")["cost"]);
            Assert.Equal(100.0, Row(dt, "0002")["cost"]);
            // A balancing row 9998 holds what scaling whole costs could not reach.
            Assert.Equal(90.0, Row(dt, "9998")["amount"]);
            Assert.Equal(900.0, ctr.GetAmount(dt));
            // Rerunning at the same target leaves a single 9998 row.
            dt = ctr.ReSetAmount(dt, "S1", "CT9", 900);
            Assert.Single(dt.Select("printNo='9998'"));
            Assert.Equal(900.0, ctr.GetAmount(dt));

            // a share row takes the 90 instead: (310 + 90) / 10
            dt = ctr.ReSetAmount(Pair("CT10", "1"), "S1", "CT10", 900);
            // 40 x 10 + 500 = 900.
            Assert.Equal(40.0, Row(dt, "0001")["cost"]);
            Assert.Empty(dt.Select("printNo='9998'"));
            Assert.Equal(900.0, ctr.GetAmount(dt));

            // with two share rows the first takes the 90 and the second keeps its price
            DataTable two = Pair("CT11", "1");
            // The second share row is the locked item.
            Row(two, "0002")["share"] = "1";
            dt = ctr.ReSetAmount(two, "S1", "CT11", 900);
            Assert.Equal(100.0, Row(dt, "0002")["cost"]);
            Assert.Equal(900.0, ctr.GetAmount(dt));
        }
    }
}
