/*
 * Runs the Pivot, Unpivot and Apply transforms through a Channel, mostly against MariaDB, and
 * checks both the physical rows stored and the logical rows read back. A typical test drops its
 * table, adds one transform to a new Channel, poses an AddTable transaction, and inserts rows
 * built with Row. It then queries the server directly through Db.Query or queries through the
 * channel with Read or PoseQueryCommand, and compares the rows as colon-joined strings from Lines.
 * Two tests switch to PostgreSQL through OnPostgres over hand-made tables, and one tests the
 * generated SQL with the static SqlProvider set to Access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using GuavaData;
using GuavaData.Domain;
using Xunit;
using GString = GuavaData.Domain.String;
using static BackEnd.Tests.TransformTests;

namespace BackEnd.Tests
{
    /// <summary>
    /// Pivot, Unpivot and Apply on MariaDB.
    /// </summary>
    public class PivotApplyTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this points Db at MariaDB before every
        /// test.
        /// </summary>
        public PivotApplyTests()
        {
            Db.MySql();
        }

        /// <summary>
        /// values alternates column name and value. The domain follows the runtime type: int gives
        /// Integer, bool gives Boolean, and anything else, null included, gives String(20). For
        /// example, Row("pv", "id", 1, "att", "red") types id as Integer and att as String(20).
        /// </summary>
        static Command Row(string table, params object[] values)
        {
            RowConstant rc = new RowConstant();
            List<string> cols = new List<string>();
            for (int i = 0; i < values.Length; i += 2)
            {
                cols.Add((string)values[i]);
                rc.AddValue((string)values[i], values[i + 1] is int ? (Domain)new Integer() : values[i + 1] is bool ? (Domain)new GuavaData.Domain.Boolean() : new GString(20), values[i + 1]);
            }
            return new Command(new Insert(table, cols, rc));
        }

        [Fact]
        public void PivotStoresAttributeRowsAsColumns()
        {
            // Dropping first lets each run start from an empty physical table.
            Db.Exec("DROP TABLE IF EXISTS pv");
            Channel ch = new Channel();
            ch.Add(new Pivot("pv", "att", "val"));
            AddTable at = new AddTable("pv");
            at.AddColumn("id", new Integer(), true);
            // The enumerated values red and blue become physical columns, as the direct query
            // below shows.
            at.AddColumn("att", new Enumerated(new[] { "red", "blue" }), true);
            at.AddColumn("val", new GString(20), false);
            ch.PoseTransaction(new Transaction(at));
            Transaction t = new Transaction();
            t.Add(Row("pv", "id", 1, "att", "red", "val", "r1"));
            t.Add(Row("pv", "id", 1, "att", "blue", "val", "b1"));
            t.Add(Row("pv", "id", 2, "att", "blue", "val", "b2"));
            ch.PoseTransaction(t);
            // One physical row per id: id 2 has no red value, so that cell is empty.
            Assert.Equal(new[] { "1:r1:b1", "2::b2" }, Lines(Db.Query("SELECT id, red, blue FROM pv")));
            // Reading through the channel gives the attribute rows back, one for each non-empty
            // cell.
            Assert.Equal(new[] { "1:blue:b1", "1:red:r1", "2:blue:b2" }, Lines(Read(ch, "pv", "id", "att", "val")));

            // AddElement adds green to the enumeration, so a green value can then be inserted for
            // id 2.
            ch.PoseTransaction(new Transaction(new AddElement("pv", "att", "green")));
            ch.PoseQueryCommand(Row("pv", "id", 2, "att", "green", "val", "g2"));
            Delete d = new Delete("pv");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 1));
            d.AddCondition("att", Condition.NewCondition(ConditionType.EQ, "red"));
            // Deleting by both id and att clears only the red value of id 1 and keeps its blue
            // value.
            ch.PoseQueryCommand(new Command(d));
            Assert.Equal(new[] { "1:blue:b1", "2:blue:b2", "2:green:g2" }, Lines(Read(ch, "pv", "id", "att", "val")));
        }

        [Fact]
        public void UnpivotStoresWideRowsAsAttributeRows()
        {
            Db.Exec("DROP TABLE IF EXISTS up");
            Channel ch = new Channel();
            ch.Add(new Unpivot("up", "att", "val"));
            AddTable at = new AddTable("up");
            at.AddColumn("id", new Integer(), true);
            at.AddColumn("c1", new GString(10), false);
            at.AddColumn("c2", new GString(20), false);
            ch.PoseTransaction(new Transaction(at));
            Transaction t = new Transaction();
            t.Add(Row("up", "id", 1, "c1", "a", "c2", "b"));
            // The null c2 gets no physical row, which is why only three attribute rows are stored
            // below.
            t.Add(Row("up", "id", 2, "c1", "c", "c2", null));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "1:c1:a", "1:c2:b", "2:c1:c" }, Lines(Db.Query("SELECT id, att, val FROM up")));
            // val takes the wider of the folded types, 20 characters. MariaDB reports varchar, so
            // the text is rewritten before it is compared.
            Assert.Equal("nvarchar(20)", Db.Query("SELECT column_type FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'up' AND column_name = 'val'").Rows[0][0].ToString().Replace("varchar", "nvarchar"));
            // Reading back rebuilds the wide rows, and the missing c2 of id 2 comes back empty.
            Assert.Equal(new[] { "1:a:b", "2:c:" }, Lines(Read(ch, "up", "id", "c1", "c2")));
        }

        [Fact]
        public void ApplyStoresFlagsAsABitMask()
        {
            Db.Exec("DROP TABLE IF EXISTS ap");
            Channel ch = new Channel();
            // The three booleans are stored as one packed integer column through BitMask(3).
            ch.Add(new Apply("ap", new List<string> { "f1", "f2", "f3" }, new List<string> { "packed" }, new BitMask(3)));
            AddTable at = new AddTable("ap");
            at.AddColumn("id", new Integer(), true);
            at.AddColumn("f1", new GuavaData.Domain.Boolean(), false);
            at.AddColumn("f2", new GuavaData.Domain.Boolean(), false);
            at.AddColumn("f3", new GuavaData.Domain.Boolean(), false);
            ch.PoseTransaction(new Transaction(at));
            Transaction t = new Transaction();
            t.Add(Row("ap", "id", 1, "f1", true, "f2", false, "f3", true));
            t.Add(Row("ap", "id", 2, "f1", false, "f2", true, "f3", false));
            ch.PoseTransaction(t);
            // id 1 packs true, false, true to 1 + 4 = 5, and id 2 packs false, true, false to 2.
            Assert.Equal(new[] { "1:5", "2:2" }, Lines(Db.Query("SELECT id, packed FROM ap")));
            Command c = new Command();
            TableRef tr = new TableRef("ap", c.nextTableAlias("ap"));
            tr.AddColumn("id", "id", new Integer());
            foreach (string f in new[] { "f1", "f2", "f3" }) tr.AddColumn(f, f, new GuavaData.Domain.Boolean());
            c.root = tr;
            // The query asks for the three logical inputs, so the channel unpacks the mask into
            // booleans.
            DataTable result = ch.PoseQueryCommand(c).Tables[0];
            // Convert.ToInt32 turns each boolean into 0 or 1 whatever type the provider returns,
            // and the strings are sorted before comparing.
            Assert.Equal(new[] { "1:1:0:1", "2:0:1:0" }, result.Rows.Cast<DataRow>()
                .Select(r => r["id"] + ":" + Convert.ToInt32(r["f1"]) + ":" + Convert.ToInt32(r["f2"]) + ":" + Convert.ToInt32(r["f3"])).OrderBy(s => s));
        }

        static Condition Eq(object value)
        {
            return Condition.NewCondition(ConditionType.EQ, value);
        }

        [Fact]
        public void PivotReadsOnlyTheRowsAFilterKeeps()
        {
            Db.Exec("DROP TABLE IF EXISTS reading");
            Channel ch = new Channel();
            ch.Add(new Pivot("reading", "kind", "value"));
            ch.PoseTransaction(new Transaction(TransformTests.Table("reading", "sensor", new Integer(), "kind", new Enumerated(new[] { "temp", "hum", "wind" }), "value", new GString(20))));
            Transaction t = new Transaction();
            t.Add(Row("reading", "sensor", 11, "kind", "temp", "value", "20"));
            t.Add(Row("reading", "sensor", 11, "kind", "hum", "value", "50"));
            t.Add(Row("reading", "sensor", 12, "kind", "wind", "value", "7"));
            ch.PoseTransaction(t);
            Command c = new Command();
            TableRef tr = new TableRef("reading", c.nextTableAlias("reading"));
            tr.AddColumn("sensor", "sensor", new Integer());
            tr.AddColumn("kind", "kind", new GString(20));
            tr.AddColumn("value", "value", new GString(20));
            // Filter pairs each column name with a condition by position; only sensor 11 is kept,
            // so the wind row of sensor 12 drops out.
            c.root = new Filter(tr, new[] { "sensor" }, new[] { Eq(11) });
            Assert.Equal(new[] { "11:hum:50", "11:temp:20" }, Lines(ch.PoseQueryCommand(c).Tables[0]));
        }

        /// <summary>
        /// profile(uid, nick, town, age) stored as attribute rows profile(uid, field, content).
        /// </summary>
        static Channel Profiles()
        {
            Db.Exec("DROP TABLE IF EXISTS profile");
            Channel ch = new Channel();
            ch.Add(new Unpivot("profile", "field", "content"));
            ch.PoseTransaction(new Transaction(TransformTests.Table("profile", "uid", new Integer(), "nick", new GString(20), "town", new GString(20), "age", new Integer())));
            Transaction t = new Transaction();
            // uid 1 has no town and uid 2 has no age, so no attribute rows exist for those cells.
            t.Add(Row("profile", "uid", 1, "nick", "lou", "age", 30));
            t.Add(Row("profile", "uid", 2, "nick", "max", "town", "oslo"));
            ch.PoseTransaction(t);
            return ch;
        }

        [Fact]
        public void UnpivotUpdateSetsAnEmptyColumn()
        {
            Channel ch = Profiles();
            // uid 1 has no stored town row, yet after the update it reads as "bergen", so the
            // update adds the value.
            Update u = new Update("profile", new[] { "town" }, new RowConstant(new[] { "town" }, new Domain[] { new GString(20) }, new object[] { "bergen" }));
            u.AddCondition("uid", Eq(1));
            ch.PoseQueryCommand(new Command(u));
            Assert.Equal(new[] { "1:lou:bergen:30", "2:max:oslo:" }, Lines(Read(ch, "profile", "uid", "nick", "town", "age")));
        }

        [Fact]
        public void UnpivotDeletesAndUpdatesByAFoldedColumn()
        {
            Channel ch = Profiles();
            Update u = new Update("profile", new[] { "nick", "age" }, new RowConstant(new[] { "nick", "age" }, new Domain[] { new GString(20), new Integer() }, new object[] { "MAX", 40 }));
            // The condition is on nick, a folded column stored as an attribute row rather than a
            // physical column.
            u.AddCondition("nick", Eq("max"));
            ch.PoseQueryCommand(new Command(u));
            Delete d = new Delete("profile");
            d.AddCondition("nick", Eq("lou"));
            // Deleting by nick "lou" removes every attribute row of uid 1, so only uid 2 remains,
            // now with nick MAX and age 40.
            ch.PoseQueryCommand(new Command(d));
            Assert.Equal(new[] { "2:MAX:oslo:40" }, Lines(Read(ch, "profile", "uid", "nick", "town", "age")));
        }

        /// <summary>
        /// On PostgreSQL the physical table is laid by hand and the logical one passed through the
        /// channel alone; the server functions come from GuavaData/postgres.sql.
        /// </summary>
        static Channel OnPostgres(Transform tf, AddTable logical, params string[] sql)
        {
            Db.Postgres();
            Db.Exec("DROP TABLE IF EXISTS " + logical.Table);
            // The hand-made table must already have the stored layout that the transform expects.
            Db.Exec(sql);
            Channel ch = new Channel();
            ch.Add(tf);
            ch.PoseTransactionWithEmptyProvider(new Transaction(logical));
            return ch;
        }

        [Fact]
        public void PivotReadsFilteredByKeyOnPostgres()
        {
            Channel ch = OnPostgres(new Pivot("reading", "metric", "amount"),
                TransformTests.Table("reading", "sensor", new Integer(), "metric", new Enumerated(new[] { "temp", "hum", "wind" }), "amount", new GString(20)),
                "CREATE TABLE reading (sensor int PRIMARY KEY, temp varchar(20), hum varchar(20), wind varchar(20))",
                "INSERT INTO reading VALUES (11, '21.5', NULL, '3'), (12, NULL, '80', NULL)");
            Command c = new Command();
            TableRef tr = new TableRef("reading", c.nextTableAlias("reading"));
            tr.AddColumn("sensor", "sensor", new Integer());
            tr.AddColumn("metric", "metric", new GString(20));
            tr.AddColumn("amount", "amount", new GString(20));
            // Here the filter column is qualified with the table alias. Sensor 11's null hum gives
            // no logical row, so only temp and wind come back.
            c.root = new Filter(tr, new[] { tr.Alias + ".sensor" }, new[] { Eq(11) });
            Assert.Equal(new[] { "11:temp:21.5", "11:wind:3" }, Lines(ch.PoseQueryCommand(c).Tables[0]));
        }

        [Fact]
        public void UnpivotReadsEachValueIntoItsColumnOnPostgres()
        {
            Channel ch = OnPostgres(new Unpivot("profile", "field", "content"),
                TransformTests.Table("profile", "uid", new Integer(), "nick", new GString(20), "town", new GString(20), "age", new Integer()),
                "CREATE TABLE profile (uid int, field varchar(20), content varchar(20))",
                "INSERT INTO profile VALUES (100, 'nick', 'kit'), (100, 'town', 'riga'), (100, 'age', '31'), (101, 'nick', 'lou'), (101, 'age', '45'), (102, 'town', 'oslo')");
            Assert.Equal(new[] { "100:kit:riga:31", "101:lou::45", "102::oslo:" }, Lines(Read(ch, "profile", "uid", "nick", "town", "age")));
            // Rows deleted straight from the physical table vanish from the next channel read, so
            // reads reflect the current stored rows.
            Db.Exec("DELETE FROM profile WHERE field = 'age'");
            Assert.Equal(new[] { "100:kit:riga:", "101:lou::", "102::oslo:" }, Lines(Read(ch, "profile", "uid", "nick", "town", "age")));
        }

        [Fact]
        public void AccessReadsTheUnpivotedRowsUnderSquareAliases()
        {
            Channel ch = new Channel();
            ch.Add(new Unpivot("acc", "att", "val"));
            ch.PoseTransactionWithEmptyProvider(new Transaction(TransformTests.Table("acc", "id", new Integer(), "c1", new GString(10))));
            // Provider is static and shared, so the finally block below restores MySQL for the
            // tests that follow.
            SqlProvider.Provider = SqlProvider.ACCESS_PROVIDER;
            try
            {
                // With the Access provider, column aliases are written in square brackets.
                Assert.Contains(".att AS [att]", ch.GetSQL(new Transaction(new TableRef("acc", "acc_1"))));
            }
            finally
            {
                SqlProvider.Provider = SqlProvider.MYSQL_PROVIDER;
            }
        }

        /// <summary>
        /// perm(pid, canread, canwrite, canexec) stored as perm(pid, mask) through BitMask(3).
        /// </summary>
        static Channel Perms()
        {
            Db.Exec("DROP TABLE IF EXISTS perm");
            Channel ch = new Channel();
            ch.Add(new Apply("perm", new List<string> { "canread", "canwrite", "canexec" }, new List<string> { "mask" }, new BitMask(3)));
            ch.PoseTransaction(new Transaction(TransformTests.Table("perm", "pid", new Integer(), "canread", new GuavaData.Domain.Boolean(), "canwrite", new GuavaData.Domain.Boolean(), "canexec", new GuavaData.Domain.Boolean())));
            Transaction t = new Transaction();
            t.Add(Row("perm", "pid", 1, "canread", true, "canwrite", false, "canexec", true));
            t.Add(Row("perm", "pid", 2, "canread", false, "canwrite", true, "canexec", false));
            // The stored masks are 5 for pid 1, 2 for pid 2 and 0 for pid 3.
            t.Add(Row("perm", "pid", 3, "canread", false, "canwrite", false, "canexec", false));
            ch.PoseTransaction(t);
            return ch;
        }

        static List<string> Flags(Channel ch, params string[] columns)
        {
            Command c = new Command();
            TableRef tr = new TableRef("perm", c.nextTableAlias("perm"));
            // pid is read as Integer and every other column as Boolean.
            foreach (string col in columns) tr.AddColumn(col, col, col == "pid" ? (Domain)new Integer() : new GuavaData.Domain.Boolean());
            c.root = tr;
            // Each row becomes its values as 0 or 1 in the order the columns were asked for, and
            // the lines are sorted.
            return ch.PoseQueryCommand(c).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(":", columns.Select(col => Convert.ToInt32(r[col])))).OrderBy(s => s).ToList();
        }

        [Fact]
        public void ApplyReadsSomeInputsInTheQueryOrder()
        {
            // Asking for canexec before canread gives that order: pid 1 has both set, and pids 2
            // and 3 have neither.
            Assert.Equal(new[] { "1:1:1", "2:0:0", "3:0:0" }, Flags(Perms(), "pid", "canexec", "canread"));
        }

        [Fact]
        public void ApplyUpdatesSomeInputs()
        {
            Channel ch = Perms();
            Update u = new Update("perm", new[] { "canread" }, new RowConstant(new[] { "canread" }, new Domain[] { new GuavaData.Domain.Boolean() }, new object[] { true }));
            u.AddCondition("pid", Eq(2));
            ch.PoseQueryCommand(new Command(u));
            // Setting canread for pid 2 turns mask 2 into 2 + 1 = 3; the other masks stay 5 and 0.
            Assert.Equal(new[] { "1:5", "2:3", "3:0" }, Lines(Db.Query("SELECT pid, mask FROM perm")));
        }

        [Fact]
        public void ApplyDeletesAndUpdatesByAnInput()
        {
            Channel ch = Perms();
            Delete d = new Delete("perm");
            d.AddCondition("canexec", Eq(true));
            // Only pid 1's mask (5) has the canexec bit 4 set, so only that row is deleted.
            ch.PoseQueryCommand(new Command(d));
            Update u = new Update("perm", new[] { "canexec" }, new RowConstant(new[] { "canexec" }, new Domain[] { new GuavaData.Domain.Boolean() }, new object[] { true }));
            u.AddCondition("canwrite", Eq(true));
            ch.PoseQueryCommand(new Command(u));
            // pid 2 has canwrite set, so its mask goes from 2 to 2 + 4 = 6; pid 3 has no canwrite
            // and stays 0.
            Assert.Equal(new[] { "2:6", "3:0" }, Lines(Db.Query("SELECT pid, mask FROM perm")));
        }

        [Fact]
        public void PivotUnpivotAndApplyRoundTripAndInvert()
        {
            Channel ch = new Channel();
            ch.Add(new Pivot("p", "a", "v"));
            ch.Add(new Unpivot("u", "a", "v"));
            ch.Add(new Apply("t", new List<string> { "x", "y" }, new List<string> { "m" }, new BitMask(2)));
            XDocument doc = ch.ToXDocument();
            // Writing the channel to XML and reading it back must give the same XML.
            Assert.Equal(doc.ToString(), Channel.FromXDocument(doc).ToXDocument().ToString());
            XDocument inv = Channel.InvertChannel(ch).ToXDocument();
            // Inverting keeps the order of the transforms but swaps Pivot and Unpivot, and Apply
            // stays Apply.
            Assert.Equal(new[] { "Unpivot", "Pivot", "Apply" }, inv.Root.Elements().Select(e => (string)e.Attribute("type")));
            XElement apply = inv.Root.Elements().Last();
            Assert.Equal(new[] { "m" }, apply.Elements("Input").Select(e => e.Value));
            // The inverted Apply takes the packed m as its input and uses ReverseBitMask as its
            // function.
            Assert.Equal("GuavaData.Function.ReverseBitMask", (string)apply.Element("Function").Attribute("type"));
        }
    }
}
