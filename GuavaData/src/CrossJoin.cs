using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Pairs every row of the first child with every row of the second.
    /// </summary>
    public class CrossJoin : BinaryOperator
    {
        public CrossJoin(Operator child1, Operator child2)
            : base(child1, child2)
        {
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
