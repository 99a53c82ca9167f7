/*
 * Holds a read of one named table under an alias, listing its physical columns beside the names
 * and domains it exposes to parent operators. Transforms such as Pivot build one with AddColumn to
 * expose physical columns under other names. FromXElement rebuilds one from table and alias
 * attributes plus column elements. The node has no children, so Clone copies the three lists entry
 * by entry and NotifyChange throws.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Reads a table under an alias. Columns holds the physical names, index-aligned with the
    /// exposed names and domains.
    /// </summary>
    public class TableRef : Operator
    {
        private string table;
        private string alias;
        private List<string> columns;

        public string Table { get { return table; } }
        public string Alias { get { return alias; } }
        public List<string> Columns { get { return columns; } }

        public TableRef(string table, string alias)
        {
            this.table = table;
            this.alias = alias;
            columns = new List<string>();
            exposedColumns = new List<string>();
            exposedDomains = new List<Domain.Domain>();
        }

        /// <summary>
        /// All three lists grow together, so a physical name, its exposed name and its domain share
        /// one index.
        /// </summary>
        public void AddColumn(string column, string exposedName, Domain.Domain domain)
        {
            columns.Add(column);
            exposedColumns.Add(exposedName);
            exposedDomains.Add(domain);
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Operator Clone()
        {
            // The copy is rebuilt through AddColumn so its lists stay aligned; the domain objects
            // are shared with the original.
            TableRef tr = new TableRef(table, alias);
            for (int i = 0; i < columns.Count; i++)
                tr.AddColumn(columns[i], exposedColumns[i], exposedDomains[i]);
            return tr;
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }

        public static TableRef FromXElement(XElement x)
        {
            string table = (string)x.Attribute("table");
            string alias = (string)x.Attribute("alias");
            // Both attributes are required. Column elements are optional, and a TableRef without
            // them exposes no columns.
            if (table == null || alias == null)
                throw new Exception("While loading TableRef from XML: table or alias was null");
            TableRef tr = new TableRef(table, alias);
            foreach (XElement e in x.Elements())
            {
                if (e.Name.LocalName.Equals("column"))
                {
                    // A column element without a name attribute throws a NullReferenceException
                    // here.
                    string name = e.Attribute("name").Value;
                    // Without an alias attribute, the column is exposed under its physical name.
                    string exposed = (string)e.Attribute("alias") ?? name;
                    XElement dom = e.Element("Domain");
                    // A missing Domain child element gives that column a null domain.
                    tr.AddColumn(name, exposed, dom == null ? null : Domain.Domain.FromXElement(dom));
                }
            }
            return tr;
        }
    }
}
