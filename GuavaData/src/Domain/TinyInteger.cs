/*
 * Defines an 8-bit unsigned integer domain that stores nullable bytes between optional inclusive
 * bounds. ConvertString handles user text and Validate handles typed values, each applying the
 * same limits. Upcast turns the domain into a SmallInteger and UpcastValue converts each byte to a
 * short, so data moves to the wider type without loss. The XML methods save and restore the bounds
 * as optional attributes.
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
    public class TinyInteger : Domain
    {
        byte? max;
        byte? min;

        public byte? Max
        {
            get { return max; }
            set { max = value; }
        }

        public byte? Min
        {
            get { return min; }
            set { min = value; }
        }

        public TinyInteger()
        {
            max = null;
            min = null;
        }

        /// <summary>
        /// Argument order is min then max, although the fields are declared max first. Swapping the
        /// arguments gives a domain that rejects all non-null values whenever min ends up above
        /// max.
        /// </summary>
        public TinyInteger(byte? min, byte? max)
        {
            this.min = min;
            this.max = max;
        }

        public override bool Validate(object o)
        {
            byte? x = null;

            if (o == null)
                return true;
            // Only a boxed byte passes; a boxed int 5 fails because it is not a byte.
            if (o is Nullable<byte>)
                x = o as byte?;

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
            if (s == null || s == "")
                return null;
            byte result;
            // byte.TryParse rejects anything outside 0 to 255 or with a fraction. So -1 or 300
            // reach the generic conversion error, not the bound messages.
            if (byte.TryParse(s, out result))
            {
                // Bounds are inclusive: with min 10, text 10 is accepted and 9 throws.
                if (min != null && min > result)
                    throw new DomainConversionException("Value " + s + " is too small for a domain with minimum value " + min.ToString() + ".");
                if (max != null && max < result)
                    throw new DomainConversionException("Value " + s + " is too big for a domain with maximum value " + max.ToString() + ".");
                return result;
            }
            else
            {
                throw new DomainConversionException("Could not convert " + s + " into an 8-bit integer.");
            }
        }

        public override Type NaiveType
        {
            get { return typeof(byte); }
        }

        public override string DBType
        {
            get { return "tinyint"; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TinyInteger))
                return false;
            TinyInteger ti = obj as TinyInteger;
            return max == ti.max && min == ti.min;
        }

        public override int GetHashCode()
        {
            // Null bounds hash as 0, which keeps hashes equal whenever Equals is true.
            return typeof(TinyInteger).GetHashCode() * (min.GetHashCode() + 1) + max.GetHashCode();
        }

        public override string ToString()
        {
            return "TinyInteger";
        }

        public override Domain Merge(Domain d)
        {
            if (!(d is TinyInteger))
                return null;
            TinyInteger ti = d as TinyInteger;
            byte? m, n;
            // Each bound is kept only if both domains agree. Min 1 against min 2 leaves no
            // minimum, while matching max values carry through.
            m = max == ti.max ? max : null;
            n = min == ti.min ? min : null;
            return new TinyInteger(n, m);
        }

        public override Domain Upcast()
        {
            // Every byte fits in a short, so the widened domain keeps the same limits.
            return new SmallInteger((short?)min, (short?)max);
        }

        public override object UpcastValue(object o)
        {
            if (o == null) return null;
            else if (o is byte?) return (short?)(byte)o;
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
                return new DataGridViewNumberBoxCell { Dom = GNumericDomains.Integer1Byte };
            }
        }

        public override System.Xml.XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement x = xdoc.CreateElement("Domain");
            x.SetAttribute("Type", "TinyInteger");
            if (max != null)
                x.SetAttribute("MaxValue", max.ToString());
            if (min != null)
                x.SetAttribute("MinValue", min.ToString());
            return x;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement el = new XElement("Domain", new XAttribute("Type", "TinyInteger"));
            if (max != null)
                el.SetAttributeValue("MaxValue", max.ToString());
            if (min != null)
                el.SetAttributeValue("MinValue", min.ToString());
            return el;
        }

        internal static TinyInteger FromXElement(XElement xe)
        {
            TinyInteger b = new TinyInteger();
            if (xe.Attribute("MaxValue") != null)
                b.max = byte.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null)
                b.min = byte.Parse(xe.Attribute("MinValue").Value);
            return b;
        }

        internal static TinyInteger FromDBInfoRow(DataRow dr)
        {
            // The row is not read, so the result has no bounds.
            return new TinyInteger();
        }

        public override Domain Clone
        {
            get { return new TinyInteger(min, max); }
        }
    }
}
