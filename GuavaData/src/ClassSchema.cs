/*
 * Holds a named table schema as an ordered list of columns plus a comment string, and converts it
 * to and from an XML document. ToXml writes a guava:Schema root holding the name, one guava:Column
 * per column (its name followed by whatever element its domain object builds), and the comments.
 * ParseXml reads the same element names back and rebuilds each column's domain from the Type
 * attribute of a Domain element. The two methods share nothing but this XML shape, so renaming an
 * element in one must be matched in the other, and each domain's own ToXml must emit the
 * attributes ParseXml looks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace GuavaData
{
    public class ClassSchema
    {
        /// <summary>
        /// Kept in insertion order; ToXml writes columns in this order and ParseXml rebuilds them
        /// in document order.
        /// </summary>
        public List<Column> columns;
        public String name;
        public String comments;

        /// <summary>
        /// Copies colsIn into a fresh list, so later adds or removes on the caller's collection do
        /// not change this schema, though the Column objects themselves are shared.
        /// </summary>
        public ClassSchema(IEnumerable<Column> colsIn, String nameIn, String commentsIn)
        {
            columns = new List<Column>(colsIn);
            name = nameIn;
            comments = commentsIn;
        }

        /// <summary>
        /// Builds a new document on each call; the root holds SchemaName, ColumnCollection and
        /// SchemaComments in that order, but ParseXml finds them by name and does not depend on the
        /// order.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument xd = new XmlDocument();
            XmlNode docNode = xd.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xd.AppendChild(docNode);
            XmlElement schemaElem = xd.CreateElement("guava:Schema");
            xd.AppendChild(schemaElem);
            XmlElement schemaNameElem = xd.CreateElement("guava:SchemaName");
            XmlText schemaNameText = xd.CreateTextNode(name);
            schemaNameElem.AppendChild(schemaNameText);
            schemaElem.AppendChild(schemaNameElem);
            XmlElement schemaColsElem = xd.CreateElement("guava:ColumnCollection");
            schemaElem.AppendChild(schemaColsElem);
            foreach (Column c in columns)
            {
                XmlElement colElem = xd.CreateElement("guava:Column");
                XmlElement colNameElem = xd.CreateElement("guava:ColumnName");
                XmlText colNameText = xd.CreateTextNode(c.Name);
                colNameElem.AppendChild(colNameText);
                colElem.AppendChild(colNameElem);
                // The domain builds its element in the same document, since XmlDocument only lets
                // a node be appended inside the document that created it.
                colElem.AppendChild(c.dom.ToXml(xd));
                schemaColsElem.AppendChild(colElem);
            }
            XmlElement schemaCommentsElem = xd.CreateElement("guava:SchemaComments");
            XmlText schemaCommentsText = xd.CreateTextNode(comments);
            schemaCommentsElem.AppendChild(schemaCommentsText);
            schemaElem.AppendChild(schemaCommentsElem);

            return xd;
        }

        /// <summary>
        /// Expects the layout ToXml produces; if SchemaName, SchemaComments, ColumnCollection,
        /// ColumnName or Domain is missing, the XmlNode indexer returns null and the member access
        /// that follows throws.
        /// </summary>
        public static ClassSchema ParseXml(XmlDocument xd)
        {
            String schemaName = xd["guava:Schema"]["guava:SchemaName"].InnerText;
            String schemaComments = xd["guava:Schema"]["guava:SchemaComments"].InnerText;
            List<Column> cols = new List<Column>();
            // Every child node of ColumnCollection is cast to XmlElement and handled as one
            // column.
            foreach (XmlElement colElem in xd["guava:Schema"]["guava:ColumnCollection"].ChildNodes)
            {
                String colName = colElem["guava:ColumnName"].InnerText;
                XmlElement domElem = colElem["Domain"];
                // Type picks the domain class; a value matching none of the branches below adds no
                // column, so the rebuilt schema can hold fewer columns than the XML lists.
                String domType = domElem.GetAttribute("Type");
                if (domType == "Boolean")
                    cols.Add(new Column(colName, new Domain.Boolean()));
                else if (domType == "Enumerated")
                {
                    Domain.Enumerated eDom = new Domain.Enumerated();
                    // Each child of the Domain element contributes its text as one item, in
                    // document order.
                    foreach (XmlElement item in domElem.ChildNodes)
                        eDom.Items.Add(item.InnerText);
                    cols.Add(new Column(colName, eDom));
                }
                else if (domType == "String")
                {
                    // Width is optional: for example Width="50" gives Domain.String(50), while no
                    // Width attribute uses the parameterless constructor.
                    if (domElem.HasAttribute("Width"))
                        cols.Add(new Column(colName, new Domain.String(Int32.Parse(domElem.GetAttribute("Width")))));
                    else
                        cols.Add(new Column(colName, new Domain.String()));
                }
                else if (domType == "Lookup")
                    cols.Add(new Column(colName, new Domain.Lookup(domElem.GetAttribute("TableName"), domElem.GetAttribute("View"))));
                else if (domType == "UniqueIdentifier")
                    cols.Add(new Column(colName, new Domain.UniqueIdentifier()));
                else if (domType == "DateTime")
                    cols.Add(new Column(colName, new Domain.DateTime()));
                else if (domType == "BigInteger")
                {
                    // Each bound is optional and stays null when its attribute is absent; the
                    // constructor takes min before max even though max is read first.
                    Int64? max = domElem.HasAttribute("MaxValue") ? (Int64?)Int64.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Int64? min = domElem.HasAttribute("MinValue") ? (Int64?)Int64.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.BigInteger(min, max)));
                }
                else if (domType == "Integer")
                {
                    Int32? max = domElem.HasAttribute("MaxValue") ? (Int32?)Int32.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Int32? min = domElem.HasAttribute("MinValue") ? (Int32?)Int32.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.Integer(min, max)));
                }
                else if (domType == "SmallInteger")
                {
                    Int16? max = domElem.HasAttribute("MaxValue") ? (Int16?)Int16.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Int16? min = domElem.HasAttribute("MinValue") ? (Int16?)Int16.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.SmallInteger(min, max)));
                }
                else if (domType == "TinyInteger")
                {
                    // Bounds are parsed at the domain's own width, so MaxValue="300" makes
                    // Byte.Parse throw OverflowException here, while the same text is accepted in
                    // the SmallInteger branch.
                    Byte? max = domElem.HasAttribute("MaxValue") ? (Byte?)Byte.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Byte? min = domElem.HasAttribute("MinValue") ? (Byte?)Byte.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.TinyInteger(min, max)));
                }
                else if (domType == "Decimal")
                {
                    // As in the integer branches, Parse reads the text using the current culture's
                    // number format.
                    Decimal? max = domElem.HasAttribute("MaxValue") ? (Decimal?)Decimal.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Decimal? min = domElem.HasAttribute("MinValue") ? (Decimal?)Decimal.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.Decimal(min, max)));
                }
                else if (domType == "Single")
                {
                    Single? max = domElem.HasAttribute("MaxValue") ? (Single?)Single.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Single? min = domElem.HasAttribute("MinValue") ? (Single?)Single.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.Single(min, max)));
                }
                else if (domType == "Double")
                {
                    Double? max = domElem.HasAttribute("MaxValue") ? (Double?)Double.Parse(domElem.GetAttribute("MaxValue")) : null;
                    Double? min = domElem.HasAttribute("MinValue") ? (Double?)Double.Parse(domElem.GetAttribute("MinValue")) : null;
                    cols.Add(new Column(colName, new Domain.Double(min, max)));
                }
            }

            return new ClassSchema(cols, schemaName, schemaComments);
        }
    }
}
