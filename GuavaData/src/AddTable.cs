/*
 * Builds a create-table command one column at a time, keeping Columns and Domains in step and
 * recording key columns by name in Keys. Visit passes it to a Provider for SQL or to a Transform,
 * which may replace it with a rebuilt command, as Apply does.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Schema command that creates a table; Columns, Domains and key membership are matched by
    /// index.
    /// </summary>
    public class AddTable : Operator
    {
        private string table;
        private List<string> columns;
        private List<Domain.Domain> domains;
        /// <summary>
        /// Holds names, not indexes, so a column counts as a key when its name appears here.
        /// </summary>
        private List<string> keys;
        private bool enforcePrimaryKey;

        public string Table { get { return table; } }
        public List<string> Columns { get { return columns; } }
        public List<Domain.Domain> Domains { get { return domains; } }
        public List<string> Keys { get { return keys; } }

        public bool EnforcePrimaryKey
        {
            get { return enforcePrimaryKey; }
            set { enforcePrimaryKey = value; }
        }

        public AddTable(string table)
        {
            this.table = table;
            columns = new List<string>();
            domains = new List<Domain.Domain>();
            keys = new List<string>();
            // Primary-key enforcement is on unless a caller turns it off.
            enforcePrimaryKey = true;
        }

        /// <summary>
        /// Adding only through this method is what keeps index i of Columns and Domains on the same
        /// column.
        /// </summary>
        public void AddColumn(string column, Domain.Domain domain, bool isKey)
        {
            columns.Add(column);
            domains.Add(domain);
            if (isKey) keys.Add(column);
        }

        public override bool isQuery
        {
            get { return false; }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Key flags are rebuilt by name, and the copy shares the same Domain objects rather than
        /// new ones.
        /// </summary>
        public override Operator Clone()
        {
            AddTable at = new AddTable(table);
            for (int i = 0; i < columns.Count; i++)
                at.AddColumn(columns[i], domains[i], keys.Contains(columns[i]));
            at.enforcePrimaryKey = enforcePrimaryKey;
            return at;
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }
    }
}
