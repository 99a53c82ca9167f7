using System;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;

namespace GuavaData.Domain
{
    /// <summary>
    /// A 32-bit integer domain with optional inclusive bounds; Upcast widens it to a BigInteger
    /// with the same bounds.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class Integer : Domain
    {
        // Invariant:  max and min are either both null
        // (to indicate there is NO range checking), or both not null
        // with min <= max.
        private int? max;
        private int? min;
        /// <summary>
        /// The setters do not enforce the invariant above.
        /// </summary>
        public int? Max 
        {
            get { return max; }
            set { max = value; }
        }
        public int? Min
        {
            get { return min; }
            set { min = value; }
        }


        // Default constructor creates a 32-bit integer with no value constraints
        public Integer() 
        {
            max = null;
            min = null;
        }


        public Integer(int? min, int? max)
        {
            this.min = min;
            this.max = max;
        }
        

        /// <summary>
        /// Only a boxed int passes; a boxed long or short returns false even when its value would
        /// fit in range.
        /// </summary>
        public override bool Validate(Object o) 
        {
            int? val =  null;



            // If the object is not specified, we consider this null means the same
            // thing as an actual "null."
            if (o == null) return true;
            
            // We interpret multiple types as things which can be converted to a "int?".
            if (o is int?) val = o as int?;
            

            // If we still couldn't convert the value, then we declare this
            // object is not in the domain.
            if (val == null) return false;

            // We allow nulls at less than the max and greater than the min.
            if (min != null && min > val) return false;
            // The bounds are inclusive, so a value equal to Max is accepted.
            if (max != null && max < val) return false;

            return true;
        }

        public override Object ConvertString(string s)
        {
            // Note that null by convention means "no value specified" so
            // that we just ignore domain constraints in this
            // case and return null since that's our in-memory
            // representation for a "missing" value.
            if (s == null || s == "") return null;

            int result;
            // Text such as "3000000000" overflows int and is reported as unconvertible, not as too
            // big.
            if (Int32.TryParse(s, out result))
            {
                // Test range
                if (min != null && min > result)
                {
                    throw new DomainConversionException("Value " + s + " is too small for a domain with minimum value " + min.ToString() + ".");
                }
                if (max != null && max < result)
                {
                    throw new DomainConversionException("Value " + s + " is too big for a domain with maximum value " + max.ToString() + ".");
                }
                return result;
            }
            else
            {
                throw new DomainConversionException("Could not convert " + s + " into a 32-bit integer.");
            }
        }


        public override System.Type NaiveType
        {
            get { return typeof(int); }
        }



        // No range is yet implemented for database domains.
        public override string DBType 
        {
            get { return "int"; }
        }

        /// <summary>
        /// Unbounded domains compare equal because null == null is true for nullable ints.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (!(obj is GuavaData.Domain.Integer)) return false;
            
            GuavaData.Domain.Integer g = obj as GuavaData.Domain.Integer;

            if (max == g.max && min == g.min) return true;
            
            return false;
        }


        public override int GetHashCode()
        {
            // Null bounds hash as 0, so any domain with no Min hashes as the type hash plus the
            // Max hash.
            return typeof(Integer).GetHashCode()*((min.GetHashCode())+1) + max.GetHashCode();
        }


        public override string ToString()
        {
            return "Integer";
        }


        /// <summary>
        /// A bound survives only if both domains carry the same value; any disagreement drops it to
        /// null.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is Integer)) return null;
            GuavaData.Domain.Integer secondInteger = d as GuavaData.Domain.Integer;

            int? newMax;
            if (max != secondInteger.max) newMax = null;
            else newMax = max;

            int? newMin;
            if (min != secondInteger.min) newMin = null;
            else newMin = min;

            return new GuavaData.Domain.Integer(newMin, newMax);
        }


        public override  Domain Upcast()
        {
            // Every int bound fits in a long, so the widened domain accepts exactly the same set
            // of values.
            return new BigInteger(min, max);
        }

        public override object UpcastValue(object o)
        {
            // Check to make sure the value is in this domain
            if (o == null) return null;
            if (o is int?)
            {
                // The value is boxed as a long, which is the only type BigInteger.Validate
                // accepts; 5 becomes 5L.
                return (long?)(int?)o;
            }
            // Non-int input yields null, the same as a null input, so callers cannot tell the two
            // apart.
            return null;
        }



        // properties
        public override  bool IsOrdered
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
                // The cell uses the shared 4-byte numeric domain, so this instance's bounds are
                // not applied while editing.
                bnbc.Dom = GNumericDomains.Integer4Byte;
                return bnbc;
            }
        }


        public override XmlElement ToXml(System.Xml.XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "Integer");
            if (max != null) newElement.SetAttribute("MaxValue", max.ToString());
            if (min != null) newElement.SetAttribute("MinValue", min.ToString());
            return newElement;
        }


        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute("Type", "Integer"));
            if (max != null) xe.SetAttributeValue("MaxValue", max.ToString());
            if (min != null) xe.SetAttributeValue("MinValue", min.ToString());
            return xe;
        }


        internal static Integer FromXElement(XElement xe)
        {
            Integer integer = new Integer();

            // Int32.Parse throws on a bound that does not fit in 32 bits, for example one written
            // by a BigInteger.
            if (xe.Attribute("MaxValue") != null) integer.max = Int32.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null) integer.min = Int32.Parse(xe.Attribute("MinValue").Value);

            return integer;
        }


        internal static Integer FromDBInfoRow(DataRow dr)
        {
            // Create a new Integer with the appropriate constraints.
            Integer integer = new Integer();

            // Nothing is read from the row, so the domain is always unbounded.
            return integer;
        }


        public override Domain Clone
        {
            get 
            {
                return new Integer(min, max);
            }
        }
    }
}
