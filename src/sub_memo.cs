/*
 * Reads, deletes, inserts and updates rows of the submemo table, where a row is keyed by the
 * project code and the sproj value. Each call builds its SQL text by concatenation and passes it
 * to a new ModifyDB, which is created with the project code and the shared log list. The public
 * ps_ fields are input state: callers fill them before calling InseItem or UpdItem. A null field
 * is left out of the statement. UpdItem updates only when exactly one row matches and otherwise
 * hands off to InseItem, which inserts only when no row matches and returns -2 when rows already
 * exist.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

using budclass;

namespace Cylalor
{
    public class sub_memo
    {
        /// <summary>
        /// ps_prjcode and ps_subcode form the row key; InseItem and UpdItem call Trim on both
        /// without a null check, so both must be set before either method is called.
        /// </summary>
        public string ps_prjcode;
        public string ps_subcode;
        public string ps_expectdaily;
        public string ps_factory_id;
        public string ps_item1_no;
        public string ps_item2_no;
        public string ps_loc_no;
        /// <summary>
        /// The PFOJ_UPR fields hold numbers as text and are written through SqlNumber rather than
        /// as quoted strings.
        /// </summary>
        public string ps_PFOJ_UPR1;
        public string ps_PFOJ_UPR2;
        public string ps_PFOJ_UPR3;
        public string ps_PFOJ_UPR4;
        public string ps_PFOJ_UPR5;
        /// <summary>
        /// The DATE_UPR fields are written as quoted text without any parsing, so their format is
        /// whatever the caller supplies.
        /// </summary>
        public string ps_DATE_UPR1;
        public string ps_DATE_UPR2;
        public string ps_DATE_UPR3;
        public string ps_DATE_UPR4;
        public string ps_DATE_UPR5;
        public string ps_PROJ_PROPERTY;
        /// <summary>
        /// Because this defaults to "" rather than null, InseItem writes a cmp_no column with an
        /// empty string unless the caller sets the field to null.
        /// </summary>
        public string ps_cmp_no = "";
        /// <summary>
        /// This log list is handed to every ModifyDB created by this instance, so all calls share
        /// it.
        /// </summary>
        private ArrayList lal_LogData;
        public sub_memo(ArrayList LogData)
        {
            this.lal_LogData = LogData;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal; for example,
        /// O'Neil becomes O''Neil. A null value throws.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the value as a bare invariant-culture number when it parses and otherwise as a
        /// quoted, escaped string. For example, "12.50" gives 12.50 and "1e3" gives 1000, while
        /// "12,5" fails to parse (thousands separators are not allowed) and gives '12,5'.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal ld_value;
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out ld_value))
                return ld_value.ToString(CultureInfo.InvariantCulture);
            return "'" + EscapeSql(value) + "'";
        }

        /// <summary>
        /// WhereStr is added verbatim after " and ", so it must be valid SQL. A blank or
        /// whitespace-only value adds nothing, and a null value throws on Trim.
        /// </summary>
        public DataTable ListItem(string WhereStr, string subcode, string prjcode)
        {
            String ls_strSql;
            ModifyDB lc_ModifyDB;
            DataTable lc_DataTable;

            ls_strSql = "Select * from submemo where projectCode='" + EscapeSql(prjcode.Trim()) + "' and sproj='" + EscapeSql(subcode.Trim()) + "'";
            if (WhereStr.Trim().Length > 0)
                ls_strSql += " and " + WhereStr;
            ls_strSql += " order by sproj";

            lc_ModifyDB = new ModifyDB(prjcode, this.lal_LogData);
            lc_DataTable = lc_ModifyDB.DBList(ls_strSql);
            lc_ModifyDB = null;
            return lc_DataTable;
        }

        /// <summary>
        /// Removes every row that matches the key and returns whatever DBDele reports.
        /// </summary>
        public int DeleItem(string subcode, string prjcode)
        {
            String ls_strSql;
            ModifyDB lc_ModifyDB;
            Int32 li_int;

            ls_strSql = "Delete submemo where projectCode='" + EscapeSql(prjcode.Trim()) + "' and sproj='" + EscapeSql(subcode.Trim()) + "'";
            lc_ModifyDB = new ModifyDB(prjcode, this.lal_LogData);

            li_int = lc_ModifyDB.DBDele(ls_strSql);
            lc_ModifyDB = null;
            return li_int;
        }

        public int InseItem()
        {
            int li_ret = 0;
            String ls_strCount;
            ModifyDB lc_ModifyDB;
            Int32 li_Count;
            String ls_col, ls_val, ls_sql;

            // Counts the rows that match the key first, so a key that already exists is never
            // inserted a second time.
            ls_strCount = "select count(*) from submemo where projectCode='" + EscapeSql(ps_prjcode.Trim()) + "' and sproj='" + EscapeSql(ps_subcode.Trim()) + "'";
            lc_ModifyDB = new ModifyDB(ps_prjcode.Trim(), this.lal_LogData);

            li_Count = lc_ModifyDB.DBCount(ls_strCount);
            if (li_Count == 0)
            {
                // The column list and the value list grow together in the same order, so each
                // value lines up with its column. Every entry, including the last, ends in a
                // comma.
                ls_col = "";
                ls_val = "";
                if (ps_cmp_no != null)
                {
                    ls_col += "cmp_no,";
                    ls_val += "'" + EscapeSql(ps_cmp_no.Trim()) + "',";
                }
                if (ps_prjcode != null)
                {
                    ls_col += "projectCode,";
                    ls_val += "'" + EscapeSql(ps_prjcode.Trim()) + "',";
                }
                if (ps_subcode != null)
                {
                    ls_col += "sproj,";
                    ls_val += "'" + EscapeSql(ps_subcode.Trim()) + "',";
                }
                if (ps_expectdaily != null)
                {
                    ls_col += "expectdaily,";
                    ls_val += "'" + EscapeSql(ps_expectdaily.Trim()) + "',";
                }
                if (ps_factory_id != null)
                {
                    ls_col += "factory_id,";
                    ls_val += "'" + EscapeSql(ps_factory_id.Trim()) + "',";
                }
                if (ps_item1_no != null)
                {
                    ls_col += "item1_no,";
                    ls_val += "'" + EscapeSql(ps_item1_no.Trim()) + "',";
                }
                if (ps_item2_no != null)
                {
                    ls_col += "item2_no,";
                    ls_val += "'" + EscapeSql(ps_item2_no.Trim()) + "',";
                }
                if (ps_loc_no != null)
                {
                    ls_col += "loc_no,";
                    ls_val += "'" + EscapeSql(ps_loc_no.Trim()) + "',";
                }
                // Only an exactly empty string becomes 0. A value of only spaces is not empty at
                // this check, so after Trim it reaches SqlNumber as "" and is written as ''.
                if (ps_PFOJ_UPR1 != null)
                {
                    ls_col += "PFOJ_UPR1,";
                    if (ps_PFOJ_UPR1.ToString().Length == 0)
                        ls_val += "0,";
                    else
                        ls_val += SqlNumber(ps_PFOJ_UPR1.Trim()) + ",";
                }
                if (ps_PFOJ_UPR2 != null)
                {
                    ls_col += "PFOJ_UPR2,";
                    if (ps_PFOJ_UPR2.ToString().Length == 0)
                        ls_val += "0,";
                    else
                        ls_val += SqlNumber(ps_PFOJ_UPR2.Trim()) + ",";
                }
                if (ps_PFOJ_UPR3 != null)
                {
                    ls_col += "PFOJ_UPR3,";
                    if (ps_PFOJ_UPR3.ToString().Length == 0)
                        ls_val += "0,";
                    else
                        ls_val += SqlNumber(ps_PFOJ_UPR3.Trim()) + ",";
                }
                if (ps_PFOJ_UPR4 != null)
                {
                    ls_col += "PFOJ_UPR4,";
                    if (ps_PFOJ_UPR4.ToString().Length == 0)
                        ls_val += "0,";
                    else
                        ls_val += SqlNumber(ps_PFOJ_UPR4.Trim()) + ",";
                }
                if (ps_PFOJ_UPR5 != null)
                {
                    ls_col += "PFOJ_UPR5,";
                    if (ps_PFOJ_UPR5.ToString().Length == 0)
                        ls_val += "0,";
                    else
                        ls_val += SqlNumber(ps_PFOJ_UPR5.Trim()) + ",";
                }
                if (ps_DATE_UPR1 != null)
                {
                    ls_col += "DATE_UPR1,";
                    ls_val += "'" + EscapeSql(ps_DATE_UPR1.Trim()) + "',";
                }
                if (ps_DATE_UPR2 != null)
                {
                    ls_col += "DATE_UPR2,";
                    ls_val += "'" + EscapeSql(ps_DATE_UPR2.Trim()) + "',";
                }
                if (ps_DATE_UPR3 != null)
                {
                    ls_col += "DATE_UPR3,";
                    ls_val += "'" + EscapeSql(ps_DATE_UPR3.Trim()) + "',";
                }
                if (ps_DATE_UPR4 != null)
                {
                    ls_col += "DATE_UPR4,";
                    ls_val += "'" + EscapeSql(ps_DATE_UPR4.Trim()) + "',";
                }
                if (ps_DATE_UPR5 != null)
                {
                    ls_col += "DATE_UPR5,";
                    ls_val += "'" + EscapeSql(ps_DATE_UPR5.Trim()) + "',";
                }
                if (ps_PROJ_PROPERTY != null)
                {
                    ls_col += "PROJ_PROPERTY,";
                    ls_val += "'" + EscapeSql(ps_PROJ_PROPERTY.Trim()) + "',";
                }

                // Substring drops the trailing comma from each list. For example,
                // "projectCode,sproj," becomes "projectCode,sproj". Because ps_prjcode is non-null
                // whenever the count query succeeds, this branch is always taken in practice.
                if (ls_col.Length > 0)
                {
                    ls_sql = "Insert Into submemo (" + ls_col.Substring(0, ls_col.Length - 1) + ") values (" + ls_val.Substring(0, ls_val.Length - 1) + ")";
                    // Returns the result of DBInse on success and -2 when matching rows already
                    // exist.
                    li_ret = lc_ModifyDB.DBInse(ls_sql);
                }
            }
            else
                li_ret = -2;
            lc_ModifyDB = null;
            return li_ret;
        }

        /// <summary>
        /// Writes only the non-null fields to the one row that matches the key. A key with no
        /// matching row, or with more than one, is passed to InseItem instead. With no match the
        /// row is inserted; with more than one match InseItem returns -2. InseItem opens its own
        /// ModifyDB and counts the rows again.
        /// </summary>
        public int UpdItem()
        {
            int li_ret = 0;
            String ls_strCount;
            ModifyDB lc_ModifyDB;
            Int32 li_Count;
            String ls_set, ls_sql;

            ls_strCount = "select count(*) from submemo where projectCode='" + EscapeSql(ps_prjcode.Trim()) + "' and sproj='" + EscapeSql(ps_subcode.Trim()) + "'";
            lc_ModifyDB = new ModifyDB(ps_prjcode.Trim(), this.lal_LogData);
            li_Count = lc_ModifyDB.DBCount(ls_strCount);
            if (li_Count == 1)
            {
                ls_set = "";
                // The key fields and cmp_no are never put in the SET list, so an update cannot
                // move a row to another key or change its cmp_no.
                if (ps_expectdaily != null)
                    ls_set = ls_set + "expectdaily='" + EscapeSql(ps_expectdaily.Trim()) + "',";
                if (ps_factory_id != null)
                    ls_set = ls_set + "factory_id='" + EscapeSql(ps_factory_id.Trim()) + "',";
                if (ps_item1_no != null)
                    ls_set = ls_set + "item1_no='" + EscapeSql(ps_item1_no.Trim()) + "',";
                if (ps_item2_no != null)
                    ls_set = ls_set + "item2_no='" + EscapeSql(ps_item2_no.Trim()) + "',";
                if (ps_loc_no != null)
                    ls_set = ls_set + "loc_no='" + EscapeSql(ps_loc_no.Trim()) + "',";
                // An empty numeric field leaves the column as it is. This differs from InseItem,
                // which writes 0 for an empty numeric field.
                if (ps_PFOJ_UPR1 != null && ps_PFOJ_UPR1.ToString().Length>0)
                    ls_set = ls_set + "PFOJ_UPR1=" + SqlNumber(ps_PFOJ_UPR1.Trim()) + ",";
                if (ps_PFOJ_UPR2 != null && ps_PFOJ_UPR2.ToString().Length > 0)
                    ls_set = ls_set + "PFOJ_UPR2=" + SqlNumber(ps_PFOJ_UPR2.Trim()) + ",";
                if (ps_PFOJ_UPR3 != null && ps_PFOJ_UPR3.ToString().Length > 0)
                    ls_set = ls_set + "PFOJ_UPR3=" + SqlNumber(ps_PFOJ_UPR3.Trim()) + ",";
                if (ps_PFOJ_UPR4 != null && ps_PFOJ_UPR4.ToString().Length > 0)
                    ls_set = ls_set + "PFOJ_UPR4=" + SqlNumber(ps_PFOJ_UPR4.Trim()) + ",";
                if (ps_PFOJ_UPR5 != null && ps_PFOJ_UPR5.ToString().Length > 0)
                    ls_set = ls_set + "PFOJ_UPR5=" + SqlNumber(ps_PFOJ_UPR5.Trim()) + ",";
                if (ps_DATE_UPR1 != null)
                    ls_set = ls_set + "DATE_UPR1='" + EscapeSql(ps_DATE_UPR1.Trim()) + "',";
                if (ps_DATE_UPR2 != null)
                    ls_set = ls_set + "DATE_UPR2='" + EscapeSql(ps_DATE_UPR2.Trim()) + "',";
                if (ps_DATE_UPR3 != null)
                    ls_set = ls_set + "DATE_UPR3='" + EscapeSql(ps_DATE_UPR3.Trim()) + "',";
                if (ps_DATE_UPR4 != null)
                    ls_set = ls_set + "DATE_UPR4='" + EscapeSql(ps_DATE_UPR4.Trim()) + "',";
                if (ps_DATE_UPR5 != null)
                    ls_set = ls_set + "DATE_UPR5='" + EscapeSql(ps_DATE_UPR5.Trim()) + "',";
                if (ps_PROJ_PROPERTY != null)
                    ls_set = ls_set + "PROJ_PROPERTY='" + EscapeSql(ps_PROJ_PROPERTY.Trim()) + "',";
                // When every field is null or empty, no statement is sent and 0 is returned.
                if (ls_set.Length > 0)
                {
                    // The WHERE clause repeats the trimmed, escaped key, so it targets the same
                    // single row that the count query found.
                    ls_sql = "update submemo set " + ls_set.Substring(0, ls_set.Length - 1) + " where projectCode='" + EscapeSql(ps_prjcode.Trim()) + "' and sproj='" + EscapeSql(ps_subcode.Trim()) + "'";
                    li_ret = lc_ModifyDB.DBUpd(ls_sql);
                }
            }
            else
                li_ret = InseItem();
            lc_ModifyDB = null;
            return li_ret;
        }
    }
}
