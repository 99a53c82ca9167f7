using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuavaData.Domain;

namespace GuavaData
{
    /// <summary>
    /// The reverse of Pivot: a logical wide table is stored as key/attribute/value rows, one row
    /// per key and non-null column. The attribute column's enumerated domain lists the folded
    /// columns; the value column takes a domain that holds every folded column's values. Queries
    /// read it back through PivotOp.
    /// </summary>
    public class Unpivot : Transform
    {
        private string table;
        private string attCol;
        private string valCol;

        // Set by the AddTable for the table.
        private List<string> keys;
        private Dictionary<string, Domain.Domain> keyDomains;
        private List<string> folded;
        private Domain.Domain valDomain;

        public Unpivot(string table, string attCol, string valCol)
        {
            this.table = table;
            this.attCol = attCol;
            this.valCol = valCol;
        }

        /// <summary>
        /// A domain that holds the values of both, upcasting either until they merge; text holds
        /// any value when nothing else does.
        /// </summary>
        private static Domain.Domain Merge(Domain.Domain a, Domain.Domain b)
        {
            for (Domain.Domain x = a; x != null; x = x.Upcast())
                for (Domain.Domain y = b; y != null; y = y.Upcast())
                {
                    Domain.Domain m = x.Merge(y);
                    if (m != null) return m;
                }
            return new Domain.String();
        }

        private Domain.Domain AttDomain
        {
            get { return new Enumerated(folded); }
        }

        internal override void Expand(AddTable at, Command c)
        {
            if (at.Table != table) return;
            if (keys != null) throw new Exception("Table " + at.Table + " already exists.");
            keys = new List<string>(at.Keys);
            keyDomains = new Dictionary<string, Domain.Domain>();
            folded = new List<string>();
            valDomain = null;
            for (int i = 0; i < at.Columns.Count; i++)
            {
                if (keys.Contains(at.Columns[i]))
                    keyDomains[at.Columns[i]] = at.Domains[i];
                else
                {
                    folded.Add(at.Columns[i]);
                    valDomain = valDomain == null ? at.Domains[i] : Merge(valDomain, at.Domains[i]);
                }
            }
            AddTable at1 = new AddTable(table);
            foreach (string k in keys)
                at1.AddColumn(k, keyDomains[k], true);
            at1.AddColumn(attCol, AttDomain, true);
            at1.AddColumn(valCol, valDomain ?? new Domain.String(), false);
            at1.EnforcePrimaryKey = at.EnforcePrimaryKey;
            c.NotifyChange(new Command[] { new Command(at1) });
        }

        internal override void Expand(AddColumn ac, Command c)
        {
            if (ac.Table != table) return;
            folded.Add(ac.Column);
            c.NotifyChange(new Command[] { new Command(new AddElement(table, attCol, ac.Column)) });
        }

        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (acr.Table != table) return;
            folded[folded.IndexOf(acr.OldName)] = acr.NewName;
            c.NotifyChange(new Command[] { new Command(new AlterElementRename(table, attCol, acr.OldName, acr.NewName)) });
        }

        internal override void Expand(DropColumn dc, Command c)
        {
            if (dc.Table != table) return;
            folded.Remove(dc.Column);
            c.NotifyChange(new Command[] { new Command(new DropElement(table, attCol, dc.Column)) });
        }

        internal override void Expand(DropTable dt, Command c)
        {
            if (dt.Table == table) keys = null;
        }

        /// <summary>
        /// A wide row becomes one row per folded column that holds a value.
        /// </summary>
        internal override void Expand(Insert i, Command c)
        {
            if (i.Table != table) return;
            RowConstant rc = i.Child as RowConstant;
            if (rc == null) throw new TransformException("Unpivot: only constant rows can be inserted into " + table + ".");
            List<string> cols = new List<string>(keys);
            cols.Add(attCol);
            cols.Add(valCol);
            List<Command> commands = new List<Command>();
            foreach (string f in folded)
            {
                int index = i.Columns.IndexOf(f);
                if (index < 0 || rc.Fields[index] == null) continue;
                RowConstant row = new RowConstant();
                foreach (string k in keys)
                    row.AddValue(k, keyDomains[k], rc.Fields[i.Columns.IndexOf(k)]);
                row.AddValue(attCol, AttDomain, f);
                row.AddValue(valCol, valDomain, rc.Fields[index]);
                commands.Add(c.CloneState(new Insert(table, cols, row)));
            }
            c.NotifyChange(commands.ToArray());
        }

