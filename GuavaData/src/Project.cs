/*
 * Projects a child operator to a chosen list of columns, in the given order, and takes each
 * column's domain from the child's matching exposed column. The constructor sets the child's
 * parent link. NotifyChange lets a transform swap the child and keeps that link. FromXElement
 * rebuilds the node from an operator element and column elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Keeps only the named columns of its child.
    /// </summary>
    public class Project : Operator
    {
        private Operator child;
        private List<string> columns;

        public Operator Child { get { return child; } }
        public List<string> toProject { get { return columns; } }

        public Project(Operator child, IEnumerable<string> columns)
        {
            this.child = child;
            // Transforms follow this parent link to call NotifyChange on this node when they
            // replace the child.
            child.parent = this;
            this.columns = new List<string>(columns);
            exposedColumns = new List<string>();
            exposedDomains = new List<Domain.Domain>();
            foreach (string s in this.columns)
            {
                // A name the child does not expose gets a null domain instead of an error. For
                // example, child columns [id, name] projected to [name, x] give domains [the
                // domain of name, null].
                int i = child.exposedColumns.IndexOf(s);
                exposedColumns.Add(s);
                exposedDomains.Add(i < 0 ? null : child.exposedDomains[i]);
            }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // A node that is not the current child is ignored.
            if (child == old)
            {
                child = newOp;
                newOp.parent = this;
            }
        }

        public override Operator Clone()
        {
            return new Project(child.Clone(), columns);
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

        public static Project FromXElement(XElement x)
        {
            List<string> columns = new List<string>();
            Operator child = null;
            foreach (XElement e in x.Elements())
            {
                // If there are several operator elements, the last one becomes the child.
                if (e.Name.LocalName.Equals("operator"))
                    child = Operator.FromXElement(e);
                else if (e.Name.LocalName.Equals("column"))
                    columns.Add(e.Attribute("name").Value);
            }
            if (child != null) return new Project(child, columns);
            else throw new Exception("While loading Project from XML: child was null");
        }
    }
}
