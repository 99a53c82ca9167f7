/*
 * A dialog for choosing a data domain and its parameters through radio buttons and the text boxes
 * beside them. The BaseDomain setter copies an existing domain into the controls, and the getter
 * builds a new domain object from whichever radio button is checked. Each radio button's
 * CheckedChanged handler enables only the inputs that belong to its type and disables the rest. OK
 * closes the dialog only when the getter returns non-null; a failed numeric conversion has already
 * shown a message box and returned null, so the dialog stays open for correction.
 */
using System;
using System.Windows.Forms;
using GuavaData.Domain;

namespace GuavaData
{
    public partial class GuavaEditorForm : Form
    {
        /// <summary>
        /// Fills the numeric type combo box and preselects FixedPoint, so the getter's unboxing of
        /// SelectedItem has a value to work with.
        /// </summary>
        public GuavaEditorForm()
        {
            this.InitializeComponent();
            // Each enum value is added boxed, so SelectedItem unboxes straight back to
            // GNumericDomains in the getter, and the list shows the enum names.
            foreach (GNumericDomains val in Enum.GetValues(typeof(GNumericDomains)))
                this.cmbNumericType.Items.Add(val);

            // The selection must be set after the loop above, because the combo box can only
            // select an item that is already in Items.
            this.cmbNumericType.SelectedItem = GNumericDomains.FixedPoint;
        }

