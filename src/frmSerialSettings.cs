/*
 * Modal settings dialog for a serial connection. It holds an editable port combo box filled from
 * SerialPort.GetPortNames, a two-digit hex I2C address box, and a two-entry list mapped to
 * SkCommunicationProtocol. The properties read and write the controls directly, so the caller sets
 * them before ShowDialog and reads them after an OK result. btnOK_Click checks the address after
 * the button has set DialogResult.OK and cancels the close when the address does not parse, so the
 * I2cSlaveAddress getter is not reached with bad text after an accepted OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Serial updater settings: port name, I2C slave address (hex) and boot protocol.
    /// The instance is kept and shown again with ShowDialog.
    /// </summary>
    internal class frmSerialSettings : Form
    {
        private readonly ComboBox cboComPort = new ComboBox();
        private readonly TextBox txtI2cSlaveAddress = new TextBox();
        private readonly ComboBox cboProtocol = new ComboBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public frmSerialSettings()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(320, 135);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Serial Settings";

            AddLabel("Port:", 15);
            cboComPort.Name = "cboComPort";
            // DropDown rather than DropDownList lets the user type a port name that GetPortNames
            // did not list.
            cboComPort.DropDownStyle = ComboBoxStyle.DropDown;
            cboComPort.Location = new Point(145, 12);
            cboComPort.Size = new Size(163, 21);
            try
            {
                cboComPort.Items.AddRange(SerialPort.GetPortNames());
            }
            catch (Exception)
            {
                // No port list; the user can still type a port name.
            }
            Controls.Add(cboComPort);

            AddLabel("I2C Slave Address (hex):", 45);
            txtI2cSlaveAddress.Name = "txtI2cSlaveAddress";
            txtI2cSlaveAddress.Location = new Point(145, 42);
            txtI2cSlaveAddress.Size = new Size(50, 20);
            // Two upper-case characters cover one byte in hex, 00 to FF. MaxLength does not stop
            // non-hex characters; btnOK_Click rejects those.
            txtI2cSlaveAddress.MaxLength = 2;
            txtI2cSlaveAddress.CharacterCasing = CharacterCasing.Upper;
            Controls.Add(txtI2cSlaveAddress);

            AddLabel("Protocol:", 75);
            cboProtocol.Name = "cboProtocol";
            cboProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            cboProtocol.Location = new Point(145, 72);
            cboProtocol.Size = new Size(163, 21);
            // Index 0 is SMBUS_BOOT, index 1 is HID_OVER_I2C_BOOT.
            cboProtocol.Items.AddRange(new object[] { "SMBus", "HID over I2C" });
            // Starts on SMBus so the Protocol getter has a selection even before its setter is
            // used.
            cboProtocol.SelectedIndex = 0;
            Controls.Add(cboProtocol);

            SetFilesRow.AddOkCancel(this, btnOK, btnCancel, 104);
            btnOK.Click += btnOK_Click;
            ResumeLayout(false);
            PerformLayout();
        }

        public string ComPortName
        {
            // Trimmed, so a typed " COM3 " comes back as "COM3"; an empty combo box gives an empty
            // string.
            get { return (cboComPort.Text ?? "").Trim(); }
            set { cboComPort.Text = value ?? ""; }
        }

        public byte I2cSlaveAddress
        {
            // Throws FormatException on empty or non-hex text, so read it only after an accepted
            // OK; for example, "2C" gives 44.
            get { return byte.Parse(txtI2cSlaveAddress.Text.Trim(), NumberStyles.HexNumber); }
            // X2 pads the value to two upper-case digits, so 10 is shown as "0A".
            set { txtI2cSlaveAddress.Text = value.ToString("X2"); }
        }

        public SkCommunicationProtocol Protocol
        {
            get
            {
                // Any index other than 1, including -1, maps to SMBUS_BOOT.
                return cboProtocol.SelectedIndex == 1
                    ? SkCommunicationProtocol.HID_OVER_I2C_BOOT
                    : SkCommunicationProtocol.SMBUS_BOOT;
            }
            set { cboProtocol.SelectedIndex = value == SkCommunicationProtocol.HID_OVER_I2C_BOOT ? 1 : 0; }
        }

        private void AddLabel(string text, int top)
        {
            Label label = new Label();
            label.Location = new Point(12, top);
            label.Size = new Size(130, 20);
            label.Text = text;
            Controls.Add(label);
        }

        /// <summary>
        /// The button has already set DialogResult.OK; an invalid address resets it so the
        /// dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            byte address;
            // Uses the invariant culture with HexNumber, which accepts one or two hex digits of
            // either case; empty text fails.
            if (!byte.TryParse(txtI2cSlaveAddress.Text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address))
            {
                MessageBox.Show(this, "Invalid I2C slave address.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
                txtI2cSlaveAddress.Focus();
            }
        }
    }
}
