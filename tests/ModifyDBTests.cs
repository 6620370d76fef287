/*
 * Runs ModifyDB against the shared test database. It checks that the insert, update, count, delete
 * and list calls report affected rows or results. It also checks that a failing statement returns
 * -1 or an empty result while adding an entry to the list given to the constructor.
 */
using System.Collections;
using System.Data;
using Xunit;

namespace Cylalor.Tests
{
    public class ModifyDBTests
    {
        [Fact]
        public void CountsRowsAndReadsValues()
        {
            ModifyDB db = new ModifyDB("", Db.Log());
            Assert.Equal("Cylalor", db.ls_UseDataBase);
            // Two statements joined by a carriage return are expected to report their combined
            // count, one row each.
            Assert.Equal(2, db.DBInse("insert pubDecimal (projectCode, itemqty) values ('DB1', 1)\rinsert pubDecimal (projectCode) values ('DB1')"));
            Assert.Equal(2, db.DBUpd("update pubDecimal set itemcost=4 where projectCode='DB1'"));
            Assert.Equal(2, db.DBCount("select count(*) from pubDecimal where projectCode='DB1'"));
            Assert.Equal("1", db.DBGetValue("select top 1 itemqty from pubDecimal where projectCode='DB1' order by itemqty desc"));
            // no row, or a NULL, both read as ""
            Assert.Equal("", db.DBGetValue("select itemqty from pubDecimal where projectCode='none'"));
            Assert.Equal("", db.DBGetValue("select itemamt from pubDecimal where projectCode='DB1'"));
            Assert.Equal(2, db.DBList("select * from pubDecimal where projectCode='DB1'").Rows.Count);
            Assert.Equal(2, db.DBDele("delete pubDecimal where projectCode='DB1'"));
            // With the rows gone the update affects nothing and returns 0, unlike the -1 a failing
            // statement gives.
            Assert.Equal(0, db.DBUpd("update pubDecimal set itemcost=4 where projectCode='DB1'"));
        }

        [Fact]
        public void FailedStatementsAreLoggedToTheCallersList()
        {
            ArrayList log = Db.Log();
            ModifyDB db = new ModifyDB("", log);
            Assert.Equal(-1, db.DBUpd("update nosuchtable set a=1"));
            Assert.Equal(-1, db.DBCount("select count(*) from nosuchtable"));
            Assert.Equal("", db.DBGetValue("select a from nosuchtable"));
            DataTable dt = db.DBList("select a from nosuchtable");
            Assert.Equal(0, dt.Rows.Count);
            // One entry from Db.Log plus one for each failed call: 1 + 4 = 5.
            Assert.Equal(5, log.Count);
            Assert.Equal("tests", log[0]);
            Assert.Contains("nosuchtable", (string)log[1]);
        }
    }
}
