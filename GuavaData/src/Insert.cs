/*
 * Insert command whose rows come from a child operator; it is that child's parent, so a transform
 * that replaces the child reports the change here, as HMerge can while visiting the child.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Inserts the rows of its child (a RowConstant or a query) into the columns of a table.
    /// </summary>
    public class Insert : Operator
    {
        private string table;
        private List<string> columns;
        private Operator child;

        public string Table { get { return table; } }
        public List<string> Columns { get { return columns; } }
        public Operator Child { get { return child; } }

        public Insert(string table, IEnumerable<string> columns, Operator child)
        {
            this.table = table;
            this.columns = new List<string>(columns);
            this.child = child;
            // Setting the parent lets the child call NotifyChange on this insert when it is
            // replaced.
            child.parent = this;
        }

        public override bool isQuery
        {
            get { return false; }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // Only the current child is swapped; any other operator passed as old is ignored, and
            // the new child takes this insert as its parent.
            if (child == old)
            {
                child = newOp;
                newOp.parent = this;
            }
        }

        public override Operator Clone()
        {
            // The child is cloned, and the new Insert makes itself the clone's parent.
            return new Insert(table, columns, child.Clone());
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
    }
}
