/*
 * Domain of bool values, stored as a SQL bit column and edited with a check box. It has no
 * parameters, so every instance is interchangeable, which Equals, GetHashCode, Merge, Clone and
 * the XML form all reflect.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;

namespace GuavaData.Domain
{
    /// <summary>
    /// A true/false domain.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class Boolean : Domain
    {
        public Boolean()
        {
        }

        public override bool Validate(object o)
        {
            // Null counts as valid, so a column of this domain may be empty.
            return o == null || o is bool;
        }

        public override object ConvertString(string s)
        {
            // An empty or null string means no value rather than false.
            if (s == null || s == "") return null;
            bool result;
            // bool.TryParse ignores case, so "TRUE" gives true, while "1" or "yes" fail and throw.
            if (bool.TryParse(s, out result)) return result;
            throw new DomainConversionException("Could not convert " + s + " into a boolean.");
        }

        public override System.Type NaiveType
        {
            get { return typeof(bool); }
        }

        public override string DBType
        {
            get { return "bit"; }
        }

        public override bool Equals(object obj)
        {
            // Any two Boolean instances are equal, and the hash uses the type alone to match.
            return obj is Boolean;
        }

        public override int GetHashCode()
        {
            return typeof(Boolean).GetHashCode();
        }

        public override string ToString()
        {
            return "Boolean";
        }

        public override Domain Merge(Domain d)
        {
            // Merging with another Boolean gives Boolean; any other domain gives null, meaning
            // there is no common domain.
            if (d is Boolean) return new Boolean();
            return null;
        }

        public override Domain Upcast()
        {
            // Null here means there is no wider domain to move to.
            return null;
        }

        public override object UpcastValue(object o)
        {
            return null;
        }

        public override bool IsOrdered
        {
            get { return false; }
        }

        public override bool CanContain
        {
            get { return false; }
        }

        public override DataGridViewCell GridCellTemplate
        {
            get { return new DataGridViewCheckBoxCell(); }
        }

        public override XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "Boolean");
            return newElement;
        }

        public override XElement ToXElement()
        {
            return new XElement("Domain", new XAttribute("Type", "Boolean"));
        }

        internal static Boolean FromXElement(XElement xe)
        {
            // The element carries only its Type attribute, so nothing is read from it.
            return new Boolean();
        }

        public override Domain Clone
        {
            get { return new Boolean(); }
        }
    }
}
