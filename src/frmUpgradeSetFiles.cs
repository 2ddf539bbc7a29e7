using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Chooses the code, manufacturer data and matrix data files (and the code file password)
    /// for an upgrade or PS/2 set. Instances are kept and shown again with ShowDialog.
    /// </summary>
    internal class frmUpgradeSetFiles : Form
    {
        private readonly TextBox txtCodeFile;
        private readonly TextBox txtCodePassword;
        private readonly TextBox txtMfrFile;
        private readonly TextBox txtMatrixFile;
        /// <summary>
        /// The upgrade file row, which only the serial set has.
        /// </summary>
        protected readonly TextBox txtUpgradeFile;
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();
        private bool noMatrixData;

        public frmUpgradeSetFiles() : this(false)
        {
        }

        protected frmUpgradeSetFiles(bool hasUpgradeFile)
        {
            int rows = hasUpgradeFile ? 5 : 4;
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(480, 45 + rows * 30);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Set Files";

            txtCodeFile = SetFilesRow.Add(this, "txtCodeFile", "Code File:", 8, true);
            txtCodePassword = SetFilesRow.Add(this, "txtCodePassword", "Code File Password:", 38, false);
            txtCodePassword.UseSystemPasswordChar = true;
            txtMfrFile = SetFilesRow.Add(this, "txtMfrFile", "Mfr Data File:", 68, true);
            txtMatrixFile = SetFilesRow.Add(this, "txtMatrixFile", "Matrix Data File:", 98, true);
            if (hasUpgradeFile) txtUpgradeFile = SetFilesRow.Add(this, "txtUpgradeFile", "Upgrade File:", 128, true);

            SetFilesRow.AddOkCancel(this, btnOK, btnCancel, 12 + rows * 30);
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

        public string MfrDataFileName
        {
            get { return txtMfrFile.Text; }
            set { txtMfrFile.Text = value ?? ""; }
        }

        public string MatrixDataFileName
        {
            get { return noMatrixData ? "" : txtMatrixFile.Text; }
            set { txtMatrixFile.Text = value ?? ""; }
        }

        /// <summary>
        /// When true the matrix data row is hidden and MatrixDataFileName returns "".
        /// </summary>
        public bool NoMatrixData
        {
            get { return noMatrixData; }
            set
            {
                if (value == noMatrixData) return;
                noMatrixData = value;
                // The row is a panel, so hiding it hides the label, text box and browse button.
                Control row = txtMatrixFile.Parent;
                int dy = value ? -row.Height : row.Height;
                row.Visible = !value;
                btnOK.Top += dy;
                btnCancel.Top += dy;
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + dy);
            }
        }
    }

    /// <summary>
    /// Layout helper of the dialogs: file rows, and the OK and Cancel buttons.
    /// </summary>
    internal static class SetFilesRow
    {
        /// <summary>
        /// Adds a row (a panel holding a label, a text box and optionally a "..." browse button
        /// that opens a file dialog) at the given top and returns the text box.
        /// </summary>
        internal static TextBox Add(Form form, string name, string caption, int top, bool browse)
        {
            Panel row = new Panel();
            row.Location = new Point(0, top);
            row.Size = new Size(form.ClientSize.Width, 30);

            Label label = new Label();
            label.Location = new Point(12, 7);
            label.Size = new Size(115, 20);
            label.Text = caption;

            TextBox text = new TextBox();
            text.Name = name;
            text.Location = new Point(130, 4);
            text.Size = new Size(form.ClientSize.Width - 185, 20);

            row.Controls.Add(label);
            row.Controls.Add(text);
            if (browse)
            {
                Button button = new Button();
                button.Location = new Point(form.ClientSize.Width - 49, 3);
                button.Size = new Size(37, 23);
                button.Text = "...";
                button.Click += (s, e) =>
                {
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        dialog.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                        if (dialog.ShowDialog(form) == DialogResult.OK)
                        {
                            text.Text = dialog.FileName;
                        }
                    }
                };
                row.Controls.Add(button);
            }
            form.Controls.Add(row);
            return text;
        }

        /// <summary>
        /// Places the OK and Cancel buttons at the bottom right and makes them the accept and
        /// cancel buttons of the form.
        /// </summary>
        internal static void AddOkCancel(Form form, Button btnOK, Button btnCancel, int top)
        {
            btnOK.Name = "btnOK";
            btnOK.Location = new Point(form.ClientSize.Width - 174, top);
            btnOK.Size = new Size(75, 23);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;

            btnCancel.Name = "btnCancel";
            btnCancel.Location = new Point(form.ClientSize.Width - 87, top);
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;

            form.Controls.Add(btnOK);
            form.Controls.Add(btnCancel);
            form.AcceptButton = btnOK;
            form.CancelButton = btnCancel;
        }
    }
}
