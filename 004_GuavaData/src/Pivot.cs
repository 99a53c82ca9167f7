using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    public class Pivot : Transform
    {
        public Pivot()
        {
        }

        public static Pivot FromXElement(XElement x)
        {
            throw new Exception("Pivot is not yet written");
        }
    }
}
