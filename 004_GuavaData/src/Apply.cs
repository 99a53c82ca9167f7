using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    public class Apply : Transform
    {
        public Apply()
        {
        }

        public static Apply FromXElement(XElement x)
        {
            throw new Exception("Apply is not yet written");
        }
    }
}
