using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Keeps the rows of the outer child (the first for LEFT, else the second) that have no
    /// match in the other child under the join condition.
    /// </summary>
    public class AntiSemiJoin : BinaryOperator
    {
        private string joinCondition;
        private JoinType type;

        public string JoinCondition { get { return joinCondition; } }
        public JoinType Type { get { return type; } }

        public AntiSemiJoin(Operator child1, Operator child2, string joinCondition, JoinType type)
            : base(child1, child2)
        {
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
