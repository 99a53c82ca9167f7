using System;

namespace Microsoft.Xml.XQuery
{
    public class XQueryNavigatorCollection
    {
        public void AddNavigator(string xmlFilePath, string alias)
        {
        }
    }

    public class XQueryNavigator
    {
        public string ToXml()
        {
            return "";
        }
    }

    public class XQueryExpression
    {
        public XQueryExpression(string query)
        {
        }

        public XQueryNavigator Execute(XQueryNavigatorCollection collection)
        {
            return new XQueryNavigator();
        }
    }
}
