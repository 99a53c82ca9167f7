using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Keeps the rows of the outer child (the first for LEFT, else the second) that have no
    /// match in the other child under the join condition.
    /// </summary>
    public class AntiSemiJoin : Operator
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

        private string joinCondition;
        private JoinType type;

        public string JoinCondition { get { return joinCondition; } }
        public JoinType Type { get { return type; } }

        public AntiSemiJoin(Operator child1, Operator child2, string joinCondition, JoinType type)
        {
            SetChildren(child1, child2);
            Operator outer = type == JoinType.LEFT ? child1 : child2;
            exposedColumns = new List<string>(outer.exposedColumns);
            exposedDomains = new List<Domain.Domain>(outer.exposedDomains);
            this.joinCondition = joinCondition;
            this.type = type;
        }

        public override Operator Clone()
        {
            return new AntiSemiJoin(child1.Clone(), child2.Clone(), joinCondition, type);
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
