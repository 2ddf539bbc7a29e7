/*
 * Modal dialog that collects a masked password and exposes it through the read-only Password
 * property. The OK and Cancel buttons come from SetFilesRow.AddOkCancel, so Enter, Esc or either
 * button sets DialogResult, and the caller reads Password after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Asks for a password (masked) used to encrypt or decrypt a file.
    /// </summary>
    internal class frmInputPassword : Form
    {
        private readonly TextBox txtPassword = new TextBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public frmInputPassword()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Input Password";

            Label lblPassword = new Label();
            lblPassword.Location = new Point(12, 15);
            lblPassword.Size = new Size(70, 20);
            lblPassword.Text = "Password:";

            txtPassword.Name = "txtPassword";
            txtPassword.Location = new Point(85, 12);
            txtPassword.Size = new Size(223, 20);
            txtPassword.UseSystemPasswordChar = true;

            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            // Puts OK and Cancel at top 45, below the text box row. The 23-pixel button height
            // then ends at 68, which leaves 12 pixels of the 80-pixel client height.
            SetFilesRow.AddOkCancel(this, btnOK, btnCancel, 45);
            ResumeLayout(false);
            PerformLayout();
        }

        public string Password
        {
            // Returns the text exactly as typed, without trimming; it is an empty string when
            // nothing was entered.
            get { return txtPassword.Text; }
        }
    }
}
