/*
 * Defines two GUID-valued domains. UniqueIdentifier is a plain identifier type with no settings,
 * so all its instances are interchangeable. Lookup also stores GUIDs but names a source table and
 * a display template. Its ListOutput reads every row of that table and pairs each row's id with
 * text built by filling the template's column tags, giving the choices a combo box cell shows.
 * Lookup upcasts to UniqueIdentifier and passes values through unchanged, since both use the same
 * storage type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Data;

namespace GuavaData.Domain
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(GuavaDomainConverter))]
    public class UniqueIdentifier : Domain
    {

        public override bool Validate(object o)
        {
            // Null passes as an empty value. Anything other than a boxed Guid fails, including a
            // GUID written as a string.
            if (o == null)
                return true;
            if (o is Guid)
                return true;

            return false;
        }

        public override object ConvertString(string s)
        {
            // Unlike the numeric domains, empty text is not turned into null: new Guid("") raises
            // FormatException, which becomes a DomainConversionException. Format and overflow
            // failures keep the original exception as the inner exception. Other exceptions pass
            // through unchanged.
            try
            {
                return new Guid(s);
            }
            catch (FormatException e)
            {
                throw new DomainConversionException(e.Message, e);
            }
            catch (OverflowException e)
            {
                throw new DomainConversionException(e.Message, e);
            }
        }

        public override Type NaiveType
        {
            get { return typeof(Guid); }
        }

        public override string DBType
        {
            get { return "uniqueidentifier"; }
        }

        public override bool Equals(object obj)
        {
            // The class has no state, so any UniqueIdentifier equals any other, and GetHashCode
            // returns one constant to match.
            return (obj is UniqueIdentifier);
        }

        public override int GetHashCode()
        {
            return typeof(UniqueIdentifier).GetHashCode();
        }

        public override string ToString()
        {
            return "UniqueIdentifier";
        }

        public override Domain Merge(Domain d)
        {
            // Returns this instance, not a copy.
            if (d is UniqueIdentifier)
                return this;
            else
                return null;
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
            get { return false; }
        }

        public override bool CanContain
        {
            get { return false; }
        }

        public override System.Xml.XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement x = xdoc.CreateElement("Domain");
            x.SetAttribute("Type", "UniqueIdentifier");
            return x;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            return new XElement("Domain",
                new XAttribute("Type", "UniqueIdentifier")
                );
        }

        internal static UniqueIdentifier FromXElement(XElement xe)
        {
            return new UniqueIdentifier();
        }
        internal static UniqueIdentifier FromDBInfoRow(DataRow dr)
        {
            return new UniqueIdentifier();
        }

        public override Domain Clone
        {
            get { return new UniqueIdentifier(); }
        }
    }

    /// <summary>Represents a field in which no actual record ID's are stored, but instead an AnnotatedGuid (see details on AnnotatedGuid).
    /// This class is used whenever a field must display some type of lookup into another table.  The internal value stored is an AnnotatedGuid who's
    ///     Annotation is the display value that the user would see if they chose that value in a combobox, for instance.</summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(GuavaDomainConverter))]
    public class Lookup : Domain
    {
        /// <summary>
        /// Template text in which &lt;ColumnName&gt; tags are replaced by each row's values, for
        /// example "&lt;Name&gt; (&lt;id&gt;)".
        /// </summary>
        private string view;
        private string tableName;

        public string View
        {
            get { return view; }
            set { view = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public Lookup(string table, string view)
        {
            this.tableName = table;
            this.view = view;
        }

        public override bool Validate(object o)
        {
            if (o == null)
                return true;
            if (o is Guid)
                return true;

            return false;
        }

        public override object ConvertString(string s)
        {
            // There is no wrapping here: a malformed string raises the Guid constructor's own
            // exception.
            return new Guid(s);
        }

        public override Type NaiveType
        {
            get { return typeof(Guid); }
        }

        public override string DBType
        {
            get { return "uniqueidentifier"; }
        }

        public override bool Equals(object obj)
        {
            // Two lookups match only when both the table and the template are the same, compared
            // by ordinal string equality.
            return obj is Lookup && (obj as Lookup).view == view && (obj as Lookup).tableName == tableName;
        }

        public override int GetHashCode()
        {
            return typeof(Lookup).GetHashCode() + view.GetHashCode() * tableName.GetHashCode();
        }

        public override string ToString()
        {
            return "InternalLookup: " + tableName;
        }

        public override Domain Merge(Domain d)
        {
            // Merging succeeds only with an equal lookup, and then returns this instance.
            if (Equals(d))
                return this;
            else
                return null;
        }

        public override Domain Upcast()
        {
            return new UniqueIdentifier();
        }

        public override object UpcastValue(object o)
        {
            // Widening keeps the same Guid, so the input is returned as it is.
            return o;
        }

        public override bool IsOrdered
        {
            get { return false; }
        }

        public override bool CanContain
        {
            get { return false; }
        }

        public override List<object> ListOutput()
        {
            // Row values come from the fetched table, where each column name is prefixed with the
            // table name and an underscore. Tags are matched against the unprefixed column names
            // of the dataset table with the same name.
            DataTable dt = AppData.FetchAllRows(tableName);
            List<object> ol = new List<object>();

            List<string> annotationFields = new List<string>();

            foreach (DataColumn dc in AppData.ds.Tables[tableName].Columns)
            {
                string tagname = "<" + dc.ColumnName + ">";
                // Contains is case-sensitive, so <name> does not match a column called Name.
                if (view.Contains(tagname))
                    annotationFields.Add(dc.ColumnName);
            }

            foreach (DataRow dr in dt.Rows)
            {
                string val = view;
                foreach (string s in annotationFields)
                {
                    // Example: table Customer with template "<Name>, <City>". A row whose
                    // Customer_Name is "North" and whose Customer_City is "Main" yields "North,
                    // Main".
                    val = val.Replace("<" + s + ">", dr[tableName + "_" + s].ToString());
                }
                // The id tag is filled separately from the prefixed id column. That value must be
                // a Guid, or the cast on the next line throws.
                val = val.Replace("<" + "id" + ">", dr[tableName + "_" + "id"].ToString());
                ol.Add(new AnnotatedGuid((Guid)dr[tableName + "_" + "id"], val));
            }

            return ol;
        }

        public override DataGridViewCell GridCellTemplate
        {
            // Binds to members named Object and View on the list items. The cell's stored value is
            // the item's Object, and its shown text is the item's View.
            get { return new DataGridViewComboBoxCell { ValueMember = "Object", DisplayMember = "View" }; }
        }

        public override System.Xml.XmlElement ToXml(XmlDocument xdoc)
        {
            XmlElement x = xdoc.CreateElement("Domain");
            x.SetAttribute("Type", "Lookup");
            if (view != null)
                x.SetAttribute("View", view);
            if (tableName != null)
                x.SetAttribute("TableName", tableName);
            return x;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement el = new XElement("Domain", new XAttribute("Type", "Lookup"));
            if (view != null)
                el.SetAttributeValue("View", view);
            if (tableName != null)
                el.SetAttributeValue("TableName", tableName);
            return el;
        }

        internal static Lookup FromXElement(XElement xe)
        {
            // Reads both attributes; the constructor order is table first, then view.
            return new Lookup(xe.Attribute("TableName").Value, xe.Attribute("View").Value);
        }

        public override Domain Clone
        {
            get { return new Lookup(tableName, view); }
        }
    }
}
