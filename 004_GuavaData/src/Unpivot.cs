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
        /// Each updated column updates the value of its attribute's row.
        /// </summary>
        internal override void Expand(Update u, Command c)
        {
            if (u.Table != table) return;
            RowConstant rc = u.Child as RowConstant;
            List<Command> commands = new List<Command>();
            foreach (string col in u.Columns)
            {
                RowConstant value = new RowConstant(new string[] { valCol }, new Domain.Domain[] { valDomain }, new object[] { rc.Fields[u.Columns.IndexOf(col)] });
                Update u1 = new Update(table, u.CondColumns, u.Conditions, new List<string> { valCol }, value);
                u1.AddCondition(attCol, Condition.NewCondition(ConditionType.EQ, col));
                commands.Add(new Command(u1));
            }
            c.NotifyChange(commands.ToArray());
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
