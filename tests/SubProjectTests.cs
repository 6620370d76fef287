/*
 * Exercises subProject against the shared database: adding, updating, reading, listing, deleting,
 * locking and unlocking sub-projects. Each test uses its own project code, SP1 to SP6, because the
 * database is made only once a run and rows from one test stay for the others. Expected return
 * codes are 1 for success and -2 for a duplicate insert. GetValue returns the text "-1" when it
 * finds no column or row.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    public class SubProjectTests
    {
        /// <summary>
        /// Invoice and owner are derived from the sub-project code, so S2's owner reads back as
        /// "Owner S2" and S1's invoice as "INV-S1".
        /// </summary>
        private static subProject Sub(string prj, string sub, string desc)
        {
            subProject sp = new subProject(Db.Log());
            sp.ps_prjcode = prj;
            sp.ps_subcode = sub;
            sp.ps_subdesc = desc;
            sp.ps_invoice = "INV-" + sub;
            sp.ps_owner = "Owner " + sub;
            return sp;
        }

        [Fact]
        public void AddUpdateAndRead()
        {
            Assert.Equal(1, Sub("SP1", "S1", "Piling").InseItem());
            Assert.Equal(-2, Sub("SP1", "S1", "Again").InseItem());
            Assert.Equal(1, Sub("SP1", "S1", "Piling works").UpdItem());
            // an update of a missing sub-project inserts it
            Assert.Equal(1, Sub("SP1", "S2", "Roofing").UpdItem());

            subProject sp = new subProject(Db.Log());
            // GetProjdes returns the latest description, and an empty string for a missing
            // sub-project where GetValue below returns "-1".
            Assert.Equal("Piling works", sp.GetProjdes("S1", "SP1"));
            Assert.Equal("", sp.GetProjdes("S9", "SP1"));
            Assert.Equal("Owner S2", sp.GetValue("owner", "S2", "SP1"));
            Assert.Equal("-1", sp.GetValue("nosuchcolumn", "S2", "SP1"));
            Assert.Equal("-1", sp.GetValue("owner", "S9", "SP1"));

            DataTable all = sp.ListItem("", "SP1");
            // Rows are expected in sub-project order, S1 before S2.
            Assert.Equal(new[] { "S1", "S2" }, new[] { all.Rows[0]["sproj"], all.Rows[1]["sproj"] });
            Assert.Equal("INV-S1", all.Rows[0]["invoice_no"]);
            Assert.Single(sp.ListItem("sproj='S2'", "SP1").Rows);
        }

        [Fact]
        public void ListAcrossProjectsCarriesTheLockFlag()
        {
            // SP3 gets a project row but no sub-project, yet the expected count of two means it is
            // still listed, with a null flag.
            Db.Run("insert into pubProject (projectCode) values (?)", "SP2");
            Db.Run("insert into pubProject (projectCode) values (?)", "SP3");
            Sub("SP2", "S1", "Frame").InseItem();
            new subProject(Db.Log()).LockSproj("S1", "SP2");

            DataTable dt = new subProject(Db.Log()).ListItem("a.projectCode in ('SP2','SP3')");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("SP2", dt.Rows[0]["projectCode"]);
            Assert.Equal("Y", dt.Rows[0]["flag"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["flag"]);
        }

        [Fact]
        public void DeleteTakesTheSubProjectsRowsOnly()
        {
            Sub("SP4", "S1", "A").InseItem();
            Sub("SP4", "S2", "B").InseItem();
            foreach (string sub in new[] { "S1", "S2" })
            {
                // Each of the five item and account tables gets one row per sub-project; subacc
                // and submfq name the project column project instead of projectCode.
                Db.Run("insert into SubItemA (projectCode, sProj, sNo, printNo) values (?, ?, ?, ?)", "SP4", sub, 1, "0001");
                Db.Run("insert into SubItemB (projectCode, sproj, parentCode, itemCode) values (?, ?, ?, ?)", "SP4", sub, "0001", "0002");
                Db.Run("insert into SubItemC (projectCode, sproj, printNo) values (?, ?, ?)", "SP4", sub, "0001");
                Db.Run("insert into subacc (project, sproj, queue) values (?, ?, ?)", "SP4", sub, 1);
                Db.Run("insert into submfq (project, sproj, itemno) values (?, ?, ?)", "SP4", sub, 1);
            }

            // S1 has one row in each of the six seeded tables, subProject included, so six rows
            // go.
            Assert.Equal(6, new subProject(Db.Log()).DeleItem("S1", "SP4"));

            // The first row left in every table belongs to S2.
            foreach (string table in new[] { "subProject", "SubItemA", "SubItemB", "SubItemC" })
                Assert.Equal("S2", Db.Rows("select sproj from " + table + " where projectCode=?", "SP4").Rows[0][0]);
            foreach (string table in new[] { "subacc", "submfq" })
                Assert.Equal("S2", Db.Rows("select sproj from " + table + " where project=?", "SP4").Rows[0][0]);
        }

        [Fact]
        public void LockUpdatesOrInsertsTheLockedRow()
        {
            Sub("SP5", "S1", "Frame").InseItem();
            subProject sp = new subProject(Db.Log());
            Assert.Equal(0, sp.ChkLock("S1", "SP5"));
            // Main contract fields set before locking are written into the row with the lock,
            // while the description stays as inserted.
            sp.ps_mainCode = "M-01";
            sp.ps_mainCName = "Main contract";
            sp.ps_projectNameC = "Tower";
            Assert.Equal(1, sp.LockSproj("S1", "SP5"));
            Assert.Equal(1, sp.ChkLock("S1", "SP5"));
            DataRow row = Db.Rows("select * from subProject where projectCode=?", "SP5").Rows[0];
            Assert.Equal("M-01", row["mainCode"]);
            Assert.Equal("Tower", row["projectNameC"]);
            Assert.Equal("Frame", row["projdes"]);

            // no row yet: inserted already locked
            Assert.Equal(1, sp.LockSproj("S2", "SP5"));
            row = Db.Rows("select * from subProject where projectCode=? and sproj=?", "SP5", "S2").Rows[0];
            Assert.Equal("Y", row["flag"]);
            Assert.Equal("Main contract", row["mainCName"]);

            Assert.Equal(1, sp.UnLockSproj("S1", "SP5"));
            Assert.Equal(0, sp.ChkLock("S1", "SP5"));
        }

        [Fact]
        public void UnlockIsAllowedOnlyWhenLockedAndUnused()
        {
            subProject sp = new subProject(Db.Log());
            Sub("SP6", "S1", "Frame").InseItem();
            // A sub-project that is not locked cannot be unlocked.
            Assert.False(sp.IsCanUnLockSproj("S1", "SP6"));
            sp.LockSproj("S1", "SP6");
            // the final account (period 9999) does not count
            Db.Run("insert into subacc (project, sproj, queue) values (?, ?, ?)", "SP6", "S1", 9999);
            Assert.True(sp.IsCanUnLockSproj("S1", "SP6"));
            // An ordinary period entry blocks unlocking.
            Db.Run("insert into subacc (project, sproj, queue) values (?, ?, ?)", "SP6", "S1", 1);
            Assert.False(sp.IsCanUnLockSproj("S1", "SP6"));

            Sub("SP6", "S2", "Roof").InseItem();
            sp.LockSproj("S2", "SP6");
            // A change record against the main contract blocks unlocking as well.
            Db.Run("insert into subChgMain (projectCode, sProj, chgCount) values (?, ?, ?)", "SP6", "S2", 1);
            Assert.False(sp.IsCanUnLockSproj("S2", "SP6"));
        }
    }
}
