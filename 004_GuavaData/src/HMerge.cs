using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    public class HMerge : Transform
    {
        public HMerge(List<string> tables, string table, string column)
        {
        }

        public static HMerge FromXElement(XElement x)
        {
            throw new Exception("HMerge is not yet written");
        }
    }
}
