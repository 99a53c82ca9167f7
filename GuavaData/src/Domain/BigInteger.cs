using System;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;

namespace GuavaData.Domain
{
    /// <summary>
    /// A 64-bit integer domain whose optional Min and Max bounds are inclusive, so a value equal to
    /// either bound passes Validate and ConvertString.
    /// </summary>
    [TypeConverter(typeof(GuavaDomainConverter))]
    [Serializable]
    public class BigInteger : Domain
    {
        // Invariant:  max and min are either both null
        // (to indicate there is NO range checking), or both not null
        // with min <= max.
        private long? max;
        private long? min;
        /// <summary>
        /// The setters do not check the stated invariant, so a caller can leave one bound null or
        /// set Min above Max.
        /// </summary>
        public long? Max 
        {
            get { return max; }
            set { max = value; }
        }
        public long? Min
        {
            get { return min; }
            set { min = value; }
        }



        // Default constructor creates a 64-bit integer with no value constraints
        public BigInteger() 
        {
            max = null;
            min = null;
        }


        public BigInteger(long? min, long? max)
        {
            this.min = min;
            this.max = max;
        }


        /// <summary>
        /// Only a boxed long passes; a boxed int or short, or a string, returns false even when its
        /// value is in range.
        /// </summary>
        public override bool Validate(Object o) 
        {
            long? val =  null;

            // If the object is not specified, we consider this null means the same
            // thing as an actual "null."
            if (o == null) return true;
            
            // We interpret multiple types as things which can be converted to a "long?".
            if (o is long?) val = o as long?;
            

            // If we still couldn't convert the value, then we declare this
            // object is not in the domain.
            if (val == null) return false;

            // We allow nulls at less than the max and greater than the min.
            if (min != null && min > val) return false;
            // The bounds are inclusive; with Min 1 and Max 10, both 1 and 10 are accepted and 11
            // is rejected.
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

            long result;
            // Text outside the long range fails TryParse and takes the "could not convert" path,
            // not the too-big path.
            if (Int64.TryParse(s, out result))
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
                throw new DomainConversionException("Could not convert " + s + " into a 64-bit integer.");
            }
        }


        public override System.Type NaiveType
        {
            get { return typeof(long); }
        }



        // No range is yet implemented for database domains.
        public override string DBType 
        {
            get { return "bigint"; }
        }


         /// <summary>
         /// Two nulls compare equal under lifted equality, so two unbounded domains are equal.
         /// </summary>
         public override bool Equals(Object obj)
        {
            if (!(obj is GuavaData.Domain.BigInteger)) return false;
            
            GuavaData.Domain.BigInteger g = obj as GuavaData.Domain.BigInteger;

            if (max == g.max && min == g.min) return true;
            
            return false;
        }


        public override int GetHashCode()
        {
            // Lifted GetHashCode on a null nullable returns 0, so an unbounded domain hashes to
            // just the type hash times 1.
            return typeof(BigInteger).GetHashCode()*((min.GetHashCode())+1) + max.GetHashCode();
        }


        public override string ToString()
        {
            return "BigInteger";
        }


        /// <summary>
        /// Keeps a bound only when both sides agree on it; with Min 0 in both and Max 10 against
        /// Max 20, the result is Min 0 and no Max.
        /// </summary>
        public override Domain Merge(Domain d)
        {
            if (!(d is BigInteger)) return null;
            GuavaData.Domain.BigInteger bigi = d as GuavaData.Domain.BigInteger;

            long? newMax;
            // A bound that is null on one side and set on the other also differs, so the merged
            // bound becomes null.
            if (max != bigi.max) newMax = null;
            else newMax = max;

            long? newMin;
            if (min != bigi.min) newMin = null;
            else newMin = min;

            return new GuavaData.Domain.BigInteger(newMin, newMax);
        }


        public override  Domain Upcast()
        {
            // We return null since there is no "larger" domain than BigInteger.
            return null;
        }

        public override object UpcastValue(object o)
        {
            // We return null since there is no "larger" domain than BigInteger.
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
                // The editing cell is tied to the shared 8-byte numeric domain, not to this
                // instance, so it does not see this instance's bounds.
                bnbc.Dom = GNumericDomains.Integer8Byte;
                return bnbc;
            }
        }


        public override XmlElement ToXml(System.Xml.XmlDocument xdoc)
        {
            XmlElement newElement = xdoc.CreateElement("Domain");
            newElement.SetAttribute("Type", "BigInteger");
            // A missing bound writes no attribute, and FromXElement reads a missing attribute back
            // as null.
            if (max != null) newElement.SetAttribute("MaxValue", max.ToString());
            if (min != null) newElement.SetAttribute("MinValue", min.ToString());
            return newElement;
        }


        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute ("Type", "BigInteger"));
            if (max != null) xe.SetAttributeValue("MaxValue", max.ToString());
            if (min != null) xe.SetAttributeValue("MinValue", min.ToString());
            return xe;
        }


        internal static BigInteger FromXElement(XElement xe)
        {
            BigInteger bI = new BigInteger ();

            // Int64.Parse throws on malformed or out-of-range attribute text instead of returning
            // a domain.
            if (xe.Attribute("MaxValue") != null) bI.max  = Int64.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null) bI.min = Int64.Parse(xe.Attribute("MinValue").Value);

            return bI;
        }

        internal static BigInteger FromDBInfoRow(DataRow dr)
        {
            
            // No bounds are read from the row, so the result is always unbounded.
            BigInteger bI = new BigInteger();

            return bI;
        }


        public override Domain Clone
        {
            get 
            {
                // Nullable longs are value types, so the clone shares no state with this instance.
                return new BigInteger(min, max);
            }
        }
    }
}
