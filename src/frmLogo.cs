/*
 * Borderless splash form that shows the product name centred on a white, bordered panel and closes
 * itself with a WinForms timer. The timer is configured in the constructor, started in OnShown,
 * and stopped and disposed in OnFormClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Borderless splash shown modally at start-up. It closes itself about 1.5 s after it is shown.
    /// </summary>
    internal class frmLogo : Form
    {
        private readonly System.Windows.Forms.Timer tmrClose = new System.Windows.Forms.Timer();

        public frmLogo()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(360, 160);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ShowInTaskbar = false;
            Text = Application.ProductName;

            Panel pnlLogo = new Panel();
            pnlLogo.Dock = DockStyle.Fill;
            pnlLogo.BackColor = Color.White;
            pnlLogo.BorderStyle = BorderStyle.FixedSingle;

            Label lblProduct = new Label();
            lblProduct.Dock = DockStyle.Fill;
            lblProduct.TextAlign = ContentAlignment.MiddleCenter;
            // Builds the bold 14-point font from the form's own font family, so the label follows
            // the form's default font.
            lblProduct.Font = new Font(Font.FontFamily, 14F, FontStyle.Bold);
            lblProduct.Text = Application.ProductName;

            pnlLogo.Controls.Add(lblProduct);
            Controls.Add(pnlLogo);
            ResumeLayout(false);
            PerformLayout();

            // The timer is not started here. Counting begins only in OnShown, so time spent before
            // the form appears does not shorten the display.
            tmrClose.Interval = 1500;
            tmrClose.Tick += (s, e) =>
            {
                // Stops the timer before closing so the Tick handler cannot fire again while the
                // form closes.
                tmrClose.Stop();
                Close();
            };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            tmrClose.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Covers every close, including one that comes before the 1500 ms tick, so the timer
            // is released with the form.
            tmrClose.Stop();
            tmrClose.Dispose();
            base.OnFormClosed(e);
        }
    }
}
