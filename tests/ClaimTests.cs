/*
 * Tests drive the payment-claim classes sub_acc and submfq through the Db helper. Contract seeds
 * one sub-project's items, links, bands and claim rules. Period builds a claim period that the
 * caller saves, SetThisPrec prices it at a percentage, and Change adds an agreed change between
 * two periods. The order of these calls decides which quantities price each period, so TwoPeriods
 * fixes it. Each test uses its own project code, and every query filters by that code.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    // Payment claims of a sub-project. Figures in comments are worked out by hand.
    public class ClaimTests
    {
        /// <summary>
        /// Print number of the total row, which Contract seeds with kind Z. Line() finds it through
        /// the itemdes column of claim lines, and the assertions on that row read a period's grand
        /// total.
        /// </summary>
        private const string Total = "99999999999999999999999999999999";

        // Section 0001 (W 100 m x 50, a lump sum of 2000), fee 0002 at 5% of the first W row, 0003 at
        // 2% of the section up to 5000 and 1% above: 7000 + 250 + 100 = 7350. Retention 5%, advance
        // 1000 recovered at 10% of each claim from 0 to 80% claimed.
        private static void Contract(string prj)
        {
            // Decimal settings, in the column order of the insert: quantities and costs to 2
            // places, item amounts to 0. This matches the whole-number amounts asserted below,
            // such as retention 126.9 stored as 127.
            Db.Run("insert into pubDecimal (projectCode, itemqty, itemcost, itemamt, analysisqty, analysiscost, analysisamt) values (?, ?, ?, ?, ?, ?, ?)", prj, 2, 2, 0, 3, 2, 2);
            // Db.Item takes project, sNo, print number, kind, unit, quantity, cost and an optional
            // rate. The section row B is one unit at 7000, which is 100 x 50 plus the 2000 lump
            // sum.
            Db.Item(prj, 1, "0001", "B", "", 1, 7000);
            Db.Item(prj, 2, "00010001", "W", "m", 100, 50);
            Db.Item(prj, 3, "00010002", "W", "式", 1, 2000);
            // The fee row F carries rate 5. It is linked below to 00010001 alone, so its amount is
            // 5% of 5000 = 250.
            Db.Item(prj, 4, "0002", "F", "式", 1, 250, rate: 5);
            Db.Item(prj, 5, "0003", "S", "式", 1, 100);
            // The total row holds the contract amount of 7350. Period 1's this_prec is measured
            // against it.
            Db.Item(prj, 6, Total, "Z", "", 1, 7350);
            // The same links go into the sub-project table and the budget table: fee 0002 over the
            // first W row, and 0003 over the whole section 0001.
            foreach (string table in new[] { "SubItemB", "budItemB" })
            {
                Db.Run("insert into " + table + " (projectCode, parentCode, itemCode) values (?, ?, ?)", prj, "0002", "00010001");
                Db.Run("insert into " + table + " (projectCode, parentCode, itemCode) values (?, ?, ?)", prj, "0003", "0001");
            }
            // The inserts leave sproj unset, and only the sub-project copies are tagged S1
            // afterwards.
            Db.Run("update SubItemB set sproj=? where projectCode=?", "S1", prj);
            foreach (string table in new[] { "SubItemC", "budItemC" })
            {
                // Bands of 0003 by linked amount: 0 to 5000 at 2%, and 5000 to 20000 at 1%. For
                // the changed section of 8000 this gives 5000 x 2% + 3000 x 1% = 130.
                Db.Run("insert into " + table + " (projectCode, printNo, down, up, rate) values (?, ?, ?, ?, ?)", prj, "0003", 0, 5000, 2);
                Db.Run("insert into " + table + " (projectCode, printNo, down, up, rate) values (?, ?, ?, ?, ?)", prj, "0003", 5000, 20000, 1);
            }
            Db.Run("update SubItemC set sproj=? where projectCode=?", "S1", prj);
            // The claim rules are stored as strings: retention 5%, an advance of 1000 recovered at
            // 10%, recovery way "2" and a range from 0% to 80%. The retention test shows that way
            // "2" works by claimed percentage and way "1" by start date.
            sub_info info = new sub_info(Db.Log());
            info.ps_ProjectCode = prj;
            info.ps_Sproj = "S1";
            info.ps_ProjResRate = "5";
            info.ps_ProjADV = "1000";
            info.ps_ProjALDV = "10";
            info.ps_ALDV_Way = "2";
            info.ps_ALDV_StartRate = "0";
            info.ps_ALDV_EndRate = "80";
            info.ps_ALDV_StartDate = "2024/05/01";
            // InseItem returns 1 when the sub-project record is inserted.
            Assert.Equal(1, info.InseItem());
        }

        /// <summary>
        /// Builds a period of sub-project S1 without saving it. The claim date and the inspection
        /// date both take inspected. Callers then run InseItem or UpdItem on it.
        /// </summary>
        private static sub_acc Period(string prj, string queue, string inspected)
        {
            sub_acc acc = new sub_acc(Db.Log());
            acc.ps_prjcode = prj;
            acc.ps_subcode = "S1";
            acc.ps_queue = queue;
            acc.ps_accdate = inspected;
            acc.ps_date_insp = inspected;
            return acc;
        }

        // Change 1, agreed on 2024/05/01: the first W row to 120 m, so the section is 8000, the fee
        // 300 and 0003 100 + 30 = 130: 8430.
        private static void Change(string prj)
        {
            // Change 1 records the amounts before and after the change. Its agreement falls
            // between the two periods' inspections, so period 1 stays on the items and period 2
            // takes the change.
            Db.Run("insert into subChgMain (projectCode, sProj, chgCount, chgAgree, preAmt, postAmt) values (?, ?, ?, ?, ?, ?)", prj, "S1", 1, "2024/05/01", 7350, 8430);
            // Copies every item row of the project into the change table, with the changed
            // quantity, cost and amount equal to the current ones. Rows that are not overridden
            // below stay as contracted.
            Db.Run("insert into SubChgItemA (chgCount, projectCode, sProj, sNo, printNo, pubCode, cName, unitName, kind, cost, qty, amount, "
                + "chgQty, chgCost, chgAmount, rate, setDecimal, Formula, AccMode) select ?, projectCode, sProj, sNo, printNo, pubCode, cName, "
                + "unitName, kind, cost, qty, amount, qty, cost, amount, rate, setDecimal, Formula, AccMode from SubItemA where projectCode=?", 1, prj);
            // The overrides store amounts directly instead of recomputing them: 120 m x 50 = 6000;
            // section 6000 + 2000 = 8000; fee 5% of 6000 = 300; total 8000 + 300 + 130 = 8430.
            Db.Run("update SubChgItemA set chgQty=?, chgAmount=? where projectCode=? and sNo=?", 120, 6000, prj, 2);
            Db.Run("update SubChgItemA set chgCost=?, chgAmount=? where projectCode=? and sNo=?", 8000, 8000, prj, 1);
            Db.Run("update SubChgItemA set chgCost=?, chgAmount=? where projectCode=? and sNo=?", 300, 300, prj, 4);
            Db.Run("update SubChgItemA set chgCost=?, chgAmount=? where projectCode=? and sNo=?", 130, 130, prj, 5);
            Db.Run("update SubChgItemA set chgCost=?, chgAmount=? where projectCode=? and sNo=?", 8430, 8430, prj, 6);
        }

        /// <summary>
        /// Returns the first line whose itemdes equals the print number. With no match, the [0]
        /// index throws and the test fails.
        /// </summary>
        private static DataRow Line(DataTable dt, string itemdes)
        {
            return dt.Select("itemdes='" + itemdes + "'")[0];
        }

        /// <summary>
        /// First subacc row for the project and queue.
        /// </summary>
        private static DataRow Acc(string prj, int queue)
        {
            return Db.Rows("select * from subacc where project=? and queue=?", prj, queue).Rows[0];
        }

        // Period 1 inspected 2024/04/30 at 40%, period 2 inspected 2024/06/30 after the change at 30%.
        private static void TwoPeriods(string prj)
        {
            Contract(prj);
            Period(prj, "1", "2024/04/30").InseItem();
            new sub_acc(Db.Log()).SetThisPrec("1", "S1", prj, 40);
            Change(prj);
            Period(prj, "2", "2024/06/30").InseItem();
            new sub_acc(Db.Log()).SetThisPrec("2", "S1", prj, 30);
        }

        [Fact]
        public void PeriodsAddUpdateListDelete()
        {
            Contract("AC1");
            sub_acc acc = new sub_acc(Db.Log());
            // Get_MaxQueue returns the next queue number as a string: "1" with no periods, and "2"
            // once queue 1 exists.
            Assert.Equal("1", acc.Get_MaxQueue("S1", "AC1"));
            Assert.Equal(1, Period("AC1", "1", "2024/04/30").InseItem());
            // A second insert of the same queue is refused with -2.
            Assert.Equal(-2, Period("AC1", "1", "2024/04/30").InseItem());
            Assert.Equal("2", acc.Get_MaxQueue("S1", "AC1"));

            // one line an item, priced from the items
            DataTable lines = Db.Rows("select * from submfq where project=? and itemno=? order by itemdes", "AC1", 1);
            // Six lines, one for each item row, including the section row and the total row.
            Assert.Equal(6, lines.Rows.Count);
            Assert.Equal(50.0, Line(lines, "00010001")["itemcost"]);
            Assert.Equal(100.0, Line(lines, "00010001")["itemqty"]);
            // chgCount 0 marks lines priced from the original items.
            Assert.Equal(0, Line(lines, "00010001")["chgCount"]);

            // a change agreed before the inspection prices the next period
            Change("AC1");
            // Period 2 is inspected after the change was agreed, so its lines carry chgCount 1.
            Assert.Equal(1, Period("AC1", "2", "2024/06/30").InseItem());
            lines = Db.Rows("select * from submfq where project=? and itemno=?", "AC1", 2);
            Assert.Equal(6, lines.Rows.Count);
            Assert.Equal(1, Line(lines, "00010001")["chgCount"]);

            // The update passes a null inspection date. The stored date is kept, as the check on
            // date_insp shows, while the order number and the tax are written.
            sub_acc change = Period("AC1", "2", null);
            change.ps_date_insp = null;
            change.ps_accorder = "A-2";
            change.ps_tax = "12";
            Assert.Equal(1, change.UpdItem());
            // Queue 3 has no period, so UpdItem returns -2.
            Assert.Equal(-2, Period("AC1", "3", null).UpdItem());
            DataRow second = Acc("AC1", 2);
            Assert.Equal("A-2", second["accorder"]);
            Assert.Equal(12.0, second["tax"]);
            Assert.Equal("2024/06/30", second["date_insp"]);

            // A bare subacc row inserted by hand, with queue 9999 and this_prec 100.
            Db.Run("insert into subacc (project, sproj, queue, this_prec) values (?, ?, ?, ?)", "AC1", "S1", 9999, 100);
            // Three subacc rows exist at this point. The unfiltered listing returns two of them,
            // and the condition passed as the first argument reaches queue 9999.
            Assert.Equal(2, acc.ListItem("", "S1", "AC1").Rows.Count);
            Assert.Equal(9999, acc.ListItem("queue = 9999", "S1", "AC1").Rows[0]["queue"]);
            // The fourth argument narrows the listing to one queue.
            Assert.Single(acc.ListItem("", "S1", "AC1", "2").Rows);

            // DeleItem returns 1 for the one period removed. That period's six lines go with it,
            // and period 1's lines stay.
            Assert.Equal(1, acc.DeleItem("2", "S1", "AC1"));
            Assert.Empty(Db.Rows("select * from submfq where project=? and itemno=?", "AC1", 2).Rows);
            Assert.Equal(6, Db.Rows("select * from submfq where project=? and itemno=?", "AC1", 1).Rows.Count);
            // DeleItemAll returns 2 for the remaining subacc rows, period 1 and queue 9999.
            // Afterwards no subacc row of the project is left.
            Assert.Equal(2, acc.DeleItemAll("S1", "AC1"));
            Assert.Empty(Db.Rows("select * from subacc where project=?", "AC1").Rows);
        }

        [Fact]
        public void ClaimByPercentage()
        {
            TwoPeriods("AC2");

            // 40%: W 40 m = 2000, lump sum 800, section 2800, fee 5% of 2000 = 100, 0003 2% of
            // 2800 = 56: 2956, 40.22% of 7350. Retention 148, advance 296, real pay 2512.
            DataTable lines = Db.Rows("select * from submfq where project=? and itemno=?", "AC2", 1);
            Assert.Equal(40.0, Line(lines, "00010001")["quantity"]);
            Assert.Equal(800.0, Line(lines, "00010002")["tom_amt"]);
            // 0003's quantity is its amount over its cost of 100: 56 / 100 = 0.56.
            Assert.Equal(0.56, Line(lines, "0003")["quantity"]);
            Assert.Equal(2956.0, Line(lines, Total)["tom_amt"]);
            DataRow first = Acc("AC2", 1);
            // this_prec is the claim over the contract total: 2956 / 7350 = 0.40218, giving 40.22.
            Assert.Equal(40.22, first["this_prec"]);
            Assert.Equal(2956.0, first["acctotal"]);
            // Retention is 5% of 2956 = 147.8, and advance recovery is 10% = 295.6. Both are
            // rounded to whole amounts.
            Assert.Equal(148.0, first["reserve"]);
            Assert.Equal(296.0, first["advance"]);
            Assert.Equal(2512.0, first["realpay"]);

            // 30% of the changed items: 36 m = 1800, 600, section 2400, fee 90, 0003 48: 2538,
            // 30.11% of 8430. Retention 126.9 -> 127, advance 254 (296 + 254 stays under 1000).
            DataRow second = Acc("AC2", 2);
            // Measured against the changed total: 2538 / 8430 = 0.30107, giving 30.11.
            Assert.Equal(30.11, second["this_prec"]);
            Assert.Equal(127.0, second["reserve"]);
            Assert.Equal(254.0, second["advance"]);
            // Real pay is 2538 - 127 - 254 = 2157.
            Assert.Equal(2157.0, second["realpay"]);
            // GetAmount returns period 2's claimed amount.
            Assert.Equal(2538, new sub_acc(Db.Log()).GetAmount("2", "S1", "AC2"));

            DataTable periods = new sub_acc(Db.Log()).ListItem("", "S1", "AC2");
            // Row 1 is period 2, and its running totals add in period 1: 40.22 + 30.11, 2956 +
            // 2538, and 2512 + 2157. The percentage is compared as a double to 6 places.
            Assert.Equal(70.33, (double)periods.Rows[1]["total_prec"], 6);
            Assert.Equal(5494.0, periods.Rows[1]["total_AccTotal"]);
            Assert.Equal(4669.0, periods.Rows[1]["total_Realpay"]);
        }

        [Fact]
        public void ReTotal2TakesTheChangesLinksAndBandsByIssue()
        {
            Contract("AC9");
            // A U row 0004 whose Formula names 00010001 by print number in brackets.
            Db.Item("AC9", 7, "0004", "U", "式", 1, 0);
            Db.Run("update SubItemA set Formula=? where projectCode=? and sNo=?", "[00010001]*0.02", "AC9", 7);
            Period("AC9", "1", "2024/04/30").InseItem();
            new sub_acc(Db.Log()).SetThisPrec("1", "S1", "AC9", 40);
            // Change 1's links and band exist only in the change tables. Neither link names the
            // fee 0002.
            Db.Run("insert into SubChgItemB (projectCode, sproj, chgCount, parentCode, itemCode) values (?, ?, ?, ?, ?)", "AC9", "S1", 1, "0003", "0001");
            Db.Run("insert into SubChgItemB (projectCode, sproj, chgCount, parentCode, itemCode) values (?, ?, ?, ?, ?)", "AC9", "S1", 1, "0004", "00010001");
            Db.Run("insert into SubChgItemC (projectCode, sproj, chgCount, printNo, down, up, rate) values (?, ?, ?, ?, ?, ?, ?)", "AC9", "S1", 1, "0003", 0, 20000, 3);

            sub_acc acc = new sub_acc(Db.Log());
            // With ps_Issue "1", ReTotal2 takes change 1's links and its single 3% band instead of
            // the contract's.
            acc.ps_Issue = "1";
            // Recomputes period 1's lines at 40% and returns them in a table.
            DataTable dt = acc.ReTotal2(new submfq(Db.Log()).ListItem("", "1", "S1", "AC9"), "1", "S1", "AC9");
            // 0003 at 3% of 2800 = 84; the change links no items to the fee 0002; U takes its
            // formula over the 2000 of 00010001: 40
            Assert.Equal(84.0, Line(dt, "0003")["tom_amt"]);
            Assert.Equal(0.0, Line(dt, "0002")["tom_amt"]);
            Assert.Equal(40.0, Line(dt, "0004")["tom_amt"]);
            // 2800 + 0 + 84 + 40 = 2924.
            Assert.Equal(2924.0, Line(dt, Total)["tom_amt"]);

            // a lump sum claimed whole at an amount of its own keeps that amount
            DataTable lump = new submfq(Db.Log()).ListItem("", "1", "S1", "AC9");
            // The lump sum is marked as claimed whole, with an amount of 500 instead of its 2000.
            Line(lump, "00010002")["quantity"] = 1;
            Line(lump, "00010002")["tom_amt"] = 500;
            Assert.Equal(500.0, Line(acc.ReTotal2(lump, "1", "S1", "AC9"), "00010002")["tom_amt"]);
        }

        [Fact]
        public void LineListingsCarryEarlierPeriods()
        {
            // sub-project S2's change 1 and its period 2 under its change 2 stay out of S1's lists
            Db.Run("insert into SubChgItemA (chgCount, projectCode, sProj, sNo, chgQty, chgCost) values (?, ?, ?, ?, ?, ?)", 1, "AC3", "S2", 2, 999, 1);
            // An S2 line for queue 2 under change 2. S1's period 2 must not pick it up.
            Db.Run("insert into submfq (project, sproj, itemno, chgCount) values (?, ?, ?, ?)", "AC3", "S2", 2, 2);
            TwoPeriods("AC3");
            submfq mfq = new submfq(Db.Log());
            // Lists period 2's lines together with cumulative columns that add in period 1.
            DataTable dt = mfq.ListItem("", "2", "S1", "AC3");
            DataRow w = Line(dt, "00010001");
            // priced from the change: 40 m before, 76 m of 120 in all
            Assert.Equal(120.0, w["itemqty"]);
            Assert.Equal(40.0, w["pre_qty"]);
            // 2000 before plus 36 m x 50 now = 3800. acc_prec is 76 / 120, held as a string to 4
            // places.
            Assert.Equal(3800.0, w["acc_amt"]);
            Assert.Equal("63.3333", w["acc_prec"]);
            // a lump sum and the section go by amount: 1400 of 2000, 2800 of 8000 before
            Assert.Equal("70", Line(dt, "00010002")["acc_prec"]);
            Assert.Equal("35", Line(dt, "0001")["pre_prec"]);

            // ListCloseItem gives the percentage to 2 places and exposes the changed quantity as
            // chgqty.
            DataTable close = mfq.ListCloseItem("", "2", "S1", "AC3");
            Assert.Equal("63.33", Line(close, "00010001")["acc_prec"]);
            Assert.Equal(120.0, Line(close, "00010001")["chgqty"]);

            // A budget row with sNo 2, plus the final flag F on the sNo 2 line, add one row to the
            // final listing.
            Db.Run("insert into budItemA (projectCode, sNo, printNo, kind, cName) values (?, ?, ?, ?, ?)", "AC3", 2, "00010001", "W", "Budget row");
            Db.Run("update submfq set FinalFlag=? where project=? and itemno=? and sNo=?", "F", "AC3", 2, 2);
            DataTable final = mfq.ListFinalItem("", "2", "S1", "AC3");
            // Six lines plus the budget row make 7.
            Assert.Equal(7, final.Rows.Count);
            Assert.Single(final.Select("cname='Budget row'"));

            // RePrec counts from the lines before the period, in full: 2000 + 18107591
            w["quantity"] = 50;
            w["tom_amt"] = 18107591;
            // RePrec recomputes the cumulative columns in place from the edited row: 40 + 50 = 90
            // m, and 90 / 120 = 75%.
            mfq.RePrec(dt);
            Assert.Equal(90.0, w["acc_qty"]);
            Assert.Equal(18109591.0, w["acc_amt"]);
            Assert.Equal("75", w["acc_prec"]);
        }

        [Fact]
        public void LinesAddUpdateDelete()
        {
            submfq mfq = new submfq(Db.Log());
            // Every field is a string. An empty quantity and an empty final flag are accepted on
            // insert.
            mfq.ps_prjcode = "AC4"; mfq.ps_subcode = "S1"; mfq.ps_itemno = "1"; mfq.ps_itemdes = "0001";
            mfq.ps_itemcost = "10"; mfq.ps_itemqty = "5"; mfq.ps_quantity = ""; mfq.ps_final = "";
            Assert.Equal(1, mfq.InseItem());
            // The same project, sub-project, itemno and itemdes is refused with -2.
            Assert.Equal(-2, mfq.InseItem());
            mfq.ps_itemno = "2";
            mfq.ps_final = "X";
            // A new itemno makes a new line.
            Assert.Equal(1, mfq.InseItem());

            submfq change = new submfq(Db.Log());
            change.ps_prjcode = "AC4"; change.ps_subcode = "S1"; change.ps_itemno = "1"; change.ps_itemdes = "0001";
            change.ps_quantity = "2"; change.ps_acc_amt = "20";
            // Only quantity and acc_amt are set, and both are written to the line.
            Assert.Equal(1, change.UpdItem());
            DataRow row = Db.Rows("select * from submfq where project=? and itemno=?", "AC4", 1).Rows[0];
            Assert.Equal(2.0, row["quantity"]);
            Assert.Equal(20.0, row["acc_amt"]);
            // After the update the stored FinalFlag reads "F".
            Assert.Equal("F", row["FinalFlag"]);
            change.ps_itemdes = "0009";
            Assert.Equal(-2, change.UpdItem());

            // the final flag narrows the delete
            change.ps_itemdes = "0001";
            change.ps_final = "X";
            // ps_final "X" matches no line because the stored flag is "F", so 0 rows are deleted.
            // With null the flag is not compared.
            Assert.Equal(0, change.DeleItem());
            change.ps_final = null;
            Assert.Equal(1, change.DeleItem());

            mfq.ps_itemno = "3";
            mfq.InseItem();
            // With an itemno, DeleItemAll removes that period's one line. With "" it removes the
            // rest of the sub-project, here only period 3's line.
            Assert.Equal(1, mfq.DeleItemAll("2", "S1", "AC4"));
            Assert.Equal(1, mfq.DeleItemAll("", "S1", "AC4"));
        }

        [Fact]
        public void ReTotalTakesTheBudgetsFlatBand()
        {
            Contract("AC5");
            Period("AC5", "1", "2024/04/30").InseItem();
            new sub_acc(Db.Log()).SetThisPrec("1", "S1", "AC5", 40);
            // Zeroes the section, fee and 0003 lines, so ReTotal has to recompute them.
            Db.Run("update submfq set tom_amt=? where project=? and itemdes in (?, ?, ?)", 0, "AC5", "0001", "0002", "0003");

            sub_acc acc = new sub_acc(Db.Log());
            // Unlike ReTotal2, ReTotal writes its results back, as the reads from submfq and
            // subacc below show.
            acc.ReTotal(new submfq(Db.Log()).ListItem("", "1", "S1", "AC5"), "1", "S1", "AC5");
            // 0003 takes the one band holding 2800: 2% = 56; the period's total is 100 + 56
            DataTable lines = Db.Rows("select * from submfq where project=?", "AC5");
            // Section 2000 + 800 = 2800. The fee is 5% of the 2000 on the linked W line, which is
            // 100.
            Assert.Equal(2800.0, Line(lines, "0001")["tom_amt"]);
            Assert.Equal(100.0, Line(lines, "0002")["tom_amt"]);
            Assert.Equal(56.0, Line(lines, "0003")["tom_amt"]);
            Assert.Equal(2956.0, Line(lines, Total)["tom_amt"]);
            Assert.Equal(156.0, Acc("AC5", 1)["acctotal"]);
            Assert.Equal(0.0, Acc("AC5", 1)["reserve"]);
        }

        private static double RealPay(string prj)
        {
            // CtrInsp recomputes period 1 and must return true. The helper then reads the stored
            // realpay.
            Assert.True(new sub_acc(Db.Log()).CtrInsp("1", "S1", prj));
            return (double)Acc(prj, 1)["realpay"];
        }

        [Fact]
        public void RetentionAndAdvanceRecovery()
        {
            Contract("AC6");
            Period("AC6", "1", "2024/04/30").InseItem();
            sub_acc acc = new sub_acc(Db.Log());
            acc.SetThisPrec("1", "S1", "AC6", 40);
            Assert.Equal(2512, RealPay("AC6"));

            // 40.22% claimed lies outside a range from 50%: no recovery
            Db.Run("update SubInfo set ALDV_StartRate=? where projectCode=?", 50, "AC6");
            // 2956 - 148 = 2808.
            Assert.Equal(2956 - 148, RealPay("AC6"));

            // by date: from a start after the inspection none, else 10% up to the advance paid
            Db.Run("update SubInfo set ALDV_Way=? where projectCode=?", "1", "AC6");
            // Way "1" keeps the start date set in Contract, which falls after the inspection, so
            // there is no recovery.
            Assert.Equal(2956 - 148, RealPay("AC6"));
            // With the start date before the inspection, recovery is 10% of 2956 = 296, capped at
            // the advance of 200.
            Db.Run("update SubInfo set ALDV_StartDate=?, ProjADV=? where projectCode=?", "2024-04-01 00:00:00", 200, "AC6");
            Assert.Equal(2956 - 148 - 200, RealPay("AC6"));

            // retention and advance as entered, with the period's other figures
            Assert.Equal(1, acc.SetAutoRes("0", "1", "S1", "AC6"));
            Assert.Equal(1, acc.SetAutoAldv("0", "1", "S1", "AC6"));
            sub_acc entered = Period("AC6", "1", null);
            entered.ps_date_insp = null;
            // ps_Advancepay and ps_Reservertn are added to the pay, and ps_reserve and ps_advance
            // are taken from it.
            entered.ps_reserve = "100"; entered.ps_advance = "50"; entered.ps_Advancepay = "300"; entered.ps_Reservertn = "40";
            entered.ps_material = "20"; entered.ps_deduct = "10"; entered.ps_accadd = "5";
            entered.UpdItem();
            // 300 + 2956 - 100 - 50 + 20 - 10 + 5 + 40 = 3161.
            Assert.Equal(300 + 2956 - 100 - 50 + 20 - 10 + 5 + 40, RealPay("AC6"));

            // anything but "0" turns them back to automatic
            acc.SetAutoRes("yes", "1", "S1", "AC6");
            acc.SetAutoAldv("", "1", "S1", "AC6");
            // The stored AutoRes reads "1" again.
            Assert.Equal("1", Acc("AC6", 1)["AutoRes"]);
            // Retention and recovery are computed again: 148, and 200 under the date rule.
            Assert.Equal(300 + 2956 - 148 - 200 + 20 - 10 + 5 + 40, RealPay("AC6"));
            // There is no period 2, so CtrInsp returns false.
            Assert.False(acc.CtrInsp("2", "S1", "AC6", new DataTable()));
        }

        [Fact]
        public void LockMode()
        {
            Contract("AC7");
            Period("AC7", "1", "2024/04/30").InseItem();
            sub_acc acc = new sub_acc(Db.Log());
            Assert.False(acc.GetLockMode("1", "S1", "AC7"));
            // The first argument is the mode: "1" locks, and "0" below unlocks.
            acc.SetLockMode("1", "1", "S1", "AC7");
            Assert.True(acc.GetLockMode("1", "S1", "AC7"));
            // The lock belongs to one queue only.
            Assert.False(acc.GetLockMode("2", "S1", "AC7"));
            acc.SetLockMode("0", "1", "S1", "AC7");
            Assert.False(acc.GetLockMode("1", "S1", "AC7"));
        }

        [Fact]
        public void ImportReplacesThePeriod()
        {
            Contract("AC8");
            Period("AC8", "1", "2024/04/30").InseItem();
            DataTable accDT = new DataTable();
            foreach (string col in new[] { "project", "sproj", "queue", "date_insp", "acctotal", "AutoRes" })
                accDT.Columns.Add(col);
            // Every value is a string. The inspection date is an ISO timestamp with an offset.
            accDT.Rows.Add("AC8", "S1", "1", "2024-07-31T00:00:00+08:00", "1234.5", "0");
            DataTable mfqDT = new DataTable();
            foreach (string col in new[] { "itemdes", "cname", "itemunit", "itemcost", "itemqty", "quantity", "tom_amt", "sno" })
                mfqDT.Columns.Add(col);
            mfqDT.Rows.Add("00010001", "Item 00010001", "m", "50", "100", "20", "1000", "2");
            mfqDT.Rows.Add("00010002", "Item 00010002", "式", "2000", "1", "0.1", "200", "3");

            sub_acc acc = new sub_acc(Db.Log());
            acc.ps_prjcode = "OTHER";
            // The project in ps_prjcode differs from the one in the table, so the import returns
            // -2.
            Assert.Equal(-2, acc.InputXML(accDT, mfqDT));
            // With a matching project, the import replaces period 1 and all of its lines.
            acc.ps_prjcode = "AC8";
            // one period and 6 lines out, one period and 2 lines in
            Assert.Equal(10, acc.InputXML(accDT, mfqDT));

            DataRow period = Acc("AC8", 1);
            // The timestamp is stored as a slash date without time or offset, and the amount text
            // is parsed as a number.
            Assert.Equal("2024/07/31", period["date_insp"]);
            Assert.Equal(1234.5, period["acctotal"]);
            DataTable lines = Db.Rows("select * from submfq where project=? and itemno=? order by itemdes", "AC8", 1);
            // Only the two imported lines remain, ordered by itemdes.
            Assert.Equal(2, lines.Rows.Count);
            Assert.Equal(1000.0, lines.Rows[0]["tom_amt"]);
            Assert.Equal(0.1, lines.Rows[1]["quantity"]);
        }
    }
}
