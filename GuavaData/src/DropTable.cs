/*
 * Schema command that names one table and holds nothing else; it is never a query, and providers
 * and transforms act on it through their DropTable overloads, as HMerge does when it turns it into
 * a drop or a delete on its physical table.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Schema command that drops a table.
    /// </summary>
    public class DropTable : Operator
    {
        private string table;

        public string Table { get { return table; } }

        public DropTable(string table)
        {
            this.table = table;
        }

        public override bool isQuery
        {
            get { return false; }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Operator Clone()
        {
            // Only the name is carried over, so the clone is independent.
            return new DropTable(table);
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
