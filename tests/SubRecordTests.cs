/*
 * Drives sub_memo, sub_info and Sub_Dudect through the shared database under project codes SR1 to
 * SR5. Each class is checked for its return codes and for how text fields are stored and read back
 * as numbers and dates. The tests also check whether an update of a missing row inserts it or
 * fails. The deduction tests further cover counts and largest list numbers, filtering by flag, and
 * saving or deleting a whole DataTable.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    // The sub-project's memo, contract information and deductions.
    public class SubRecordTests
    {
        [Fact]
        public void MemoAddUpdateListDelete()
        {
            sub_memo memo = new sub_memo(Db.Log());
            memo.ps_prjcode = "SR1";
            memo.ps_subcode = "S1";
            // The apostrophe checks that a quote in text is stored and read back unchanged.
            memo.ps_factory_id = "O'Hara";
            memo.ps_PFOJ_UPR1 = "12.5";
            memo.ps_PFOJ_UPR2 = "";
            memo.ps_DATE_UPR1 = "2024/05/01";
            memo.ps_cmp_no = "C1";
            Assert.Equal(1, memo.InseItem());
            Assert.Equal(-2, memo.InseItem());

            DataRow row = memo.ListItem("", "S1", "SR1").Rows[0];
            Assert.Equal("O'Hara", row["factory_id"]);
            Assert.Equal("C1", row["cmp_no"]);
            Assert.Equal(12.5, row["PFOJ_UPR1"]);
            // A blank price on insert is stored as 0.
            Assert.Equal(0.0, row["PFOJ_UPR2"]);
            Assert.Equal("2024/05/01", row["DATE_UPR1"]);

            // Fields left unset or blank on update keep their stored values: the blank PFOJ_UPR1
            // stays 12.5 and factory_id is unchanged.
            sub_memo change = new sub_memo(Db.Log());
            change.ps_prjcode = "SR1";
            change.ps_subcode = "S1";
            change.ps_loc_no = "L2";
            change.ps_PFOJ_UPR1 = "";
            Assert.Equal(1, change.UpdItem());
            row = memo.ListItem("", "S1", "SR1").Rows[0];
            Assert.Equal("L2", row["loc_no"]);
            Assert.Equal(12.5, row["PFOJ_UPR1"]);
            Assert.Equal("O'Hara", row["factory_id"]);

            // an update of a missing memo inserts it
            change.ps_subcode = "S2";
            Assert.Equal(1, change.UpdItem());
            Assert.Equal("L2", memo.ListItem("", "S2", "SR1").Rows[0]["loc_no"]);

            Assert.Equal(1, memo.DeleItem("S1", "SR1"));
            Assert.Empty(memo.ListItem("", "S1", "SR1").Rows);
        }

        private static sub_info Info(string prj, string sub)
        {
            sub_info info = new sub_info(Db.Log());
            info.ps_ProjectCode = prj;
            info.ps_Sproj = sub;
            return info;
        }

        [Fact]
        public void InfoAddUpdateList()
        {
            sub_info info = Info("SR2", "S1");
            // The trailing space is dropped on save, as the read-back below expects.
            info.ps_ProjectNameC = "Tower ";
            info.ps_BudStart = "2024/01/15";
            info.ps_ProjAmt = "1250000.5";
            info.ps_ProjResRate = "5";
            info.ps_AccMode = "2";
            info.ps_ALDV_Way = "2";
            Assert.Equal(1, info.InseItem());
            Assert.Equal(-2, info.InseItem());
            // A null project code on insert, or a null sub-project on update, returns -1.
            Assert.Equal(-1, Info(null, "S1").InseItem());
            Assert.Equal(-1, Info("SR2", null).UpdItem());

            DataRow row = new sub_info(Db.Log()).ListItem("S1", "SR2").Rows[0];
            Assert.Equal("Tower", row["ProjectNameC"]);
            Assert.Equal(new DateTime(2024, 1, 15), row["BudStart"]);
            Assert.Equal(1250000.5, row["ProjAmt"]);
            Assert.Equal(2, row["AccMode"]);
            Assert.Equal(DBNull.Value, row["UpdDT"]);

            sub_info change = Info("SR2", "S1");
            change.ps_Remark = "revised";
            // A blank update time is stored as today's date, where the insert left it null.
            change.ps_UpdDT = "";
            Assert.Equal(1, change.UpdItem());
            row = new sub_info(Db.Log()).ListItem("S1", "SR2").Rows[0];
            Assert.Equal("revised", row["Remark"]);
            Assert.Equal(DateTime.Today, row["UpdDT"]);
            Assert.Equal("Tower", row["ProjectNameC"]);
            // Unlike the memo and subProject, an update of a missing sub_info row returns -2
            // instead of inserting.
            Assert.Equal(-2, Info("SR2", "S9").UpdItem());
        }

        private static Sub_Dudect Deduction(string listNo, string desc)
        {
            Sub_Dudect d = new Sub_Dudect(Db.Log());
            d.ps_project = "SR3";
            d.ps_sproj = "S1";
            // Quantity 2 at cost 150 gives the amount 300 set here; the update below keeps that
            // product, 3 * 150 = 450.
            d.ps_queue = "1";
            d.ps_ListNo = listNo;
            d.ps_desc = desc;
            d.ps_qty = "2";
            d.ps_cost = "150";
            d.ps_Amount = "300";
            d.ps_Dudect_Date = "2024/06/30";
            return d;
        }

        [Fact]
        public void DeductionAddUpdateDelete()
        {
            Assert.Equal(1, Deduction("1", "Water").InseItem());
            Assert.Equal(-2, Deduction("1", "Water").InseItem());
            Assert.Equal(-1, Deduction(null, "Water").InseItem());

            Sub_Dudect change = Deduction("1", "Water and power");
            change.ps_qty = "3";
            change.ps_Amount = "450";
            Assert.Equal(1, change.UpdItem());
            Assert.Equal(-2, Deduction("2", "x").UpdItem());
            Assert.Equal(-1, Deduction(null, "x").UpdItem());

            DataRow row = new Sub_Dudect(Db.Log()).ListItem("", "S1", "SR3", "1").Rows[0];
            Assert.Equal("Water and power", row["desc"]);
            Assert.Equal(3.0, row["Qty"]);
            Assert.Equal(450.0, row["Amount"]);
            Assert.Equal(new DateTime(2024, 6, 30), row["Dudect_Date"]);

            Assert.Equal(-2, Deduction("2", "x").DeleItem());
            Assert.Equal(-1, Deduction(null, "x").DeleItem());
            // A successful delete returns 0, while -2 and -1 mark a missing row and a null list
            // number.
            Assert.Equal(0, Deduction("1", "x").DeleItem());
            Assert.Empty(new Sub_Dudect(Db.Log()).ListItem("", "S1", "SR3", "1").Rows);
        }

        [Fact]
        public void DeductionListsCountsAndFlags()
        {
            Sub_Dudect list = new Sub_Dudect(Db.Log());
            // With three arguments MaxListNo gives the largest list number, 0 when none exists.
            Assert.Equal(0, list.MaxListNo("S1", "SR4", "1"));
            foreach (string no in new[] { "3", "7" })
            {
                Sub_Dudect d = Deduction(no, "Item " + no);
                d.ps_project = "SR4";
                d.ps_flag = no == "7" ? "A" : null;
                d.InseItem();
            }
            Assert.Equal(7, list.MaxListNo("S1", "SR4", "1"));
            // With a filter as first argument it counts the matching rows instead: both, then only
            // list 7.
            Assert.Equal(2, list.MaxListNo("", "S1", "SR4", "1"));
            Assert.Equal(1, list.MaxListNo("ListNo > 5", "S1", "SR4", "1"));
            Assert.Equal(2, list.ListItem("", "S1", "SR4", "1").Rows.Count);
            // Setting ps_flag on the listing object limits ListItem to rows with that flag.
            list.ps_flag = "A";
            DataTable flagged = list.ListItem("", "S1", "SR4", "1");
            Assert.Equal(7, flagged.Rows[0]["ListNo"]);
            Assert.Single(flagged.Rows);
        }

        [Fact]
        public void DeductionTableSavedByRowState()
        {
            Sub_Dudect d = new Sub_Dudect(Db.Log());
            foreach (string no in new[] { "1", "2", "3" })
            {
                Sub_Dudect one = Deduction(no, "Old " + no);
                one.ps_project = "SR5";
                one.InseItem();
            }
            DataTable dt = d.ListItem("", "S1", "SR5", "1");
            // Accepting changes marks every fetched row unchanged, so only later edits decide what
            // UpdateData writes.
            dt.AcceptChanges();
            dt.Rows[0]["desc"] = "Changed";
            dt.Rows[0]["Amount"] = DBNull.Value;
            dt.Rows[1]["Amount"] = 999;
            // This row's edit is accepted before saving, so it is skipped and its amount stays
            // 300.
            dt.Rows[1].AcceptChanges();
            DataRow added = dt.NewRow();
            // The new row copies row 2's keys and changes only the list number, making ListNo 4 an
            // added row.
            added.ItemArray = dt.Rows[2].ItemArray;
            added["ListNo"] = 4;
            added["desc"] = "New";
            added["Amount"] = DBNull.Value;
            dt.Rows.Add(added);
            Assert.Equal(1, d.UpdateData(dt));

            DataTable saved = d.ListItem("", "S1", "SR5", "1");
            Assert.Equal(new object[] { "Changed", "Old 2", "Old 3", "New" },
                new[] { saved.Rows[0]["desc"], saved.Rows[1]["desc"], saved.Rows[2]["desc"], saved.Rows[3]["desc"] });
            Assert.Equal(300.0, saved.Rows[1]["Amount"]);
            // an empty amount is saved as 0
            Assert.Equal(0.0, saved.Rows[0]["Amount"]);
            Assert.Equal(0.0, saved.Rows[3]["Amount"]);

            // Index 3 goes before index 0 so the first removal does not shift the second; the
            // table handed on holds list numbers 2 and 3.
            saved.Rows.RemoveAt(3);
            saved.Rows.RemoveAt(0);
            Assert.Equal(1, d.DeleteData(saved));
            // Only the rows in the table given to DeleteData are removed, leaving list numbers 1
            // and 4.
            Assert.Equal(new object[] { 1, 4 }, new[] { d.ListItem("", "S1", "SR5", "1").Rows[0]["ListNo"], d.ListItem("", "S1", "SR5", "1").Rows[1]["ListNo"] });
        }
    }
}
