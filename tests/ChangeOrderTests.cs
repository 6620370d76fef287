/*
 * Exercises Sub_ChgItemA on change orders: ReCalcCost1's totals and return values, the lists of
 * ListItem, ABERT_STOP_ListItem and ListItem2, and InseItem and DeleItem. Each test first writes
 * its project's rows with the Items and Change helpers, then calls the class and checks the rows
 * or the subChgMain totals. Every test uses its own project code, CO1 to CO6, so their rows don't
 * meet in the tables.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    // Change orders of a sub-project. Figures in comments are worked out by hand.
    public class ChangeOrderTests
    {
        /// <summary>
        /// The 32-nine printNo of the total row; ReCalcCost1 is expected to add a row with it where
        /// the items lack one.
        /// </summary>
        private const string Total = "99999999999999999999999999999999";

        // A change count's rows as the items with changed figures: (sNo, chgqty, chgcost).
        private static void Change(string prj, int count, string agree, params double[] changes)
        {
            // The subChgMain row of the count; chgAgree is a yyyy/MM/dd text.
            Db.Run("insert into subChgMain (projectCode, sProj, chgCount, chgAgree) values (?, ?, ?, ?)", prj, "S1", count, agree);
            // Copies every SubItemA row of the project into SubChgItemA under the count, starting
            // chgQty, chgCost and chgAmount from qty, cost and amount, so a change begins equal to
            // the items. It copies from SubItemA, never from an earlier change.
            Db.Run("insert into SubChgItemA (chgCount, projectCode, sProj, sNo, printNo, pubCode, itemNo, levelNo, cName, eName, unitName, kind, "
                + "cost, qty, amount, memo, eUnit, chgQty, chgCost, chgAmount, rate, setDecimal, shareSno, Formula) select ?, projectCode, sProj, sNo, "
                + "printNo, pubCode, itemNo, levelNo, cName, eName, unitName, kind, cost, qty, amount, memo, eUnit, qty, cost, amount, rate, "
                + "setDecimal, shareSno, Formula from SubItemA where projectCode=?", count, prj);
            // Each triple overrides one item and sets its chgAmount to qty x cost: (2, 12, 20)
            // gives item 2 an amount of 240.
            for (int i = 0; i < changes.Length; i += 3)
                Db.Run("update SubChgItemA set chgQty=?, chgCost=?, chgAmount=? where projectCode=? and chgCount=? and sNo=?",
                    changes[i + 1], changes[i + 2], changes[i + 1] * changes[i + 2], prj, count, (int)changes[i]);
        }

        // Section 0001 (W 10 x 20, W 5 x 40), fee 0002 at 10% of both, section 0003 (W 1 x 100):
        // 400 + 40 + 100 = 540.
        private static void Items(string prj)
        {
            Db.Item(prj, 1, "0001", "B", "m", 1, 400);
            Db.Item(prj, 2, "00010001", "W", "m", 10, 20);
            Db.Item(prj, 3, "00010002", "W", "m", 5, 40);
            Db.Item(prj, 4, "0002", "F", "m", 1, 40, rate: 10);
            Db.Item(prj, 5, "0003", "B", "m", 1, 100);
            Db.Item(prj, 6, "00030001", "W", "m", 1, 100);
            Db.Item(prj, 7, Total, "Z", "m", 1, 540);
            // These links make the fee 0002 take items 00010001 and 00010002: (200 + 200) x 10% =
            // 40.
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", prj, "S1", "0002", "00010001");
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", prj, "S1", "0002", "00010002");
        }

        private static DataRow Row(DataTable dt, string printNo)
        {
            // Indexing [0] throws where no row has the printNo, which fails the test.
            return dt.Select("printNo='" + printNo + "'")[0];
        }

        [Fact]
        public void RecalculationWritesTheChangedTotals()
        {
            Items("CO1");
            Change("CO1", 1, "2024/02/01", 2, 12, 20);
            Sub_ChgItemA chg = new Sub_ChgItemA(Db.Log());
            Assert.Equal(1, chg.ReCalcCost1("CO1", "S1", "1"));

            DataTable rows = chg.ListItem("", "CO1", "S1", "1");
            // 0001: 240 + 200 = 440; 0002: 440 x 10% = 44; 0003 is unchanged and leaves the change
            Assert.Equal(440.0, Row(rows, "0001")["chgAmount"]);
            Assert.Equal(44.0, Row(rows, "0002")["chgAmount"]);
            Assert.Empty(rows.Select("printNo='0003'"));
            // 584 = 440 + 44 + 100: the unchanged 0003 still counts in the total.
            Assert.Equal(584.0, Row(rows, Total)["chgAmount"]);
            DataRow main = Db.Rows("select preAmt, postAmt from subChgMain where projectCode=? and chgCount=?", "CO1", 1).Rows[0];
            // preAmt is the items' total before the change, postAmt the total after it.
            Assert.Equal(540.0, main["preAmt"]);
            Assert.Equal(584.0, main["postAmt"]);

            // the second change starts from the first one's total: 480 + 48 + 100 = 628
            Change("CO1", 2, "2024/03/01", 2, 12, 20, 3, 6, 40);
            Assert.Equal(1, chg.ReCalcCost1("CO1", "S1", "2"));
            main = Db.Rows("select preAmt, postAmt from subChgMain where projectCode=? and chgCount=?", "CO1", 2).Rows[0];
            // preAmt is the first change's postAmt, not the items' 540.
            Assert.Equal(584.0, main["preAmt"]);
            Assert.Equal(628.0, main["postAmt"]);

            // an item whose quantity goes to 0 counts 0: 200 + 0, fee 20, 0003 100
            Change("CO1", 3, "2024/04/01", 3, 0, 40);
            Assert.Equal(1, chg.ReCalcCost1("CO1", "S1", "3"));
            // Change copies from SubItemA, so item 2 is back at 10 x 20 = 200: 200 + 0 + 20 + 100
            // = 320.
            Assert.Equal(320.0, Db.Rows("select postAmt from subChgMain where projectCode=? and chgCount=?", "CO1", 3).Rows[0][0]);
        }

        [Fact]
        public void RecalculationKeepsToItsSubProject()
        {
            // W 10 x 100 and 0002 over it by bands, 2% to 10000; both sub-projects hold the link and band
            Db.Item("CO6", 1, "0001", "W", "m", 10, 100);
            // Kind S: its amount comes from the bands of SubItemC, 1000 x 2% = 20 at first.
            Db.Item("CO6", 2, "0002", "S", "m", 1, 20);
            Db.Item("CO6", 3, Total, "Z", "m", 1, 1020);
            foreach (string sproj in new[] { "S1", "S2" })
            {
                // The S2 copies of the link and band would double the fee to 48 if the
                // recalculation read them.
                Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CO6", sproj, "0002", "0001");
                Db.Run("insert into SubItemC (projectCode, sproj, printNo, down, up, rate) values (?, ?, ?, ?, ?, ?)", "CO6", sproj, "0002", 0, 10000, 2);
            }
            // An S2 change with figures of its own, which the S1 recalculation must leave at 5000
            // and 5200.
            Db.Run("insert into subChgMain (projectCode, sProj, chgCount, preAmt, postAmt) values (?, ?, ?, ?, ?)", "CO6", "S2", 1, 5000, 5200);
            Change("CO6", 1, "2024/02/01", 1, 12, 100);
            Assert.Equal(1, new Sub_ChgItemA(Db.Log()).ReCalcCost1("CO6", "S1", "1"));

            // 1200 x 2% = 24, once
            Assert.Equal(24.0, Row(new Sub_ChgItemA(Db.Log()).ListItem("", "CO6", "S1", "1"), "0002")["chgAmount"]);
            DataTable main = Db.Rows("select sProj, preAmt, postAmt from subChgMain where projectCode=? order by sProj", "CO6");
            // S1's postAmt: 1200 + 24 = 1224.
            Assert.Equal(1224.0, main.Rows[0]["postAmt"]);
            Assert.Equal(5000.0, main.Rows[1]["preAmt"]);
            Assert.Equal(5200.0, main.Rows[1]["postAmt"]);
        }

        [Fact]
        public void RecalculationWithoutRowsTotalOrEnd()
        {
            Sub_ChgItemA chg = new Sub_ChgItemA(Db.Log());
            Assert.Equal(0, chg.ReCalcCost1("CO2", "S1", "1"));

            // two fees that take each other can't be computed
            Db.Item("CO2", 1, "0001", "F", "m", 1, 10, rate: 10);
            Db.Item("CO2", 2, "0002", "F", "m", 1, 10, rate: 10);
            // Each fee links the other, so neither amount can be found first.
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CO2", "S1", "0001", "0002");
            Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "CO2", "S1", "0002", "0001");
            // No triples: the change rows equal the items.
            Change("CO2", 1, "2024/02/01");
            Assert.Equal(-1, chg.ReCalcCost1("CO2", "S1", "1"));
            // the items lacked the total row: it is added to them
            DataRow total = Db.Rows("select * from SubItemA where projectCode=? and sNo=?", "CO2", 9999).Rows[0];
            Assert.Equal(Total, total["printNo"]);
            Assert.Equal("Z", total["kind"]);
        }

        [Fact]
        public void ListsFoldEarlierChangesIn()
        {
            Items("CO3");
            Change("CO3", 1, "2024/02/01", 2, 12, 20);
            // Change 2 copies SubItemA too, so its item 2 stays 10 x 20; only item 3 changes, to 6
            // x 40.
            Change("CO3", 2, "2024/03/01", 3, 6, 40);
            // a row that only the second change holds
            Db.Run("insert into SubChgItemA (chgCount, projectCode, sProj, sNo, printNo, kind, cost, qty, amount, chgQty, chgCost, chgAmount) "
                + "values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", 2, "CO3", "S1", 8, "00010003", "W", 0, 0, 0, 2, 15, 30);
            Sub_ChgItemA chg = new Sub_ChgItemA(Db.Log());

            DataTable second = chg.ListItem("", "CO3", "S1", "2");
            Assert.Equal(8, second.Rows.Count);
            // Ordered by printNo, 00010003 falls fourth, after 0001, 00010001 and 00010002.
            Assert.Equal("00010003", second.Rows[3]["printNo"]);

            DataTable dt = chg.ABERT_STOP_ListItem("", "CO3", "S1", "2");
            Assert.Equal(8, dt.Rows.Count);
            Assert.Equal("00010003", dt.Rows[3]["printNo"]);
            // the first change is taken as the figures, the second as the change
            Assert.Equal(12.0, Row(dt, "00010001")["qty"]);
            // Item 3 was not changed in change 1, so its qty is the original 5.
            Assert.Equal(5.0, Row(dt, "00010002")["qty"]);
            Assert.Equal(6.0, Row(dt, "00010002")["chgqty"]);
            Assert.Equal(240.0, Row(dt, "00010002")["chgAmount"]);
            Assert.Equal(30.0, Row(dt, "00010003")["chgAmount"]);
        }

        [Fact]
        public void ListWithResourcesAndDecimals()
        {
            Items("CO4");
            // A row of sub-project S2, which ListItem2 for S1 must not show.
            Db.Item("CO4", 1, "0001", "B", "m", 1, 50, sproj: "S2");
            Db.Run("update SubItemA set QtyDec=? where projectCode=? and sNo=?", 4, "CO4", 3);
            // Resource R2, kind M, with a QtyDec of 1; the test expects both its cost and its
            // QtyDec on item 00010001.
            Db.Run("insert into SubProjMrsA (projectCode, pubCode, cylalorCode, cName, cost, costKind, QtyDec) values (?, ?, ?, ?, ?, ?, ?)", "CO4", 102, "R2", "Rebar", 18, "M", 1);
            // Resource R3 of costKind $: item 00010002 is expected to keep its own cost 40 and its
            // own QtyDec 4.
            Db.Run("insert into SubProjMrsA (projectCode, pubCode, cylalorCode, cName, cost, costKind) values (?, ?, ?, ?, ?, ?)", "CO4", 103, "R3", "Cash", 35, "$");
            Change("CO4", 1, "2024/02/01");
            // Rows with sNo 3 and 4 get shareSno 2; the row of 00010001 is expected to count them
            // as a ShareCount of 2, read as a long.
            Db.Run("update SubChgItemA set shareSno=? where projectCode=? and sNo in (?, ?)", 2, "CO4", 3, 4);
            Sub_ChgItemA chg = new Sub_ChgItemA(Db.Log());

            // without a pubDecimal row: 2, 0, 0; S2's item stays out
            DataTable dt = chg.ListItem2("", "CO4", "S1", "1");
            Assert.Equal(7, dt.Rows.Count);
            DataRow priced = Row(dt, "00010001");
            Assert.Equal("R2", priced["pccescode"]);
            Assert.Equal(18.0, priced["cost"]);
            Assert.Equal(1, priced["QtyDec"]);
            Assert.Equal(0, priced["CostDec"]);
            Assert.Equal(2L, priced["ShareCount"]);
            DataRow cash = Row(dt, "00010002");
            Assert.Equal(40.0, cash["cost"]);
            Assert.Equal(4, cash["QtyDec"]);
            DataRow fee = Row(dt, "0002");
            Assert.Equal("Item 0002", fee["cname"]);
            Assert.Equal(10.0, fee["rate"]);
            Assert.Equal(2, fee["QtyDec"]);

            // With a pubDecimal row, itemqty 3 and itemamt 2 become QtyDec and AmtDec.
            Db.Run("insert into pubDecimal (projectCode, itemqty, itemcost, itemamt) values (?, ?, ?, ?)", "CO4", 3, 1, 2);
            // The filter names the item table by its alias a; only 0001 and 0003 are of kind B.
            dt = chg.ListItem2("a.kind='B'", "CO4", "S1", "1");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(3, dt.Rows[0]["QtyDec"]);
            Assert.Equal(2, dt.Rows[0]["AmtDec"]);

            // the rows of the change asked for, not of every change
            Change("CO4", 2, "2024/03/01");
            // With two changes stored, SUBCHG must still give only change 1's seven rows, not both
            // changes'.
            chg.ps_srckind = "SUBCHG";
            dt = chg.ListItem2("", "CO4", "S1", "1");
            Assert.Equal(7, dt.Rows.Count);
            Assert.Equal("S1", dt.Rows[0]["sproj"]);
        }

        [Fact]
        public void AddReplacesTheRowAndKeepsItsRate()
        {
            Items("CO5");
            Change("CO5", 1, "2024/02/01");
            Sub_ChgItemA chg = new Sub_ChgItemA(Db.Log());
            // The fee row as listed, changed in memory before it is passed to InseItem.
            DataRow fee = Row(chg.ListItem("", "CO5", "S1", "1"), "0002");
            fee["chgQty"] = 1;
            fee["chgCost"] = 55;
            fee["chgAmount"] = 55;
            fee["rate"] = 12;
            // InseItem replaces the sNo 4 row: the saved chgAmount is 55, the rate keeps 10
            // instead of the row's 12, and the count stays 7.
            Assert.Equal(1, chg.InseItem("CO5", "S1", "1", "4", fee));
            DataRow saved = Row(chg.ListItem("", "CO5", "S1", "1"), "0002");
            Assert.Equal(55.0, saved["chgAmount"]);
            Assert.Equal(10.0, saved["rate"]);
            Assert.Equal(7, chg.ListItem("", "CO5", "S1", "1").Rows.Count);

            // DeleItem returns 1 for the one row removed.
            Assert.Equal(1, chg.DeleItem("CO5", "S1", "1", "4"));
            Assert.Empty(chg.ListItem("", "CO5", "S1", "1").Select("sNo=4"));
        }
    }
}
