/*
 * A grid text-box cell whose value type follows a numeric domain, so the grid converts entered
 * text to and from that CLR type. The domain starts as a one-byte integer, and Clone carries it
 * from the column template into each row's cell.
 */
using System;
using System.Windows.Forms;
using GuavaData.Domain;

namespace GuavaData
{
    public class DataGridViewNumberBoxCell : DataGridViewTextBoxCell
    {
        private GNumericDomains dom;

        public GNumericDomains Dom
        {
            get { return dom; }
            set { dom = value; }
        }

        public DataGridViewNumberBoxCell()
        {
            // Until Dom is set, ValueType reports byte.
            this.dom = GNumericDomains.Integer1Byte;
        }

        /// <summary>
        /// A grid copies the column's template into its rows through Clone.
        /// </summary>
        public override object Clone()
        {
            DataGridViewNumberBoxCell cell = (DataGridViewNumberBoxCell)base.Clone();
            // The base Clone builds the copy through this type's constructor, which resets the
            // domain to one-byte integer, so the template's domain must be copied over here.
            cell.dom = dom;
            return cell;
        }

        public override Type ValueType
        {
            get
            {
                switch (dom)
                {
                    case GNumericDomains.Integer1Byte:
                        return typeof(byte);
                    case GNumericDomains.Integer2Byte:
                        return typeof(short);
                    case GNumericDomains.Integer4Byte:
                        return typeof(int);
                    case GNumericDomains.Integer8Byte:
                        return typeof(long);
                    case GNumericDomains.FixedPoint:
                        return typeof(decimal);
                    case GNumericDomains.FloatingPointSingle:
                        return typeof(float);
                    case GNumericDomains.FloatingPointDouble:
                        return typeof(double);
                }
                // Any domain value not listed above falls back to the base cell's value type.
                return base.ValueType;
            }
        }
    }
}
