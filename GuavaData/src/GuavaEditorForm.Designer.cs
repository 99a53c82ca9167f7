namespace GuavaData
{
    partial class GuavaEditorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblItems = new System.Windows.Forms.Label();
            this.txtMaxValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtMinValue = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbNumericType = new System.Windows.Forms.ComboBox();
            this.lblType = new System.Windows.Forms.Label();
            this.rNumeric = new System.Windows.Forms.RadioButton();
            this.txtEnumItems = new System.Windows.Forms.TextBox();
            this.rEnumerated = new System.Windows.Forms.RadioButton();
            this.rDateTime = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtView = new System.Windows.Forms.TextBox();
            this.lblView = new System.Windows.Forms.Label();
            this.txtTableName = new System.Windows.Forms.TextBox();
            this.lblTableName = new System.Windows.Forms.Label();
            this.rLookup = new System.Windows.Forms.RadioButton();
            this.txtMaximumLength = new System.Windows.Forms.TextBox();
            this.lblLength = new System.Windows.Forms.Label();
            this.rString = new System.Windows.Forms.RadioButton();
            this.rBoolean = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // lblItems
            // 
            this.lblItems.AutoSize = true;
            this.lblItems.Location = new System.Drawing.Point(39, 68);
            this.lblItems.Name = "lblItems";
            this.lblItems.Size = new System.Drawing.Size(106, 13);
            this.lblItems.TabIndex = 48;
            this.lblItems.Text = "Items (One Per Line):";
            // 
            // txtMaxValue
            // 
            this.txtMaxValue.Enabled = false;
            this.txtMaxValue.Location = new System.Drawing.Point(559, 176);
            this.txtMaxValue.Name = "txtMaxValue";
            this.txtMaxValue.Size = new System.Drawing.Size(62, 20);
            this.txtMaxValue.TabIndex = 47;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(493, 179);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 46;
            this.label2.Text = "Max Value:";
            // 
            // txtMinValue
            // 
            this.txtMinValue.Enabled = false;
            this.txtMinValue.Location = new System.Drawing.Point(425, 176);
            this.txtMinValue.Name = "txtMinValue";
            this.txtMinValue.Size = new System.Drawing.Size(62, 20);
            this.txtMinValue.TabIndex = 45;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(362, 179);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 44;
            this.label1.Text = "Min Value:";
            // 
            // cmbNumericType
            // 
            this.cmbNumericType.Enabled = false;
            this.cmbNumericType.FormattingEnabled = true;
            this.cmbNumericType.Location = new System.Drawing.Point(402, 149);
            this.cmbNumericType.Name = "cmbNumericType";
            this.cmbNumericType.Size = new System.Drawing.Size(219, 21);
            this.cmbNumericType.TabIndex = 43;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(362, 152);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(34, 13);
            this.lblType.TabIndex = 42;
            this.lblType.Text = "Type:";
            // 
            // rNumeric
            // 
            this.rNumeric.AutoSize = true;
            this.rNumeric.Location = new System.Drawing.Point(335, 132);
            this.rNumeric.Name = "rNumeric";
            this.rNumeric.Size = new System.Drawing.Size(64, 17);
            this.rNumeric.TabIndex = 41;
            this.rNumeric.Text = "Numeric";
            this.rNumeric.UseVisualStyleBackColor = true;
            this.rNumeric.CheckedChanged += new System.EventHandler(this.rNumeric_CheckedChanged);
            // 
            // txtEnumItems
            // 
            this.txtEnumItems.Enabled = false;
            this.txtEnumItems.Location = new System.Drawing.Point(42, 84);
            this.txtEnumItems.Multiline = true;
            this.txtEnumItems.Name = "txtEnumItems";
            this.txtEnumItems.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtEnumItems.Size = new System.Drawing.Size(256, 104);
            this.txtEnumItems.TabIndex = 40;
            // 
            // rEnumerated
            // 
            this.rEnumerated.AutoSize = true;
            this.rEnumerated.Location = new System.Drawing.Point(12, 48);
            this.rEnumerated.Name = "rEnumerated";
            this.rEnumerated.Size = new System.Drawing.Size(82, 17);
            this.rEnumerated.TabIndex = 39;
            this.rEnumerated.Text = "Enumerated";
            this.rEnumerated.UseVisualStyleBackColor = true;
            this.rEnumerated.CheckedChanged += new System.EventHandler(this.rEnumerated_CheckedChanged);
            // 
            // rDateTime
            // 
            this.rDateTime.AutoSize = true;
            this.rDateTime.Location = new System.Drawing.Point(335, 35);
            this.rDateTime.Name = "rDateTime";
            this.rDateTime.Size = new System.Drawing.Size(71, 17);
            this.rDateTime.TabIndex = 38;
            this.rDateTime.Text = "DateTime";
            this.rDateTime.UseVisualStyleBackColor = true;
            this.rDateTime.CheckedChanged += new System.EventHandler(this.rDateTime_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(465, 202);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 37;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(546, 202);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 36;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // txtView
            // 
            this.txtView.Enabled = false;
            this.txtView.Location = new System.Drawing.Point(401, 106);
            this.txtView.MaxLength = 200;
            this.txtView.Name = "txtView";
            this.txtView.Size = new System.Drawing.Size(220, 20);
            this.txtView.TabIndex = 35;
            // 
            // lblView
            // 
            this.lblView.AutoSize = true;
            this.lblView.Location = new System.Drawing.Point(362, 109);
            this.lblView.Name = "lblView";
            this.lblView.Size = new System.Drawing.Size(33, 13);
            this.lblView.TabIndex = 34;
            this.lblView.Text = "View:";
            // 
            // txtTableName
            // 
            this.txtTableName.Enabled = false;
            this.txtTableName.Location = new System.Drawing.Point(436, 78);
            this.txtTableName.MaxLength = 200;
            this.txtTableName.Name = "txtTableName";
            this.txtTableName.Size = new System.Drawing.Size(185, 20);
            this.txtTableName.TabIndex = 33;
            // 
            // lblTableName
            // 
            this.lblTableName.AutoSize = true;
            this.lblTableName.Location = new System.Drawing.Point(362, 81);
            this.lblTableName.Name = "lblTableName";
            this.lblTableName.Size = new System.Drawing.Size(68, 13);
            this.lblTableName.TabIndex = 32;
            this.lblTableName.Text = "Table Name:";
            // 
            // rLookup
            // 
            this.rLookup.AutoSize = true;
            this.rLookup.Location = new System.Drawing.Point(335, 58);
            this.rLookup.Name = "rLookup";
            this.rLookup.Size = new System.Drawing.Size(61, 17);
            this.rLookup.TabIndex = 31;
            this.rLookup.Text = "Lookup";
            this.rLookup.UseVisualStyleBackColor = true;
            this.rLookup.CheckedChanged += new System.EventHandler(this.rLookup_CheckedChanged);
            // 
            // txtMaximumLength
            // 
            this.txtMaximumLength.Location = new System.Drawing.Point(135, 29);
            this.txtMaximumLength.MaxLength = 6;
            this.txtMaximumLength.Name = "txtMaximumLength";
            this.txtMaximumLength.Size = new System.Drawing.Size(163, 20);
            this.txtMaximumLength.TabIndex = 30;
            // 
            // lblLength
            // 
            this.lblLength.AutoSize = true;
            this.lblLength.Location = new System.Drawing.Point(39, 32);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(90, 13);
            this.lblLength.TabIndex = 29;
            this.lblLength.Text = "Maximum Length:";
            // 
            // rString
            // 
            this.rString.AutoSize = true;
            this.rString.Checked = true;
            this.rString.Location = new System.Drawing.Point(12, 12);
            this.rString.Name = "rString";
            this.rString.Size = new System.Drawing.Size(52, 17);
            this.rString.TabIndex = 27;
            this.rString.TabStop = true;
            this.rString.Text = "String";
            this.rString.UseVisualStyleBackColor = true;
            this.rString.CheckedChanged += new System.EventHandler(this.rString_CheckedChanged);
            // 
            // rBoolean
            // 
            this.rBoolean.AutoSize = true;
            this.rBoolean.Location = new System.Drawing.Point(335, 12);
            this.rBoolean.Name = "rBoolean";
            this.rBoolean.Size = new System.Drawing.Size(64, 17);
            this.rBoolean.TabIndex = 26;
            this.rBoolean.Text = "Boolean";
            this.rBoolean.UseVisualStyleBackColor = true;
            this.rBoolean.CheckedChanged += new System.EventHandler(this.rBoolean_CheckedChanged);
            // 
            // GuavaEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 238);
            this.Controls.Add(this.lblItems);
            this.Controls.Add(this.txtMaxValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtMinValue);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbNumericType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.rNumeric);
            this.Controls.Add(this.txtEnumItems);
            this.Controls.Add(this.rEnumerated);
            this.Controls.Add(this.rDateTime);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtView);
            this.Controls.Add(this.lblView);
            this.Controls.Add(this.txtTableName);
            this.Controls.Add(this.lblTableName);
            this.Controls.Add(this.rLookup);
            this.Controls.Add(this.txtMaximumLength);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.rString);
            this.Controls.Add(this.rBoolean);
            this.Name = "GuavaEditorForm";
            this.Text = "GuavaEditorForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblItems;
        private System.Windows.Forms.TextBox txtMaxValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtMinValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbNumericType;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.RadioButton rNumeric;
        private System.Windows.Forms.TextBox txtEnumItems;
        private System.Windows.Forms.RadioButton rEnumerated;
        private System.Windows.Forms.RadioButton rDateTime;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtView;
        private System.Windows.Forms.Label lblView;
        private System.Windows.Forms.TextBox txtTableName;
        private System.Windows.Forms.Label lblTableName;
        private System.Windows.Forms.RadioButton rLookup;
        private System.Windows.Forms.TextBox txtMaximumLength;
        private System.Windows.Forms.Label lblLength;
        private System.Windows.Forms.RadioButton rString;
        private System.Windows.Forms.RadioButton rBoolean;
    }
}
