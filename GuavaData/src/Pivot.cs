/*
 * Rewrites commands on one logical key/attribute/value table into commands on a pivoted physical
 * table, where each element of the attribute column's Enumerated domain becomes a value column.
 * The AddTable expansion has to run first, because it fills keys, keyDomains, attDomain and
 * valDomain, which the other expansions read. A DropTable clears keys, so the table can be added
 * again. Element changes become column changes, and inserts, updates and deletes become updates of
 * one element column. A TableRef is replaced by an UnpivotOp read inside a single-child Union.
 * Each expansion passes its replacement commands to Command.NotifyChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuavaData.Domain;

namespace GuavaData
{
    /// <summary>
    /// A logical table in key/attribute/value form is stored pivoted: one physical row per key,
    /// with one column per value of the attribute column's enumerated domain, holding the value.
    /// Queries read it back through UnpivotOp, under the query's alias.
    /// </summary>
    public class Pivot : Transform
    {
        private string table;
        private string attCol;
        private string valCol;

        // Set by the AddTable for the table: the physical keys (the logical keys but the
        // attribute column), the attribute's elements and the value domain.
        private List<string> keys;
        /// <summary>
        /// Maps each physical key column to its domain; used when building key rows and when
        /// listing the columns that a TableRef exposes.
        /// </summary>
        private Dictionary<string, Domain.Domain> keyDomains;
        /// <summary>
        /// The element expansions edit this same Items list, so it stays in step with the physical
        /// columns that TableRef expansion reads back.
        /// </summary>
        private Enumerated attDomain;
        private Domain.Domain valDomain;

        /// <summary>
        /// The prefix that UnpivotOp drops from each folded column's exposed name to give the
        /// attribute value.
        /// </summary>
        internal const string FoldPrefix = "piv_";

        public Pivot(string table, string attCol, string valCol)
        {
            this.table = table;
            this.attCol = attCol;
            this.valCol = valCol;
        }

        internal override void Expand(AddTable at, Command c)
        {
            if (at.Table != table) return;
            // A non-null keys marks the table as created, so a second AddTable for it is refused
            // until a DropTable clears keys.
            if (keys != null) throw new Exception("Table " + at.Table + " already exists.");
            // If the attribute column's domain is not Enumerated, the as cast leaves attDomain
            // null, and reading its Items below throws.
            attDomain = at.Domains[at.Columns.IndexOf(attCol)] as Enumerated;
            valDomain = at.Domains[at.Columns.IndexOf(valCol)];
            keys = new List<string>();
            keyDomains = new Dictionary<string, Domain.Domain>();
            AddTable at1 = new AddTable(table);
            for (int i = 0; i < at.Columns.Count; i++)
            {
                // The attribute and value columns do not appear in the physical table; every other
                // column is copied across, keeping its key flag.
                if (at.Columns[i] == attCol || at.Columns[i] == valCol) continue;
                bool key = at.Keys.Contains(at.Columns[i]);
                if (key)
                {
                    keys.Add(at.Columns[i]);
                    keyDomains[at.Columns[i]] = at.Domains[i];
                }
                at1.AddColumn(at.Columns[i], at.Domains[i], key);
            }
            // Each element becomes a non-key column in the value domain. For example, elements
            // colour and size give the columns colour and size beside the copied columns.
            foreach (string e in attDomain.Items)
                at1.AddColumn(e, valDomain.Clone, false);
            at1.EnforcePrimaryKey = at.EnforcePrimaryKey;
            c.NotifyChange(new Command[] { new Command(at1) });
        }

        internal override void Expand(AddElement ae, Command c)
        {
            if (ae.Table != table || ae.Column != attCol) return;
            // Items is extended before the column is announced, so later reads through TableRef
            // already list the new element.
            attDomain.Items.Add(ae.Element);
            c.NotifyChange(new Command[] { new Command(new AddColumn(table, ae.Element, valDomain.Clone)) });
        }

        internal override void Expand(AlterElementRename aer, Command c)
        {
            if (aer.Table != table || aer.Column != attCol) return;
            // The element is renamed at its position. An unknown old name gives index -1, and the
            // indexer throws.
            attDomain.Items[attDomain.Items.IndexOf(aer.OldName)] = aer.NewName;
            c.NotifyChange(new Command[] { new Command(new AlterColumnRename(table, aer.OldName, aer.NewName)) });
        }

        internal override void Expand(DropElement de, Command c)
        {
            if (de.Table != table || de.Column != attCol) return;
            attDomain.Items.Remove(de.Element);
            c.NotifyChange(new Command[] { new Command(new DropColumn(table, de.Element)) });
        }

        internal override void Expand(DropTable dt, Command c)
        {
            // Only keys is cleared; the other fields keep their old values until the next AddTable
            // overwrites them.
            if (dt.Table == table) keys = null;
        }

        /// <summary>
        /// The attribute value names the column; its condition is dropped from the others.
        /// </summary>
        private string TakeAttribute(List<string> columns, List<Condition> conditions)
        {
            // Conditions are index-aligned with columns, so the attribute's condition has the same
            // index. Its first argument, as text, names the physical column. When the attribute is
            // not among the condition columns, the method returns null and leaves both lists
            // unchanged.
            int index = columns.IndexOf(attCol);
            if (index < 0) return null;
            // For example, columns [id, attr] with conditions [EQ 5, EQ colour] return colour and
            // leave [id] with [EQ 5].
            string element = conditions[index].Args[0].ToString();
            columns.RemoveAt(index);
            conditions.RemoveAt(index);
            return element;
        }

        /// <summary>
        /// An attribute/value row sets the attribute's column of its key's row, which is written
        /// first where it does not exist.
        /// </summary>
        internal override void Expand(Insert i, Command c)
        {
            if (i.Table != table) return;
            RowConstant rc = i.Child as RowConstant;
            if (rc == null) throw new TransformException("Pivot: only constant rows can be inserted into " + table + ".");
            // The inserted row's attribute value names the physical column that receives the
            // value.
            string element = rc.Fields[i.Columns.IndexOf(attCol)].ToString();
            RowConstant keyRow = new RowConstant();
            List<string> condColumns = new List<string>();
            List<Condition> conditions = new List<Condition>();
            string alias = c.nextTableAlias(table);
            List<string> join = new List<string>();
            foreach (string k in keys)
            {
                object v = rc.Fields[i.Columns.IndexOf(k)];
                keyRow.AddValue(k, keyDomains[k], v);
                condColumns.Add(k);
                conditions.Add(Condition.NewCondition(ConditionType.EQ, v));
                // Builds key-equality text in the form alias.key = value, with the value rendered
                // by Common.Wrap. The clauses are joined with AND into the anti-semi join
                // condition.
                join.Add(alias + "." + k + " = " + Common.Wrap(v));
            }
            TableRef existing = new TableRef(table, alias);
            RowConstant value = new RowConstant(new string[] { element }, new Domain.Domain[] { valDomain }, new object[] { rc.Fields[i.Columns.IndexOf(valCol)] });
            // Order matters here. The key-only row is inserted first, and only where no row with
            // those keys exists yet. The update then sets the element column on that row, whether
            // it is new or was already there.
            c.NotifyChange(new Command[] {
                c.CloneState(new Insert(table, keys, new AntiSemiJoin(keyRow, existing, string.Join(" AND ", join.ToArray()), JoinType.LEFT))),
                new Command(new Update(table, condColumns, conditions, new List<string> { element }, value)) });
        }

        internal override void Expand(Update u, Command c)
        {
            if (u.Table != table) return;
            // Copies are taken because TakeAttribute removes entries, and the original Update's
            // lists must stay as they were.
            List<string> condColumns = new List<string>(u.CondColumns);
            List<Condition> conditions = new List<Condition>(u.Conditions);
            string element = TakeAttribute(condColumns, conditions);
            // The child is assumed to be a RowConstant holding the value column; any other child
            // makes the cast null, and reading Fields throws.
            object v = (u.Child as RowConstant).Fields[u.Columns.IndexOf(valCol)];
            RowConstant value = new RowConstant(new string[] { element }, new Domain.Domain[] { valDomain }, new object[] { v });
            c.NotifyChange(new Command[] { new Command(new Update(table, condColumns, conditions, new List<string> { element }, value)) });
        }

        /// <summary>
        /// Deleting an attribute's row empties its column; deleting by key alone deletes the row.
        /// </summary>
        internal override void Expand(Delete d, Command c)
        {
            if (d.Table != table) return;
            List<string> condColumns = new List<string>(d.Columns);
            List<Condition> conditions = new List<Condition>(d.Conditions);
            string element = TakeAttribute(condColumns, conditions);
            // Without an attribute condition, no replacement is made and the delete runs as given,
            // removing whole key rows.
            if (element == null) return;
            // A null in the element's column stands for the removed attribute row.
            RowConstant value = new RowConstant(new string[] { element }, new Domain.Domain[] { valDomain }, new object[] { null });
            c.NotifyChange(new Command[] { new Command(new Update(table, condColumns, conditions, new List<string> { element }, value)) });
        }

        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != table) return;
            // The replacement keeps the query's alias, so outer references to that alias still
            // resolve.
            TableRef tr1 = new TableRef(table, tr.Alias);
            foreach (string k in keys)
                tr1.AddColumn(k, k, keyDomains[k]);
            foreach (string e in attDomain.Items)
                tr1.AddColumn(e, FoldPrefix + e, valDomain);
            UnpivotOp uo = new UnpivotOp(tr1, keys, attCol, valCol, attDomain, valDomain, c.nextTableAlias(table));
            // UnpivotOp writes a whole statement, which takes a filter only as a derived table.
            tr.parent.NotifyChange(tr, new Union(new Operator[] { uo }, tr.Alias));
        }

        public override Transform Inverse()
        {
            // An Unpivot with the same table and column names maps the other way.
            return new Unpivot(table, attCol, valCol);
        }

        public override List<XElement> ToXElement()
        {
            XElement xe = new XElement("Transform", new XAttribute("type", "Pivot"), new XAttribute("table", table),
                new XAttribute("attCol", attCol), new XAttribute("valCol", valCol));
            return ChainWith(xe);
        }

        public static Pivot FromXElement(XElement x)
        {
            string table = (string)x.Attribute("table");
            string attCol = (string)x.Attribute("attCol");
            string valCol = (string)x.Attribute("valCol");
            if (table != null && attCol != null && valCol != null)
                return new Pivot(table, attCol, valCol);
            throw new Exception("While loading Pivot from XML: table, attCol or valCol was null");
        }
    }
}
