/*
 * Builds a fixed-size dialog that asks which hardware a new database is for, offering Classic and
 * FORSCUS as radio buttons with an OK button. Classic starts checked. rbtnFORSCUS is public, so a
 * caller can read its Checked state once the dialog has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MILEDEX.DatabaseAdminCe
{
    /// <summary>
    /// Asks which hardware a new database is for; the classic hardware is chosen at first.
    /// </summary>
    public class FormSelectDBType : Form
    {
        /// <summary>
        /// Public so that code outside the form can tell whether FORSCUS was picked; rbtnClassic
        /// stays private and is only read through the other button.
        /// </summary>
        public RadioButton rbtnFORSCUS;
        private RadioButton rbtnClassic;

        public FormSelectDBType()
        {
            Text = "New database";
            ClientSize = new Size(320, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // With no control box there is no close button in the title bar, so the usual way out
            // is the OK button, which closes the form with DialogResult.OK.
            ControlBox = false;
            Label question = new Label();
            question.Text = "Which hardware is the new database for?";
            question.SetBounds(10, 10, 300, 20);
            rbtnClassic = new RadioButton();
            rbtnClassic.Text = "Classic";
            // Both buttons share the form as their container, so checking one unchecks the other,
            // and an untouched dialog answers Classic.
            rbtnClassic.Checked = true;
            rbtnClassic.SetBounds(20, 40, 280, 24);
            rbtnFORSCUS = new RadioButton();
            rbtnFORSCUS.Text = "FORSCUS";
            rbtnFORSCUS.SetBounds(20, 70, 280, 24);
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(225, 120, 85, 30);
            Controls.AddRange(new Control[] { question, rbtnClassic, rbtnFORSCUS, ok });
            AcceptButton = ok;
        }
    }
}
