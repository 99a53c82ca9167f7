// Stand-in for the old Microsoft.Xml.XQuery library, which no registry serves. It holds only the
// members that XQueryProxy calls, and hands the evaluation on to the XPath2 package: a query
// names each registered file by its alias, as doc("alias"), document("alias") or $alias.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Wmhelp.XPath2;

namespace Microsoft.Xml.XQuery
{
    /// <summary>
    /// The documents a query may read, each under its alias.
    /// </summary>
    public class XQueryNavigatorCollection
    {
        internal Dictionary<XmlQualifiedName, object> documents = new Dictionary<XmlQualifiedName, object>();

        public void AddNavigator(string xmlFilePath, string alias)
        {
            documents[new XmlQualifiedName(alias)] = new XPathDocument(xmlFilePath).CreateNavigator();
        }
    }

    /// <summary>
    /// The result of a query: nodes, or values.
    /// </summary>
    public class XQueryNavigator
    {
        private object result;

        internal XQueryNavigator(object result)
        {
            this.result = result;
        }

        /// <summary>
        /// Each result node as XML and each value as text, one after the other; adjacent values
        /// are separated by one space.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            IEnumerable items = result is IEnumerable && !(result is string) ? (IEnumerable)result : new object[] { result };
            bool value = false;
            foreach (object o in items)
            {
                if (value && !(o is XPathNavigator)) sb.Append(' ');
                value = !(o is XPathNavigator);
                sb.Append(value ? Convert.ToString(o) : ((XPathNavigator)o).OuterXml);
            }
            return sb.ToString();
        }
    }

    public class XQueryExpression
    {
        private string query;

        public XQueryExpression(string query)
        {
            this.query = query;
        }

        public XQueryNavigator Execute(XQueryNavigatorCollection collection)
        {
            string expr = Regex.Replace(query, @"\b(?:doc|document)\s*\(\s*[""']([^""']+)[""']\s*\)", "$$$1");
            return new XQueryNavigator(XPath2Expression.Evaluate(expr, null, collection.documents));
        }
    }
}
