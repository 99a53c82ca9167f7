/*
 * Checks GuavaData domain types (XML round-trips, validation, string conversion, merging,
 * equality, cloning and grid cell templates) and the Condition class (SQL text, argument counts
 * and value checks). AllKinds supplies one instance of each domain kind in a fixed order, and the
 * grid test looks cells up by that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using GuavaData;
using GuavaData.Domain;
using Xunit;
using GString = GuavaData.Domain.String;
using GBoolean = GuavaData.Domain.Boolean;

namespace BackEnd.Tests
{
    public class DomainTests
    {
        /// <summary>
        /// Order matters: index 4 is Integer and index 8 is Decimal, which the grid test checks by
        /// position.
        /// </summary>
        static Domain[] AllKinds()
        {
            return new Domain[] {
                new GString(), new GString(20), new GBoolean(), new Enumerated(new[] { "a", "b" }),
                new Integer(1, 9), new TinyInteger(), new SmallInteger(), new BigInteger(),
                new GuavaData.Domain.Decimal(), new GuavaData.Domain.Single(), new GuavaData.Domain.Double(),
                new GuavaData.Domain.DateTime(), new UniqueIdentifier(), new Lookup("Person", "<name>")
            };
        }

        [Fact]
        public void FromXElementReadsBackEveryKind()
        {
            foreach (Domain d in AllKinds())
            {
                Domain back = Domain.FromXElement(d.ToXElement());
                Assert.Equal(d.GetType(), back.GetType());
                Assert.Equal(d.ToXElement().ToString(), back.ToXElement().ToString());
            }
            // An unknown Type attribute throws exactly Exception, since Assert.Throws rejects
            // subclasses.
            Assert.Throws<Exception>(() => Domain.FromXElement(new XElement("Domain", new XAttribute("Type", "Nope"))));
        }

        [Fact]
        public void ClassSchemaRoundTripKeepsEqualColumns()
        {
            // The thirteen non-Lookup kinds become columns c0 to c12, and the Lookup is added last
            // as "look".
            List<Column> cols = AllKinds().Where(d => !(d is Lookup)).Select((d, i) => new Column("c" + i, d)).ToList();
            cols.Add(new Column("look", new Lookup("Person", "<name>")));
            ClassSchema cs = new ClassSchema(cols, "S", "comment");
            // After ToXml and ParseXml the columns must keep their order, names and domain XML.
            ClassSchema back = ClassSchema.ParseXml(cs.ToXml());
            Assert.Equal(cols.Count, back.columns.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                Assert.Equal(cols[i].Name, back.columns[i].Name);
                Assert.Equal(cols[i].dom.ToXElement().ToString(), back.columns[i].dom.ToXElement().ToString());
            }
        }

        [Fact]
        public void StringWidthRules()
        {
            // Width 3 accepts "abc" but not "abcd"; a string with no width has Width -1 and
            // accepts 5000 characters.
            GString s = new GString(3);
            Assert.True(s.Validate("abc"));
            Assert.False(s.Validate("abcd"));
            Assert.False(s.Validate(5));
            Assert.True(new GString().Validate(new string('x', 5000)));
            Assert.Throws<DomainConversionException>(() => s.ConvertString("abcd"));
            Assert.Equal("ab", s.ConvertString("ab"));
            Assert.Equal(-1, new GString().Width);
            Assert.Equal("nvarchar(3)", s.DBType);
            // Merging keeps the wider string, an unbounded string beats any width, and a different
            // kind gives null.
            Assert.Equal(new GString(5), new GString(3).Merge(new GString(5)));
            Assert.Equal(new GString(), s.Merge(new GString()));
            Assert.Null(s.Merge(new GBoolean()));
            Assert.NotEqual(new GString(3), new GString(4));
            Assert.Equal("String", s.ToString());
        }

        [Fact]
        public void BooleanRules()
        {
            GBoolean b = new GBoolean();
            Assert.True(b.Validate(true));
            Assert.False(b.Validate("true"));
            Assert.Equal(false, b.ConvertString("False"));
            // Empty text converts to null instead of failing, while unrecognised text throws.
            Assert.Null(b.ConvertString(""));
            Assert.Throws<DomainConversionException>(() => b.ConvertString("maybe"));
            Assert.Equal(typeof(bool), b.NaiveType);
            Assert.Equal(new GBoolean(), b.Merge(new GBoolean()));
            Assert.Null(b.Merge(new GString()));
        }

        [Fact]
        public void EnumeratedCopiesItemsAndKeepsOrder()
        {
            List<string> source = new List<string> { "x", "y" };
            Enumerated e = new Enumerated(source);
            // Adding to the source list after construction leaves Items unchanged, so the
            // constructor copies the list.
            source.Add("z");
            Assert.Equal(new[] { "x", "y" }, e.Items);
            Assert.True(e.Validate("y"));
            Assert.False(e.Validate("z"));
            Assert.Throws<DomainConversionException>(() => e.ConvertString("z"));
            // Equality depends on item order: {y, x} differs from {x, y}.
            Assert.NotEqual(new Enumerated(new[] { "y", "x" }), e);
            Assert.Equal(new Enumerated(new[] { "x", "y" }), e);
            // Merge keeps this domain's items in order and appends unseen ones: {x, y} merged with
            // {w, x} gives {x, y, w}.
            Assert.Equal(new[] { "x", "y", "w" }, (e.Merge(new Enumerated(new[] { "w", "x" })) as Enumerated).Items);
            Enumerated clone = e.Clone as Enumerated;
            // Adding to the clone's Items leaves the original at two items, so Clone copies the
            // list too.
            clone.Items.Add("q");
            Assert.Equal(2, e.Items.Count);
            Assert.Equal("u", e.Upcast() is GString ? e.UpcastValue("u") : null);
        }

        [Fact]
        public void GridCellTemplatesGoIntoAGrid()
        {
            DataGridView grid = new DataGridView();
            foreach (Domain d in AllKinds())
            {
                // Each kind's template must be accepted as a DataGridView column template.
                DataGridViewColumn col = new DataGridViewColumn(d.GridCellTemplate);
                grid.Columns.Add(col);
            }
            Assert.Equal(AllKinds().Length, grid.Columns.Count);
            grid.Rows.Add();
            // Cell 4 holds the Integer from AllKinds and cell 8 the Decimal, giving int and
            // decimal value types.
            Assert.Equal(typeof(int), grid.Rows[0].Cells[4].ValueType);
            Assert.Equal(typeof(decimal), grid.Rows[0].Cells[8].ValueType);
            DataGridViewNumberBoxCell cell = (DataGridViewNumberBoxCell)new Integer().GridCellTemplate;
            Assert.Equal(typeof(int), cell.ValueType);
            Assert.Equal(new[] { "a", "b" }, ((DataGridViewComboBoxCell)new Enumerated(new[] { "a", "b" }).GridCellTemplate).Items.Cast<object>());
            Assert.Equal(typeof(System.DateTime), new GuavaData.Domain.DateTime().GridCellTemplate.ValueType);
            Assert.Throws<DomainConversionException>(() => new GuavaData.Domain.DateTime().ConvertString("31st of never"));
        }
    }

    public class ConditionTests
    {
        [Fact]
        public void EveryConditionTypeGivesItsSql()
        {
            // Arguments for each of the eleven condition types, keyed to the expected SQL below.
            var cases = new Dictionary<ConditionType, object[]> {
                { ConditionType.EQ, new object[] { "O'B" } }, { ConditionType.NEQ, new object[] { 3 } },
                { ConditionType.GT, new object[] { 3 } }, { ConditionType.GE, new object[] { 3 } },
                { ConditionType.LT, new object[] { 3 } }, { ConditionType.LE, new object[] { 3 } },
                { ConditionType.BETWEEN, new object[] { 1, 5 } }, { ConditionType.CONTAINS, new object[] { "ab" } },
                { ConditionType.ISNULL, new object[0] }, { ConditionType.ISNOTNULL, new object[0] },
                { ConditionType.ARB, new object[] { "a > b" } } };
            // Expected SQL begins with a space except for ARB, whose argument is used as given; EQ
            // quotes strings and doubles the apostrophe, so O'B becomes 'O''B'.
            var sql = new Dictionary<ConditionType, string> {
                { ConditionType.EQ, " = 'O''B'" }, { ConditionType.NEQ, " <> 3" }, { ConditionType.GT, " > 3" },
                { ConditionType.GE, " >= 3" }, { ConditionType.LT, " < 3" }, { ConditionType.LE, " <= 3" },
                { ConditionType.BETWEEN, " BETWEEN 1 AND 5" }, { ConditionType.CONTAINS, " LIKE '%ab%'" },
                { ConditionType.ISNULL, " IS NULL" }, { ConditionType.ISNOTNULL, " IS NOT NULL" }, { ConditionType.ARB, "a > b" } };
            foreach (var kv in cases)
            {
                // The params form and the List form must build equal conditions with the same
                // argument count.
                Condition loose = Condition.NewCondition(kv.Key, kv.Value);
                Condition listed = Condition.NewCondition(kv.Key, new List<object>(kv.Value));
                Assert.Equal(kv.Key, loose.CondType);
                Assert.Equal(sql[kv.Key], loose.ToString());
                Assert.Equal(loose, listed);
                Assert.Equal(kv.Value.Length, loose.NumArgs);
                // One extra argument throws ConditionException, so each type takes exactly the
                // number of arguments listed above.
                Assert.Throws<ConditionException>(() => Condition.NewCondition(kv.Key, new List<object>(kv.Value) { 9 }));
            }
        }

        [Fact]
        public void ValidateComparesValues()
        {
            Domain d = new Integer();
            // GE and BETWEEN include their bounds, so 3 passes GE 3 and 5 passes BETWEEN 1 and 5,
            // while 3 fails GT 3.
            Assert.True(Condition.NewCondition(ConditionType.GE, 3).Validate(3, d));
            Assert.False(Condition.NewCondition(ConditionType.GT, 3).Validate(3, d));
            Assert.True(Condition.NewCondition(ConditionType.BETWEEN, 1, 5).Validate(5, d));
            Assert.False(Condition.NewCondition(ConditionType.BETWEEN, 1, 5).Validate(6, d));
            // A null value fails EQ.
            Assert.False(Condition.NewCondition(ConditionType.EQ, 3).Validate(null, d));
            Assert.True(Condition.NewCondition(ConditionType.CONTAINS, "ell").Validate("hello", new GString()));
            Assert.True(Condition.NewCondition(ConditionType.NEQ, "a").Validate("b", new GString()));
            // A long and a double are compared against int arguments: 9L is not above 10, and 9.5
            // is below 10.
            Assert.False(Condition.NewCondition(ConditionType.GT, 10).Validate(9L, d));
            Assert.True(Condition.NewCondition(ConditionType.LT, 10).Validate(9.5, d));
            // As text, "10" sorts between "1" and "4"; the false result shows the values are
            // compared as numbers.
            Assert.False(Condition.NewCondition(ConditionType.BETWEEN, "1", "4").Validate(10, d));
        }

        [Fact]
        public void FilterFromXElementReadsConditionsAsAList()
        {
            XElement x = XElement.Parse(@"<operator type='filter'>
                <operator type='tableRef' table='T' alias='T_1'><column name='a'/></operator>
                <condition column='a' op='BETWEEN'><arg>1</arg><arg>4</arg></condition>
                <condition column='a' op='ISNULL'/></operator>");
            // A filter's conditions are joined with OR; arguments read from XML are strings, so
            // BETWEEN quotes them.
            Filter f = (Filter)Operator.FromXElement(x);
            Assert.Equal("a BETWEEN '1' AND '4' OR a IS NULL", f.ConditionString);
            // ARB with a non-string argument prints it through ToString.
            Assert.Equal("5", Condition.NewCondition(ConditionType.ARB, 5).ToString());
        }
    }
}