        /// <summary>
        /// Gets or sets the base domain.
        /// </summary>
        public Domain.Domain BaseDomain
        {
            // Checks the radio buttons one at a time and builds a new domain on every read. Radio
            // buttons in one container exclude each other, so at most one branch applies.
            get
            {
                if (this.rBoolean.Checked)
                {
                    return new Domain.Boolean();
                }
                if (this.rString.Checked)
                {
                    int i;
                    // The length check short-circuits the parse for an empty box. For example,
                    // "50" gives String(50), while "" or "abc" gives String() with no width. The
                    // box accepts at most six characters.
                    if (
                        this.txtMaximumLength.Text.Length > 0 &&
                        int.TryParse(this.txtMaximumLength.Text, out i)
                        )
                        return new GuavaData.Domain.String(i);
                    else return new GuavaData.Domain.String();
                }
                if (this.rLookup.Checked)
                {
                    // Both boxes are passed exactly as typed. An empty table name or view is not
                    // rejected here.
                    return new Lookup(this.txtTableName.Text, this.txtView.Text);
                }
                if (this.rDateTime.Checked)
                {
                    return new GuavaData.Domain.DateTime();
                }
                if (this.rEnumerated.Checked)
                {
                    // Each line of the multiline box becomes one item, in the order typed.
                    return new Enumerated(this.txtEnumItems.Lines);
                }
                if (this.rNumeric.Checked)
                {
                    // Kept as object because ConvertString results are unboxed below to the
                    // nullable type of each case's domain.
                    object min = null;
                    object max = null;
                    switch ((GNumericDomains)this.cmbNumericType.SelectedItem)
                    {
                        case GNumericDomains.FixedPoint:
                            // d is declared in this switch section but stays in scope for the
                            // whole switch block, so the later cases reuse it. It also supplies
                            // the ConvertString for its type.
                            Domain.Domain d = new GuavaData.Domain.Decimal();
                            // When both boxes are blank, the unbounded domain is returned. When
                            // only one is blank, the blank text still goes through ConvertString.
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                // Shows the conversion error and returns null. btnOK_Click then
                                // leaves the dialog open.
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            // Unboxing to decimal? works only for a boxed decimal or null, so this
                            // depends on Decimal.ConvertString returning decimals. A boxed value
                            // of any other type would throw InvalidCastException.
                            return new GuavaData.Domain.Decimal((decimal?)min, (decimal?)max);
                        // Same pattern as FixedPoint, but the bounds are unboxed as double?.
                        case GNumericDomains.FloatingPointDouble:
                            d = new GuavaData.Domain.Double();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new GuavaData.Domain.Double((double?)min, (double?)max);
                        // Same pattern, with the bounds unboxed as float?, matching the Single
                        // domain.
                        case GNumericDomains.FloatingPointSingle:
                            d = new GuavaData.Domain.Single();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new GuavaData.Domain.Single((float?)min, (float?)max);
                        // One-byte integers: the bounds must come back from
                        // TinyInteger.ConvertString as boxed bytes for the byte? casts to succeed.
                        case GNumericDomains.Integer1Byte:
                            d = new TinyInteger();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new TinyInteger((byte?)min, (byte?)max);
                        // Two-byte integers, with the bounds unboxed as short?.
                        case GNumericDomains.Integer2Byte:
                            d = new SmallInteger();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new SmallInteger((short?)min, (short?)max);
                        // Four-byte integers, with the bounds unboxed as int?.
                        case GNumericDomains.Integer4Byte:
                            d = new GuavaData.Domain.Integer();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new GuavaData.Domain.Integer((int?)min, (int?)max);
                        // Eight-byte integers, with the bounds unboxed as long?.
                        case GNumericDomains.Integer8Byte:
                            d = new BigInteger();
                            if (this.txtMaxValue.Text == "" && this.txtMinValue.Text == "")
                                return d;
                            try
                            {
                                min = d.ConvertString(this.txtMinValue.Text);
                                max = d.ConvertString(this.txtMaxValue.Text);
                            }
                            catch (DomainConversionException e)
                            {
                                MessageBox.Show(e.Message);
                                return null;
                            }
                            return new BigInteger((long?)min, (long?)max);
                    }
                }
                // Reached when no radio button is checked, or when the combo value matches none of
                // the cases.
                return null;
            }
            // Tests the runtime type of the domain, checks the matching radio button and fills
            // that type's inputs. The first matching branch wins. A null or unrecognised value
            // changes nothing, and inputs that belong to other types are not cleared.
            set
            {
                if (value is GuavaData.Domain.String)
                {
                    // Setting Checked raises CheckedChanged, and that handler enables the length
                    // box.
                    this.rString.Checked = true;
                    var stringv = value as GuavaData.Domain.String;
                    // A width of zero or less leaves the box unchanged, and the getter reads an
                    // empty box back as String() with no width.
                    if (stringv.Width > 0)
                        this.txtMaximumLength.Text = stringv.Width.ToString();
                }
                else if (value is Enumerated)
                {
                    this.rEnumerated.Checked = true;
                    var enumv = value as Enumerated;
                    // Copies the items into the text box, one per line, so the getter's Lines read
                    // returns the same list.
                    this.txtEnumItems.Lines = enumv.Items.ToArray();
                }
                else if (value is GuavaData.Domain.Boolean)
                {
                    this.rBoolean.Checked = true;
                }
                else if (value is GuavaData.Domain.DateTime)
                {
                    this.rDateTime.Checked = true;
                }
                else if (value is Lookup)
                {
                    this.rLookup.Checked = true;
                    var lookupv = value as Lookup;
                    this.txtTableName.Text = lookupv.TableName;
                    this.txtView.Text = lookupv.View;
                }
                else if (value is GuavaData.Domain.Single)
                {
                    // In every numeric branch, only bounds that have a value overwrite the boxes,
                    // and the combo box is selected last. ToString output is what the getter later
                    // passes back to ConvertString.
                    this.rNumeric.Checked = true;
                    var singlev = value as GuavaData.Domain.Single;
                    if (singlev.Max.HasValue) this.txtMaxValue.Text = singlev.Max.ToString();
                    if (singlev.Min.HasValue) this.txtMinValue.Text = singlev.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.FloatingPointSingle;
                }
                else if (value is GuavaData.Domain.Double)
                {
                    // Same as the Single branch, with the combo box set to FloatingPointDouble.
                    this.rNumeric.Checked = true;
                    var doublev = value as GuavaData.Domain.Double;
                    if (doublev.Max.HasValue) this.txtMaxValue.Text = doublev.Max.ToString();
                    if (doublev.Min.HasValue) this.txtMinValue.Text = doublev.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.FloatingPointDouble;
                }
                else if (value is GuavaData.Domain.Decimal)
                {
                    // Same pattern, for the Decimal domain and FixedPoint.
                    this.rNumeric.Checked = true;
                    var decimalv = value as GuavaData.Domain.Decimal;
                    if (decimalv.Max.HasValue) this.txtMaxValue.Text = decimalv.Max.ToString();
                    if (decimalv.Min.HasValue) this.txtMinValue.Text = decimalv.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.FixedPoint;
                }
                else if (value is TinyInteger)
                {
                    // Same pattern, for TinyInteger and Integer1Byte.
                    this.rNumeric.Checked = true;
                    var tininv = value as TinyInteger;
                    if (tininv.Max.HasValue) this.txtMaxValue.Text = tininv.Max.ToString();
                    if (tininv.Min.HasValue) this.txtMinValue.Text = tininv.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.Integer1Byte;
                }
                else if (value is SmallInteger)
                {
                    // Same pattern, for SmallInteger and Integer2Byte.
                    this.rNumeric.Checked = true;
                    var smallv = value as SmallInteger;
                    if (smallv.Max.HasValue) this.txtMaxValue.Text = smallv.Max.ToString();
                    if (smallv.Min.HasValue) this.txtMinValue.Text = smallv.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.Integer2Byte;
                }
                else if (value is GuavaData.Domain.Integer)
                {
                    // Same pattern, for Integer and Integer4Byte.
                    this.rNumeric.Checked = true;
                    var integerv = value as GuavaData.Domain.Integer;
                    if (integerv.Max.HasValue) this.txtMaxValue.Text = integerv.Max.ToString();
                    if (integerv.Min.HasValue) this.txtMinValue.Text = integerv.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.Integer4Byte;
                }
                else if (value is BigInteger)
                {
                    // Same pattern, for BigInteger and Integer8Byte.
                    this.rNumeric.Checked = true;
                    var bigintegerv = value as BigInteger;
                    if (bigintegerv.Max.HasValue) this.txtMaxValue.Text = bigintegerv.Max.ToString();
                    if (bigintegerv.Min.HasValue) this.txtMinValue.Text = bigintegerv.Min.ToString();
                    this.cmbNumericType.SelectedItem = GNumericDomains.Integer8Byte;
                }
            }
        }

