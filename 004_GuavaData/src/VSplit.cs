using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    public class VSplit : Transform
    {
        public VSplit(string leftTable, string rightTable, List<string> columns)
        {
        }

        public static VSplit FromXElement(XElement x)
        {
            throw new Exception("VSplit is not yet written");
        }
    }
}
