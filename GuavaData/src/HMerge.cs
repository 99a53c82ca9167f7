using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuavaData.Domain;

namespace GuavaData
{
    /// <summary>
    /// The mirror of HSplit: the logical tables in tables are stored as one physical table, whose
    /// enumerated column names the logical table that each row belongs to. The column is part of
    /// the physical key, so rows of different logical tables may share key values.
    /// </summary>
    public class HMerge : Transform
    {
        private List<string> tables;
        private string t;
        private string cin1;

        /// <summary>
        /// The columns of each logical table seen in an AddTable; the physical table holds all of
        /// them.
        /// </summary>
        private Dictionary<string, List<string>> inputColumns;

        public HMerge(List<string> tables, string table, string column)
        {
            this.tables = new List<string>(tables);
            this.t = table;
            this.cin1 = column;
            this.inputColumns = new Dictionary<string, List<string>>();
        }

        private bool Physical(string column)
        {
            return inputColumns.Values.Any(l => l.Contains(column));
        }

        internal override void Expand(AddTable at, Command c)
        {
            if (!tables.Contains(at.Table)) return; // nothing to do, then
            if (inputColumns.ContainsKey(at.Table)) throw new Exception("Table " + at.Table + " already exists.");
            bool first = inputColumns.Count == 0;
            List<Command> newCommands = new List<Command>();
            AddTable at1 = new AddTable(t);
            for (int i = 0; i < at.Columns.Count; i++)
            {
                if (first)
                    at1.AddColumn(at.Columns[i], at.Domains[i], at.Keys.Contains(at.Columns[i]));
                else if (!Physical(at.Columns[i]))
                    newCommands.Add(new Command(new AddColumn(t, at.Columns[i], at.Domains[i])));
            }
            inputColumns[at.Table] = new List<string>(at.Columns);
            if (first)
            {
                at1.AddColumn(cin1, new Enumerated(tables), true);
                at1.EnforcePrimaryKey = at.EnforcePrimaryKey;
                newCommands.Add(new Command(at1));
            }
            c.NotifyChange(newCommands.ToArray());
        }

        internal override void Expand(AddColumn ac, Command c)
        {
            if (!tables.Contains(ac.Table)) return; // nothing to do, then
            if (inputColumns[ac.Table].Contains(ac.Column)) throw new Exception("Column " + ac.Column + " already exists in table " + ac.Table + ".");
            bool exists = Physical(ac.Column);
            inputColumns[ac.Table].Add(ac.Column);
            if (exists) c.NotifyChange(new Command[0]);
            else ac.Table = t;
        }

        internal override void Expand(DropColumn dc, Command c)
        {
            if (!tables.Contains(dc.Table)) return; // nothing to do, then
            if (!inputColumns[dc.Table].Contains(dc.Column)) throw new Exception("Column " + dc.Column + " does not exist in table " + dc.Table + ".");
            inputColumns[dc.Table].Remove(dc.Column);
            // The physical column goes only when no other logical table has it.
            if (Physical(dc.Column)) c.NotifyChange(new Command[0]);
            else dc.Table = t;
        }

        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (!tables.Contains(acr.Table)) return; // nothing to do, then
            List<string> cols = inputColumns[acr.Table];
            cols[cols.IndexOf(acr.OldName)] = acr.NewName;
            acr.Table = t;
        }

        internal override void Expand(AddElement ae, Command c)
        {
            if (tables.Contains(ae.Table)) ae.Table = t;
        }

        internal override void Expand(AlterElementRename aer, Command c)
        {
            if (tables.Contains(aer.Table)) aer.Table = t;
        }

        internal override void Expand(DropElement de, Command c)
        {
            if (tables.Contains(de.Table)) de.Table = t;
        }

        /// <summary>
        /// Renaming a logical table renames its element in the physical table.
        /// </summary>
        internal override void Expand(AlterTableRename atr, Command c)
        {
            if (!tables.Contains(atr.OldName)) return; // nothing to do, then
            tables[tables.IndexOf(atr.OldName)] = atr.NewName;
            if (inputColumns.ContainsKey(atr.OldName))
            {
                inputColumns[atr.NewName] = inputColumns[atr.OldName];
                inputColumns.Remove(atr.OldName);
            }
            c.NotifyChange(new Command[] {
                new Command(new AddElement(t, cin1, atr.NewName)),
                new Command(new AlterElementRename(t, cin1, atr.OldName, atr.NewName)) });
        }

