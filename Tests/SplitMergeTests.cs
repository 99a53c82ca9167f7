/*
 * Checks the VSplit and HMerge transforms and Channel inversion on MariaDB, reusing the Table,
 * Insert, Read and Lines helpers from TransformTests. Each test builds a Channel, poses the
 * logical schema through it and writes rows. It then compares the physical tables, read straight
 * through Db.Query, with the logical tables read back through the channel. Workers builds a shared
 * VSplit fixture that several tests start from. The tests expect Channel.Add to put each new
 * transform in front of the earlier ones, so a chain reads in the reverse of the order it was
 * added.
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
    /// VSplit, HMerge and Channel.InvertChannel on MariaDB.
    /// </summary>
    public class SplitMergeTests
    {
        public SplitMergeTests()
        {
            Db.MySql();
        }

        /// <summary>
        /// Builds a RowConstant from name/value pairs and types every value as a 20-character
        /// string. The array must hold an even count.
        /// </summary>
        static RowConstant Values(params object[] values)
        {
            RowConstant rc = new RowConstant();
            for (int i = 0; i < values.Length; i += 2)
                rc.AddValue((string)values[i], new GString(20), values[i + 1]);
            return rc;
        }

        [Fact]
        public void VSplitStoresOneTableAsTwo()
        {
            // vsr is dropped before vs because the split adds a foreign key from vsr to vs.
            Db.Exec("DROP TABLE IF EXISTS vsr", "DROP TABLE IF EXISTS vs");
            Channel ch = new Channel();
            ch.Add(new VSplit("vs", "vsr", new List<string> { "b" }));
            AddTable at = Table("vs", "id", new Integer(), "a", new GString(20), "b", new GString(20));
            // GetSQL receives a clone, and a new channel is built before the real pose, so the
            // AddTable posed next has not been used before. The generated SQL is expected to link
            // vsr.id to vs.id.
            Assert.Contains("ALTER TABLE vsr ADD CONSTRAINT vsr@id FOREIGN KEY (id) REFERENCES vs (id)", ch.GetSQL(new Transaction(at.Clone())));
            ch = new Channel();
            ch.Add(new VSplit("vs", "vsr", new List<string> { "b" }));
            ch.PoseTransaction(new Transaction(at));
            Transaction t = new Transaction();
            t.Add(Insert("vs", "id", 1, "a", "x", "b", "p"));
            // Row 2 has no b value, so vsr gets no row for id 2, yet reading through the channel
            // still returns that row with an empty b.
            t.Add(Insert("vs", "id", 2, "a", "y"));
            t.Add(Insert("vs", "id", 3, "a", "z", "b", "q"));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "1:x", "2:y", "3:z" }, Lines(Db.Query("SELECT id, a FROM vs")));
            Assert.Equal(new[] { "1:p", "3:q" }, Lines(Db.Query("SELECT id, b FROM vsr")));
            Assert.Equal(new[] { "1:x:p", "2:y:", "3:z:q" }, Lines(Read(ch, "vs", "id", "a", "b")));

            t = new Transaction();
            // Sets a and b on ids 2 and 3. Id 2 had no vsr row, but one with b = r is expected
            // afterwards. The delete's condition is on the split column b, and it removes row 1
            // from both tables.
            Update u = new Update("vs", new[] { "a", "b" }, Values("a", "w", "b", "r"));
            u.AddCondition("id", Condition.NewCondition(ConditionType.GE, 2));
            t.Add(new Command(u));
            Delete d = new Delete("vs");
            d.AddCondition("b", Condition.NewCondition(ConditionType.EQ, "p"));
            t.Add(new Command(d));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "2:w:r", "3:w:r" }, Lines(Read(ch, "vs", "id", "a", "b")));
            Assert.Equal(new[] { "2:r", "3:r" }, Lines(Db.Query("SELECT id, b FROM vsr")));

            Command c = new Command();
            TableRef tr = new TableRef("vs", c.nextTableAlias("vs"));
            tr.AddColumn("id", "id", new Integer());
            tr.AddColumn("b", "b", new GString(20));
            // The filter names its column with the query alias prefix, and a query that exposes
            // only id and b is answered from the split tables.
            c.root = new Filter(tr, new[] { tr.Alias + ".id" }, new[] { Condition.NewCondition(ConditionType.EQ, 3) });
            Assert.Equal(new[] { "3:r" }, Lines(ch.PoseQueryCommand(c).Tables[0]));
        }

        /// <summary>
        /// worker(wid, wname, city, phone) stored as worker(wid, wname) and workerinfo(wid, city, phone).
        /// </summary>
        static Channel Workers()
        {
            // Drops workerinfo before worker, and wstage as well, so every test starts from the
            // same three workers. Bob has a city but no phone.
            Db.Exec("DROP TABLE IF EXISTS workerinfo", "DROP TABLE IF EXISTS worker", "DROP TABLE IF EXISTS wstage");
            Channel ch = new Channel();
            ch.Add(new VSplit("worker", "workerinfo", new List<string> { "city", "phone" }));
            ch.PoseTransaction(new Transaction(Table("worker", "wid", new Integer(), "wname", new GString(20), "city", new GString(20), "phone", new GString(20))));
            Transaction t = new Transaction();
            t.Add(Insert("worker", "wid", 1, "wname", "ann", "city", "oslo", "phone", "333"));
            t.Add(Insert("worker", "wid", 2, "wname", "bob", "city", "oslo"));
            t.Add(Insert("worker", "wid", 3, "wname", "cy", "city", "rome", "phone", "555"));
            ch.PoseTransaction(t);
            return ch;
        }

        [Fact]
        public void VSplitFiltersOnASplitColumnUnderTheQueryAlias()
        {
            Channel ch = Workers();
            Command c = new Command();
            TableRef tr = new TableRef("worker", c.nextTableAlias("worker"));
            foreach (string col in new[] { "wid", "wname", "phone" }) tr.AddColumn(col, col, new GString(20));
            // phone lives in workerinfo, yet the filter is written on the logical table under the
            // query's alias.
            c.root = new Filter(tr, new[] { tr.Alias + ".phone" }, new[] { Condition.NewCondition(ConditionType.EQ, "333") });
            Assert.Equal(new[] { "1:ann:333" }, Lines(ch.PoseQueryCommand(c).Tables[0]));
        }

        [Fact]
        public void VSplitUpdateSetsBothTablesOnTheRowsThatMetTheCondition()
        {
            Channel ch = Workers();
            // The condition is on city, a workerinfo column, while wname lives in worker. Ann and
            // Bob both match oslo and are expected to change in both tables, and Bob's phone stays
            // empty.
            Update u = new Update("worker", new[] { "wname", "city" }, Values("wname", "ANN", "city", "bergen"));
            u.AddCondition("city", Condition.NewCondition(ConditionType.EQ, "oslo"));
            ch.PoseQueryCommand(new Command(u));
            Assert.Equal(new[] { "1:ANN:bergen:333", "2:ANN:bergen:", "3:cy:rome:555" }, Lines(Read(ch, "worker", "wid", "wname", "city", "phone")));
        }

        [Fact]
        public void VSplitInsertsTheRowsOfAQueryWithOtherColumnNames()
        {
            Channel ch = Workers();
            Db.Exec("CREATE TABLE wstage (sid int, sname varchar(20), sphone varchar(20))", "INSERT INTO wstage VALUES (4, 'dan', '444'), (5, 'eve', NULL)");
            Command c = new Command();
            TableRef tr = new TableRef("wstage", c.nextTableAlias("wstage"));
            // Each AddColumn maps a wstage column to the name the Insert uses, so sid, sname and
            // sphone arrive as wid, wname and phone.
            tr.AddColumn("sid", "wid", new Integer());
            tr.AddColumn("sname", "wname", new GString(20));
            tr.AddColumn("sphone", "phone", new GString(20));
            c.root = new Insert("worker", new List<string> { "wid", "wname", "phone" }, tr);
            ch.PoseQueryCommand(c);
            // Skip(3) drops the three seeded workers, whose lines sort first by id. Eve has
            // neither city nor phone and is expected to get no workerinfo row, while Bob keeps his
            // row with an empty phone.
            Assert.Equal(new[] { "4:dan:444", "5:eve:" }, Lines(Read(ch, "worker", "wid", "wname", "phone")).Skip(3));
            Assert.Equal(new[] { "1:333", "2:", "3:555", "4:444" }, Lines(Db.Query("SELECT wid, phone FROM workerinfo")));
        }

        [Fact]
        public void HMergeStoresTwoTablesAsOne()
        {
            Db.Exec("DROP TABLE IF EXISTS hm");
            Channel ch = new Channel();
            // cat and dog are stored together in hm, whose kind column records the source table.
            // cat has no bark column, so its row has an empty bark, and id 1 can exist once for
            // each kind.
            ch.Add(new HMerge(new List<string> { "cat", "dog" }, "hm", "kind"));
            Transaction t = new Transaction();
            t.Add(new Command(Table("cat", "id", new Integer(), "name", new GString(20))));
            t.Add(new Command(Table("dog", "id", new Integer(), "name", new GString(20), "bark", new GString(20))));
            ch.PoseTransaction(t);
            t = new Transaction();
            t.Add(Insert("cat", "id", 1, "name", "tom"));
            t.Add(Insert("dog", "id", 1, "name", "rex", "bark", "woof"));
            t.Add(Insert("dog", "id", 2, "name", "fido", "bark", "yap"));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "1:rex:woof:dog", "1:tom::cat", "2:fido:yap:dog" }, Lines(Db.Query("SELECT id, name, bark, kind FROM hm")));
            Assert.Equal(new[] { "1:tom" }, Lines(Read(ch, "cat", "id", "name")));

            t = new Transaction();
            // The update and delete on dog must touch only rows of kind dog, and cat's row with
            // the same id 1 is expected to stay unchanged.
            Update u = new Update("dog", new[] { "name" }, Values("name", "max"));
            u.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 1));
            t.Add(new Command(u));
            Delete d = new Delete("dog");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 2));
            t.Add(new Command(d));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "1:max:woof" }, Lines(Read(ch, "dog", "id", "name", "bark")));
            Assert.Equal(new[] { "1:tom" }, Lines(Read(ch, "cat", "id", "name")));
        }

        static List<string> Chain(Channel ch)
        {
            // Lists the type attribute of each top-level element of the channel's XML, in document
            // order.
            return ch.ToXDocument().Root.Elements().Select(e => (string)e.Attribute("type")).ToList();
        }

        [Fact]
        public void InvertChannelGivesTheInversesInReverseOrder()
        {
            Channel ch = new Channel();
            ch.Add(new VMerge("il", "ir"));
            ch.Add(new HSplit("ih", "kind"));
            Transaction t = new Transaction();
            t.Add(new Command(Table("il", "id", new Integer(), "a", new GString(20))));
            t.Add(new Command(Table("ir", "id", new Integer(), "b", new GString(20))));
            ForeignKey fk = new ForeignKey("ir", "il");
            fk.AddColumn("id", "id");
            t.Add(new Command(fk));
            t.Add(new Command(Table("ih", "id", new Integer(), "kind", new Enumerated(new[] { "iha", "ihb" }))));
            // The schema is posed with an empty provider before inverting. Each inverse is
            // expected in reverse order, so HSplit, VMerge inverts to VSplit, HMerge, and
            // inverting twice gives the original types back.
            ch.PoseTransactionWithEmptyProvider(t);
            Channel inv = Channel.InvertChannel(ch);
            Assert.Equal(new[] { "HSplit", "VMerge" }, Chain(ch));
            Assert.Equal(new[] { "VSplit", "HMerge" }, Chain(inv));
            Assert.Equal(new[] { "HSplit", "VMerge" }, Chain(Channel.InvertChannel(inv)));

            Db.Exec("DROP TABLE IF EXISTS ir", "DROP TABLE IF EXISTS il", "DROP TABLE IF EXISTS ih");
            t = new Transaction();
            // The inverse channel is given the merged view, where il holds both a and b and iha
            // and ihb are separate tables. Its VSplit is expected to store b back in ir, and its
            // HMerge to write both element tables into ih with kind naming each row's table.
            t.Add(new Command(Table("il", "id", new Integer(), "a", new GString(20), "b", new GString(20))));
            t.Add(new Command(Table("iha", "id", new Integer())));
            t.Add(new Command(Table("ihb", "id", new Integer())));
            inv.PoseTransaction(t);
            t = new Transaction();
            t.Add(Insert("il", "id", 1, "a", "x", "b", "y"));
            t.Add(Insert("iha", "id", 5));
            t.Add(Insert("ihb", "id", 6));
            inv.PoseTransaction(t);
            Assert.Equal(new[] { "1:x" }, Lines(Db.Query("SELECT id, a FROM il")));
            Assert.Equal(new[] { "1:y" }, Lines(Db.Query("SELECT id, b FROM ir")));
            Assert.Equal(new[] { "5:iha", "6:ihb" }, Lines(Db.Query("SELECT id, kind FROM ih")));
        }

        [Fact]
        public void SplitAndMergeRoundTripThroughXml()
        {
            Channel ch = new Channel();
            ch.Add(new VSplit("l", "r", new List<string> { "b", "c" }));
            ch.Add(new HMerge(new List<string> { "x", "y" }, "h", "k"));
            XDocument doc = ch.ToXDocument();
            // Reading the XML back keeps the chain order, and serialising the result again is
            // expected to give identical text.
            Assert.Equal(new[] { "HMerge", "VSplit" }, Chain(Channel.FromXDocument(doc)));
            Assert.Equal(doc.ToString(), Channel.FromXDocument(doc).ToXDocument().ToString());
        }
    }
}
