using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GuavaData.Domain
{
    /// <summary>
    /// The base of every domain: the set of values a column may hold, with its conversions, its
    /// database type and its XML form.
    /// </summary>
    [Serializable]
    public abstract class Domain
    {
        public abstract bool Validate(object o);
        public abstract object ConvertString(string s);
        public abstract System.Type NaiveType { get; }
        public abstract string DBType { get; }
        public abstract Domain Merge(Domain d);
        public abstract Domain Upcast();
        public abstract object UpcastValue(object o);
        public abstract bool IsOrdered { get; }
        public abstract bool CanContain { get; }
        public abstract System.Xml.XmlElement ToXml(System.Xml.XmlDocument xdoc);
        public abstract XElement ToXElement();
        public abstract Domain Clone { get; }

        /// <summary>
        /// A plain text cell, for domains that have no cell of their own.
        /// </summary>
        public virtual DataGridViewCell GridCellTemplate
        {
            get { return new DataGridViewTextBoxCell(); }
        }

        /// <summary>
        /// Only domains that list values from elsewhere have an output list.
        /// </summary>
        public virtual List<object> ListOutput()
        {
            return null;
        }

        /// <summary>
        /// Reads an element written by ToXElement, choosing the domain by its Type attribute.
        /// </summary>
        public static Domain FromXElement(XElement xe)
        {
            switch ((string)xe.Attribute("Type"))
            {
                case "BigInteger": return BigInteger.FromXElement(xe);
                case "Boolean": return Boolean.FromXElement(xe);
                case "DateTime": return DateTime.FromXElement(xe);
                case "Decimal": return Decimal.FromXElement(xe);
                case "Double": return Double.FromXElement(xe);
                case "Enumerated": return Enumerated.FromXElement(xe);
                case "Integer": return Integer.FromXElement(xe);
                case "Lookup": return Lookup.FromXElement(xe);
                case "Single": return Single.FromXElement(xe);
                case "SmallInteger": return SmallInteger.FromXElement(xe);
                case "String": return String.FromXElement(xe);
                case "TinyInteger": return TinyInteger.FromXElement(xe);
                case "UniqueIdentifier": return UniqueIdentifier.FromXElement(xe);
                default: throw new Exception("Domain type " + (string)xe.Attribute("Type") + " is unknown.");
            }
        }
    }
}
