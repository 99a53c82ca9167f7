using System;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;


namespace GuavaData.Domain
{
    /// <summary>
    /// A 16-bit integer domain with optional inclusive bounds that widens to Integer.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class SmallInteger : Domain
    {
        // Invariant:  max and min are either both null
        // (to indicate there is NO range checking), or both not null
        // with min <= max.
        private short? max;
        private short? min;
        /// <summary>
        /// The setters do not enforce the invariant above.
        /// </summary>
        public short? Max
        {
            get { return max; }
            set { max = value; }
        }
        public short? Min
        {
            get { return min; }
            set { min = value; }
        }


        // Default constructor creates a 16-bit integer with no value constraints
        public SmallInteger()
        {
            max = null;
            min = null;
        }


        public SmallInteger(short? min, short? max)
        {
            this.min = min;
            this.max = max;
        }


        /// <summary>
        /// Only a boxed short passes; a boxed int returns false even for a small value such as 5.
        /// </summary>
        public override bool Validate(Object o)
        {
            short? val = null;



            // If the object is not specified, we consider this null means the same
            // thing as an actual "null."
            if (o == null) return true;

            // We interpret multiple types as things which can be converted to a "short?".
            if (o is short?) val = o as short?;


            // If we still couldn't convert the value, then we declare this
            // object is not in the domain.
            if (val == null) return false;

            // We allow nulls at less than the max and greater than the min.
            if ((int?)min != null && min > val) return false;
            // The comparison lifts short to int, so a value equal to Max is inside the inclusive
            // range.
            if ((int?)max != null && max < val) return false;

            return true;
        }

        public override Object ConvertString(string s)
        {
            // Note that null by convention means "no value specified" so
            // that we just ignore domain constraints in this
            // case and return null since that's our in-memory
            // representation for a "missing" value.
            if (s == null || s == "") return null;

            short result;
            // "40000" exceeds the short range and fails TryParse, so it gets the conversion error,
            // not the range error.
            if (Int16.TryParse(s, out result))
            {
                // Test range
                if ((int?)min != null && min > result)
                {
                    throw new DomainConversionException("Value " + s + " is too small for a domain with minimum value " + min.ToString() + ".");
                }
                if ((int?)max != null && max < result)
                {
                    throw new DomainConversionException("Value " + s + " is too big for a domain with maximum value " + max.ToString() + ".");
                }
                return result;
            }
            else
            {
                throw new DomainConversionException("Could not convert " + s + " into a 16-bit integer.");
            }
        }


        public override System.Type NaiveType
        {
            get { return typeof(short); }
        }



        // No range is yet implemented for database domains.
        public override string DBType
        {
            get { return "smallint"; }
        }


        /// <summary>
        /// Domains with equal bounds, including both null, compare equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (!(obj is GuavaData.Domain.SmallInteger)) return false;

            GuavaData.Domain.SmallInteger g = obj as GuavaData.Domain.SmallInteger;

            if (max == g.max && min == g.min) return true;

            return false;
        }


        public override int GetHashCode()
        {
            // Null bounds hash as 0, so unbounded SmallIntegers all share one hash code.
            return typeof(SmallInteger).GetHashCode() * ((min.GetHashCode()) + 1) + max.GetHashCode();
        }


        public override string ToString()
        {
            return "SmallInteger";
        }


        /// <summary>
        /// Only the bounds that both sides agree on are kept; for example, Max 100 against Max 200
        /// yields no Max.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is SmallInteger)) return null;
            GuavaData.Domain.SmallInteger newSmallInteger = d as GuavaData.Domain.SmallInteger;

            short? newMax;
            if (max != newSmallInteger.max) newMax = null;
            else newMax = max;

            short? newMin;
            if (min != newSmallInteger.min) newMin = null;
            else newMin = min;

            return new GuavaData.Domain.SmallInteger(newMin, newMax);
        }


        public override Domain Upcast()
        {
            // The short bounds convert to int implicitly, keeping the same accepted range.
            return new Integer(min, max);
        }

        public override object UpcastValue(object o)
        {
            // Check to make sure the value is in this domain
            if (o == null) return null;
            if (o is short?)
            {
                // The value is boxed as an int so that Integer.Validate accepts it.
                return (int?)(short?)o;
            }
            return null;
        }



        // properties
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
            get
            {
                DataGridViewNumberBoxCell bnbc = new DataGridViewNumberBoxCell();
                // The cell uses the shared 2-byte numeric domain, not this instance's bounds.
                bnbc.Dom = GNumericDomains.Integer2Byte;
                return bnbc;
            }
        }


        public override XmlElement ToXml(System.Xml.XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "SmallInteger");
            // A missing bound writes no attribute, which FromXElement reads back as null.
            if ((int?)max != null) newElement.SetAttribute("MaxValue", max.ToString());
            if ((int?)min != null) newElement.SetAttribute("MinValue", min.ToString());
            return newElement;
        }


        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute("Type", "SmallInteger"));
            if ((int?)max != null) xe.SetAttributeValue("MaxValue", max.ToString());
            if ((int?)min != null) xe.SetAttributeValue("MinValue", min.ToString());
            return xe;
        }


        internal static SmallInteger FromXElement(XElement xe)
        {
            SmallInteger integer = new SmallInteger();

            // Int16.Parse throws on a bound outside the range -32768..32767.
            if (xe.Attribute("MaxValue") != null) integer.max = Int16.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null) integer.min = Int16.Parse(xe.Attribute("MinValue").Value);

            return integer;
        }

        internal static SmallInteger FromDBInfoRow(DataRow dr)
        {
            // Create a new SmallInteger with the appropriate constraints.
            SmallInteger integer = new SmallInteger();

            // Nothing is read from the row, so the domain is always unbounded.
            return integer;
        }


        public override Domain Clone
        {
            get
            {
                return new SmallInteger(min, max);
            }
        }
    }
}
