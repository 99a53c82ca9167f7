/*
 * Domain whose values are strings from a fixed list, stored as nvarchar(255) and edited in a combo
 * box that lists them. Equality and hashing depend on the items and their order, Merge unions two
 * lists, and Upcast widens to an unlimited String domain. ToXElement writes one Item child per
 * element, and FromXElement reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;

namespace GuavaData.Domain
{
    /// <summary>
    /// A domain of named elements in a fixed order. The items are copied from those given, so the
    /// caller's list can change without changing the domain.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class Enumerated : Domain
    {
        private List<string> items;

        public List<string> Items
        {
            get { return items; }
        }

        public Enumerated()
        {
            items = new List<string>();
        }

        public Enumerated(IEnumerable<string> items)
        {
            this.items = new List<string>(items);
        }

        public Enumerated(string[] items)
            : this((IEnumerable<string>)items)
        {
        }

        public override bool Validate(object o)
        {
            // Only strings in the list pass; null passes, and values of other types fail.
            return o == null || (o is string && items.Contains(o as string));
        }

        public override object ConvertString(string s)
        {
            // Empty input is read as no value, so an empty string is never returned even if it is
            // listed.
            if (s == null || s == "") return null;
            if (!items.Contains(s))
                throw new DomainConversionException("Value " + s + " is not an element of the domain.");
            return s;
        }

        public override System.Type NaiveType
        {
            get { return typeof(string); }
        }

        public override string DBType
        {
            get { return "nvarchar(255)"; }
        }

        /// <summary>
        /// Two enumerated domains are equal when they hold the same items in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Enumerated)) return false;
            List<string> other = (obj as Enumerated).items;
            if (other.Count != items.Count) return false;
            // String != compares text, not references, and order matters: [a,b] and [b,a] are
            // unequal.
            for (int i = 0; i < items.Count; i++)
                if (items[i] != other[i]) return false;
            return true;
        }

        public override int GetHashCode()
        {
            int hash = typeof(Enumerated).GetHashCode();
            // Order-sensitive like Equals, so equal domains get equal hashes; the arithmetic wraps
            // on overflow in C#'s default unchecked context.
            foreach (string s in items) hash = hash * 31 + s.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return "Enumerated";
        }

        /// <summary>
        /// The merged domain holds the items of both, this domain's first.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is Enumerated)) return null;
            Enumerated merged = new Enumerated(items);
            foreach (string s in (d as Enumerated).items)
                if (!merged.items.Contains(s)) merged.items.Add(s);
            return merged;
        }

        public override Domain Upcast()
        {
            // Every element is a string, so an unlimited String domain holds all of them.
            return new String();
        }

        public override object UpcastValue(object o)
        {
            // Strings pass through unchanged; anything else becomes null.
            return o as string;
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
            get
            {
                DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
                // A new cell is built on each call, filled from the items as they are now.
                cell.Items.AddRange(items.ToArray());
                return cell;
            }
        }

        public override XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "Enumerated");
            foreach (string s in items)
            {
                XmlElement item = xdoc.CreateElement("Item");
                item.InnerText = s;
                newElement.AppendChild(item);
            }
            return newElement;
        }

        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute("Type", "Enumerated"));
            foreach (string s in items) xe.Add(new XElement("Item", s));
            return xe;
        }

        internal static Enumerated FromXElement(XElement xe)
        {
            Enumerated e = new Enumerated();
            // Each child element's text is added in document order, whatever the element is named.
            foreach (XElement item in xe.Elements()) e.items.Add(item.Value);
            return e;
        }

        public override Domain Clone
        {
            // The constructor copies the list, so the clone and this domain don't share items.
            get { return new Enumerated(items); }
        }
    }
}
