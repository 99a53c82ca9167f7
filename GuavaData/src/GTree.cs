using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// The tree of the application's entities and attributes, as the Guava interface describes
    /// them. Each entity or container is a GTree; each attribute is a GEmpty leaf. Read from XML:
    /// &lt;Entity name="..." launch="Root|Single|Multi"&gt; (or Container) holding Attribute
    /// elements, each with the Domain element that Domain.ToXElement writes, and child entities
    /// and containers.
    /// </summary>
    public class GTree : Guava
    {
        private string gname;
        private ControlType ct;
        private LaunchType lt;
        private List<Guava> components;

        public GTree(XElement x)
        {
            gname = (string)x.Attribute("name");
            ct = (ControlType)Enum.Parse(typeof(ControlType), x.Name.LocalName);
            lt = (LaunchType)Enum.Parse(typeof(LaunchType), (string)x.Attribute("launch") ?? "Multi");
            components = new List<Guava>();
            foreach (XElement e in x.Elements())
            {
                if (e.Name.LocalName == "Attribute")
                {
                    GEmpty g = new GEmpty((string)e.Attribute("name"), Domain.Domain.FromXElement(e.Element("Domain")));
                    g.CType = ControlType.Attribute;
                    components.Add(g);
                }
                else
                    components.Add(new GTree(e));
            }
        }

        public static GTree FromFile(string path)
        {
            return new GTree(XDocument.Load(path).Root);
        }

        public LaunchType LType { get { return lt; } }
        public ControlType CType { get { return ct; } }
        public string GText { get { return gname; } }

        public string GName
        {
            get { return gname; }
            set { gname = value; }
        }

        public Point GLocation { get { return new Point(); } }
        public Size GSize { get { return new Size(); } }
        public List<Guava> GComponents { get { return components; } }

        /// <summary>
        /// The tree holds no data, so there is nothing to bind.
        /// </summary>
        public void GBind(string table, int i)
        {
        }

        public string GDefault { get { return null; } }
        public string GToolTip { get { return null; } }
        public Domain.Domain GDomain { get { return null; } }

        public Guava this[string s]
        {
            get { return components.Find(g => g.GName == s); }
        }
    }
}
