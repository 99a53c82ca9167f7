/*
 * Defines a single-precision floating-point domain whose nullable float values may be limited by
 * optional inclusive bounds. Text input goes through ConvertString and typed values go through
 * Validate, and both enforce the same limits. Upcast and UpcastValue let a Single column be
 * widened to the Double domain, converting both the domain's bounds and each stored value. The XML
 * methods persist the bounds as optional attributes.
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
    public class Single : Domain
    {
        /// <summary>
        /// A null bound leaves that side open.
        /// </summary>
        float? min;
        float? max;

        public float? Min
        {
            get { return min; }
            set { min = value; }
        }

        public float? Max
        {
            get { return max; }
            set { max = value; }
        }

        public Single()
        {
            min = null;
            max = null;
        }

        public Single(float? min, float? max)
        {
            this.min = min;
            this.max = max;
        }

        public override bool Validate(object o)
        {

            float? x = null;

            if (o == null)
                return true;
            // Only a boxed float passes the type test. A boxed double such as 1.5 fails even
            // though it fits, since the as-cast returns null.
            if (o is float?)
                x = o as float?;

            if (x == null)
                return false;
            // Both limits are inclusive: min 0 and max 1 accept 0 and 1.
            if (min != null && min > x)
                return false;
            if (max != null && max < x)
                return false;
            return true;
        }

        public override object ConvertString(string s)
        {
            // Empty text converts to null, not 0.
            if (s == null || s == "")
                return null;
            float result;
            // Parsing follows the current culture's number format. A result outside the bounds
            // throws rather than being clamped.
            if (float.TryParse(s, out result))
            {
                if (min != null && min > result)
                    throw new DomainConversionException("Value " + s + " is too small for a domain with minimum value " + min.ToString() + ".");
                if (max != null && max < result)
                    throw new DomainConversionException("Value " + s + " is too big for a domain with maximum value " + max.ToString() + ".");
                return result;
            }
            else
            {
                throw new DomainConversionException("Could not convert " + s + " into a floating-point number.");
            }
        }

        public override Type NaiveType
        {
            get { return typeof(float); }
        }

        public override string DBType
        {
            get { return "real"; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Single))
                return false;
            Single n = obj as Single;
            return max == n.max && min == n.min;
        }

        public override int GetHashCode()
        {
            // Hashes from the float type rather than this class. Null bounds contribute 0, so
            // equal bounds give equal hashes, as Equals requires.
            return typeof(float).GetHashCode() * (min.GetHashCode() + 1) + max.GetHashCode();
        }

        public override string ToString()
        {
            return "Single";
        }

        public override Domain Merge(Domain d)
        {
            if (!(d is Single))
                return null;
            Single n = d as Single;
            float? m, c;
            // A bound survives only when both sides match exactly; max 5 merged with max 6 drops
            // the maximum.
            m = max == n.max ? max : null;
            c = min == n.min ? min : null;
            return new Single(c, m);
        }

        public override Domain Upcast()
        {
            // Widening float to double is exact, so the new bounds admit the same values, and null
            // bounds stay null.
            return new Double((double?)min, (double?)max);
        }

        public override object UpcastValue(object o)
        {
            if (o == null) return null;
            else if (o is float?) return (double?)(float)o;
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
                return new DataGridViewNumberBoxCell { Dom = GNumericDomains.FloatingPointSingle };
            }
        }

        public override System.Xml.XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement x = xdoc.CreateElement("Domain");
            x.SetAttribute("Type", "Single");
            if (max != null)
                x.SetAttribute("MaxValue", max.ToString());
            if (min != null)
                x.SetAttribute("MinValue", min.ToString());
            return x;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement el = new XElement("Domain", new XAttribute("Type", "Single"));
            if (max != null)
                el.SetAttributeValue("MaxValue", max.ToString());
            if (min != null)
                el.SetAttributeValue("MinValue", min.ToString());
            return el;
        }

        internal static Single FromXElement(XElement xe)
        {
            Single b = new Single();
            if (xe.Attribute("MaxValue") != null)
                b.max = float.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null)
                b.min = float.Parse(xe.Attribute("MinValue").Value);
            return b;
        }

        internal static Single FromDBInfoRow(DataRow dr)
        {
            // The row is ignored, and the domain comes back unbounded.
            return new Single();
        }

        public override Domain Clone
        {
            get { return new Single(min, max); }
        }
    }
}
