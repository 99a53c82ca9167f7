/*
 * Runs channels holding VMerge, HSplit, Audit and Adorn against MariaDB and checks both views of
 * the data: the physical tables, read with Db.Query, and the logical tables, read back through the
 * channel. The internal helpers build AddTable commands, single-row inserts and full-table reads
 * from name/value pairs and turn result tables into sorted lines; the split and merge tests reuse
 * them too. Further tests cover XML round trips of channels and operators, and how Add, AddToEnd
 * and RemoveLastTransform edit a chain that ends in a SqlProvider.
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

namespace BackEnd.Tests
{
    /// <summary>
    /// The first commit's transforms in a channel on MariaDB.
    /// </summary>
    public class TransformTests
    {
        public TransformTests()
        {
            Db.MySql();
        }

        /// <summary>
        /// Adds columns from name/domain pairs. The third argument is true only for the first
        /// column, which these tests use as the key.
        /// </summary>
        internal static AddTable Table(string name, params object[] columns)
        {
            AddTable at = new AddTable(name);
            for (int i = 0; i < columns.Length; i += 2)
                at.AddColumn((string)columns[i], (Domain)columns[i + 1], i == 0);
            return at;
        }

        /// <summary>
        /// Builds a one-row Insert from name/value pairs. An int value gets an Integer domain, and
        /// every other value gets a 20-character string.
        /// </summary>
        internal static Command Insert(string table, params object[] values)
        {
            RowConstant rc = new RowConstant();
            List<string> cols = new List<string>();
            for (int i = 0; i < values.Length; i += 2)
            {
                cols.Add((string)values[i]);
                rc.AddValue((string)values[i], values[i + 1] is int ? (Domain)new Integer() : new GString(20), values[i + 1]);
            }
            return new Command(new Insert(table, cols, rc));
        }

        /// <summary>
        /// Reads the named columns of a logical table through the channel. Only a column called id
        /// is typed Integer.
        /// </summary>
        internal static DataTable Read(Channel ch, string table, params string[] columns)
        {
            Command c = new Command();
            TableRef tr = new TableRef(table, c.nextTableAlias(table));
            foreach (string col in columns) tr.AddColumn(col, col, col == "id" ? (Domain)new Integer() : new GString(20));
            c.root = tr;
            return ch.PoseQueryCommand(c).Tables[0];
        }

        internal static List<string> Lines(DataTable t)
        {
            // Joins each row's values with colons and sorts the lines, so a null prints as an
            // empty field, as in 2:y: for a row whose b is null.
            return t.Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray.Select(o => o.ToString()))).OrderBy(s => s).ToList();
        }

        static Channel VMergeChannel()
        {
            // VMerge keeps vright's columns in vleft, joined by the foreign key from vright.id to
            // vleft.id declared in the same transaction.
            Db.Exec("DROP TABLE IF EXISTS vleft", "DROP TABLE IF EXISTS vright");
            Channel ch = new Channel();
            ch.Add(new VMerge("vleft", "vright"));
            Transaction t = new Transaction();
            t.Add(new Command(Table("vleft", "id", new Integer(), "a", new GString(20))));
            t.Add(new Command(Table("vright", "id", new Integer(), "b", new GString(20))));
            ForeignKey fk = new ForeignKey("vright", "vleft");
            fk.AddColumn("id", "id");
            t.Add(new Command(fk));
            ch.PoseTransaction(t);
            return ch;
        }

        [Fact]
        public void VMergeStoresTheRightTableInTheLeft()
        {
            Channel ch = VMergeChannel();
            Transaction t = new Transaction();
            t.Add(Insert("vleft", "id", 1, "a", "x"));
            t.Add(Insert("vleft", "id", 2, "a", "y"));
            t.Add(Insert("vright", "id", 1, "b", "r"));
            ch.PoseTransaction(t);
            // Row 2 has no vright row, so its b is null in vleft, and reading vright through the
            // channel returns only id 1.
            Assert.Equal(new[] { "1:x:r", "2:y:" }, Lines(Db.Query("SELECT id, a, b FROM vleft")));
            Assert.Equal(new[] { "1:r" }, Lines(Read(ch, "vright", "id", "b")));
            Assert.Equal(new[] { "1:x", "2:y" }, Lines(Read(ch, "vleft", "id", "a")));
            // vsrc supplies b for id 2, which the insert into vright is expected to place on
            // vleft's existing row 2.
            Db.Exec("DROP TABLE IF EXISTS vsrc", "CREATE TABLE vsrc (id int, b varchar(20))", "INSERT INTO vsrc VALUES (2, 's')");
            Command q = new Command();
            TableRef src = new TableRef("vsrc", q.nextTableAlias("vsrc"));
            src.AddColumn("id", "id", new Integer());
            src.AddColumn("b", "b", new GString(20));
            q.root = new Insert("vright", new List<string> { "id", "b" }, src);
            ch.PoseQueryCommand(q);
            Assert.Equal(new[] { "1:x:r", "2:y:s" }, Lines(Db.Query("SELECT id, a, b FROM vleft")));

            Delete d = new Delete("vright");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 1));
            // Deleting from vright only clears b on vleft's row 1, and the row and its a value
            // remain.
            ch.PoseQueryCommand(new Command(d));
            Assert.Equal(new[] { "1:x:", "2:y:s" }, Lines(Db.Query("SELECT id, a, b FROM vleft")));
            Assert.Equal(new[] { "2:s" }, Lines(Read(ch, "vright", "id", "b")));

            // Key domains are compared column by column, whatever the right table's column order.
            Channel keyed = new Channel();
            keyed.Add(new VMerge("el", "er"));
            AddTable er = new AddTable("er");
            er.AddColumn("b", new Enumerated(new[] { "z" }), false);
            er.AddColumn("id", new Enumerated(new[] { "p" }), true);
            ForeignKey efk = new ForeignKey("er", "el");
            efk.AddColumn("id", "id");
            Transaction et = new Transaction(Table("el", "id", new Enumerated(new[] { "p", "q" }), "a", new GString(20)));
            et.Add(new Command(er));
            et.Add(new Command(efk));
            // Nothing further is asserted, so posing the keyed schema only has to complete without
            // throwing.
            keyed.PoseTransactionWithEmptyProvider(et);
        }

        [Fact]
        public void HSplitSendsRowsToTheTableOfTheirElement()
        {
            // hsa and hsb are the element names of kind. Each row is stored in the table its kind
            // value names, and reading hs through the channel gives kind back from that table.
            Db.Exec("DROP TABLE IF EXISTS hsa", "DROP TABLE IF EXISTS hsb");
            Channel ch = new Channel();
            ch.Add(new HSplit("hs", "kind"));
            ch.PoseTransaction(new Transaction(Table("hs", "id", new Integer(), "name", new GString(20), "kind", new Enumerated(new[] { "hsa", "hsb" }))));
            Transaction t = new Transaction();
            t.Add(Insert("hs", "id", 1, "name", "n1", "kind", "hsa"));
            t.Add(Insert("hs", "id", 2, "name", "n2", "kind", "hsb"));
            t.Add(Insert("hs", "id", 3, "name", "n3", "kind", "hsb"));
            ch.PoseTransaction(t);
            Assert.Equal(new[] { "1:n1" }, Lines(Db.Query("SELECT id, name FROM hsa")));
            Assert.Equal(new[] { "2:n2", "3:n3" }, Lines(Db.Query("SELECT id, name FROM hsb")));
            Assert.Equal(new[] { "1:n1:hsa", "2:n2:hsb", "3:n3:hsb" }, Lines(Read(ch, "hs", "id", "name", "kind")));

            // Renaming the split column moves no physical column, and rows then go by the new name.
            ch.PoseTransaction(new Transaction(new AlterColumnRename("hs", "kind", "sort")));
            ch.PoseQueryCommand(Insert("hs", "id", 4, "name", "n4", "sort", "hsa"));
            Assert.Equal(new[] { "1:n1", "4:n4" }, Lines(Db.Query("SELECT id, name FROM hsa")));
            // The SQL for renaming a table outside the split is expected to contain this sp_rename
            // text.
            Assert.Contains("sp_rename 'other', 'else'", ch.GetSQL(new Transaction(new AlterTableRename("other", "else"))));
            ch.PoseTransaction(new Transaction(new DropTable("hs")));
            // After dropping hs and recreating it with sort as the split column, an insert from
            // hssrc is expected to route id 7 into hsa by its sort value.
            ch.PoseTransaction(new Transaction(Table("hs", "id", new Integer(), "sort", new Enumerated(new[] { "hsa", "hsb" }))));
            Db.Exec("DROP TABLE IF EXISTS hssrc", "CREATE TABLE hssrc (id int, sort varchar(20))", "INSERT INTO hssrc VALUES (7, 'hsa')");
            Command q = new Command();
            TableRef src = new TableRef("hssrc", q.nextTableAlias("hssrc"));
            src.AddColumn("id", "id", new Integer());
            src.AddColumn("sort", "sort", new GString(20));
            q.root = new Insert("hs", new List<string> { "id", "sort" }, src);
            ch.PoseQueryCommand(q);
            Assert.Equal(new[] { "7" }, Lines(Db.Query("SELECT id FROM hsa")));
        }

        [Fact]
        public void HSplitFiltersUnderTheQueryAlias()
        {
            Db.Exec("DROP TABLE IF EXISTS sweet", "DROP TABLE IF EXISTS sour");
            Channel ch = new Channel();
            ch.Add(new HSplit("fruit", "kind"));
            ch.PoseTransaction(new Transaction(Table("fruit", "id", new Integer(), "name", new GString(20), "kind", new Enumerated(new[] { "sweet", "sour" }), "qty", new Integer())));
            Transaction t = new Transaction();
            t.Add(Insert("fruit", "id", 1, "name", "fig", "kind", "sweet", "qty", 5));
            t.Add(Insert("fruit", "id", 2, "name", "lime", "kind", "sour", "qty", 3));
            t.Add(Insert("fruit", "id", 3, "name", "lemon", "kind", "sour", "qty", 9));
            ch.PoseTransaction(t);
            Command c = new Command();
            TableRef tr = new TableRef("fruit", c.nextTableAlias("fruit"));
            foreach (string col in new[] { "id", "name", "qty", "kind" }) tr.AddColumn(col, col, col == "qty" || col == "id" ? (Domain)new Integer() : new GString(20));
            // Both filters name their columns under the query alias. kind selects the sour rows,
            // and qty > 4 keeps lemon (9) while dropping lime (3).
            c.root = new Filter(new Filter(tr, new[] { tr.Alias + ".kind" }, new[] { Condition.NewCondition(ConditionType.EQ, "sour") }),
                new[] { tr.Alias + ".qty" }, new[] { Condition.NewCondition(ConditionType.GT, 4) });
            Assert.Equal(new[] { "3:lemon:9:sour" }, Lines(ch.PoseQueryCommand(c).Tables[0]));
        }

        [Fact]
        public void AuditStampsAddedAndDeleted()
        {
            Db.Exec("DROP TABLE IF EXISTS aud");
            Channel ch = new Channel();
            // The Audit covers only aud: it stamps added on insert and deleted on delete, and the
            // row is kept after a delete, so Rows[0] still exists.
            Audit audit = new Audit(new List<string> { "aud" }, "added", "deleted");
            ch.Add(audit);
            ch.PoseTransaction(new Transaction(Table("aud", "id", new Integer(), "name", new GString(20))));
            ch.PoseQueryCommand(Insert("aud", "id", 1, "name", "x"));
            DataRow row = Db.Query("SELECT added, deleted FROM aud").Rows[0];
            Assert.IsType<System.DateTime>(row["added"]);
            Assert.Equal(DBNull.Value, row["deleted"]);
            Delete d = new Delete("aud");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 1));
            ch.PoseQueryCommand(new Command(d));
            row = Db.Query("SELECT added, deleted FROM aud").Rows[0];
            Assert.IsType<System.DateTime>(row["deleted"]);
            // SpikeForSemanticChanges is expected to report two entries for the audited table and
            // none for a table outside the audit.
            Assert.Equal(2, ch.SpikeForSemanticChanges("aud").Count);
            Channel laidElsewhere = new Channel();
            laidElsewhere.Add(new Audit(new List<string> { "audr" }, "added", "deleted"));
            // An Audit over audr, with no schema posed, is expected to produce this sp_rename text
            // for a column rename.
            Assert.Contains("sp_rename 'audr.name', 'label'", laidElsewhere.GetSQL(new Transaction(new AlterColumnRename("audr", "name", "label"))));
            Assert.Empty(ch.SpikeForSemanticChanges("other"));

            // audshop lies outside the audit, so its delete really removes row 1 and leaves only
            // 2:y.
            Db.Exec("DROP TABLE IF EXISTS audshop", "CREATE TABLE audshop (id int, name varchar(20))");
            ch.PoseQueryCommand(Insert("audshop", "id", 1, "name", "x"));
            ch.PoseQueryCommand(Insert("audshop", "id", 2, "name", "y"));
            d = new Delete("audshop");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 1));
            ch.PoseQueryCommand(new Command(d));
            Assert.Equal(new[] { "2:y" }, Lines(Db.Query("SELECT id, name FROM audshop")));
        }

        [Fact]
        public void AdornFillsItsColumnOnInsert()
        {
            Db.Exec("DROP TABLE IF EXISTS adt");
            Channel ch = new Channel();
            // Each Adorn adds one column that is filled on insert: the current time,
            // Environment.UserName and Environment.MachineName. The channel is then expected to
            // report three semantic changes for adt.
            ch.Add(new Adorn(new[] { "adt" }, "stamp", new CurrentTime(), true));
            ch.Add(new Adorn(new[] { "adt" }, "who", new CurrentUser(), true));
            ch.Add(new Adorn(new[] { "adt" }, "host", new CurrentMachine(), true));
            ch.PoseTransaction(new Transaction(Table("adt", "id", new Integer())));
            ch.PoseQueryCommand(Insert("adt", "id", 1));
            DataRow row = Db.Query("SELECT stamp, who, host FROM adt").Rows[0];
            Assert.IsType<System.DateTime>(row["stamp"]);
            Assert.Equal(Environment.UserName, row["who"].ToString());
            Assert.Equal(Environment.MachineName, row["host"].ToString());
            Assert.Equal(3, ch.SpikeForSemanticChanges("adt").Count);
        }

        [Fact]
        public void ChannelRoundTripsThroughXml()
        {
            Channel ch = new Channel();
            ch.Add(new VMerge("l", "r"));
            ch.Add(new HSplit("h", "k"));
            ch.Add(new Audit(new List<string> { "a" }, "ad", "de"));
            ch.Add(new Adorn(new[] { "b" }, "n", new CurrentTime(), false));
            XDocument doc = ch.ToXDocument();
            Channel back = Channel.FromXDocument(doc);
            // Reverse is needed because the document lists the last-added transform first.
            Assert.Equal(new[] { "VMerge", "HSplit", "Audit", "Adorn" }, doc.Root.Elements().Select(e => (string)e.Attribute("type")).Reverse());
            Assert.Equal(doc.ToString(), back.ToXDocument().ToString());
        }

        [Fact]
        public void OperatorFromXElementReadsEachKind()
        {
            // The XML nests a project over a LEFT join of a tableRef and a filtered tableRef. A
            // column alias becomes the exposed name (pid1), a column without one keeps its name,
            // and the Domain element sets the domain.
            Operator op = Operator.FromXElement(XElement.Parse(@"<operator type='project'><column name='name'/>
                <operator type='join' joinType='LEFT' condition='p_1.id = o_2.pid'>
                  <operator type='tableRef' table='p' alias='p_1'><column name='id' alias='pid1'><Domain Type='Integer'/></column><column name='name'/></operator>
                  <operator type='filter'><operator type='tableRef' table='o' alias='o_2'><column name='pid'/></operator>
                    <condition column='pid' op='GT'><arg>0</arg></condition></operator>
                </operator></operator>"));
            Project p = Assert.IsType<Project>(op);
            Join j = Assert.IsType<Join>(p.Child);
            Assert.Equal(JoinType.LEFT, j.Type);
            TableRef tr = Assert.IsType<TableRef>(j.Child1);
            Assert.Equal(new[] { "pid1", "name" }, tr.exposedColumns);
            Assert.IsType<Integer>(tr.exposedDomains[0]);
            Assert.IsType<Filter>(j.Child2);
            // An unknown operator type must throw exactly System.Exception, because Assert.Throws
            // does not accept subclasses.
            Assert.Throws<Exception>(() => Operator.FromXElement(XElement.Parse("<operator type='nope'/>")));
        }

        [Fact]
        public void ChannelEditsItsChain()
        {
            Channel ch = new Channel();
            HSplit first = new HSplit("h", "k");
            VMerge last = new VMerge("l", "r");
            ch.Add(first);
            // Add makes first the root and AddToEnd puts last after it. After posing a schema, a
            // SqlProvider is expected as last's child.
            ch.AddToEnd(last);
            Assert.Same(first, ch.root);
            Assert.Same(last, first.getChild());
            ch.PoseTransactionWithEmptyProvider(new Transaction(Table("h", "id", new Integer(), "k", new Enumerated(new[] { "e1" }))));
            Assert.IsType<SqlProvider>(last.getChild());
            // Adding element e2 to h's split column is expected to create a new table e2 keyed by
            // id.
            Assert.StartsWith("CREATE TABLE e2 (id int NOT NULL", ch.GetSQL(new Transaction(new AddElement("h", "k", "e2"))));
            // RemoveLastTransform removes from the end: first is removed by the second call, which
            // leaves the SqlProvider as the root.
            ch.RemoveLastTransform();
            Assert.IsType<SqlProvider>(first.getChild());
            ch.RemoveLastTransform();
            Assert.IsType<SqlProvider>(ch.root);
        }
    }
}
