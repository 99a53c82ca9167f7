using System;
using System.Collections.Generic;
using System.Linq;
using GuavaData.Domain;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// The base class for all operators in the relational algebra.
    /// </summary>
    public abstract class Operator
    {
        /// <summary>
        /// A flag that is used to represent GUIDs.
        /// </summary>
        public const string GuavaFlag = "GNode";

        /// <summary>
        /// A flag that is used to distinguish domain references from other exposed columns.
        /// </summary>
        public const string DomainFlag = "GDomain";

        /// <summary>
        /// Names of the columns this operator exposes to its parent, kept index-aligned with
        /// exposedDomains; HSplit removes from both at the same index.
        /// </summary>
        internal List<string> exposedColumns;
        internal List<Domain.Domain> exposedDomains;

        /// <summary>
        /// The parent operator under which this operator appears. This
        /// is specifically a reference to one of the two inputs
        /// of the parent operator.
        /// </summary>
        public Operator parent;

        /// <summary>
        /// Each operator must implement the NotifyChange method. This
        /// occurs when a Transform returns a non-empty list of commands
        /// to the operator. 
        /// </summary>
        public abstract void NotifyChange(Operator old, Operator newOp);

        /// <summary>
        /// Every operator must implement the Clone method. This is used 
        /// occasionally, particularly by the HSplit transform, in order
        /// to copy complete relational algebra trees.
        /// </summary>
        public abstract Operator Clone();

        /// <summary>
        /// Tests whether this operator is a query (true) or an update (false).
        /// </summary>
        public virtual bool isQuery{get{return true;}}

        /// <summary>
        /// Called by a Provider to invoke the transformation of an operator
        /// </summary>
        public virtual SqlText Visit(Provider qv)
        {
            // Double dispatch: the call resolves to the Provider overload for the runtime type
            // only when a subclass overrides Visit, otherwise the Operator overload is chosen.
            return qv.Transform(this);
        }

        /// <summary>
        /// Called by a Transform to process commands as necessary
        /// </summary>
        public virtual void Visit(Transform t, Command c)
        {
            // Unless a subclass overrides this, it lands on Transform.Expand(Operator, Command),
            // which throws for the unexpected type.
            t.Expand(this, c);
        }

        /// <summary>
        /// Called by a Channel to process traceback from query results
        /// </summary>
        public virtual void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }

        /// <summary>
        /// Called to deserialize an operator from an XML representation.
        /// </summary>
        public static Operator FromXElement(XElement xe)
        {
            // Only the "operator" element name is accepted, and only four type values are
            // recognised below; any other type throws.
            if (xe.Name.LocalName != "operator")
                throw new Exception("XElement is not of type Operator");

            // A missing type attribute makes Attribute return null, so this line throws a
            // NullReferenceException rather than the descriptive exception.
            string t = xe.Attribute("type").Value;

            if (t == "tableRef")
                return TableRef.FromXElement(xe);
            else if (t == "filter")
                return Filter.FromXElement(xe);
            else if (t == "project")
                return Project.FromXElement(xe);
            else if (t == "join")
                return Join.FromXElement(xe);
            else
                throw new Exception("Operator type is unknown");
        }
    }
}
