using System;
using System.Collections.Generic;
/**
  * Description: Returns the current date/time from the computer when the insertion command is called.
  */
using System.Linq;

using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// Takes no inputs, cannot be inverted, and reads the local clock on each apply call, so two
    /// calls can return different times.
    /// </summary>
    public class CurrentTime : Function
    {
        /// <summary>
        /// Method to determine if the function is invertible.
        /// </summary>
        public bool IsInvertible
        {
            get { return false; }
        }

        /// <summary>
        /// Propery that contains inverse function if function isInvertible.
        /// </summary>
        public Function Inverse
        {
            get { return null; }
        }

        /// <summary>
        /// Property to return list of domains for function's inputs.
        /// </summary>
        public List<GuavaData.Domain.Domain> inputs
        {
            get { return new List<GuavaData.Domain.Domain>(); }
        }

        /// <summary>
        /// Property to return list of domains for function's outputs.
        /// </summary>
        public List<GuavaData.Domain.Domain> outputs
        {
            get { return new List<GuavaData.Domain.Domain> { new GuavaData.Domain.DateTime() }; }
        }

        /// <summary>
        /// Method to apply function to objects.
        /// </summary>
        /// <param name="o">Object to apply function on.</param>
        /// <returns>New object (after the function ran).</returns>
        public object[] apply(params object[] o)
        {
            // Any argument at all is rejected.
            if (o.Length > 0)
                throw new FunctionException("Function CurrentTime requires 0 inputs, not " + o.Length.ToString() + ".");
            return new object[] { DateTime.Now };
        }
        public XElement ToXElement()
        {
            // Only the type name is written, because the function holds no state.
            return new XElement("Function", GetType().ToString());
        }
    }
}
