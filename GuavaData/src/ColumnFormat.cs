/*
 * Pairs two SQL-capable functions that map several string columns to concatenated forms. Both are
 * configured by one list of strings: the first entry is a count and the rest are format strings
 * that use %s markers. ColumnConcatenation takes that many columns and adds one output per format
 * string. ColumnConcatenationInverse takes the full set of columns and keeps only the leading
 * ones. Each class's Inverse builds the other with the count shifted by the number of format
 * strings, so the two convert back and forth, and SqlString emits the SQL for one output position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GuavaData
{
	/// <summary>
	/// Description: Example code showing invertible column format function to convert back and forth between
	/// a single column constructed from many columns.
	/// </summary>
    public class ColumnConcatenation : Function, SqlFunctionDefintion
    {
        /// <summary>
        /// Holds only the format strings, one per extra output; it is the caller's list itself,
        /// which the constructor shortens by removing the first entry.
        /// </summary>
        List<string> fs;
        int inputCount;
        /// <summary>
        /// Full copy of the list, count included, taken before the count is removed; ToXElement
        /// writes this copy out.
        /// </summary>
        List<string> ins;
        public ColumnConcatenation(List<string> formatStrings)
        {
            ins = new List<string>(formatStrings);
            fs = formatStrings;
            // An empty list or a non-numeric first entry throws here.
            inputCount = int.Parse(fs[0]);
            fs.RemoveAt(0);
        }

        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return true; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get 
            {
                List<string> newFS = new List<string>(fs);
                // The count passed on is the total number of columns. For example, a count of 2
                // with one format string gives the inverse a count of 3; that inverse subtracts 1
                // and rebuilds a count of 2.
                newFS.Insert(0, (inputCount + fs.Count).ToString());

                return new ColumnConcatenationInverse(newFS); 
            }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get 
            {
                List<GuavaData.Domain.Domain> l = new List<GuavaData.Domain.Domain>();
                for (int i = 0; i < inputCount; i++)
                {
                    l.Add(new GuavaData.Domain.String());

                }
                return l;
            }
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            get
            {
                // inputs builds a new list on each call, so appending to it here leaves inputs
                // unchanged. A count of 2 with one format string gives three string outputs.
                List<GuavaData.Domain.Domain> l = inputs;
                for (int i = 0; i < fs.Count; i++)
                    l.Add(new GuavaData.Domain.String());
                return l;
            }
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            if (o.Length != 1)
                throw new FunctionException("Column Format needs one and only one column to format, it has been sent " + o.Length.ToString() + ".");
            
            // One slot per format string plus one, and only the first slot gets the argument.
            object[] output = new object[fs.Count + 1];
            output[0] = o[0];

            string s = (string)o[0];

            return output;
        }

        public XElement ToXElement()
        {
            // Writes one string element per entry of the full list, count first, in the order the
            // constructor reads them.
            XElement tmp = new XElement("Function", new XAttribute("type", "GuavaData.Function.ColumnConcatenation"));
            List<XElement> inputs = new List<XElement>();
            for (int i = 0; i < ins.Count; i++)
            {
                XElement val = new XElement("string");
                val.SetValue(ins[i]);
                inputs.Add(val);
            }
            tmp.Add(inputs);
            return tmp;
        }

        public string SqlString(int position, params string[] columnInputs)
        {
            string s = "";
            // Positions below the number of input columns return that column unchanged.
            if (position < columnInputs.Length)
            {
                return columnInputs[position];
            }
            else
            {
                // Later positions pick a format string by offset; with two columns, position 2
                // uses the first format string.
                string fs_temp = fs[position - columnInputs.Length].Clone().ToString();
                string fs_read = fs_temp.Clone().ToString();
                for (int i = 0; i < columnInputs.Count(); i++)
                {
                    // Markers are found from the end of a working copy that loses each marker once
                    // found, while STUFF edits the original literal. Replacing the last marker
                    // first leaves the earlier markers' offsets valid.
                    int search = fs_read.LastIndexOf("%s");
                    if (search >= 0)
                        fs_read = fs_read.Remove(search, 2);
                    // Tracing format "%s-%s" with columns A and B: the first pass gives
                    // STUFF('%s-%s', 4, 2, B). The second pass wraps it as STUFF(…, 1, 2, A), so A
                    // fills the first marker and B fills the second.
                    if (i == 0)
                        s = "STUFF('" + fs_temp + "', " + (search + 1) + ", 2, " + columnInputs[columnInputs.Count() - i - 1] + ")";
                    else
                        s = "STUFF(" + s + ", " + (search + 1) + ", 2, " + columnInputs[columnInputs.Count() - i - 1] + ")";
                }
                
                // For a format with at least one marker, s holds one STUFF call per input column,
                // nested with the first column's call outermost.
                return s;
            }
        }
    }

    public class ColumnConcatenationInverse : Function, SqlFunctionDefintion
    {
        List<string> ins;
        List<string> fs;
        int inputCount;
        public ColumnConcatenationInverse(List<string> formatStrings)
        {
            ins = new List<string>(formatStrings);
            fs = formatStrings;
            // Same list handling as ColumnConcatenation, but here the count covers every column,
            // including the concatenated ones.
            inputCount = int.Parse(fs[0]);
            fs.RemoveAt(0);
        }

        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return true; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get 
            {
                List<string> newFS = new List<string>(fs);
                // Subtracting the number of format strings recovers the forward count; a count of
                // 3 with one format string gives 2.
                newFS.Insert(0, (inputCount - fs.Count).ToString());

                return new ColumnConcatenation(newFS); 
            }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get 
            {
                List<GuavaData.Domain.Domain> l = new List<GuavaData.Domain.Domain>();
                for (int i = 0; i < inputCount; i++)
                {
                    l.Add(new GuavaData.Domain.String());

                }
                return l;
            }
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            get
            {
                List<GuavaData.Domain.Domain> l = new List<GuavaData.Domain.Domain>();
                // Only the leading columns remain; a count of 3 with one format string gives two
                // outputs.
                for (int i = 0; i < inputCount - fs.Count; i++)
                    l.Add(new GuavaData.Domain.String());
                return l;
            }
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            if (o.Length != 1)
                throw new FunctionException("Column Format needs one and only one column to format, it has been sent " + o.Length.ToString() + ".");

            // Sized like the forward function's result, with only the first slot filled.
            object[] output = new object[fs.Count + 1];
            output[0] = o[0];

            return output;
        }
        public XElement ToXElement()
        {
            // Writes the full list with the count first, in the same form as ColumnConcatenation
            // but with its own type name.
            XElement tmp = new XElement("Function", new XAttribute("type", "GuavaData.Function.ColumnConcatenationInverse"));
            List<XElement> inputs = new List<XElement>();
            for (int i = 0; i < ins.Count; i++)
            {
                XElement val = new XElement("string");
                val.SetValue(ins[i]);
                inputs.Add(val);
            }
            tmp.Add(inputs);
            return tmp;
        }

        public string SqlString(int position, params string[] columnInputs)
        {
            // Each output position maps straight to the input column at that position, so the
            // leading columns pass through as they are.
            return columnInputs[position];
        }
    }
}
