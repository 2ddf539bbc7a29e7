namespace GenericHid
{
    /// <summary>
    /// Chooses the code, manufacturer data, matrix data and upgrade files (and the code file
    /// password) for the serial updater: the upgrade set dialog with an upgrade file row. The
    /// instance is kept and shown again with ShowDialog.
    /// </summary>
    internal class frmSerialSetFiles : frmUpgradeSetFiles
    {
        public frmSerialSetFiles() : base(true)
        {
        }

        public string UpgradeFileName
        {
            get { return txtUpgradeFile.Text; }
            set { txtUpgradeFile.Text = value ?? ""; }
        }
    }
}