        /// <summary>
        /// Dropping a logical table deletes its rows; the physical table goes with the last one.
        /// </summary>
        internal override void Expand(DropTable dt, Command c)
        {
            if (!tables.Contains(dt.Table)) return; // nothing to do, then
            inputColumns.Remove(dt.Table);
            if (inputColumns.Count == 0)
                c.NotifyChange(new Command[] { new Command(new DropTable(t)) });
            else
                c.NotifyChange(new Command[] { new Command(new Delete(t, new List<string> { cin1 },
                    new List<Condition> { Condition.NewCondition(ConditionType.EQ, dt.Table) })) });
        }

        internal override void Expand(ForeignKey fk, Command c)
        {
            // The rows of a logical table are those of the physical table whose column names it.
            if (tables.Contains(fk.ChildTable))
            {
                fk.ChildConditionColumns.Add(cin1);
                fk.ChildConditions.Add(Condition.NewCondition(ConditionType.EQ, fk.ChildTable));
                fk.ChildTable = t;
            }
            if (tables.Contains(fk.ParentTable))
            {
                fk.ParentConditionColumns.Add(cin1);
                fk.ParentConditions.Add(Condition.NewCondition(ConditionType.EQ, fk.ParentTable));
                fk.ParentTable = t;
            }
        }

        internal override void Expand(Insert i, Command c)
        {
            if (!tables.Contains(i.Table)) return; // nothing to do, then
            i.Child.Visit(this, c);
            RowConstant rc = new RowConstant(new string[] { cin1 }, new Domain.Domain[] { new Enumerated(tables) }, new object[] { i.Table });
            List<string> cols = new List<string>(i.Columns);
            cols.Add(cin1);
            Operator child;
            if (i.Child is RowConstant)
            {
                (i.Child as RowConstant).AddValue(cin1, rc.exposedDomains[0], i.Table);
                child = i.Child;
            }
            else
                child = new CrossJoin(i.Child, rc);
            c.NotifyChange(new Command[] { c.CloneState(new Insert(t, cols, child)) });
        }

        internal override void Expand(Update u, Command c)
        {
            if (!tables.Contains(u.Table)) return; // done.
            u.Child.Visit(this, c);
            Update u1 = new Update(t, u.CondColumns, u.Conditions, u.Columns, u.Child);
            u1.AddCondition(cin1, Condition.NewCondition(ConditionType.EQ, u.Table));
            c.NotifyChange(new Command[] { new Command(u1) });
        }

        internal override void Expand(Delete d, Command c)
        {
            if (!tables.Contains(d.Table)) return; // done.
            Delete d1 = new Delete(t, d.Columns, d.Conditions);
            d1.AddCondition(cin1, Condition.NewCondition(ConditionType.EQ, d.Table));
            c.NotifyChange(new Command[] { new Command(d1) });
        }

        /// <summary>
        /// A logical table reads the physical table under the same alias, filtered on its name and
        /// without the column that holds it.
        /// </summary>
        internal override void Expand(TableRef tr, Command c)
        {
            if (!tables.Contains(tr.Table)) return; // nothing to do, then
            TableRef tr1 = new TableRef(t, tr.Alias);
            for (int j = 0; j < tr.Columns.Count; j++)
                tr1.AddColumn(tr.Columns[j], tr.exposedColumns[j], tr.exposedDomains[j]);
            Filter f = new Filter(tr1);
            f.AddCondition(tr.Alias + "." + cin1, Condition.NewCondition(ConditionType.EQ, tr.Table));
            tr.parent.NotifyChange(tr, f);
        }

        public override Transform Inverse()
        {
            return new HSplit(t, cin1);
        }

        public override List<XElement> ToXElement()
        {
            XElement xe = new XElement("Transform", new XAttribute("type", "HMerge"), new XAttribute("table", t),
                new XAttribute("column", cin1));
            foreach (string s in tables)
                xe.Add(new XElement("Table", s));
            return ChainWith(xe);
        }

        public static HMerge FromXElement(XElement x)
        {
            string table = (string)x.Attribute("table");
            string column = (string)x.Attribute("column");

            if (table != null && column != null)
                return new HMerge(x.Elements("Table").Select(e => e.Value).ToList(), table, column);

            throw new Exception("While loading HMerge from XML: table or column was null");
        }
    }
}
