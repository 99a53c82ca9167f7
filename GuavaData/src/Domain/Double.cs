/*
 * Defines two column domains: a double-precision number with optional inclusive bounds, and a
 * date-time with no settings. Each domain checks values, parses text into a typed value, reports
 * its .NET and SQL types, compares and merges with another domain of its own kind, supplies a grid
 * cell for editing, and writes itself to XML that FromXElement reads back. Equality goes by
 * settings, not identity: two Double domains are equal when their bounds match, and any two
 * DateTime domains are equal.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace GuavaData.Domain
{
    #region Doubles
    [Serializable]
    [TypeConverter(typeof(GuavaDomainConverter))]
	public class Double : Domain
	{
        /// <summary>
        /// Null means no bound on that side; set bounds are inclusive.
        /// </summary>
        Nullable<double> min;
        Nullable<double> max;

        public Nullable<double> Min { get { return min; } set { min = value; } }
        public Nullable<double> Max { get { return max; } set { max = value; } }

        public Double()
        {
            min = null;
            max = null;
        }
        public Double(Nullable<double> min, Nullable<double> max)
        {
            this.min = min; this.max = max;
        }
        

        /// <summary>
        /// Null counts as valid; a non-null value that is not a boxed double leaves f1 null and
        /// fails, and a double outside the bounds fails. For example, with min 0 the value -0.5
        /// returns false.
        /// </summary>
        public override bool /*Domain.*/Validate(object o)
        {
            Nullable<double> f1 = null;
            if (o == null) return true;
            else
            {
                if (o is  Nullable<double>) f1 = o as  Nullable<double>;
                if (!f1.HasValue) return false;
                else
                {
                    if ((min != null) && (min > f1)) return false;
                    if ((max != null) && (max < f1)) return false;
                    return true;
                }
            }
        }

        public override object /*Domain.*/ConvertString(string s)
        {
            // Null or empty text maps to null instead of an error, matching Validate accepting
            // null.
            if (s == null || s == "") return null; 
            double d;
            // TryParse uses the current culture, so the accepted decimal separator depends on the
            // machine. For example, with max 10 the text "12.5" parses and then raises the too-big
            // error.
            if (double.TryParse(s, out d))
            {
                if ((min.HasValue) && (min > d))
                    throw new /*Domain.*/DomainConversionException("Value " + s + " is too small for a domain with minimum value " +
                        min.ToString() + ".");                     
                if ((max.HasValue) && (max < d)) 
                    throw new /*Domain.*/DomainConversionException("Value " + s + " is too big for a domain with maximum value " +
                        max.ToString() + ".");
                return d; 
            } 
            else
            {
                throw new /*Domain.*/DomainConversionException("Could not convert " + s + " into a floating-point number.");
            }
        }

        public override System.Type NaiveType { get { return typeof(double); } }
        public override string DBType { get { return "float"; } }

        /// <summary>
        /// Compares bounds only; the lifted == treats two nulls as equal, so two unbounded domains
        /// are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Double)) return false;
            Double d = obj as Double;
            return ( d.max == max && d.min == min );
        }
        
        public override int GetHashCode()
        {
            return typeof(System.Double).GetHashCode() * ( min.GetHashCode() + 1 ) + max.GetHashCode();
 	        // The 1+min is to ensure no zeroes in the multiplication!
        }

        public override string ToString()
        {
            return "Double";
        }


        /// <summary>
        /// Keeps a bound only where both domains have the same value; for example [0, 10] merged
        /// with [0, 20] gives min 0 and no max. A non-Double argument gives null.
        /// </summary>
        public override /*Domain.*/Domain Merge(/*Domain.*/Domain d)
        {
            if (!(d is Double)) return null;
            Double id = d as Double;
            Double result = new Double();
            result.max = (max == id.max) ? max : null;
            result.min = (min == id.min) ? min : null;
            return result;
        }

        /// <summary>
        /// Double has no wider domain here, so both upcast methods return null.
        /// </summary>
        public override /*Domain.*/Domain Upcast() { return null; }
        public override object UpcastValue(object o) {return null;}
        public override bool IsOrdered { get {return true;}}
        public override bool CanContain { get { return false; } }

        public override DataGridViewCell GridCellTemplate
        {
            get
            {
                // A new cell is built on every read, so a caller may change it without affecting
                // other columns.
                return new DataGridViewNumberBoxCell() { Dom = GNumericDomains.FloatingPointDouble };
            }
        }

        public override XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement DE = xdoc.CreateElement("Domain");
            //Add attribute for the DomainType
            DE.SetAttribute("Type", "Double");
            // Only bounds that are set become attributes; FromXElement reads the same names, so a
            // missing attribute comes back as a null bound.
            if (max.HasValue) DE.SetAttribute("MaxValue", max.ToString());
            if (min.HasValue) DE.SetAttribute("MinValue", min.ToString());
            return DE;
        }

        public override XElement ToXElement()
        {
            XElement xe = new XElement("Domain", new XAttribute("Type","Double"));
            if (max.HasValue) xe.SetAttributeValue("MaxValue", max.ToString());
            if (min.HasValue) xe.SetAttributeValue("MinValue", min.ToString());
            return xe;
        }

        internal static GuavaData.Domain.Double FromXElement(XElement xe)
        {
            Double res = new Double();
            // double.Parse throws FormatException on text it cannot read; an absent attribute
            // leaves that bound null.
            if (xe.Attribute("MaxValue") != null) res.max = double.Parse(xe.Attribute("MaxValue").Value);
            if (xe.Attribute("MinValue") != null) res.min = double.Parse(xe.Attribute("MinValue").Value);
            return res;
        }

        internal static GuavaData.Domain.Double FromDBInfoRow(DataRow dr)
        {
            Double res = new Double();
            //There is no easy way to get this information - leave it off!
            return res;
        }

        public override Domain Clone
        {
            // Returns a new instance with the same bounds; nullable doubles are value types, so
            // the copy shares no state with this one.
            get { return new Double(min, max); }
        }
	}
    #endregion

    #region DateTimes

    [Serializable]
    [TypeConverter(typeof(GuavaDomainConverter))]
    public class DateTime : Domain
    {
        public override bool /*Domain.*/Validate(object o)
        {
            // Unlike Double, null fails here; only a boxed System.DateTime passes, with no range
            // check.
            if (!(o is System.DateTime)) return false;
            return true;
        }

        public override object /*Domain.*/ConvertString(string s)
        {
            if (s == null || s == "") return null;
            try
            {
                // Convert.ToDateTime raises FormatException for unreadable text; it becomes a
                // DomainConversionException like an InvalidCastException.
                return System.Convert.ToDateTime(s);
            }
            catch (InvalidCastException ice)
            {
                // Both exception types are rethrown as DomainConversionException with the original
                // message, so callers need to catch only that one type.
                throw new /*Domain.*/DomainConversionException(ice.Message);
            }
            catch (FormatException fe)
            {
                throw new /*Domain.*/DomainConversionException(fe.Message);
            }
        }

        public override System.Type NaiveType { get { return typeof(System.DateTime); } }
        public override string DBType { get { return "datetime"; } }
        
        /// <summary>
        /// A DateTime domain has no settings, so any two are equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is DateTime);
        }
        
        public override string ToString()
        {
            return "DateTime";
        }

        public override int GetHashCode()
        {
            return typeof(System.DateTime).GetHashCode();
        }


        public override /*Domain.*/Domain Merge(/*Domain.*/Domain d)
        {
            // Returns this instance instead of a copy, since there are no settings to combine.
            if (d is DateTime) return this;
            return null;
        }

        public override /*Domain.*/Domain Upcast()
        {
            // DateTime is pretty primitive!
            return null;
        }

        public override object UpcastValue(object o) { return null; }
        public override bool IsOrdered { get { return true; } }
        public override bool CanContain { get { return false; } }

        public override DataGridViewCell GridCellTemplate
        {
            get
            {
                return new DataGridViewDateTimeCell();
            }
        }

        public override XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement DE = xdoc.CreateElement("Domain");
            DE.SetAttribute("Type", "DateTime");
            return DE;
        }

        public override XElement ToXElement()
        {
            return new XElement("Domain", new XAttribute("Type", "DateTime"));
        }

        /// <summary>
        /// The element's content is ignored because a DateTime domain has nothing to restore;
        /// FromDBInfoRow likewise ignores its row.
        /// </summary>
        public static DateTime FromXElement(XElement xe)
        {
            return new DateTime();
        }

        public static DateTime FromDBInfoRow(DataRow dr)
        {
            return new DateTime();
        }

        public override Domain Clone
        {
            get { return new DateTime(); }
        }
    }
    #endregion

    
}
