/*
 * Holds a single row of literal values for inserts and updates. It keeps fields, exposedColumns
 * and exposedDomains as three parallel lists, which AddValue grows together. AsColumnText renders
 * the row as a select list, and Clone copies the three lists into a new row.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// One row of constant values, index-aligned with the exposed columns and domains.
    /// </summary>
    public class RowConstant : Operator
    {
        private List<object> fields;

        public List<object> Fields { get { return fields; } }

        public RowConstant()
        {
            fields = new List<object>();
            exposedColumns = new List<string>();
            exposedDomains = new List<Domain.Domain>();
        }

        public RowConstant(string[] columns, Domain.Domain[] domains, object[] values)
            : this()
        {
            // The three arrays are read by the same index, so domains and values must be at least
            // as long as columns.
            for (int i = 0; i < columns.Length; i++)
                AddValue(columns[i], domains[i], values[i]);
        }

        public void AddValue(string column, Domain.Domain domain, object value)
        {
            exposedColumns.Add(column);
            exposedDomains.Add(domain);
            fields.Add(value);
        }

        /// <summary>
        /// The select list of the row: each value under its column name.
        /// </summary>
        public string AsColumnText
        {
            get
            {
                List<string> l = new List<string>();
                // For example, fields [5, null] under columns [id, v] give the wrapped 5 AS id,
                // then the wrapped null AS v, joined by commas.
                for (int i = 0; i < fields.Count; i++)
                    l.Add(Common.Wrap(fields[i]) + " AS " + exposedColumns[i]);
                return String.Join(", ", l.ToArray());
            }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // Any call throws, because this node holds values instead of child operators.
            throw new Exception("The method or operation is not implemented.");
        }

        public override Operator Clone()
        {
            // Only the lists are new; the field values and domain objects are the same references
            // as in the original.
            return new RowConstant(exposedColumns.ToArray(), exposedDomains.ToArray(), fields.ToArray());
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
