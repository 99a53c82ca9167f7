/*
 * Runs data and schema changes through a Channel with no transforms against a live database
 * reached through Db, then checks the outcome by querying the tables directly. The data test
 * expects rows already in qperson and qorder that it does not insert itself, such as the order
 * with oid 12. xUnit builds a new instance for each fact, so the constructor runs before every
 * test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GuavaData;
using GuavaData.Domain;
using Xunit;
using GString = GuavaData.Domain.String;

namespace BackEnd.Tests
{
    /// <summary>
    /// Data and schema changes through a channel with no transforms.
    /// </summary>
    public class ChangeTests
    {
        public ChangeTests()
        {
            new QueryTests();
        }

        static RowConstant Row(int id, string name, string city)
        {
            // The fields follow the insert's column list by position: id, name, city.
            RowConstant rc = new RowConstant();
            rc.AddValue("id", new Integer(), id);
            rc.AddValue("name", new GString(20), name);
            rc.AddValue("city", new GString(20), city);
            return rc;
        }

        static List<string> People()
        {
            // Each row becomes "id:name:city"; a NULL city prints as empty text, so person 3 with
            // no city reads "3:Cy:".
            return Db.Query("SELECT id, name, city FROM qperson ORDER BY id").Rows.Cast<DataRow>()
                .Select(r => r["id"] + ":" + r["name"] + ":" + r["city"]).ToList();
        }

        [Fact]
        public void InsertUpdateDeleteInOneTransaction()
        {
            Transaction t = new Transaction();
            t.Add(new Command(new Insert("qperson", new[] { "id", "name", "city" }, Row(4, "Di", "Oslo"))));
            Command c = new Command();
            // The bare command serves only to hand out the table alias.
            TableRef orders = new TableRef("qorder", c.nextTableAlias("qorder"));
            orders.AddColumn("oid", "oid", new Integer());
            orders.AddColumn("item", "item", new GString(20));
            // The filtered orders expose oid and item, which fill id and name by position, so
            // order 12 becomes person 12 named cup with no city.
            t.Add(new Command(new Insert("qperson", new List<string> { "id", "name" }, new Filter(orders, new[] { "oid" }, new[] { Condition.NewCondition(ConditionType.EQ, 12) }))));
            RowConstant city = new RowConstant();
            city.AddValue("city", new GString(20), "Bergen");
            Update u = new Update("qperson", new[] { "city" }, city);
            // Both conditions must hold: Ann (id 1, Oslo) fails id > 1, while Di (id 4), inserted
            // above, becomes Bergen.
            u.AddCondition("city", Condition.NewCondition(ConditionType.EQ, "Oslo"));
            u.AddCondition("id", Condition.NewCondition(ConditionType.GT, 1));
            t.Add(new Command(u));
            Delete d = new Delete("qperson");
            d.AddCondition("id", Condition.NewCondition(ConditionType.EQ, 2));
            t.Add(new Command(d));
            // A successful transaction is expected to return null.
            Assert.Null(new Channel().PoseTransaction(t));
            Assert.Equal(new[] { "1:Ann:Oslo", "3:Cy:", "4:Di:Bergen", "12:cup:" }, People());

            // A delete with no conditions removes every row.
            new Channel().PoseQueryCommand(new Command(new Delete("qperson")));
            Assert.Empty(People());
        }

        static List<string> Columns(string table)
        {
            // Lists a table's columns in the current database in declared order, or an empty list
            // when the table does not exist.
            return Db.Query("SELECT column_name FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = '" + table + "' ORDER BY ordinal_position")
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        [Fact]
        public void SchemaChangesOnMariaDB()
        {
            // Tables left by an earlier run are dropped, so the creates below can succeed.
            Db.Exec("DROP TABLE IF EXISTS qschema", "DROP TABLE IF EXISTS qkid", "DROP TABLE IF EXISTS qpar");
            Channel ch = new Channel();
            AddTable at = new AddTable("qschema");
            at.AddColumn("id", new Integer(), true);
            at.AddColumn("name", new GString(10), false);
            at.AddColumn("flag", new GuavaData.Domain.Boolean(), false);
            at.AddColumn("kind", new Enumerated(new[] { "a", "b" }), false);
            at.AddColumn("born", new GuavaData.Domain.DateTime(), false);
            at.AddColumn("size", new GuavaData.Domain.Decimal(), false);
            ch.PoseTransaction(new Transaction(at));
            Assert.Equal(new[] { "id", "name", "flag", "kind", "born", "size" }, Columns("qschema"));

            Transaction t = new Transaction();
            t.Add(new Command(new AddColumn("qschema", "extra", new SmallInteger())));
            t.Add(new Command(new DropColumn("qschema", "size")));
            t.Add(new Command(new AddElement("qschema", "kind", "c")));
            ch.PoseTransaction(t);
            // The added column goes last and size disappears, giving the expected order.
            Assert.Equal(new[] { "id", "name", "flag", "kind", "born", "extra" }, Columns("qschema"));

            Db.Exec("INSERT INTO qschema (id, kind) VALUES (1, 'a'), (2, 'b')");
            t = new Transaction();
            t.Add(new Command(new AlterElementRename("qschema", "kind", "a", "z")));
            t.Add(new Command(new DropElement("qschema", "kind", "b")));
            t.Add(new Command(new DropElement("qschema", "id", "2")));
            ch.PoseTransaction(t);
            // Renaming element a rewrites row 1 to z, and dropping b deletes row 2, as the DELETE
            // in the SQL test shows, so a single row is left.
            Assert.Equal("z", Db.Query("SELECT kind FROM qschema").Rows.Cast<DataRow>().Single()[0]);

            ch.PoseTransaction(new Transaction(new DropTable("qschema")));
            Assert.Empty(Columns("qschema"));

            // A foreign key handled in one transaction is not handled again in the next.
            AddTable par = new AddTable("qpar");
            par.AddColumn("id", new Integer(), true);
            par.AddColumn("k", new Integer(), true);
            AddTable kid = new AddTable("qkid");
            kid.AddColumn("pid", new Integer(), false);
            kid.AddColumn("pk", new Integer(), false);
            ForeignKey byK = new ForeignKey("qkid", "qpar"), byId = new ForeignKey("qkid", "qpar");
            byK.AddColumn("pk", "k");
            byId.AddColumn("pid", "id");
            t = new Transaction(par);
            t.Add(new Command(kid));
            t.Add(new Command(byK));
            ch.PoseTransaction(t);
            ch.PoseTransaction(new Transaction(byId));
            // qkid still has only its own two columns after both foreign keys.
            Assert.Equal(new[] { "pid", "pk" }, Columns("qkid"));
        }

        [Fact]
        public void GetSqlGivesTheTextOfEachChange()
        {
            Transaction t = new Transaction();
            AddTable parent = new AddTable("p");
            parent.AddColumn("id", new Integer(), true);
            parent.AddColumn("k", new Integer(), true);
            AddTable child = new AddTable("c");
            child.AddColumn("pid", new Integer(), false);
            child.AddColumn("pk", new Integer(), false);
            t.Add(new Command(parent));
            t.Add(new Command(child));
            t.Add(new Command(new AddColumn("c", "n", new GString(5))));
            t.Add(new Command(new AlterColumnRename("c", "n", "m")));
            t.Add(new Command(new AlterTableRename("c", "d")));
            t.Add(new Command(new DropColumn("c", "m")));
            t.Add(new Command(new AlterElementRename("p", "k", "x", "y")));
            t.Add(new Command(new DropElement("p", "k", "y")));
            t.Add(new Command(new DropTable("d")));
            ForeignKey whole = new ForeignKey("c", "p");
            whole.AddColumn("pid", "id");
            whole.AddColumn("pk", "k");
            t.Add(new Command(whole));
            ForeignKey part = new ForeignKey("c", "p");
            part.AddColumn("pk", "k");
            part.ParentConditionColumns.AddRange(new[] { "id", "k" });
            part.ParentConditions.AddRange(new[] { Condition.NewCondition(ConditionType.EQ, 1), Condition.NewCondition(ConditionType.EQ, 2) });
            t.Add(new Command(part));
            // Empty lines are dropped, so each index below is the text of one command.
            string[] sql = new Channel().GetSQL(t).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Key columns become NOT NULL and form the primary key pk_p; the non-key columns of c
            // become NULL.
            Assert.Equal("CREATE TABLE p (id int NOT NULL, k int NOT NULL, CONSTRAINT pk_p PRIMARY KEY CLUSTERED (id, k))", sql[0]);
            Assert.Equal("CREATE TABLE c (pid int NULL, pk int NULL)", sql[1]);
            Assert.Equal("ALTER TABLE c ADD n nvarchar(5) NULL", sql[2]);
            Assert.Equal("EXEC sp_rename 'c.n', 'm', 'COLUMN'", sql[3]);
            Assert.Equal("EXEC sp_rename 'c', 'd'", sql[4]);
            // Each line is built from its own command, so the drop still names c after the rename
            // to d.
            Assert.Equal("ALTER TABLE c DROP COLUMN m", sql[5]);
            // An element rename becomes an UPDATE of the rows holding the old value, and a drop
            // becomes a DELETE of those rows.
            Assert.Equal("UPDATE p SET k='y' WHERE k='x'", sql[6]);
            Assert.Equal("DELETE FROM p WHERE k='y'", sql[7]);
            Assert.Equal("DROP TABLE d", sql[8]);
            // The constraint name joins the child table and its columns: c, then pid and pk.
            Assert.Equal("ALTER TABLE c ADD CONSTRAINT c@pid$pk FOREIGN KEY (pid, pk) REFERENCES p (id, k) ON DELETE CASCADE ON UPDATE CASCADE", sql[9]);
            // A foreign key with parent conditions becomes an INSTEAD OF INSERT trigger on the
            // child, checking against the parent rows where id = 1 and k = 2.
            Assert.StartsWith("CREATE Trigger c@pk ON c INSTEAD OF INSERT", sql[10]);
            Assert.Contains("FROM p WHERE id = 1 AND k = 2", sql[10]);
        }
    }
}