        /// <summary>
        /// Reading BaseDomain here works as validation: it builds a domain and then discards it. A
        /// null result, from a numeric error or no selection, keeps the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.BaseDomain != null)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Closes with Cancel and does not read BaseDomain, so an invalid entry never shows a
        /// message box on this path.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Boolean takes no parameters, so every input is disabled. The handler does not read
        /// Checked, so it does the same whether its button is being checked or unchecked. The
        /// sender test always passes, because only rBoolean is wired to this handler.
        /// </summary>
        private void rBoolean_CheckedChanged(object sender, EventArgs e)
        {
            if (sender == this.rBoolean)
            {
                this.txtView.Enabled = false;
                this.txtTableName.Enabled = false;
                this.txtMaximumLength.Enabled = false;
                this.txtEnumItems.Enabled = false;
                this.txtMaxValue.Enabled = false;
                this.txtMinValue.Enabled = false;
                this.cmbNumericType.Enabled = false;
            }
        }

        /// <summary>
        /// Enables only the maximum-length box, which is the only input the String branch of the
        /// getter reads.
        /// </summary>
        private void rString_CheckedChanged(object sender, EventArgs e)
        {
            if (sender == this.rString)
            {
                this.txtView.Enabled = false;
                this.txtTableName.Enabled = false;
                this.txtMaximumLength.Enabled = true;
                this.txtEnumItems.Enabled = false;
                this.txtMaxValue.Enabled = false;
                this.txtMinValue.Enabled = false;
                this.cmbNumericType.Enabled = false;
            }
        }

        /// <summary>
        /// Enables the table name and view boxes, which the getter passes to Lookup.
        /// </summary>
        private void rLookup_CheckedChanged(object sender, EventArgs e)
        {
            if (sender == this.rLookup)
            {
                this.txtView.Enabled = true;
                this.txtTableName.Enabled = true;
                this.txtMaximumLength.Enabled = false;
                this.txtEnumItems.Enabled = false;
                this.txtMaxValue.Enabled = false;
                this.txtMinValue.Enabled = false;
                this.cmbNumericType.Enabled = false;
            }
        }

        /// <summary>
        /// Unlike the handlers above, this one has no sender test. The result is the same, because
        /// only rEnumerated raises it. Only the item list is enabled.
        /// </summary>
        private void rEnumerated_CheckedChanged(object sender, EventArgs e)
        {
            this.txtView.Enabled = false;
            this.txtTableName.Enabled = false;
            this.txtMaximumLength.Enabled = false;
            this.txtEnumItems.Enabled = true;
            this.txtMaxValue.Enabled = false;
            this.txtMinValue.Enabled = false;
            this.cmbNumericType.Enabled = false;
        }

        /// <summary>
        /// DateTime takes no parameters, so every input is disabled.
        /// </summary>
        private void rDateTime_CheckedChanged(object sender, EventArgs e)
        {
            this.txtView.Enabled = false;
            this.txtTableName.Enabled = false;
            this.txtMaximumLength.Enabled = false;
            this.txtEnumItems.Enabled = false;
            this.txtMaxValue.Enabled = false;
            this.txtMinValue.Enabled = false;
            this.cmbNumericType.Enabled = false;
        }

        /// <summary>
        /// Enables the type combo box and both bound boxes, which are the only inputs the numeric
        /// switch in the getter reads.
        /// </summary>
        private void rNumeric_CheckedChanged(object sender, EventArgs e)
        {
            this.txtView.Enabled = false;
            this.txtTableName.Enabled = false;
            this.txtMaximumLength.Enabled = false;
            this.txtEnumItems.Enabled = false;
            this.txtMaxValue.Enabled = true;
            this.txtMinValue.Enabled = true;
            this.cmbNumericType.Enabled = true;
        }
    }
}
