/*
 * Describes a row deletion as a table name plus two parallel lists, where Columns[i] is tested
 * against Conditions[i]. Providers and transforms reach it through the Visit overloads, which hand
 * it to their own overload for Delete.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Deletes the rows of a table that meet every condition; Columns and Conditions are matched
    /// by index, and no condition deletes every row.
    /// </summary>
    public class Delete : Operator
    {
        private string table;
        private List<string> columns;
        /// <summary>
        /// Kept the same length as columns; AddCondition appends to both, so index i always stays a
        /// matching pair.
        /// </summary>
        private List<Condition> conditions;

        public string Table { get { return table; } }
        public List<string> Columns { get { return columns; } }
        public List<Condition> Conditions { get { return conditions; } }

        public Delete(string table)
            : this(table, new List<string>(), new List<Condition>())
        {
        }

        public Delete(string table, List<string> columns, List<Condition> conditions)
        {
            this.table = table;
            // The lists are copied, so later AddCondition calls don't touch the caller's lists,
            // and a transform such as HMerge can build a new Delete from another's lists and
            // extend it alone.
            this.columns = new List<string>(columns);
            this.conditions = new List<Condition>(conditions);
        }

        public void AddCondition(string column, Condition condition)
        {
            columns.Add(column);
            conditions.Add(condition);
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
            // The clone gets its own lists through the constructor but holds the same Condition
            // objects.
            return new Delete(table, columns, conditions);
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
