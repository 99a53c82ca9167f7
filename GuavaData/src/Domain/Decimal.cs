/*
 * Defines a fixed-point numeric domain whose values are nullable decimals, optionally held between
 * an inclusive minimum and maximum. ConvertString applies the bounds to text from the user, and
 * Validate applies the same bounds to values that are already typed. Merge, Equals and GetHashCode
 * treat the two bounds as the domain's whole identity. The XML methods write and read the bounds
 * as optional attributes, so a domain read back under the same culture keeps its limits.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Data;

namespace GuavaData.Domain
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(GuavaDomainConverter))]
    public class Decimal : Domain
    {
        /// <summary>
        /// Null means no limit on that side. The two bounds are not checked against each other, so
        /// a min above the max gives a domain that rejects every non-null value.
        /// </summary>
        decimal? min;
        decimal? max;

        public decimal? Min
        {
            get { return min; }
            set { min = value; }
        }

        public decimal? Max
        {
            get { return max; }
            set { max = value; }
        }

        public Decimal()
        {
            min = null;
            max = null;
        }

        public Decimal(decimal? min, decimal? max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Null always passes as an empty value. Only a boxed decimal is accepted: a boxed int of
        /// the same size fails, because the as-cast gives null. Bounds are inclusive, so with min 1
        /// and max 10 both 1 and 10 pass and 10.01 fails.
        /// </summary>
        public override bool Validate(object o)
        {

            decimal? x = null;

            if (o == null)
                return true;
            if (o is decimal?)
                x = o as decimal?;

            if (x == null)
                return false;
            if (min != null && min > x)
                return false;
            if (max != null && max < x)
                return false;
            return true;
        }

        public override object ConvertString(string s)
        {
            // Null or empty text means no value, not zero.
            if (s == null || s == "")
                return null;
            decimal result;
            // TryParse follows the current culture's number format. A value outside the bounds
            // throws instead of being clamped.
            if (decimal.TryParse(s, out result))
            {
                if (min != null && min > result)
                    throw new DomainConversionException("Value " + s + " is too small for a domain with minimum value " + min.ToString() + ".");
                if (max != null && max < result)
                    throw new DomainConversionException("Value " + s + " is too big for a domain with maximum value " + max.ToString() + ".");
                return result;
            }
            else
            {
                throw new DomainConversionException("Could not convert " + s + " into a decimal number.");
            }
        }

        public override Type NaiveType
        {
            get { return typeof(decimal); }
        }

        public override string DBType
        {
            get { return "decimal"; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Decimal))
                return false;
            Decimal n = obj as Decimal;
            // Lifted == treats two nulls as equal, so two unbounded domains match.
            return max == n.max && min == n.min;
        }

        public override int GetHashCode()
        {
            // Nullable GetHashCode gives 0 for null, so an unbounded domain hashes to the type
            // hash times 1 plus 0. Equal bounds always give equal hashes.
            return typeof(Decimal).GetHashCode() * (min.GetHashCode() + 1) + max.GetHashCode();
        }

        public override string ToString()
        {
            return "Numeric";
        }

        /// <summary>
        /// Keeps a bound only when both domains share it; otherwise that side becomes open. Min 0
        /// and max 10 merged with min 0 and max 20 gives min 0 with no max. Any non-Decimal domain
        /// gives null.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is Decimal))
                return null;
            Decimal n = d as Decimal;
            decimal? m, c;
            m = max == n.max ? max : null;
            c = min == n.min ? min : null;
            return new Decimal(c, m);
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
            get { return false; }
        }

        public override DataGridViewCell GridCellTemplate
        {
            get {
                return new DataGridViewNumberBoxCell { Dom = GNumericDomains.FixedPoint };
            }
        }

        public override System.Xml.XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement x = xdoc.CreateElement("Domain");
            x.SetAttribute("Type", "Decimal");
            if (max != null)
                x.SetAttribute("MaxValue", max.ToString());
            if (min != null)
                x.SetAttribute("MinValue", min.ToString());
            return x;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement el = new XElement("Domain", new XAttribute("Type", "Decimal"));
            if (max != null)
                el.SetAttributeValue("MaxValue", max.ToString());
            if (min != null)
                el.SetAttributeValue("MinValue", min.ToString());
            return el;
        }

        internal static Decimal FromXElement(XElement xe)
        {
            Decimal b = new Decimal();
            if (xe.Attribute("MaxValue") != null)
                b.max = decimal.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null)
                b.min = decimal.Parse(xe.Attribute("MinValue").Value);
            return b;
        }

        internal static Decimal FromDBInfoRow(DataRow dr)
        {
            // The row is not read, so the result is always unbounded.
            return new Decimal();
        }

        public override Domain Clone
        {
            get { return new Decimal(min, max); }
        }
    }
}
