/*
 * A Guava placeholder that keeps a name, a domain and optional display settings but has no child
 * components and binds to nothing. Each optional setting is stored as null until assigned, and its
 * getter substitutes a default. LType gives LaunchType.Both, CType gives ControlType.Basic, and
 * GLocation and GSize give zero values. Text, default and tooltip stay null until set.
 */
using System.Collections.Generic;
using GuavaData.Domain;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

namespace GuavaData
{
    public class GEmpty : Guava
    {
        private string gname;
        private Domain.Domain dom;

        /// <summary>
        /// Nullable so an unassigned setting can be told apart from one set explicitly, and the
        /// getters then supply the default.
        /// </summary>
        private LaunchType? lt;
        private ControlType? ct;
        private string gtext;
        private Point? glocation;
        private Size? gsize;
        private string gdefault;
        private string gtooltip;

        public GEmpty(string gname, Domain.Domain dom)
        {
            this.gname = gname;
            this.dom = dom;

            lt = null;
            ct = null;
            gtext = null;
            glocation = null;
            gsize = null;
            gdefault = null;
            gtooltip = null;
        }

        public LaunchType LType
        {
            get { return lt ?? LaunchType.Both; }
            set { lt = value; }
        }

        public ControlType CType
        {
            get { return ct ?? ControlType.Basic; }
            set { ct = value; }
        }

        public string GText
        {
            get { return gtext; }
            set { gtext = value; }
        }

        public string GName
        {
            get { return gname; }
            set { gname = value; }
        }

        public Point GLocation
        {
            // An unset location reads as (0,0), and an unset size reads as 0 by 0.
            get { return glocation ?? new Point(); }
            set { glocation = value; }
        }

        public Size GSize
        {
            get { return gsize ?? new Size(); }
            set { gsize = value; }
        }

        public List<Guava> GComponents
        {
            // Each read returns a fresh empty list, so anything added to it is not kept.
            get { return new List<Guava>(); }
        }

        /// <summary>
        /// Binding does nothing here, since there is no data for this component to show.
        /// </summary>
        public void GBind(string table, int i)
        {
        }

        public string GDefault
        {
            get { return gdefault; }
            set { gdefault = value; }
        }

        public string GToolTip
        {
            get { return gtooltip; }
            set { gtooltip = value; }
        }

        public Domain.Domain GDomain
        {
            get { return dom; }
            set { dom = value; }
        }

        public Guava this[string s]
        {
            // Lookup by name always yields null, matching the empty GComponents.
            get { return null; }
        }
    }
}
