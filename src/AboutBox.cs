using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// About dialog: shows the product name and version, closed with OK.
    /// </summary>
    internal class AboutBox : Form
    {
        public AboutBox()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "About " + Application.ProductName;

            Label lblProduct = new Label();
            lblProduct.Location = new Point(12, 15);
            lblProduct.Size = new Size(276, 20);
            // The bold font is built from the form's own font, so it follows the font-based
            // scaling set above.
            lblProduct.Font = new Font(Font, FontStyle.Bold);
            lblProduct.Text = Application.ProductName;

            Label lblVersion = new Label();
            lblVersion.Location = new Point(12, 40);
            lblVersion.Size = new Size(276, 20);
            lblVersion.Text = Application.ProductVersion;

            Button btnOK = new Button();
            btnOK.Location = new Point(213, 75);
            btnOK.Size = new Size(75, 23);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;

            Controls.Add(lblProduct);
            Controls.Add(lblVersion);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            // OK is also the cancel button, so Esc closes the dialog too, and both ways return
            // DialogResult.OK.
            CancelButton = btnOK;
            // Layout stays suspended while the controls are added; PerformLayout then lays them
            // out once.
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
