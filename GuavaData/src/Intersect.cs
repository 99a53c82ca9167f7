/*
 * Represents the intersection of several child operators and works out its exposed columns when it
 * is built. The constructor takes column names and domains from the first child. Every other child
 * must match it in column count and, position by position, in domain. NotifyChange swaps a child
 * in place, and Clone deep-copies the children while keeping the alias.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Represents the intersection of two operators.
    /// A sort order is not imposed by default.
    /// 
    /// pre-condition: children exist and are not empty
    /// 
    /// </summary>
    public class Intersect : Operator
    {
        private List<Operator> children;

        public List<Operator> Children
        {
            get { return children; }
            set { children = value; }
        }

        public String alias;

        public Intersect(IEnumerable<Operator> operators)
        {
            children = new List<Operator>(operators);
            foreach (Operator child in operators)
            {
                // Parents are set before the count check, so children passed to a failing call
                // still point to this operator.
                child.parent = this;
            }
            if (!(children.Count > 0))
                throw new Exception("Need to have at least one table in a intersect operator.");
            // Column names come from the first child only. Other children may name their columns
            // differently as long as the counts and domains agree.
            exposedColumns = new List<string>(children[0].exposedColumns);
            exposedDomains = new List<Domain.Domain>(children[0].exposedDomains);

            int nColumns = exposedColumns.Count;
            for (int i = 1; i < children.Count; i++)
            {
                if (nColumns != (children[i].exposedColumns.Count))
                    throw new Exception("Number of columns between argument 0 and argument " + i + " do not match for intersect operator.");
                // Domains are matched by position. With a first child of (int, string), a second
                // child of (int, string) passes, while (string, int) throws at position 0.
                for (int j = 0; j < children[i].exposedDomains.Count; j++)
                {
                    if (!exposedDomains[j].Equals(children[i].exposedDomains[j]))
                        throw new Exception("Domains " + exposedDomains[j] + " and " + children[i].exposedDomains[j] + " do not match for intersect operator.");
                }
            }
        }
        public Intersect(IEnumerable<Operator> operators, String alias):this(operators)
        {
            this.alias = alias;
        }
        override public SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        override public void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        override public Operator Clone()
        {
            List<Operator> newChildren = new List<Operator>();
            foreach (Operator child in children)
                newChildren.Add(child.Clone());
            // Rebuilding through the constructor runs the column checks again on the copied
            // children.
            return new Intersect(newChildren, alias);
        }

        override public void NotifyChange(Operator old, Operator newOp)
        {
            // Every slot that holds the old operator by reference is replaced. RemoveAt followed
            // by Insert at the same index keeps the child order, which the positional domain match
            // relies on.
            List<int> ls = new List<int>();
            int index;
            for (index = 0; index < children.Count; index++)
                if (children[index] == old)
                {
                    ls.Add(index);
                    newOp.parent = this;
                }
            foreach (int i in ls)
            {
                children.RemoveAt(i);
                children.Insert(i, newOp);
            }

        }


        override public void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }
    }
}
