using System;
using System.Windows.Forms;

namespace GuavaData
{
    /// <summary>
    /// A text cell that holds a date and time.
    /// </summary>
    public class DataGridViewDateTimeCell : DataGridViewTextBoxCell
    {
        public override Type ValueType
        {
            get { return typeof(System.DateTime); }
        }
    }
}
