using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Implementation of Guava v-split, the mirror of VMerge: the logical table left is stored as
    /// two physical tables. The table left keeps the keys and the other columns; the table right
    /// holds the same keys and the split columns, with a foreign key from right to left. A row of
    /// left has a right part only while one of its split columns holds a value.
    /// </summary>
    public class VSplit : Transform
    {
        string left;
        string right;
        List<string> columns;

        // Both stay null until the AddTable for left arrives.
        Dictionary<string, Domain.Domain> inputColumns;
        List<string> inputKeys;

        /// <param name="leftTable">The logical table, and the physical table of its other columns.</param>
        /// <param name="rightTable">The physical table of the split columns.</param>
        /// <param name="columns">The split columns; key columns among them stay in both tables.</param>
        public VSplit(string leftTable, string rightTable, List<string> columns)
        {
            if (leftTable == rightTable)
                throw new TransformException("The tables " + leftTable + ", " + rightTable + " of a VSplit can not be the same");
            left = leftTable;
            right = rightTable;
            this.columns = new List<string>(columns);
        }

        bool IsSplit(string column)
        {
            return columns.Contains(column) && (inputKeys == null || !inputKeys.Contains(column));
        }

        internal override void Expand(AddTable at, Command c)
        {
            if (at.Table != left) return;
            if (inputColumns != null) throw new Exception("Table " + at.Table + " already exists.");
            inputColumns = new Dictionary<string, Domain.Domain>();
            inputKeys = new List<string>(at.Keys);
            AddTable l = new AddTable(left);
            AddTable r = new AddTable(right);
            ForeignKey fk = new ForeignKey(right, left);
            for (int i = 0; i < at.Columns.Count; i++)
            {
                string col = at.Columns[i];
                inputColumns[col] = at.Domains[i];
                bool key = inputKeys.Contains(col);
                if (key || !IsSplit(col)) l.AddColumn(col, at.Domains[i], key);
                if (key || IsSplit(col)) r.AddColumn(col, at.Domains[i].Clone, key);
                if (key) fk.AddColumn(col, col);
            }
            l.EnforcePrimaryKey = r.EnforcePrimaryKey = at.EnforcePrimaryKey;
            c.NotifyChange(new Command[] { new Command(l), new Command(r), new Command(fk) });
        }

        internal override void Expand(AddColumn ac, Command c)
        {
            if (ac.Table != left) return;
            if (inputColumns.ContainsKey(ac.Column)) throw new Exception("Column " + ac.Column + " already exists in table " + ac.Table + ".");
            inputColumns[ac.Column] = ac.Domain;
            if (IsSplit(ac.Column)) ac.Table = right;
        }

        internal override void Expand(DropColumn dc, Command c)
        {
            if (dc.Table != left) return;
            if (!inputColumns.ContainsKey(dc.Column)) throw new Exception("Column " + dc.Column + " does not exist in table " + dc.Table + ".");
            inputColumns.Remove(dc.Column);
            if (IsSplit(dc.Column)) dc.Table = right;
        }

        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (acr.Table != left) return;
            if (inputColumns.ContainsKey(acr.NewName)) throw new Exception("Column " + acr.NewName + " already exists in table " + acr.Table + ", cant rename to this.");
            if (!inputColumns.ContainsKey(acr.OldName)) throw new Exception("Column " + acr.OldName + " does not exist in table " + acr.Table + ", cant rename.");
            inputColumns[acr.NewName] = inputColumns[acr.OldName];
            inputColumns.Remove(acr.OldName);
            if (IsSplit(acr.OldName))
            {
                acr.Table = right;
                columns[columns.IndexOf(acr.OldName)] = acr.NewName;
            }
            else if (inputKeys.Contains(acr.OldName))
            {
                // Keys stand in both tables.
                inputKeys[inputKeys.IndexOf(acr.OldName)] = acr.NewName;
                c.NotifyChange(new Command[] { new Command(acr), new Command(new AlterColumnRename(right, acr.OldName, acr.NewName)) });
            }
        }

        /// <summary>
        /// An element change goes to the table that holds the column; keys are in both.
        /// </summary>
        void ExpandElement(Operator op, string column, Command c, Func<Operator> copyForRight, Action toRight)
        {
            if (!inputColumns.ContainsKey(column)) throw new Exception("Column " + column + " does not exist in table " + left + ".");
            if (IsSplit(column)) toRight();
            else if (inputKeys.Contains(column)) c.NotifyChange(new Command[] { new Command(op), new Command(copyForRight()) });
        }

        internal override void Expand(AddElement ae, Command c)
        {
            if (ae.Table != left) return;
            ExpandElement(ae, ae.Column, c, () => new AddElement(right, ae.Column, ae.Element), () => ae.Table = right);
        }

        internal override void Expand(AlterElementRename aer, Command c)
        {
            if (aer.Table != left) return;
            ExpandElement(aer, aer.Column, c, () => new AlterElementRename(right, aer.Column, aer.OldName, aer.NewName), () => aer.Table = right);
        }

        internal override void Expand(DropElement de, Command c)
        {
            if (de.Table != left) return;
            ExpandElement(de, de.Column, c, () => new DropElement(right, de.Column, de.Element), () => de.Table = right);
        }

        internal override void Expand(AlterTableRename atr, Command c)
        {
            if (atr.OldName == right || atr.NewName == right)
                throw new DDLSideEffectException("Cannot rename a table to or from " + right + ", which VSplit uses.");
            // Renaming the logical table renames the physical table of its other columns.
            if (atr.OldName == left) left = atr.NewName;
        }

        internal override void Expand(DropTable dt, Command c)
        {
            if (dt.Table != left) return;
            inputColumns = null;
            inputKeys = null;
            c.NotifyChange(new Command[] { new Command(new DropTable(right)), new Command(dt) });
        }

        internal override void Expand(ForeignKey fk, Command c)
        {
            // A foreign key on split columns belongs to the right table.
            if (fk.ChildTable == left && fk.ChildColumns.Concat(fk.ChildConditionColumns).All(IsSplit))
                fk.ChildTable = right;
            if (fk.ParentTable == left && fk.ParentColumns.Concat(fk.ParentConditionColumns).All(IsSplit))
                fk.ParentTable = right;
        }

        /// <summary>
        /// The key columns as one row value, the column that KeysWhere's condition follows.
        /// </summary>
        string KeyTuple
        {
            get { return "(" + String.Join(", ", inputKeys.ToArray()) + ")"; }
        }

        /// <summary>
        /// The logical rows that meet the conditions, as the key columns IN the keys of those
        /// rows: an ARB condition that both physical tables can carry.
        /// </summary>
        Condition KeysWhere(List<string> condColumns, List<Condition> conditions)
        {
            List<string> where = new List<string>();
            for (int i = 0; i < condColumns.Count; i++)
                where.Add((IsSplit(condColumns[i]) ? "r." : "l.") + condColumns[i] + conditions[i].ToString());
            return Condition.NewCondition(ConditionType.ARB, " IN (SELECT " + String.Join(", ", inputKeys.Select(k => "l." + k).ToArray())
                + " FROM " + left + " l LEFT JOIN " + right + " r ON " + String.Join(" AND ", inputKeys.Select(k => "l." + k + " = r." + k).ToArray())
                + (where.Count == 0 ? "" : " WHERE " + String.Join(" AND ", where.ToArray())) + ")");
        }

        /// <summary>
        /// The right part of a row holds its keys and the split columns; it is written only where
        /// one of those holds a value.
        /// </summary>
        internal override void Expand(Insert i, Command c)
        {
            if (i.Table != left) return;
            i.Child.Visit(this, c);
            List<string> lCols = i.Columns.Where(col => !IsSplit(col)).ToList();
            List<string> rCols = i.Columns.Where(col => IsSplit(col) || inputKeys.Contains(col)).ToList();
            List<Command> commands = new List<Command> { c.CloneState(new Insert(left, lCols, new Project(i.Child, lCols.Select(col => i.Child.exposedColumns[i.Columns.IndexOf(col)])))) };
            if (i.Child is RowConstant)
            {
                RowConstant rc = i.Child as RowConstant;
                if (rCols.Any(col => IsSplit(col) && rc.Fields[i.Columns.IndexOf(col)] != null))
                {
                    RowConstant rr = new RowConstant();
                    foreach (string col in rCols)
                    {
                        int j = i.Columns.IndexOf(col);
                        rr.AddValue(rc.exposedColumns[j], rc.exposedDomains[j], rc.Fields[j]);
                    }
                    commands.Add(c.CloneState(new Insert(right, rCols, rr)));
                }
            }
            else if (rCols.Any(IsSplit))
            {
                // The query's columns are filtered by their exposed names, which only a derived
                // table gives them.
                Filter f = new Filter(new Union(new Operator[] { i.Child.Clone() }, c.nextTableAlias(left)));
                foreach (string col in rCols.Where(IsSplit))
                    f.AddCondition(i.Child.exposedColumns[i.Columns.IndexOf(col)], Condition.NewCondition(ConditionType.ISNOTNULL));
                commands.Add(c.CloneState(new Insert(right, rCols, new Project(f, rCols.Select(col => i.Child.exposedColumns[i.Columns.IndexOf(col)])))));
            }
            c.NotifyChange(commands.ToArray());
        }

        /// <summary>
        /// Each physical table updates its own columns on the rows whose logical row meets the
        /// conditions; rows that get split values and have no right part get one first.
        /// </summary>
        internal override void Expand(Update u, Command c)
        {
            if (u.Table != left) return;
            u.Child.Visit(this, c);
            string keys = KeyTuple;
            Condition where = KeysWhere(u.CondColumns, u.Conditions);
            List<string> lCols = u.Columns.Where(col => !IsSplit(col)).ToList();
            List<string> rCols = u.Columns.Where(IsSplit).ToList();
            List<Command> commands = new List<Command>();
            if (rCols.Count > 0)
            {
                string mAlias = c.nextTableAlias(left), rAlias = c.nextTableAlias(right);
                TableRef missing = new TableRef(left, mAlias), existing = new TableRef(right, rAlias);
                foreach (string k in inputKeys) missing.AddColumn(k, k, inputColumns[k]);
                // A filter writes an ARB condition without its column, so the keys go inside it.
                Filter f = new Filter(missing, new[] { keys }, new[] { Condition.NewCondition(ConditionType.ARB, keys + where.ToString()) });
                commands.Add(new Command(new Insert(right, inputKeys, new AntiSemiJoin(f, existing,
                    String.Join(" AND ", inputKeys.Select(k => mAlias + "." + k + " = " + rAlias + "." + k).ToArray()), JoinType.LEFT))));
                commands.Add(new Command(new Update(right, new List<string> { keys }, new List<Condition> { where }, rCols, u.Child)));
            }
            if (lCols.Count > 0)
            {
                // The table whose set columns the condition reads is updated last, so that the
                // other one still finds the rows that met it.
                Command lu = new Command(new Update(left, new List<string> { keys }, new List<Condition> { where }, lCols, u.Child));
                commands.Insert(rCols.Any(u.CondColumns.Contains) ? 0 : commands.Count, lu);
            }
            c.NotifyChange(commands.ToArray());
        }

        /// <summary>
        /// The logical rows go from the left table, then the right parts left without a row.
        /// </summary>
        internal override void Expand(Delete d, Command c)
        {
            if (d.Table != left) return;
            string keys = KeyTuple;
            Condition where = KeysWhere(d.Columns, d.Conditions);
            Delete dl = new Delete(left, new List<string> { keys }, new List<Condition> { where });
            Delete dr = new Delete(right);
            dr.AddCondition(keys, Condition.NewCondition(ConditionType.ARB, " NOT IN (SELECT " + String.Join(", ", inputKeys.ToArray()) + " FROM " + left + ")"));
            c.NotifyChange(new Command[] { new Command(dl), new Command(dr) });
        }

        /// <summary>
        /// A query on the logical table reads the left table joined to the right table on the
        /// keys, keeping rows without a right part, as one derived table under the query's alias.
        /// </summary>
        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != left) return;
            TableRef l = new TableRef(left, c.nextTableAlias(left));
            TableRef r = new TableRef(right, c.nextTableAlias(right));
            for (int i = 0; i < tr.Columns.Count; i++)
                (IsSplit(tr.Columns[i]) ? r : l).AddColumn(tr.Columns[i], tr.exposedColumns[i], tr.exposedDomains[i]);
            Join j = new Join(l, r, String.Join(" AND ", inputKeys.Select(k => l.Alias + "." + k + " = " + r.Alias + "." + k).ToArray()), JoinType.LEFT);
            tr.parent.NotifyChange(tr, new Union(new Operator[] { new Project(j, tr.exposedColumns) }, tr.Alias));
        }

        public override Transform Inverse()
        {
            return new VMerge(left, right);
        }

        public override List<XElement> ToXElement()
        {
            XElement me = new XElement("Transform",
                new XAttribute("type", "VSplit"),
                new XAttribute("left", left),
                new XAttribute("right", right));
            foreach (string col in columns)
                me.Add(new XElement("Column", col));
            return ChainWith(me);
        }

        public static VSplit FromXElement(XElement x)
        {
            string left = (string)x.Attribute("left");
            string right = (string)x.Attribute("right");
            if (left == null || right == null)
                throw new Exception("While loading VSplit from XML: left or right was null");
            return new VSplit(left, right, x.Elements("Column").Select(e => e.Value).ToList());
        }
    }
}
