/*
 * Set difference of two child operators, optionally under an alias; the result takes its shape
 * from the first child, and the provider, transforms and alias mapping each reach it through the
 * Visit overloads.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// The rows of the first child that are not rows of the second.
    /// </summary>
    public class Except : BinaryOperator
    {
        public string alias;

        public Except(Operator child1, Operator child2)
            : base(child1, child2)
        {
            // The result's columns and domains are the first child's, copied so later changes here
            // leave the child's lists alone.
            exposedColumns = new List<string>(child1.exposedColumns);
            exposedDomains = new List<Domain.Domain>(child1.exposedDomains);
        }

        public Except(Operator child1, Operator child2, string alias)
            : this(child1, child2)
        {
            this.alias = alias;
        }

        public override Operator Clone()
        {
            // Both children are cloned and the alias is kept.
            return new Except(child1.Clone(), child2.Clone(), alias);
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
