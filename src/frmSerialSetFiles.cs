using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Chooses the code, upgrade, manufacturer data and matrix data files (and the code file
    /// password) for the serial updater. The instance is kept and shown again with ShowDialog.
    /// </summary>
    internal class frmSerialSetFiles : Form
    {
        private readonly TextBox txtCodeFile;
        private readonly TextBox txtCodePassword;
        private readonly TextBox txtUpgradeFile;
        private readonly TextBox txtMfrFile;
        private readonly TextBox txtMatrixFile;
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public frmSerialSetFiles()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(480, 195);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Set Files";

            txtCodeFile = SetFilesRow.Add(this, "txtCodeFile", "Code File:", 8, true);
            txtCodePassword = SetFilesRow.Add(this, "txtCodePassword", "Code File Password:", 38, false);
            txtCodePassword.UseSystemPasswordChar = true;
            txtUpgradeFile = SetFilesRow.Add(this, "txtUpgradeFile", "Upgrade File:", 68, true);
            txtMfrFile = SetFilesRow.Add(this, "txtMfrFile", "Mfr Data File:", 98, true);
            txtMatrixFile = SetFilesRow.Add(this, "txtMatrixFile", "Matrix Data File:", 128, true);

            SetFilesRow.AddOkCancel(this, btnOK, btnCancel, 162);
            ResumeLayout(false);
            PerformLayout();
        }

        public string CodeFileName
        {
            get { return txtCodeFile.Text; }
            set { txtCodeFile.Text = value ?? ""; }
        }

        public string CodeFilePassword
        {
            get { return txtCodePassword.Text; }
            set { txtCodePassword.Text = value ?? ""; }
        }

        public string UpgradeFileName
        {
            get { return txtUpgradeFile.Text; }
            set { txtUpgradeFile.Text = value ?? ""; }
        }

        public string MfrDataFileName
        {
            get { return txtMfrFile.Text; }
            set { txtMfrFile.Text = value ?? ""; }
        }

        public string MatrixDataFileName
        {
            get { return txtMatrixFile.Text; }
            set { txtMatrixFile.Text = value ?? ""; }
        }
    }
}
