/*
 * Holds the union of one or more operator subtrees, with an optional alias under which the result
 * is read. It exposes the first child's columns and domains. The constructor links each child's
 * parent to this node. NotifyChange swaps one child in place, and Clone clones each child and
 * keeps the alias.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// The rows of all children, which expose the same columns in the same order.
    /// </summary>
    public class Union : Operator
    {
        private List<Operator> children;

        public List<Operator> Children { get { return children; } }

        public string alias;

        public Union(IEnumerable<Operator> children)
        {
            this.children = new List<Operator>(children);
            // An empty list is refused, because the exposed columns come from the first child.
            if (this.children.Count == 0)
                throw new Exception("Need to have at least one table in a union operator.");
            foreach (Operator child in this.children)
                child.parent = this;
            // Only the first child is read; the other children are expected to expose the same
            // columns in the same order.
            exposedColumns = new List<string>(this.children[0].exposedColumns);
            exposedDomains = new List<Domain.Domain>(this.children[0].exposedDomains);
        }

        public Union(IEnumerable<Operator> children, string alias)
            : this(children)
        {
            this.alias = alias;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            int index = children.IndexOf(old);
            // A node that is not a child is ignored. IndexOf finds the first matching position, so
            // only that position is replaced.
            if (index < 0) return;
            children[index] = newOp;
            newOp.parent = this;
        }

        public override Operator Clone()
        {
            List<Operator> newChildren = new List<Operator>();
            foreach (Operator child in children)
                newChildren.Add(child.Clone());
            // The alias is carried into the copy, so a cloned aliased union keeps its alias.
            return new Union(newChildren, alias);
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
