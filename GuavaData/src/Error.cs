/*
 * Wraps a single query operator in an operator node of its own, and hands itself to providers,
 * transforms and channels through their Error-specific overloads.
 */
using System;

namespace GuavaData
{
    public class Error : Operator
    {
        private Operator query;
        public Operator Query { get { return query; } set { query = value; } }

        public Error(Operator query)
        {
            // Because isQuery below returns false, an Error can never wrap another Error.
            if (!query.isQuery)
                throw new Exception("Cannot perform an error check on objects that are not queries.");
            this.query = query;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // Only the wrapped child is swapped; any other operator passed in is ignored.
            if (query == old)
                query = newOp;
        }

        public override bool isQuery
        {
            get
            {
                return false;
            }
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override Operator Clone()
        {
            // Clones the wrapped child too rather than reusing it.
            return new Error(query.Clone());
        }

        public override void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }
    }
}
