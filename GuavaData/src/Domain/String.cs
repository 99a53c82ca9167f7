/*
 * Domain of text values, optionally capped at Width characters, with -1 standing for no cap. The
 * width drives validation, conversion, the nvarchar size, the grid cell's input limit, merging and
 * the XML Width attribute, which is written only when a cap is set.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;

namespace GuavaData.Domain
{
    /// <summary>
    /// A text domain with an optional maximum width; a width of -1 means no limit.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class String : Domain
    {
        /// <summary>
        /// -1 means unlimited; other values are used as given, so width 0 admits only empty
        /// strings.
        /// </summary>
        private int width;

        public int Width
        {
            get { return width; }
        }

        public String()
        {
            width = -1;
        }

        public String(int width)
        {
            this.width = width;
        }

        public override bool Validate(object o)
        {
            if (o == null) return true;
            if (!(o is string)) return false;
            // Example: with width 5, "hello" passes and "hello!" fails.
            return width == -1 || (o as string).Length <= width;
        }

        public override object ConvertString(string s)
        {
            // Unlike Boolean and Enumerated, an empty string is kept as "" rather than read as
            // null.
            if (s == null) return null;
            if (width != -1 && s.Length > width)
                throw new DomainConversionException("Value " + s + " is longer than the maximum width " + width.ToString() + ".");
            return s;
        }

        public override System.Type NaiveType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// Without a width the column takes a length that SQL Server and MariaDB both accept for
        /// several columns of a row.
        /// </summary>
        public override string DBType
        {
            // Example: width 40 gives nvarchar(40); width -1 gives nvarchar(1000).
            get { return "nvarchar(" + (width == -1 ? 1000 : width).ToString() + ")"; }
        }

        public override bool Equals(object obj)
        {
            return (obj is String) && (obj as String).width == width;
        }

        public override int GetHashCode()
        {
            // Equal domains share a width, so their hashes match.
            return typeof(String).GetHashCode() + width;
        }

        public override string ToString()
        {
            return "String";
        }

        /// <summary>
        /// The merged domain holds both: the wider width, and no width when either has none.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is String)) return null;
            int w = (d as String).width;
            // Example: widths 20 and 50 give String(50); 20 and unlimited give String().
            if (width == -1 || w == -1) return new String();
            return new String(Math.Max(width, w));
        }

        public override Domain Upcast()
        {
            return null;
        }

        public override object UpcastValue(object o)
        {
            return null;
        }

        public override bool IsOrdered
        {
            get { return true; }
        }

        public override bool CanContain
        {
            get { return true; }
        }

        public override DataGridViewCell GridCellTemplate
        {
            get
            {
                DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                // Widths of 0 and -1 leave the cell's default input limit in place.
                if (width > 0) cell.MaxInputLength = width;
                return cell;
            }
        }

        public override XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "String");
            if (width != -1) newElement.SetAttribute("Width", width.ToString());
            return newElement;
        }

        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute("Type", "String"));
            if (width != -1) xe.SetAttributeValue("Width", width.ToString());
            return xe;
        }

        internal static String FromXElement(XElement xe)
        {
            // A missing Width attribute means unlimited; a value that isn't an integer makes
            // Int32.Parse throw.
            if (xe.Attribute("Width") != null) return new String(Int32.Parse(xe.Attribute("Width").Value));
            return new String();
        }

        public override Domain Clone
        {
            // The clone keeps the width, including -1.
            get { return new String(width); }
        }
    }
}
