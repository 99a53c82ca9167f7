/*
 * Rewrites the commands on one table so that its input columns are stored as the outputs of a
 * Function. Each Expand skips other tables. On a match it edits condition lists in place, hands
 * new commands to Command.NotifyChange, or, for a table read, swaps the TableRef for a new subtree
 * through its parent. Stored turns new values into results, and InputSql reads an input back
 * through the inverse; ToXElement and FromXElement save and load the transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// The logical input columns of a table are stored as the outputs of a function, as BitMask
    /// packs flags into one integer. Inserts and updates store the function's results; queries
    /// read the inputs back through ApplyOp with the function's inverse.
    /// </summary>
    public class Apply : Transform
    {
        private string table;
        private List<string> input;
        private List<string> output;
        private Function f;

        public Apply(string table, List<string> input, List<string> output, Function f)
        {
            // The function's arity must match the column lists, else this throws; both lists are
            // copied, so the caller's later changes do not reach the transform.
            if (f.inputs.Count != input.Count || f.outputs.Count != output.Count)
                throw new TransformException("Apply: the function takes " + f.inputs.Count + " inputs and gives " + f.outputs.Count + " outputs.");
            this.table = table;
            this.input = new List<string>(input);
            this.output = new List<string>(output);
            this.f = f;
        }

        /// <summary>
        /// The output columns take the place of the first input column.
        /// </summary>
        internal override void Expand(AddTable at, Command c)
        {
            if (at.Table != table) return;
            AddTable at1 = new AddTable(table);
            for (int i = 0; i < at.Columns.Count; i++)
            {
                // Example: columns [id, a, b, c] with input [a, b] and output [m] give [id, m, c];
                // m lands where a stood, a and b are dropped, and outputs are never keys.
                if (at.Columns[i] == input[0])
                    for (int j = 0; j < output.Count; j++)
                        at1.AddColumn(output[j], f.outputs[j], false);
                if (!input.Contains(at.Columns[i]))
                    at1.AddColumn(at.Columns[i], at.Domains[i], at.Keys.Contains(at.Columns[i]));
            }
            at1.EnforcePrimaryKey = at.EnforcePrimaryKey;
            c.NotifyChange(new Command[] { new Command(at1) });
        }

        /// <summary>
        /// An input as SQL on the stored columns: its output of the inverse function.
        /// </summary>
        private string InputSql(string col)
        {
            return ((SqlFunctionDefintion)f.Inverse).SqlString(input.IndexOf(col), output.ToArray());
        }

        /// <summary>
        /// Conditions on inputs read them from the stored columns.
        /// </summary>
        private void ReadInputs(List<string> condColumns)
        {
            // The caller's list is changed in place, so the Update or Delete holding it now names
            // SQL expressions where it named inputs.
            for (int i = 0; i < condColumns.Count; i++)
                if (input.Contains(condColumns[i])) condColumns[i] = InputSql(condColumns[i]);
        }

        /// <summary>
        /// A constant row gets the function's results in place of its inputs. Where it sets only
        /// some inputs, the others keep their stored values and the results are SQL.
        /// </summary>
        private RowConstant Stored(RowConstant rc, List<string> columns, List<string> stored)
        {
            object[] results;
            // Inputs are passed in input order, not column order: input [a, b], columns [id, b, a]
            // and fields [1, 5, 3] call f.apply with [3, 5].
            if (input.All(columns.Contains))
                results = f.apply(input.Select(col => rc.Fields[columns.IndexOf(col)]).ToArray());
            else
            {
                string[] sql = input.Select(col => columns.Contains(col) ? Common.Wrap(rc.Fields[columns.IndexOf(col)]) : InputSql(col)).ToArray();
                results = output.Select((o, j) => (object)new ColumnReference(((SqlFunctionDefintion)f).SqlString(j, sql))).ToArray();
            }
            RowConstant row = new RowConstant();
            // Values and names are added together, so stored[k] names the k-th value of the new
            // row: non-input columns first, then outputs.
            for (int i = 0; i < columns.Count; i++)
            {
                if (input.Contains(columns[i])) continue;
                row.AddValue(rc.exposedColumns[i], rc.exposedDomains[i], rc.Fields[i]);
                stored.Add(columns[i]);
            }
            for (int j = 0; j < output.Count; j++)
            {
                row.AddValue(output[j], f.outputs[j], results[j]);
                stored.Add(output[j]);
            }
            return row;
        }

        internal override void Expand(Insert i, Command c)
        {
            if (i.Table != table) return;
            // The child is visited first, so anything inside it that this transform rewrites, such
            // as a read of this table, is expanded before the insert is rebuilt.
            i.Child.Visit(this, c);
            List<string> stored = new List<string>();
            Operator child;
            if (i.Child is RowConstant)
                child = Stored(i.Child as RowConstant, i.Columns, stored);
            else
            {
                // Insert column k comes from child column k, so inputs are mapped by position:
                // columns [id, a, b] over a child exposing [x, y, z] with input [a, b] apply f to
                // [y, z].
                child = new ApplyOp(i.Child, f, input.Select(col => i.Child.exposedColumns[i.Columns.IndexOf(col)]), output);
                // This order, non-input columns then outputs, matches the columns the ApplyOp
                // exposes.
                stored.AddRange(i.Columns.Where(col => !input.Contains(col)));
                stored.AddRange(output);
            }
            c.NotifyChange(new Command[] { c.CloneState(new Insert(table, stored, child)) });
        }

        internal override void Expand(Update u, Command c)
        {
            if (u.Table != table) return;
            ReadInputs(u.CondColumns);
            // When no input is assigned, the update keeps its own values, and only its conditions,
            // already rewritten above, change.
            if (!input.Any(u.Columns.Contains)) return;
            List<string> stored = new List<string>();
            RowConstant row = Stored(u.Child as RowConstant, u.Columns, stored);
            c.NotifyChange(new Command[] { new Command(new Update(table, u.CondColumns, u.Conditions, stored, row)) });
        }

        internal override void Expand(Delete d, Command c)
        {
            // A delete stores no values, so only its conditions need reading through the inverse.
            if (d.Table == table) ReadInputs(d.Columns);
        }

        /// <summary>
        /// The inverse gives every input, in the function's order, under the query's names; the
        /// query keeps the columns it reads.
        /// </summary>
        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != table) return;
            // Keeping the alias lets the rest of the query refer to the table as before.
            TableRef tr1 = new TableRef(table, tr.Alias);
            for (int i = 0; i < tr.Columns.Count; i++)
                if (!input.Contains(tr.Columns[i])) tr1.AddColumn(tr.Columns[i], tr.exposedColumns[i], tr.exposedDomains[i]);
            // An input the query reads takes the query's exposed name, and the others keep their
            // own; with input [a, b] and a read of a as T_a, logical is [T_a, b].
            List<string> logical = input.Select(col => tr.Columns.Contains(col) ? tr.exposedColumns[tr.Columns.IndexOf(col)] : col).ToList();
            Function inverse = f.Inverse;
            for (int j = 0; j < output.Count; j++)
                tr1.AddColumn(output[j], output[j], inverse.inputs[j]);
            // The Project narrows the result to what the original TableRef exposed.
            tr.parent.NotifyChange(tr, new Project(new ApplyOp(tr1, inverse, output, logical), tr.exposedColumns));
        }

        public override Transform Inverse()
        {
            // Inputs and outputs swap roles, and the function's inverse does the work.
            return new Apply(table, output, input, f.Inverse);
        }

        public override List<XElement> ToXElement()
        {
            XElement xe = new XElement("Transform", new XAttribute("type", "Apply"), new XAttribute("table", table));
            foreach (string s in input) xe.Add(new XElement("Input", s));
            foreach (string s in output) xe.Add(new XElement("Output", s));
            xe.Add(f.ToXElement());
            return ChainWith(xe);
        }

        /// <summary>
        /// Reads the function from the element its ToXElement wrote.
        /// </summary>
        private static Function FunctionFromXElement(XElement x)
        {
            List<string> strings = x.Elements("string").Select(e => e.Value).ToList();
            switch ((string)x.Attribute("type"))
            {
                case "GuavaData.Function.BitMask": return new BitMask(int.Parse(x.Element("int").Value));
                case "GuavaData.Function.ReverseBitMask": return new ReverseBitMask(int.Parse(x.Element("int").Value));
                case "GuavaData.Function.ColumnConcatenation": return new ColumnConcatenation(strings);
                case "GuavaData.Function.ColumnConcatenationInverse": return new ColumnConcatenationInverse(strings);
                default: throw new Exception("Apply: Error loading function from XML");
            }
        }

        public static Apply FromXElement(XElement x)
        {
            string table = (string)x.Attribute("table");
            XElement fe = x.Element("Function");
            if (table == null || fe == null)
                throw new Exception("While loading Apply from XML: table or function was null");
            return new Apply(table, x.Elements("Input").Select(e => e.Value).ToList(),
                x.Elements("Output").Select(e => e.Value).ToList(), FunctionFromXElement(fe));
        }
    }
}
