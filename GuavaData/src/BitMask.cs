using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

namespace GuavaData
{
    /**
     * Description: Example code showing invertible Bitmask function to convert back and forth between
     * multiple booleans to an integer in an SQL-supported form. (To be used in ComponentAggregations)
     */
    public class BitMask : Function, SqlFunctionDefintion
    {
        int numFlags;
        List<GuavaData.Domain.Domain> inputDomains;
        List<GuavaData.Domain.Domain> outputDomains;

        /// <summary>
        /// Flag i maps to bit i. With numFlags 3, (true, false, true) packs to 1 + 4 = 5, and the
        /// output range is 0..7. The result is an int, so at most 31 flags keep it non-negative.
        /// </summary>
        public BitMask(int numFlags)
        {
            this.numFlags = numFlags;
        }

        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return true; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get { return new GuavaData.ReverseBitMask(numFlags); }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get 
            {
                // Built on first read and cached, so every caller gets the same list instance.
                if (inputDomains == null)
                {
                    inputDomains = new List<GuavaData.Domain.Domain>();
                    for (int i = 0; i < numFlags; i++)
                        inputDomains.Add(new GuavaData.Domain.Boolean());
                }
                return inputDomains;
            }
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            get 
            {
                if (outputDomains == null)
                {
                    outputDomains = new List<GuavaData.Domain.Domain>();
                    // Upper bound is 2^numFlags - 1; for numFlags 4 that is 15.
                    outputDomains.Add(new GuavaData.Domain.Integer(0, (int)(Math.Pow(2, numFlags) - 1)));
                }
                return outputDomains;
            }
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            // The number of arguments must equal numFlags exactly.
            if (o.Length != numFlags)
                throw new FunctionException("Number of arguments to function BitMask should be " + numFlags.ToString() + ", but "
                    + o.Length.ToString() + " were found.");

            int r = 0;
            for (int i = 0; i < numFlags; i++)
            {
                bool isEmpty = false;
                var a = o[i].ToString();
                // A flag whose text is empty adds nothing to the result. Any other value must be a
                // boxed bool, or the cast throws.
                if (a.Equals(null) || a.Equals(""))
                {
                    // empty, default value, should NOT apply
                    isEmpty = true;
                }

                if (!isEmpty)
                {
                    if ((bool)o[i])
                        r = r + (int)(Math.Pow(2, i));
                }
            }

            return new object[] { r };
        }
        public XElement ToXElement()
        {
            XElement tmp = new XElement("Function", new XAttribute("type", "GuavaData.Function.BitMask"));
            XElement val = new XElement("int");
            val.SetValue(numFlags.ToString());
            tmp.Add(val);
            return tmp;
        }

        /**
         * Builds a SQL expression that multiplies each input column by the value of its bit
         * and sums the results: (c0 * 1) + (c1 * 2) + (c2 * 4) ...
         */
        public string SqlString(int position, params string[] columnInputs)
        {
            // Only one output exists, at position 0.
            if (position != 0) throw new Exception("Bitmask: No function defined at output position " + position + ".");
            if (columnInputs.Length != numFlags) throw new Exception("Bitmask: Number of input places " + numFlags + " does not match number of columns entered "+columnInputs.Length+".");
            string s = "";
            // For columns a, b, c this builds "(a * 1) +(b * 2) +(c * 4) +". The Substring call
            // drops the trailing " +". With numFlags 0 the string is empty and Substring throws.
            for (int i = 0; i < columnInputs.Length; s += "(" + columnInputs[i] + " * " + (int)Math.Pow(2, i) + ") +", i++) ;
            return s.Substring(0, s.Length - 2);
        }
    }

    /**
     * Description: Example code showing invertible ReverseBitMask function to convert back and forth between
     * an integer from the database to a series of booleans (To be used in VerticalAggregation)
     */
    public class ReverseBitMask : Function, SqlFunctionDefintion
    {
        int numFlags;
        public ReverseBitMask(int numFlags)
        {
            this.numFlags = numFlags;
        }

        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return true; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get { return new GuavaData.BitMask(numFlags); }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get { return new List<GuavaData.Domain.Domain> { new GuavaData.Domain.Integer(0, (int)(Math.Pow(2, numFlags) - 1)) }; } 
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            get 
            {
                List<GuavaData.Domain.Domain> l = new List<GuavaData.Domain.Domain>();
                for(int i=0; i<numFlags; l.Add(new GuavaData.Domain.Boolean()), i++);
                return l;
            }
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            // Exactly one packed value is accepted, whatever numFlags is.
            if (o.Length != 1)
                throw new FunctionException("Number of arguments to function ReverseBitMask should be " + numFlags.ToString() + ", but "
                    + o.Length.ToString() + " were found.");

            object[] output = new object[numFlags];
            bool isEmpty = false;
            var a = o[0].ToString();
            if (a.Equals(null) || a.Equals(""))
            {
                // empty, default value, should NOT apply
                isEmpty = true;
            }

            if (!isEmpty)
            {
                // Unboxing requires a boxed int; a long or short value throws here. With v = 5 and
                // numFlags 3, the result is (true, false, true).
                int v = (int)o[0];
                for (int i = 0; i < numFlags; i++)
                {
                    if ((v & (int)(Math.Pow(2, i))) == 0)
                        output[i] = false;
                    else
                        output[i] = true;
                }
            }
            // When the input text is empty, every entry stays null.
            return output;
        }
        public XElement ToXElement()
        {
            XElement tmp = new XElement("Function", new XAttribute("type", "GuavaData.Function.ReverseBitMask"));
            XElement val = new XElement("int");
            val.SetValue(numFlags.ToString());
            tmp.Add(val);
            return tmp;
        }

        /**
         * Description: Returns a string to select the Nth bit of the column
         * 00[1]0
         * 0010
         */
        public string SqlString(int position, params string[] columnInputs)
        {
            // The position selects the bit, so valid positions run from 0 to numFlags - 1.
            if (position < 0 || position >= numFlags) throw new Exception("ReverseBitmask: No function defined at output position " + position + ".");
            if(columnInputs.Length != 1) throw new Exception("ReverseBitmask: Expected only a single input, but received "+columnInputs.Length+".");
            // For position 2 and column x this gives "(x & 4)/4". On an integer column that
            // evaluates to 0 or 1.
            return "(" + columnInputs[0] + " & " + (int)Math.Pow(2, position) + ")/" + (int)Math.Pow(2,position);
        }
    }
}
