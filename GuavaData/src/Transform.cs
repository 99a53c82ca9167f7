using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Base class for all transformations
    /// </summary>
    public abstract class Transform : Cell
    {
        private Cell child;

        /// <summary>
        /// Determines if this transform is non-terminal.
        /// </summary>
        public bool hasChild()
        {
            // Always true here, so every transform is treated as non-terminal and must have Child
            // set before Process runs.
            return true;
        }

        /// <summary>
        /// Retrieves the child of this transform. This only applies to non-terminal transforms.
        /// </summary>
        public Cell getChild()
        {
            return child;
        }

        /// <summary>
        /// Applies post-processing to query results (e.g., inverse transformations).
        /// </summary>
        /// <param name="ds">The query results to process.</param>
        /// <returns>The processed query results.</returns>
        internal virtual DataSet XResult(DataSet ds)
        {
            return ds;
        }

        /// <summary>
        /// Computes the inverse mapping of the transformation
        /// </summary>
        /// <returns>An inverse Transform</returns>
        public virtual Transform Inverse()
        {
            // By default a transform is its own inverse; transforms that reshape data override
            // this.
            return this;
        }

        /// <summary>
        /// Serializes a transformation into an XML representation.
        /// </summary>
        /// <returns>The XML elements representing the transformation.</returns>
        public virtual List<XElement> ToXElement()
        {
            // Returns null by default; callers that add to the result, such as HSplit.ToXElement
            // on its child, need an override that returns a list.
            return null;
        }

        /// <summary>
        /// The child chain's elements, innermost first, then this transform's own element.
        /// </summary>
        internal List<XElement> ChainWith(XElement me)
        {
            List<XElement> l = Child is SqlProvider ? new List<XElement>() : ((Transform)Child).ToXElement();
            l.Add(me);
            return l;
        }

        /// <summary>
        /// Parses an XML representation of a transformation.
        /// </summary>
        /// <param name="xe">The XML representation of a transformation.</param>
        /// <returns>A new transformation.</returns>
        public static Transform FromXElement(XElement xe)
        {
            if (xe.Name.LocalName != "Transform") throw new Exception("XElement is not of type Transform");

            // A missing type attribute throws a NullReferenceException here rather than the
            // unknown-type exception.
            string t = xe.Attribute("type").Value;

            if (t == "VMerge")
                return VMerge.FromXElement(xe);
            else if (t == "VSplit")
                return VSplit.FromXElement(xe);
            else if (t == "HMerge")
                return HMerge.FromXElement(xe);
            else if (t == "HSplit")
                return HSplit.FromXElement(xe);
            else if (t == "Unpivot")
                return Unpivot.FromXElement(xe);
            else if (t == "Apply")
                return Apply.FromXElement(xe);
            else if (t == "Audit")
                return Audit.FromXElement(xe);
            else if (t == "Adorn")
                return Adorn.FromXElement(xe);
            else if (t == "Pivot")
                return Pivot.FromXElement(xe);
            else throw new Exception("Transformation type is unknown");

        }

        /// <summary>
        /// Invokes the transformation of each operator in the transaction.
        /// Note: Magic occurs within NotifyChange, and on the NotifyChange
        /// stack. Therefore when control returns to this method, the relational
        /// algebras have changed.
        /// </summary>
        /// <param name="o">The transaction to process.</param>
        public virtual DataSet Process(Transaction o)
        {
            // Each command's root dispatches back into an Expand overload, and Expand may replace
            // commands via NotifyChange while this loop runs.
            foreach(Command c in o.Contents)
                c.root.Visit(this, c);

            // Complete is called only after every command has been visited, before the transaction
            // is handed to the next cell.
            o.Complete();
            // Passes the rewritten transaction down the chain; Child must not be null.
            return child.Process(o);
        }

        internal Cell Child
        {
            get { return child; }
            set { child = value; }
        }


        internal virtual void Expand(AddColumn ac, Command c)
        {

        }

        internal virtual void Expand(AddElement ae, Command c)
        {

        }

        internal virtual void Expand(AddTable at, Command c)
        {

        }

        internal virtual void Expand(AlterColumnRename acr, Command c)
        {

        }

        internal virtual void Expand(AlterElementRename aer, Command c)
        {

        }

        internal virtual void Expand(AlterTableRename atr, Command c)
        {

        }

        internal virtual void Expand(AntiSemiJoin asj, Command c)
        {
            // Composite operators have no table of their own, so the default just recurses into
            // both inputs to reach any TableRef below.
            asj.Child1.Visit(this, c);
            asj.Child2.Visit(this, c);
        }

        internal virtual void Expand(ApplyOp ao, Command c)
        {
            ao.Child.Visit(this, c);
        }

        internal virtual void Expand(Check ch, Command c)
        {
            ch.Query1.Visit(this, c);
            ch.Query2.Visit(this, c);
        }

        internal virtual void Expand(CrossJoin cj, Command c)
        {
            cj.Child1.Visit(this, c);
            cj.Child2.Visit(this, c);
        }

        internal virtual void Expand(Delete d, Command c)
        {

        }

        internal virtual void Expand(DropColumn dc, Command c)
        {

        }

        internal virtual void Expand(DropElement de, Command c)
        {

        }

        internal virtual void Expand(DropForeignKey dfk, Command c)
        {

        }

        internal virtual void Expand(DropTable dt, Command c)
        {

        }

        internal virtual void Expand(Error er, Command c)
        {
            er.Query.Visit(this, c);
        }

        internal virtual void Expand(Except e, Command c)
        {
            e.Child1.Visit(this, c);
            e.Child2.Visit(this, c);
        }

        internal virtual void Expand(Filter f, Command c)
        {
            f.Child.Visit(this, c);
        }

        internal virtual void Expand(ForeignKey fk, Command c)
        {

        }

        internal virtual void Expand(Insert i, Command c)
        {
            i.Child.Visit(this, c);
        }

        internal virtual void Expand(Intersect i, Command c)
        {
            foreach (Operator o in i.Children)
                o.Visit(this, c);
        }

        internal virtual void Expand(Join j, Command c)
        {
            j.Child1.Visit(this, c);
            j.Child2.Visit(this, c);
        }

        internal virtual void Expand(Operator o, Command c)
        {
            // Reached only by operator types with no more specific overload; throwing stops
            // unknown operators from passing through unchanged.
            throw new Exception("Unexpected operator discovered of type " + o.GetType().Name + ".");
        }

        internal virtual void Expand(PivotOp po, Command c)
        {
            po.Child.Visit(this, c);
        }

        internal virtual void Expand(Project p, Command c)
        {
            p.Child.Visit(this, c); 
        }

        /// <summary>
        /// Leaf operators: constants and table references have nothing below them to recurse into.
        /// </summary>
        internal virtual void Expand(RowConstant tc, Command c)
        {

        }

        internal virtual void Expand(TableRef tr, Command c)
        {

        }

        internal virtual void Expand(Union u, Command c)
        {
            foreach (Operator o in u.Children)
                o.Visit(this, c);
        }

        internal virtual void Expand(UnpivotOp uo, Command c)
        {
            uo.Child.Visit(this, c);
        }

        internal virtual void Expand(Update u, Command c)
        {
            u.Child.Visit(this, c);
        }

        /// <summary>
        /// Building semantic units can slow down processing significantly.
        /// Only do this when you need it!
        /// </summary>
        public List<SemanticUnit> SemanticUnits(string table)
        {
            // Units are built bottom-up: the child's units come first and this transform then
            // adjusts the same list in place.
            if (this is SemanticTransform)
            {
                List<SemanticUnit> semanticUnits = child.SemanticUnits(table);
                (this as SemanticTransform).BuildUnits(table, semanticUnits);
                return semanticUnits;
            }
            else
                return child.SemanticUnits(table);
        }
    }
}
