/*
 * Drives GuavaEditorForm as a user would, setting its private controls through reflection and then
 * clicking OK. Choose opens a fresh form and runs a WinForms timer during the click, so any other
 * open form, such as a message box, is closed and its text recorded. The dialog counts as accepted
 * only when it is no longer visible, and BaseDomain is read only in that case.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GuavaData;
using GuavaData.Domain;
using Xunit;
using GString = GuavaData.Domain.String;

namespace BackEnd.Tests
{
    /// <summary>
    /// The domain editor dialog, driven through its own controls under Xvfb.
    /// </summary>
    public class EditorFormTests
    {
        static T Get<T>(Form f, string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null, so
            // GetValue throws.
            return (T)f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        /// <summary>
        /// Clicks OK on a new dialog after set has filled it; closes any message box it shows and
        /// returns that box's text.
        /// </summary>
        static Domain Choose(Action<GuavaEditorForm> set, out string message, out bool closed)
        {
            string shown = null;
            GuavaEditorForm form = new GuavaEditorForm();
            form.Show();
            set(form);
            // Timer ticks run on the UI thread while a modal box pumps messages, which lets the
            // tick close a box opened inside the OK click handler.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x != form).ToList())
                {
                    // The recorded text joins the box's control texts with spaces and then appends
                    // its caption.
                    shown = string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + box.Text;
                    box.Close();
                }
            };
            timer.Start();
            Get<Button>(form, "btnOK").PerformClick();
            timer.Stop();
            message = shown;
            closed = !form.Visible;
            Domain d = closed ? form.BaseDomain : null;
            form.Dispose();
            return d;
        }

        static Domain Choose(Action<GuavaEditorForm> set)
        {
            string message;
            bool closed;
            Domain d = Choose(set, out message, out closed);
            Assert.True(closed);
            Assert.Null(message);
            return d;
        }

        [Fact]
        public void EachChoiceGivesItsDomain()
        {
            Assert.IsType<GuavaData.Domain.Boolean>(Choose(f => Get<RadioButton>(f, "rBoolean").Checked = true));
            // With the length field left empty, the result is an unbounded string domain.
            Assert.Equal(new GString(12), Choose(f => { Get<RadioButton>(f, "rString").Checked = true; Get<TextBox>(f, "txtMaximumLength").Text = "12"; }));
            Assert.Equal(new GString(), Choose(f => Get<RadioButton>(f, "rString").Checked = true));
            Assert.Equal(new Lookup("T", "<v>"), Choose(f => { Get<RadioButton>(f, "rLookup").Checked = true; Get<TextBox>(f, "txtTableName").Text = "T"; Get<TextBox>(f, "txtView").Text = "<v>"; }));
            Assert.IsType<GuavaData.Domain.DateTime>(Choose(f => Get<RadioButton>(f, "rDateTime").Checked = true));
            Assert.Equal(new Enumerated(new[] { "a", "b" }), Choose(f => { Get<RadioButton>(f, "rEnumerated").Checked = true; Get<TextBox>(f, "txtEnumItems").Lines = new[] { "a", "b" }; }));
            Assert.Equal(new Integer(1, 9), Choose(f =>
            {
                Get<RadioButton>(f, "rNumeric").Checked = true;
                // Choosing the 4-byte integer type with bounds 1 and 9 must give Integer(1, 9).
                Get<ComboBox>(f, "cmbNumericType").SelectedItem = GNumericDomains.Integer4Byte;
                Get<TextBox>(f, "txtMinValue").Text = "1";
                Get<TextBox>(f, "txtMaxValue").Text = "9";
            }));
        }

        [Fact]
        public void UnconvertibleMinimumKeepsTheDialogOpen()
        {
            string message;
            bool closed;
            Choose(f =>
            {
                Get<RadioButton>(f, "rNumeric").Checked = true;
                Get<ComboBox>(f, "cmbNumericType").SelectedItem = GNumericDomains.Integer1Byte;
                // The text "x" cannot become a 1-byte integer, so a message box appears and the
                // form stays visible.
                Get<TextBox>(f, "txtMinValue").Text = "x";
            }, out message, out closed);
            Assert.False(closed);
            Assert.NotNull(message);
        }

        [Fact]
        public void SettingBaseDomainFillsTheInputs()
        {
            GuavaEditorForm form = new GuavaEditorForm();
            // Setting BaseDomain selects the matching radio button and fills its inputs, e.g.
            // width 7 shows "7".
            form.BaseDomain = new GString(7);
            Assert.True(Get<RadioButton>(form, "rString").Checked);
            Assert.Equal("7", Get<TextBox>(form, "txtMaximumLength").Text);
            form.BaseDomain = new Enumerated(new[] { "p", "q" });
            Assert.Equal(new[] { "p", "q" }, Get<TextBox>(form, "txtEnumItems").Lines);
            form.BaseDomain = new SmallInteger(2, 5);
            // SmallInteger maps to the 2-byte type, and reading BaseDomain back gives an equal
            // domain with the same bounds.
            Assert.Equal(GNumericDomains.Integer2Byte, Get<ComboBox>(form, "cmbNumericType").SelectedItem);
            Assert.Equal(new SmallInteger(2, 5), form.BaseDomain);
            form.Dispose();
        }
    }
}
