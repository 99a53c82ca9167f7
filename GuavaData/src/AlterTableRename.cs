/*
 * Holds the old and new name of one table rename as a non-query operator, which Visit hands to a
 * Provider to render or to a Transform to rewrite.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Schema command that renames a table.
    /// </summary>
    public class AlterTableRename : Operator
    {
        private string oldName;
        private string newName;

        public string OldName { get { return oldName; } }
        public string NewName { get { return newName; } }

        public AlterTableRename(string oldName, string newName)
        {
            this.oldName = oldName;
            this.newName = newName;
        }

        public override bool isQuery
        {
            get { return false; }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both names are strings, which cannot change, so the copy and the original can never
        /// drift apart.
        /// </summary>
        public override Operator Clone()
        {
            return new AlterTableRename(oldName, newName);
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }
    }
}
