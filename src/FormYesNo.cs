/*
 * Shows a message in a fixed-size modal dialog and reports whether the user chose Yes or No. The
 * static InvokeShowDialog creates the form, shows it and returns its DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MILEDEX.Common
{
    /// <summary>
    /// Shows a text with Yes and No buttons.
    /// </summary>
    public class FormYesNo : Form
    {
        public FormYesNo(string text)
        {
            Text = "MILEDEX";
            ClientSize = new Size(480, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Label message = new Label();
            message.Text = text;
            message.SetBounds(10, 10, 460, 180);
            Button yes = new Button();
            yes.Text = "Yes";
            yes.DialogResult = DialogResult.Yes;
            yes.SetBounds(290, 200, 85, 30);
            Button no = new Button();
            no.Text = "No";
            no.DialogResult = DialogResult.No;
            no.SetBounds(385, 200, 85, 30);
            Controls.AddRange(new Control[] { message, yes, no });
            // Enter presses Yes and Escape presses No. Closing the window another way makes
            // ShowDialog give DialogResult.Cancel, not No.
            AcceptButton = yes;
            CancelButton = no;
        }

        /// <summary>
        /// Shows the text modally and returns the button the user chose.
        /// </summary>
        public static DialogResult InvokeShowDialog(string text)
        {
            // The using block disposes the form after ShowDialog returns, because a form shown
            // modally is only hidden, not disposed, when it closes.
            using (FormYesNo form = new FormYesNo(text))
            {
                return form.ShowDialog();
            }
        }
    }
}