        /// <summary>
        /// A logical column as SQL on a row of the table named outer: a folded column is the value
        /// of its key's attribute row.
        /// </summary>
        private string Value(string col, string outer, Command c)
        {
            if (!folded.Contains(col)) return col;
            string y = c.nextTableAlias(table);
            return "(SELECT " + y + "." + valCol + " FROM " + table + " AS " + y + " WHERE "
                + string.Join(" AND ", keys.Select(k => y + "." + k + " = " + outer + "." + k).ToArray())
                + " AND " + y + "." + attCol + " = " + Common.Wrap(col) + ")";
        }

        /// <summary>
        /// An empty attribute row for col at each key that meets the conditions and has none; a
        /// key's source row is its row with the least attribute.
        /// </summary>
        private Command Missing(string col, List<string> condColumns, List<Condition> conditions, Command c)
        {
            string p = c.nextTableAlias(table), x = c.nextTableAlias(table);
            TableRef tr = new TableRef(table, p);
            foreach (string k in keys)
                tr.AddColumn(k, k, keyDomains[k]);
            Operator source = tr;
            for (int i = 0; i < condColumns.Count; i++)
                source = new Filter(source, new[] { Value(condColumns[i], p, c) }, new[] { conditions[i] });
            string join = string.Join(" AND ", keys.Select(k => x + "." + k + " = " + p + "." + k).ToArray()) + " AND (" + x + "." + attCol
                + " = " + Common.Wrap(col) + " OR " + x + "." + attCol + " < " + p + "." + attCol + ")";
            RowConstant att = new RowConstant(new string[] { attCol }, new Domain.Domain[] { AttDomain }, new object[] { col });
            return c.CloneState(new Insert(table, keys.Concat(new[] { attCol }), new CrossJoin(new AntiSemiJoin(source, new TableRef(table, x), join, JoinType.LEFT), att)));
        }

        /// <summary>
        /// The updated columns' attribute rows take their values in one statement, so that the
        /// conditions read the values from before it; a column set to a value first gets the
        /// attribute rows it lacks.
        /// </summary>
        internal override void Expand(Update u, Command c)
        {
            if (u.Table != table) return;
            RowConstant rc = u.Child as RowConstant;
            List<Command> commands = new List<Command>();
            string cases = "";
            foreach (string col in u.Columns)
            {
                object v = rc.Fields[u.Columns.IndexOf(col)];
                cases += " WHEN " + Common.Wrap(col) + " THEN " + Common.Wrap(v);
                if (v != null) commands.Add(Missing(col, u.CondColumns, u.Conditions, c));
            }
            RowConstant value = new RowConstant(new string[] { valCol }, new Domain.Domain[] { valDomain }, new object[] { new ColumnReference("CASE " + attCol + cases + " END") });
            Update u1 = new Update(table, u.CondColumns.Select(col => Value(col, table, c)).ToList(), u.Conditions, new List<string> { valCol }, value);
            u1.AddCondition(attCol, Condition.NewCondition(ConditionType.ARB, " IN (" + string.Join(", ", u.Columns.Select(Common.Wrap).ToArray()) + ")"));
            commands.Add(new Command(u1));
            c.NotifyChange(commands.ToArray());
        }

        /// <summary>
        /// Every attribute row of a key that meets the conditions goes.
        /// </summary>
        internal override void Expand(Delete d, Command c)
        {
            if (d.Table != table) return;
            for (int i = 0; i < d.Columns.Count; i++)
                d.Columns[i] = Value(d.Columns[i], table, c);
        }

        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != table) return;
            TableRef tr1 = new TableRef(table, c.nextTableAlias(table));
            Dictionary<string, string> keyMap = new Dictionary<string, string>();
            foreach (string k in keys)
            {
                tr1.AddColumn(k, k, keyDomains[k]);
                keyMap[k] = k;
            }
            tr1.AddColumn(attCol, attCol, AttDomain);
            tr1.AddColumn(valCol, valCol, valDomain);
            Dictionary<string, string> foldValues = new Dictionary<string, string>();
            foreach (string f in folded)
                foldValues[f] = f;
            tr.parent.NotifyChange(tr, new PivotOp(tr1, keyMap, foldValues, attCol, valCol, tr.Alias));
        }

        public override Transform Inverse()
        {
            return new Pivot(table, attCol, valCol);
        }

        public override List<XElement> ToXElement()
        {
            XElement xe = new XElement("Transform", new XAttribute("type", "Unpivot"), new XAttribute("table", table),
                new XAttribute("attCol", attCol), new XAttribute("valCol", valCol));
            return ChainWith(xe);
        }

        public static Unpivot FromXElement(XElement x)
        {
            string table = (string)x.Attribute("table");
            string attCol = (string)x.Attribute("attCol");
            string valCol = (string)x.Attribute("valCol");
            if (table != null && attCol != null && valCol != null)
                return new Unpivot(table, attCol, valCol);
            throw new Exception("While loading Unpivot from XML: table, attCol or valCol was null");
        }
    }
}
