using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using GuavaData.Domain;

namespace GuavaData
{
    /**
     * Description: This function takes a qualified class name (Namespace.ClassType) and a static property of that class,
     * and returns the value of that property.  If the property is not static, it will cause an exception.
     * 
     * NOT INVERTIBLE
     */
    public class FunctionFromProperty : Function
    {
        MethodInfo property;
        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, and GetProperty then throws. A
        /// property without a public getter leaves property null.
        /// </summary>
        public FunctionFromProperty(string qualifiedclassname, string propname)
        {
            Type c = Type.GetType(qualifiedclassname);
            PropertyInfo p = c.GetProperty(propname);
            property = p.GetGetMethod();
            // A static getter is required because apply invokes it with a null target.
            if (!property.IsStatic) throw new Exception("Cannot use a non-static method to generate a function object out of a property.");
        }
        public bool IsInvertible
        {
            get { return false; }
        }
        public Function Inverse
        {
            get { return null; }
        }
        public List<GuavaData.Domain.Domain> inputs
        {
            get { return new List<GuavaData.Domain.Domain> { }; }
        }
        public List<GuavaData.Domain.Domain> outputs
        {
            get
            {
                List<GuavaData.Domain.Domain> l = new List<GuavaData.Domain.Domain>();
                Type t = property.ReturnType;
                // Only exact matches count, so nullable types such as int? fall through to the
                // exception. A new list is built on each read.
                if (t.Equals(typeof(Int64))) l.Add(new BigInteger());
                else if (t.Equals(typeof(Int32))) l.Add(new Integer());
                else if (t.Equals(typeof(Int16))) l.Add(new SmallInteger());
                else if (t.Equals(typeof(byte))) l.Add(new TinyInteger());
                else if (t.Equals(typeof(decimal))) l.Add(new Domain.Decimal());
                else if (t.Equals(typeof(float))) l.Add(new Domain.Single());
                else if (t.Equals(typeof(double))) l.Add(new Domain.Double());
                else if (t.Equals(typeof(bool))) l.Add(new Domain.Boolean());
                else if (t.Equals(typeof(string))) l.Add(new Domain.String());
                else if (t.Equals(typeof(System.DateTime))) l.Add(new Domain.DateTime());
                else if (t.Equals(typeof(Guid))) l.Add(new UniqueIdentifier());
                else throw new Exception("Cannot determine the output type of the property for this function.");
                return l;
            }
        }
        public object[] apply(params object[] o)
        {
            if (o.Length > 0)
                throw new FunctionException("Functions generated from properties require 0 inputs, not " + o.Length.ToString() + ".");
            // Invoked with no instance and no arguments.
            return new object[] { property.Invoke(null, new object[] { }) };
        }
        public XElement ToXElement()
        {
            return null;
        }
    }

    /**
     * Description: Example code showing the current user's name
     * (Implementing the Function class so it's not just a method)
     */
    public class CurrentUser : Function
    {
        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return false; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get { return null; }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get { return new List<GuavaData.Domain.Domain> { }; }
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            // The declared length is 32; the user name's length is not checked here.
            get { return new List<GuavaData.Domain.Domain> { new GuavaData.Domain.String(32) }; } 
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            if (o.Length > 0)
                throw new FunctionException("Function CurrentUser requires 0 inputs, not " + o.Length.ToString() + ".");
            // This is the name of the user running the process.
            return new object[] { Environment.UserName };
        }
        public XElement ToXElement()
        {
            // Only the type name is written, because the function holds no state.
            return new XElement("Function", this.GetType().ToString());
        }
    }

    /**
     * Description: Example code showing a CurrentMachine's name
     * (Implementing the Function class so it's not just a method)
     */
    public class CurrentMachine : Function
    {
        // Method to determine if the function is invertible.
        public bool IsInvertible
        {
            get { return false; }
        }

        // Propery that contains inverse function if function isInvertible.
        public Function Inverse
        {
            get { return null; }
        }

        // Property to return list of domains for function's inputs.
        public List<GuavaData.Domain.Domain> inputs
        {
            get { return new List<GuavaData.Domain.Domain> { }; }
        }

        // Property to return list of domains for function's outputs.
        public List<GuavaData.Domain.Domain> outputs
        {
            get { return new List<GuavaData.Domain.Domain> { new GuavaData.Domain.String(32) }; }
        }

        // Method to apply function to objects.
        public object[] apply(params object[] o)
        {
            if (o.Length > 0)
                throw new FunctionException("Function CurrentMachine requires 0 inputs, not " + o.Length.ToString() + ".");
            // Environment.MachineName is the NetBIOS name, which is at most 15 characters and fits
            // the declared length of 32.
            return new object[] {Environment.MachineName };
        }

        public XElement ToXElement()
        {
            // Only the type name is written, because the function holds no state.
            return new XElement("Function", this.GetType().ToString());
        }
    }
}
