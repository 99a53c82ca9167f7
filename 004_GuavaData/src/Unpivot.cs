using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GuavaData
{
    public class Unpivot : Transform
    {
        public Unpivot()
        {
        }

        public static Unpivot FromXElement(XElement x)
        {
            throw new Exception("Unpivot is not yet written");
        }
    }
}
