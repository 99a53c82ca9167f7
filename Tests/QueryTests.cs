/*
 * Runs operator trees through a Channel with no transforms against a small qperson/qorder fixture
 * and checks the rows that come back. Each test builds a Command, sets its root operator and poses
 * it, then compares sorted string values, so the order in which the database returns rows never
 * matters. The constructor rebuilds both tables before every test. The Postgres test switches Db
 * back to MySql in a finally block, so later tests are not left on another database.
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
    /// Queries, data changes and schema changes through a channel with no transforms.
    /// </summary>
    public class QueryTests
    {
        public QueryTests()
        {
            Db.MySql();
            // Drops and recreates both tables on every construction, so each test sees the same
            // three persons and three orders: Cy has a null city and no orders, Ann has two orders
            // and Bob has one.
            Db.Exec("DROP TABLE IF EXISTS qorder", "DROP TABLE IF EXISTS qperson",
                "CREATE TABLE qperson (id int PRIMARY KEY, name nvarchar(20), city nvarchar(20))",
                "CREATE TABLE qorder (oid int PRIMARY KEY, personid int, item nvarchar(20))",
                "INSERT INTO qperson VALUES (1,'Ann','Oslo'),(2,'Bob','Rome'),(3,'Cy',NULL)",
                "INSERT INTO qorder VALUES (10,1,'pen'),(11,1,'ink'),(12,2,'cup')");
        }

        /// <summary>
        /// Exposes every qperson column under its own name and takes the alias from the command's
        /// counter; Order does the same for qorder.
        /// </summary>
        internal static TableRef Person(Command c)
        {
            TableRef tr = new TableRef("qperson", c.nextTableAlias("qperson"));
            tr.AddColumn("id", "id", new Integer());
            tr.AddColumn("name", "name", new GString(20));
            tr.AddColumn("city", "city", new GString(20));
            return tr;
        }

        static TableRef Order(Command c)
        {
            TableRef tr = new TableRef("qorder", c.nextTableAlias("qorder"));
            tr.AddColumn("oid", "oid", new Integer());
            tr.AddColumn("personid", "personid", new Integer());
            tr.AddColumn("item", "item", new GString(20));
            return tr;
        }

        internal static List<string> Rows(DataSet ds, string column)
        {
            // Sorting makes the comparison independent of row order, and a null cell turns into an
            // empty string here.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column].ToString()).OrderBy(s => s).ToList();
        }

        static List<string> Ask(Func<Command, Operator> build)
        {
            Command c = new Command();
            c.root = build(c);
            // Picks the column to compare: a root whose first column is id, or that exposes name,
            // yields name, and anything else yields its first column. Person exposes id, name and
            // city, so the person tests compare names.
            return Rows(new Channel().PoseQueryCommand(c), c.root.exposedColumns[0] == "id" ? "name" : c.root.exposedColumns.Contains("name") ? "name" : c.root.exposedColumns[0]);
        }

        [Fact]
        public void TableRefReadsAllRows()
        {
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Ask(c => Person(c)));
        }

        [Fact]
        public void FilterOrsItsConditions()
        {
            // Two conditions on one Filter are expected to be ORed, so city = Oslo or city IS NULL
            // gives Ann and Cy. Nesting two Filters ANDs them, so id >= 2 with a non-null city
            // gives only Bob.
            Assert.Equal(new[] { "Ann", "Cy" }, Ask(c =>
            {
                Filter f = new Filter(Person(c));
                f.AddCondition("city", Condition.NewCondition(ConditionType.EQ, "Oslo"));
                f.AddCondition("city", Condition.NewCondition(ConditionType.ISNULL));
                return f;
            }));
            Assert.Equal(new[] { "Bob" }, Ask(c => new Filter(new Filter(Person(c), new[] { "id" }, new[] { Condition.NewCondition(ConditionType.GE, 2) }),
                new[] { "city" }, new[] { Condition.NewCondition(ConditionType.ISNOTNULL) })));
        }

        [Fact]
        public void ProjectKeepsNamedColumns()
        {
            Command c = new Command();
            c.root = new Project(Person(c), new List<string> { "name" });
            DataTable t = new Channel().PoseQueryCommand(c).Tables[0];
            Assert.Equal(new[] { "name" }, t.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            Assert.Equal(3, t.Rows.Count);
        }

        [Fact]
        public void JoinInnerAndLeft()
        {
            Func<JoinType, List<string>> join = type =>
            {
                Command c = new Command();
                TableRef p = Person(c), o = Order(c);
                c.root = new Join(p, o, p.Alias + ".id = " + o.Alias + ".personid", type);
                // With a LEFT join, Cy's missing order gives a null item that prints as empty,
                // hence "Cy:".
                return new Channel().PoseQueryCommand(c).Tables[0].Rows.Cast<DataRow>().Select(r => r["name"] + ":" + r["item"]).OrderBy(s => s).ToList();
            };
            Assert.Equal(new[] { "Ann:ink", "Ann:pen", "Bob:cup" }, join(JoinType.INNER));
            Assert.Equal(new[] { "Ann:ink", "Ann:pen", "Bob:cup", "Cy:" }, join(JoinType.LEFT));
        }

        [Fact]
        public void CrossJoinPairsEveryRow()
        {
            Command c = new Command();
            c.root = new CrossJoin(Person(c), Order(c));
            // Three persons times three orders gives 9 rows.
            Assert.Equal(9, new Channel().PoseQueryCommand(c).Tables[0].Rows.Count);
        }

        [Fact]
        public void SetOperators()
        {
            // cut keeps id <= 2 (Ann, Bob) or id >= 2 (Bob, Cy), so Union gives all three,
            // Intersect gives only Bob and Except gives Ann.
            Func<Command, ConditionType, Operator> cut = (c, t) => new Filter(Person(c), new[] { "id" }, new[] { Condition.NewCondition(t, 2) });
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Ask(c => new Union(new Operator[] { cut(c, ConditionType.LE), cut(c, ConditionType.GE) })));
            Assert.Equal(new[] { "Bob" }, Ask(c => new Intersect(new Operator[] { cut(c, ConditionType.LE), cut(c, ConditionType.GE) })));
            Assert.Equal(new[] { "Ann" }, Ask(c => new Except(cut(c, ConditionType.LE), cut(c, ConditionType.GE))));
        }

        [Fact]
        public void AntiSemiJoinKeepsUnmatchedRows()
        {
            Assert.Equal(new[] { "Cy" }, Ask(c =>
            {
                TableRef p = Person(c), o = Order(c);
                // Keeps the persons that have no order row matching the condition, and only Cy has
                // none.
                return new AntiSemiJoin(p, o, p.Alias + ".id = " + o.Alias + ".personid", JoinType.LEFT);
            }));
        }

        [Fact]
        public void BackslashesAreCharactersOfAValue()
        {
            RowConstant rc = new RowConstant(new[] { "id", "name" }, new Domain[] { new Integer(), new GString(20) }, new object[] { 4, @"C:\dir\" });
            // Stores a name ending in a backslash through an Insert of a RowConstant, then reads
            // it back unchanged by id.
            new Channel().PoseQueryCommand(new Command(new Insert("qperson", new[] { "id", "name" }, rc)));
            Assert.Equal(new[] { @"C:\dir\" }, Ask(x => new Filter(Person(x), new[] { "id" }, new[] { Condition.NewCondition(ConditionType.EQ, 4) })));
            // A filter value holding a backslash, a quote and a comment marker is expected to be
            // compared as one whole string, so no row matches.
            Assert.Empty(Ask(x => new Filter(Person(x), new[] { "name" }, new[] { Condition.NewCondition(ConditionType.EQ, @"x\' OR 1=1 -- ") })));
        }

        [Fact]
        public void PlainQueryOnPostgres()
        {
            Db.Postgres();
            try
            {
                // Postgres gets its own two-row qperson with varchar columns.
                Db.Exec("DROP TABLE IF EXISTS qperson", "CREATE TABLE qperson (id int PRIMARY KEY, name varchar(20), city varchar(20))",
                    "INSERT INTO qperson VALUES (1,'Ann','Oslo'),(2,'Bob','Rome')");
                Assert.Equal(new[] { "Bob" }, Ask(c => new Filter(Person(c), new[] { "city" }, new[] { Condition.NewCondition(ConditionType.EQ, "Rome") })));
            }
            finally
            {
                // Runs even when the assertion fails, so the next test starts on MySql.
                Db.MySql();
            }
        }
    }
}
