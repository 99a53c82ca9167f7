using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Pairs every row of the first child with every row of the second.
    /// </summary>
    public class CrossJoin : Operator
    {
        private Operator child1;
        private Operator child2;

        public Operator Child1 { get { return child1; } }
        public Operator Child2 { get { return child2; } }

        /// <summary>
        /// Sets both children and exposes the first child's columns, then those of the second
        /// that the first lacks.
        /// </summary>
        private void SetChildren(Operator child1, Operator child2)
        {
            this.child1 = child1;
            this.child2 = child2;
            child1.parent = this;
            child2.parent = this;
            exposedColumns = new List<string>(child1.exposedColumns);
            exposedDomains = new List<Domain.Domain>(child1.exposedDomains);
            for (int i = 0; i < child2.exposedColumns.Count; i++)
            {
                if (exposedColumns.Contains(child2.exposedColumns[i])) continue;
                exposedColumns.Add(child2.exposedColumns[i]);
                exposedDomains.Add(child2.exposedDomains[i]);
            }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            if (child1 == old) child1 = newOp;
            else if (child2 == old) child2 = newOp;
            else return;
            newOp.parent = this;
        }

        public CrossJoin(Operator child1, Operator child2)
        {
            SetChildren(child1, child2);
        }

        public override Operator Clone()
        {
            return new CrossJoin(child1.Clone(), child2.Clone());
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
