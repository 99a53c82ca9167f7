/*
 * Holds a join of two operator subtrees on a condition string, with a JoinType naming the kind of
 * join, and rebuilds one from XML. Clone clones each child through its own Clone and reuses the
 * condition and type. Each Visit overload hands this node back to a Provider, Transform or
 * Channel.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Joins two children on a condition; the join type names the kind of join.
    /// </summary>
    public class Join : BinaryOperator
    {
        private string joinCondition;
        private JoinType type;

        public string JoinCondition { get { return joinCondition; } }
        public JoinType Type { get { return type; } }

        public Join(Operator child1, Operator child2, string joinCondition, JoinType type)
            : base(child1, child2)
        {
            this.joinCondition = joinCondition;
            this.type = type;
        }

        public override Operator Clone()
        {
            return new Join(child1.Clone(), child2.Clone(), joinCondition, type);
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

        public static Join FromXElement(XElement x)
        {
            List<Operator> children = new List<Operator>();
            // Only elements named operator become children, and their document order decides which
            // one is the first child.
            foreach (XElement e in x.Elements())
            {
                if (e.Name.LocalName.Equals("operator"))
                    children.Add(Operator.FromXElement(e));
            }
            string condition = (string)x.Attribute("condition");
            // A missing joinType attribute falls back to INNER. A present one must match a
            // JoinType member name exactly, or Enum.Parse throws.
            string joinType = (string)x.Attribute("joinType") ?? "INNER";
            // Exactly two operator children and a condition are required; one child, three
            // children or no condition all end in the exception below.
            if (children.Count == 2 && condition != null)
                return new Join(children[0], children[1], condition, (JoinType)Enum.Parse(typeof(JoinType), joinType));
            else throw new Exception("While loading Join from XML: two children and a condition are needed");
        }
    }
}
