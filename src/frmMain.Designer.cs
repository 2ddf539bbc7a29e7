using System.Windows.Forms;

namespace GenericHid
{
    partial class frmMain : System.Windows.Forms.Form
    {

        // Required by the Microsoft Windows Form Designer
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ToolTip ToolTip1;
        public System.Windows.Forms.CheckBox chkAutoincrement;
        public System.Windows.Forms.Timer tmrDelay;
        public System.Windows.Forms.ListBox lstResults;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem actionToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem loadFileToolStripMenuItem1;
        private ToolStripMenuItem programToolStripMenuItem;
        private ToolStripMenuItem saveToFileToolStripMenuItem1;
        internal System.Windows.Forms.Button cmdProgram;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button cmdLoad;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ToolStripMenuItem verifyToolStripMenuItem;
        private Label lblLoadedBufferChecksum;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblProgramCounter;
        private ToolStripMenuItem upgradeToolStripMenuItem;
        private ToolStripMenuItem UpgradeSetFilesToolStripMenuItem;
        private ToolStripMenuItem UpgradeProgramVerifyToolStripMenuItem;
        private ToolStripMenuItem UpgradeVerifyToolStripMenuItem;
        private ToolStripMenuItem UpgradeSaveToFilesToolStripMenuItem;
        private TabControl tabFunction;
        private TabPage tpgMatrixData;
        private TabPage tpgUpgrade;
        private Button btnUpgradeLoad;
        private Label lblUpgradeProgramCounter;
        internal Button btnUpgradeProgram;
        private Label label4;
        private Label label5;
        private Label lblUpgradeCodeChecksum;
        private Label label8;
        private Label label7;
        private Label lblUpgradeMfrChecksum;
        private Label lblUpgradeMatrixChecksum;
        private TextBox txtUpgradeMfrFileName;
        private TextBox txtUpgradeMatrixFileName;
        private TextBox txtUpgradeCodeFileName;
        private TextBox txtMatrixFileName;
        private Label label3;
        private ToolStripMenuItem serialUpdaterToolStripMenuItem;
        private ToolStripMenuItem SerialLoadFilesToolStripMenuItem;
        private ToolStripMenuItem SerialProgramVerifyToolStripMenuItem;
        private ToolStripMenuItem SerialVerifyToolStripMenuItem;
        private ToolStripMenuItem SerialSaveFromICToFilesToolStripMenuItem;
        private TabPage tpgSerialUpdater;
        private Label lblSerialMfrChecksum;
        private Label lblSerialMatrixChecksum;
        private TextBox txtSerialMfrFileName;
        private TextBox txtSerialMatrixFileName;
        private TextBox txtSerialCodeFileName;
        private Label label9;
        private Label label10;
        private Button btnSerialLoadFiles;
        private Label lblSerialProgramCounter;
        internal Button btnSerialProgram;
        private Label label12;
        private Label label13;
        private Label lblSerialCodeChecksum;
        private TextBox txtSerialPortName;
        private Label label1;
        private ToolStripMenuItem SerialSettingsToolStripMenuItem;
        private TextBox txtSerialI2cSlaveAddress;
        private Label label6;
        private ToolStripMenuItem pS2UpdaterToolStripMenuItem;
        private ToolStripMenuItem Ps2LoadFilesToolStripMenuItem;
        private ToolStripMenuItem Ps2ProgramVerifyToolStripMenuItem;
        private ToolStripMenuItem Ps2VerifyToolStripMenuItem;
        private ToolStripMenuItem Ps2SaveFromICToFilesToolStripMenuItem;
        private TabPage tpgPs2Updater;
        private Label lblPs2MfrChecksum;
        private Label lblPs2MatrixChecksum;
        private TextBox txtPs2MfrFileName;
        private TextBox txtPs2MatrixFileName;
        private TextBox txtPs2CodeFileName;
        private Label label15;
        private Label label16;
        private Button btnPs2LoadFiles;
        private Label lblPs2ProgramCounter;
        internal Button btnPs2Program;
        private Label label18;
        private Label label19;
        private Label lblPs2CodeChecksum;
        private TextBox txtSerialUpgradeFileName;
        private Label label11;
        private Label lblSerialUpgradeChecksum;
        private Label label14;
        private Label label17;
        private Label label20;
        private Label label21;
        private ToolStripMenuItem aboutToolStripMenuItem;
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkAutoincrement = new System.Windows.Forms.CheckBox();
            this.tmrDelay = new System.Windows.Forms.Timer(this.components);
            this.lstResults = new System.Windows.Forms.ListBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.programToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.verifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeSetFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeProgramVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeSaveToFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialUpdaterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialLoadFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialProgramVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialSaveFromICToFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pS2UpdaterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Ps2LoadFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Ps2ProgramVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Ps2VerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Ps2SaveFromICToFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdProgram = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.cmdLoad = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblLoadedBufferChecksum = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblProgramCounter = new System.Windows.Forms.Label();
            this.tabFunction = new System.Windows.Forms.TabControl();
            this.tpgMatrixData = new System.Windows.Forms.TabPage();
            this.label14 = new System.Windows.Forms.Label();
            this.txtMatrixFileName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tpgUpgrade = new System.Windows.Forms.TabPage();
            this.label17 = new System.Windows.Forms.Label();
            this.lblUpgradeMfrChecksum = new System.Windows.Forms.Label();
            this.lblUpgradeMatrixChecksum = new System.Windows.Forms.Label();
            this.txtUpgradeMfrFileName = new System.Windows.Forms.TextBox();
            this.txtUpgradeMatrixFileName = new System.Windows.Forms.TextBox();
            this.txtUpgradeCodeFileName = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnUpgradeLoad = new System.Windows.Forms.Button();
            this.lblUpgradeProgramCounter = new System.Windows.Forms.Label();
            this.btnUpgradeProgram = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblUpgradeCodeChecksum = new System.Windows.Forms.Label();
            this.tpgSerialUpdater = new System.Windows.Forms.TabPage();
            this.label20 = new System.Windows.Forms.Label();
            this.txtSerialUpgradeFileName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.lblSerialUpgradeChecksum = new System.Windows.Forms.Label();
            this.txtSerialI2cSlaveAddress = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSerialPortName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblSerialMfrChecksum = new System.Windows.Forms.Label();
            this.lblSerialMatrixChecksum = new System.Windows.Forms.Label();
            this.txtSerialMfrFileName = new System.Windows.Forms.TextBox();
            this.txtSerialMatrixFileName = new System.Windows.Forms.TextBox();
            this.txtSerialCodeFileName = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.btnSerialLoadFiles = new System.Windows.Forms.Button();
            this.lblSerialProgramCounter = new System.Windows.Forms.Label();
            this.btnSerialProgram = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblSerialCodeChecksum = new System.Windows.Forms.Label();
            this.tpgPs2Updater = new System.Windows.Forms.TabPage();
            this.label21 = new System.Windows.Forms.Label();
            this.lblPs2MfrChecksum = new System.Windows.Forms.Label();
            this.lblPs2MatrixChecksum = new System.Windows.Forms.Label();
            this.txtPs2MfrFileName = new System.Windows.Forms.TextBox();
            this.txtPs2MatrixFileName = new System.Windows.Forms.TextBox();
            this.txtPs2CodeFileName = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.btnPs2LoadFiles = new System.Windows.Forms.Button();
            this.lblPs2ProgramCounter = new System.Windows.Forms.Label();
            this.btnPs2Program = new System.Windows.Forms.Button();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.lblPs2CodeChecksum = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabFunction.SuspendLayout();
            this.tpgMatrixData.SuspendLayout();
            this.tpgUpgrade.SuspendLayout();
            this.tpgSerialUpdater.SuspendLayout();
            this.tpgPs2Updater.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAutoincrement
            // 
            this.chkAutoincrement.BackColor = System.Drawing.SystemColors.Control;
            this.chkAutoincrement.Checked = true;
            this.chkAutoincrement.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoincrement.Cursor = System.Windows.Forms.Cursors.Default;
            this.chkAutoincrement.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkAutoincrement.Location = new System.Drawing.Point(635, 155);
            this.chkAutoincrement.Name = "chkAutoincrement";
            this.chkAutoincrement.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkAutoincrement.Size = new System.Drawing.Size(188, 43);
            this.chkAutoincrement.TabIndex = 6;
            this.chkAutoincrement.Text = "Automatic Program";
            this.chkAutoincrement.UseVisualStyleBackColor = false;
            this.chkAutoincrement.Visible = false;
            // 
            // tmrDelay
            // 
            this.tmrDelay.Interval = 1;
            // 
            // lstResults
            // 
            this.lstResults.BackColor = System.Drawing.SystemColors.Window;
            this.lstResults.Cursor = System.Windows.Forms.Cursors.Default;
            this.lstResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstResults.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lstResults.HorizontalScrollbar = true;
            this.lstResults.IntegralHeight = false;
            this.lstResults.ItemHeight = 25;
            this.lstResults.Location = new System.Drawing.Point(10, 378);
            this.lstResults.Name = "lstResults";
            this.lstResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lstResults.Size = new System.Drawing.Size(1250, 394);
            this.lstResults.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.actionToolStripMenuItem,
            this.upgradeToolStripMenuItem,
            this.serialUpdaterToolStripMenuItem,
            this.pS2UpdaterToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1749, 33);
            this.menuStrip1.TabIndex = 12;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(54, 29);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)
                        | System.Windows.Forms.Keys.Alt)));
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(206, 34);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // actionToolStripMenuItem
            // 
            this.actionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadFileToolStripMenuItem1,
            this.programToolStripMenuItem,
            this.verifyToolStripMenuItem,
            this.saveToFileToolStripMenuItem1});
            this.actionToolStripMenuItem.Name = "actionToolStripMenuItem";
            this.actionToolStripMenuItem.Size = new System.Drawing.Size(119, 29);
            this.actionToolStripMenuItem.Text = "&Matrix Data";
            // 
            // loadFileToolStripMenuItem1
            // 
            this.loadFileToolStripMenuItem1.Name = "loadFileToolStripMenuItem1";
            this.loadFileToolStripMenuItem1.Size = new System.Drawing.Size(286, 34);
            this.loadFileToolStripMenuItem1.Text = "&Load File ...";
            this.loadFileToolStripMenuItem1.Click += new System.EventHandler(this.loadFileToolStripMenuItem1_Click);
            // 
            // programToolStripMenuItem
            // 
            this.programToolStripMenuItem.Name = "programToolStripMenuItem";
            this.programToolStripMenuItem.Size = new System.Drawing.Size(286, 34);
            this.programToolStripMenuItem.Text = "&Program && Verify";
            this.programToolStripMenuItem.Click += new System.EventHandler(this.programToolStripMenuItem_Click);
            // 
            // verifyToolStripMenuItem
            // 
            this.verifyToolStripMenuItem.Name = "verifyToolStripMenuItem";
            this.verifyToolStripMenuItem.Size = new System.Drawing.Size(286, 34);
            this.verifyToolStripMenuItem.Text = "&Verify";
            this.verifyToolStripMenuItem.Click += new System.EventHandler(this.verifyToolStripMenuItem_Click);
            // 
            // saveToFileToolStripMenuItem1
            // 
            this.saveToFileToolStripMenuItem1.Name = "saveToFileToolStripMenuItem1";
            this.saveToFileToolStripMenuItem1.Size = new System.Drawing.Size(286, 34);
            this.saveToFileToolStripMenuItem1.Text = "&Save from IC to File ...";
            this.saveToFileToolStripMenuItem1.Click += new System.EventHandler(this.saveToFileToolStripMenuItem1_Click);
            // 
            // upgradeToolStripMenuItem
            // 
            this.upgradeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.UpgradeSetFilesToolStripMenuItem,
            this.UpgradeProgramVerifyToolStripMenuItem,
            this.UpgradeVerifyToolStripMenuItem,
            this.UpgradeSaveToFilesToolStripMenuItem});
            this.upgradeToolStripMenuItem.Name = "upgradeToolStripMenuItem";
            this.upgradeToolStripMenuItem.Size = new System.Drawing.Size(129, 29);
            this.upgradeToolStripMenuItem.Text = "&USB Updater";
            // 
            // UpgradeSetFilesToolStripMenuItem
            // 
            this.UpgradeSetFilesToolStripMenuItem.Name = "UpgradeSetFilesToolStripMenuItem";
            this.UpgradeSetFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.UpgradeSetFilesToolStripMenuItem.Text = "&Load Files ...";
            this.UpgradeSetFilesToolStripMenuItem.Click += new System.EventHandler(this.UpgradeSetFilesToolStripMenuItem_Click);
            // 
            // UpgradeProgramVerifyToolStripMenuItem
            // 
            this.UpgradeProgramVerifyToolStripMenuItem.Name = "UpgradeProgramVerifyToolStripMenuItem";
            this.UpgradeProgramVerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.UpgradeProgramVerifyToolStripMenuItem.Text = "&Program && Verify";
            this.UpgradeProgramVerifyToolStripMenuItem.Click += new System.EventHandler(this.UpgradeProgramVerifyToolStripMenuItem_Click);
            // 
            // UpgradeVerifyToolStripMenuItem
            // 
            this.UpgradeVerifyToolStripMenuItem.Name = "UpgradeVerifyToolStripMenuItem";
            this.UpgradeVerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.UpgradeVerifyToolStripMenuItem.Text = "&Verify";
            this.UpgradeVerifyToolStripMenuItem.Click += new System.EventHandler(this.UpgradeVerifyToolStripMenuItem_Click);
            // 
            // UpgradeSaveToFilesToolStripMenuItem
            // 
            this.UpgradeSaveToFilesToolStripMenuItem.Name = "UpgradeSaveToFilesToolStripMenuItem";
            this.UpgradeSaveToFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.UpgradeSaveToFilesToolStripMenuItem.Text = "&Save from IC to Files ...";
            this.UpgradeSaveToFilesToolStripMenuItem.Click += new System.EventHandler(this.UpgradeSaveToFilesToolStripMenuItem_Click);
            // 
            // serialUpdaterToolStripMenuItem
            // 
            this.serialUpdaterToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SerialSettingsToolStripMenuItem,
            this.SerialLoadFilesToolStripMenuItem,
            this.SerialProgramVerifyToolStripMenuItem,
            this.SerialVerifyToolStripMenuItem,
            this.SerialSaveFromICToFilesToolStripMenuItem});
            this.serialUpdaterToolStripMenuItem.Name = "serialUpdaterToolStripMenuItem";
            this.serialUpdaterToolStripMenuItem.Size = new System.Drawing.Size(139, 29);
            this.serialUpdaterToolStripMenuItem.Text = "&Serial Updater";
            // 
            // SerialSettingsToolStripMenuItem
            // 
            this.SerialSettingsToolStripMenuItem.Name = "SerialSettingsToolStripMenuItem";
            this.SerialSettingsToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.SerialSettingsToolStripMenuItem.Text = "Settings ...";
            this.SerialSettingsToolStripMenuItem.Click += new System.EventHandler(this.SerialSettingsToolStripMenuItem_Click);
            // 
            // SerialLoadFilesToolStripMenuItem
            // 
            this.SerialLoadFilesToolStripMenuItem.Name = "SerialLoadFilesToolStripMenuItem";
            this.SerialLoadFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.SerialLoadFilesToolStripMenuItem.Text = "&Load Files ...";
            this.SerialLoadFilesToolStripMenuItem.Click += new System.EventHandler(this.SerialLoadFilesToolStripMenuItem_Click);
            // 
            // SerialProgramVerifyToolStripMenuItem
            // 
            this.SerialProgramVerifyToolStripMenuItem.Name = "SerialProgramVerifyToolStripMenuItem";
            this.SerialProgramVerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.SerialProgramVerifyToolStripMenuItem.Text = "&Program && Verify";
            this.SerialProgramVerifyToolStripMenuItem.Click += new System.EventHandler(this.SerialProgramVerifyToolStripMenuItem_Click);
            // 
            // SerialVerifyToolStripMenuItem
            // 
            this.SerialVerifyToolStripMenuItem.Name = "SerialVerifyToolStripMenuItem";
            this.SerialVerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.SerialVerifyToolStripMenuItem.Text = "&Verify";
            this.SerialVerifyToolStripMenuItem.Click += new System.EventHandler(this.SerialVerifyToolStripMenuItem_Click);
            // 
            // SerialSaveFromICToFilesToolStripMenuItem
            // 
            this.SerialSaveFromICToFilesToolStripMenuItem.Name = "SerialSaveFromICToFilesToolStripMenuItem";
            this.SerialSaveFromICToFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.SerialSaveFromICToFilesToolStripMenuItem.Text = "&Save from IC to Files ...";
            this.SerialSaveFromICToFilesToolStripMenuItem.Click += new System.EventHandler(this.SerialSaveFromICToFilesToolStripMenuItem_Click);
            // 
            // pS2UpdaterToolStripMenuItem
            // 
            this.pS2UpdaterToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Ps2LoadFilesToolStripMenuItem,
            this.Ps2ProgramVerifyToolStripMenuItem,
            this.Ps2VerifyToolStripMenuItem,
            this.Ps2SaveFromICToFilesToolStripMenuItem});
            this.pS2UpdaterToolStripMenuItem.Name = "pS2UpdaterToolStripMenuItem";
            this.pS2UpdaterToolStripMenuItem.Size = new System.Drawing.Size(134, 29);
            this.pS2UpdaterToolStripMenuItem.Text = "&PS/2 Updater";
            // 
            // Ps2LoadFilesToolStripMenuItem
            // 
            this.Ps2LoadFilesToolStripMenuItem.Name = "Ps2LoadFilesToolStripMenuItem";
            this.Ps2LoadFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.Ps2LoadFilesToolStripMenuItem.Text = "&Load Files ...";
            this.Ps2LoadFilesToolStripMenuItem.Click += new System.EventHandler(this.Ps2LoadFilesToolStripMenuItem_Click);
            // 
            // Ps2ProgramVerifyToolStripMenuItem
            // 
            this.Ps2ProgramVerifyToolStripMenuItem.Name = "Ps2ProgramVerifyToolStripMenuItem";
            this.Ps2ProgramVerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.Ps2ProgramVerifyToolStripMenuItem.Text = "&Program && Verify";
            this.Ps2ProgramVerifyToolStripMenuItem.Click += new System.EventHandler(this.Ps2ProgramVerifyToolStripMenuItem_Click);
            // 
            // Ps2VerifyToolStripMenuItem
            // 
            this.Ps2VerifyToolStripMenuItem.Name = "Ps2VerifyToolStripMenuItem";
            this.Ps2VerifyToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.Ps2VerifyToolStripMenuItem.Text = "&Verify";
            this.Ps2VerifyToolStripMenuItem.Click += new System.EventHandler(this.Ps2VerifyToolStripMenuItem_Click);
            // 
            // Ps2SaveFromICToFilesToolStripMenuItem
            // 
            this.Ps2SaveFromICToFilesToolStripMenuItem.Name = "Ps2SaveFromICToFilesToolStripMenuItem";
            this.Ps2SaveFromICToFilesToolStripMenuItem.Size = new System.Drawing.Size(294, 34);
            this.Ps2SaveFromICToFilesToolStripMenuItem.Text = "&Save from IC to Files ...";
            this.Ps2SaveFromICToFilesToolStripMenuItem.Click += new System.EventHandler(this.Ps2SaveFromICToFilesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(65, 29);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(423, 34);
            this.aboutToolStripMenuItem.Text = "&About Rentarel FlexMatrix Programmer";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // cmdProgram
            // 
            this.cmdProgram.BackColor = System.Drawing.SystemColors.Control;
            this.cmdProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdProgram.Location = new System.Drawing.Point(193, 9);
            this.cmdProgram.Name = "cmdProgram";
            this.cmdProgram.Size = new System.Drawing.Size(269, 68);
            this.cmdProgram.TabIndex = 14;
            this.cmdProgram.Text = "Program && Verify";
            this.cmdProgram.UseVisualStyleBackColor = false;
            this.cmdProgram.Click += new System.EventHandler(this.btnProgram_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // cmdLoad
            // 
            this.cmdLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdLoad.Location = new System.Drawing.Point(7, 9);
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(176, 68);
            this.cmdLoad.TabIndex = 16;
            this.cmdLoad.Text = "Load";
            this.cmdLoad.UseVisualStyleBackColor = true;
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(1045, 92);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(220, 75);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // lblLoadedBufferChecksum
            // 
            this.lblLoadedBufferChecksum.AutoSize = true;
            this.lblLoadedBufferChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoadedBufferChecksum.Location = new System.Drawing.Point(868, 127);
            this.lblLoadedBufferChecksum.Name = "lblLoadedBufferChecksum";
            this.lblLoadedBufferChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblLoadedBufferChecksum.TabIndex = 17;
            this.lblLoadedBufferChecksum.Text = "0x00000";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(492, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(177, 25);
            this.label2.TabIndex = 19;
            this.label2.Text = "ProgramCounter:";
            // 
            // lblProgramCounter
            // 
            this.lblProgramCounter.AutoSize = true;
            this.lblProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgramCounter.Location = new System.Drawing.Point(722, 34);
            this.lblProgramCounter.Name = "lblProgramCounter";
            this.lblProgramCounter.Size = new System.Drawing.Size(24, 25);
            this.lblProgramCounter.TabIndex = 20;
            this.lblProgramCounter.Text = "0";
            // 
            // tabFunction
            // 
            this.tabFunction.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tabFunction.Controls.Add(this.tpgMatrixData);
            this.tabFunction.Controls.Add(this.tpgUpgrade);
            this.tabFunction.Controls.Add(this.tpgSerialUpdater);
            this.tabFunction.Controls.Add(this.tpgPs2Updater);
            this.tabFunction.ItemSize = new System.Drawing.Size(120, 24);
            this.tabFunction.Location = new System.Drawing.Point(15, 49);
            this.tabFunction.Name = "tabFunction";
            this.tabFunction.SelectedIndex = 0;
            this.tabFunction.Size = new System.Drawing.Size(1022, 323);
            this.tabFunction.TabIndex = 21;
            // 
            // tpgMatrixData
            // 
            this.tpgMatrixData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgMatrixData.Controls.Add(this.label14);
            this.tpgMatrixData.Controls.Add(this.txtMatrixFileName);
            this.tpgMatrixData.Controls.Add(this.label3);
            this.tpgMatrixData.Controls.Add(this.cmdLoad);
            this.tpgMatrixData.Controls.Add(this.lblProgramCounter);
            this.tpgMatrixData.Controls.Add(this.cmdProgram);
            this.tpgMatrixData.Controls.Add(this.chkAutoincrement);
            this.tpgMatrixData.Controls.Add(this.label2);
            this.tpgMatrixData.Controls.Add(this.lblLoadedBufferChecksum);
            this.tpgMatrixData.Location = new System.Drawing.Point(4, 28);
            this.tpgMatrixData.Name = "tpgMatrixData";
            this.tpgMatrixData.Padding = new System.Windows.Forms.Padding(3);
            this.tpgMatrixData.Size = new System.Drawing.Size(1014, 291);
            this.tpgMatrixData.TabIndex = 0;
            this.tpgMatrixData.Text = "Matrix Data";
            this.tpgMatrixData.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(8, 251);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(639, 25);
            this.label14.TabIndex = 22;
            this.label14.Text = "Hotkeys: <F4> Load   <F5>  Program && Verify   <F6> Verify   <F7> Save";
            // 
            // txtMatrixFileName
            // 
            this.txtMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMatrixFileName.Location = new System.Drawing.Point(173, 123);
            this.txtMatrixFileName.Name = "txtMatrixFileName";
            this.txtMatrixFileName.ReadOnly = true;
            this.txtMatrixFileName.Size = new System.Drawing.Size(687, 28);
            this.txtMatrixFileName.TabIndex = 32;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(8, 123);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(153, 25);
            this.label3.TabIndex = 31;
            this.label3.Text = "Matrix Data File:";
            // 
            // tpgUpgrade
            // 
            this.tpgUpgrade.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgUpgrade.Controls.Add(this.label17);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeMfrChecksum);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeMatrixChecksum);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeMfrFileName);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeMatrixFileName);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeCodeFileName);
            this.tpgUpgrade.Controls.Add(this.label8);
            this.tpgUpgrade.Controls.Add(this.label7);
            this.tpgUpgrade.Controls.Add(this.btnUpgradeLoad);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeProgramCounter);
            this.tpgUpgrade.Controls.Add(this.btnUpgradeProgram);
            this.tpgUpgrade.Controls.Add(this.label4);
            this.tpgUpgrade.Controls.Add(this.label5);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeCodeChecksum);
            this.tpgUpgrade.Location = new System.Drawing.Point(4, 28);
            this.tpgUpgrade.Name = "tpgUpgrade";
            this.tpgUpgrade.Padding = new System.Windows.Forms.Padding(3);
            this.tpgUpgrade.Size = new System.Drawing.Size(1014, 291);
            this.tpgUpgrade.TabIndex = 1;
            this.tpgUpgrade.Text = "USB Updater";
            this.tpgUpgrade.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(8, 251);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(639, 25);
            this.label17.TabIndex = 34;
            this.label17.Text = "Hotkeys: <F4> Load   <F5>  Program && Verify   <F6> Verify   <F7> Save";
            // 
            // lblUpgradeMfrChecksum
            // 
            this.lblUpgradeMfrChecksum.AutoSize = true;
            this.lblUpgradeMfrChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeMfrChecksum.Location = new System.Drawing.Point(868, 167);
            this.lblUpgradeMfrChecksum.Name = "lblUpgradeMfrChecksum";
            this.lblUpgradeMfrChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblUpgradeMfrChecksum.TabIndex = 33;
            this.lblUpgradeMfrChecksum.Text = "0x00000";
            // 
            // lblUpgradeMatrixChecksum
            // 
            this.lblUpgradeMatrixChecksum.AutoSize = true;
            this.lblUpgradeMatrixChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeMatrixChecksum.Location = new System.Drawing.Point(868, 127);
            this.lblUpgradeMatrixChecksum.Name = "lblUpgradeMatrixChecksum";
            this.lblUpgradeMatrixChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblUpgradeMatrixChecksum.TabIndex = 32;
            this.lblUpgradeMatrixChecksum.Text = "0x00000";
            // 
            // txtUpgradeMfrFileName
            // 
            this.txtUpgradeMfrFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeMfrFileName.Location = new System.Drawing.Point(173, 163);
            this.txtUpgradeMfrFileName.Name = "txtUpgradeMfrFileName";
            this.txtUpgradeMfrFileName.ReadOnly = true;
            this.txtUpgradeMfrFileName.Size = new System.Drawing.Size(687, 28);
            this.txtUpgradeMfrFileName.TabIndex = 31;
            // 
            // txtUpgradeMatrixFileName
            // 
            this.txtUpgradeMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeMatrixFileName.Location = new System.Drawing.Point(173, 123);
            this.txtUpgradeMatrixFileName.Name = "txtUpgradeMatrixFileName";
            this.txtUpgradeMatrixFileName.ReadOnly = true;
            this.txtUpgradeMatrixFileName.Size = new System.Drawing.Size(687, 28);
            this.txtUpgradeMatrixFileName.TabIndex = 30;
            // 
            // txtUpgradeCodeFileName
            // 
            this.txtUpgradeCodeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeCodeFileName.Location = new System.Drawing.Point(173, 84);
            this.txtUpgradeCodeFileName.Name = "txtUpgradeCodeFileName";
            this.txtUpgradeCodeFileName.ReadOnly = true;
            this.txtUpgradeCodeFileName.Size = new System.Drawing.Size(687, 28);
            this.txtUpgradeCodeFileName.TabIndex = 29;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(8, 123);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(153, 25);
            this.label8.TabIndex = 28;
            this.label8.Text = "Matrix Data File:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(8, 89);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(102, 25);
            this.label7.TabIndex = 27;
            this.label7.Text = "Code File:";
            // 
            // btnUpgradeLoad
            // 
            this.btnUpgradeLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpgradeLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpgradeLoad.Location = new System.Drawing.Point(7, 9);
            this.btnUpgradeLoad.Name = "btnUpgradeLoad";
            this.btnUpgradeLoad.Size = new System.Drawing.Size(176, 68);
            this.btnUpgradeLoad.TabIndex = 22;
            this.btnUpgradeLoad.Text = "Load Files";
            this.btnUpgradeLoad.UseVisualStyleBackColor = true;
            this.btnUpgradeLoad.Click += new System.EventHandler(this.btnUpgradeLoad_Click);
            // 
            // lblUpgradeProgramCounter
            // 
            this.lblUpgradeProgramCounter.AutoSize = true;
            this.lblUpgradeProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeProgramCounter.Location = new System.Drawing.Point(722, 34);
            this.lblUpgradeProgramCounter.Name = "lblUpgradeProgramCounter";
            this.lblUpgradeProgramCounter.Size = new System.Drawing.Size(24, 25);
            this.lblUpgradeProgramCounter.TabIndex = 26;
            this.lblUpgradeProgramCounter.Text = "0";
            // 
            // btnUpgradeProgram
            // 
            this.btnUpgradeProgram.BackColor = System.Drawing.SystemColors.Control;
            this.btnUpgradeProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpgradeProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpgradeProgram.Location = new System.Drawing.Point(193, 9);
            this.btnUpgradeProgram.Name = "btnUpgradeProgram";
            this.btnUpgradeProgram.Size = new System.Drawing.Size(269, 68);
            this.btnUpgradeProgram.TabIndex = 21;
            this.btnUpgradeProgram.Text = "Program && Verify";
            this.btnUpgradeProgram.UseVisualStyleBackColor = false;
            this.btnUpgradeProgram.Click += new System.EventHandler(this.btnUpgradeProgram_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(492, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(177, 25);
            this.label4.TabIndex = 25;
            this.label4.Text = "ProgramCounter:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(8, 156);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(128, 25);
            this.label5.TabIndex = 24;
            this.label5.Text = "Mfr Data File:";
            // 
            // lblUpgradeCodeChecksum
            // 
            this.lblUpgradeCodeChecksum.AutoSize = true;
            this.lblUpgradeCodeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeCodeChecksum.Location = new System.Drawing.Point(868, 90);
            this.lblUpgradeCodeChecksum.Name = "lblUpgradeCodeChecksum";
            this.lblUpgradeCodeChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblUpgradeCodeChecksum.TabIndex = 23;
            this.lblUpgradeCodeChecksum.Text = "0x00000";
            // 
            // tpgSerialUpdater
            // 
            this.tpgSerialUpdater.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgSerialUpdater.Controls.Add(this.label20);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialUpgradeFileName);
            this.tpgSerialUpdater.Controls.Add(this.label11);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialUpgradeChecksum);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialI2cSlaveAddress);
            this.tpgSerialUpdater.Controls.Add(this.label6);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialPortName);
            this.tpgSerialUpdater.Controls.Add(this.label1);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialMfrChecksum);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialMatrixChecksum);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialMfrFileName);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialMatrixFileName);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialCodeFileName);
            this.tpgSerialUpdater.Controls.Add(this.label9);
            this.tpgSerialUpdater.Controls.Add(this.label10);
            this.tpgSerialUpdater.Controls.Add(this.btnSerialLoadFiles);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialProgramCounter);
            this.tpgSerialUpdater.Controls.Add(this.btnSerialProgram);
            this.tpgSerialUpdater.Controls.Add(this.label12);
            this.tpgSerialUpdater.Controls.Add(this.label13);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialCodeChecksum);
            this.tpgSerialUpdater.Location = new System.Drawing.Point(4, 28);
            this.tpgSerialUpdater.Name = "tpgSerialUpdater";
            this.tpgSerialUpdater.Padding = new System.Windows.Forms.Padding(3);
            this.tpgSerialUpdater.Size = new System.Drawing.Size(1014, 291);
            this.tpgSerialUpdater.TabIndex = 2;
            this.tpgSerialUpdater.Text = "Serial Updater";
            this.tpgSerialUpdater.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(8, 251);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(762, 25);
            this.label20.TabIndex = 54;
            this.label20.Text = "Hotkeys: <F4> Load   <F5>  Program && Verify   <F6> Verify   <F7> Save  <F3> Setti" +
    "ng";
            // 
            // txtSerialUpgradeFileName
            // 
            this.txtSerialUpgradeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialUpgradeFileName.Location = new System.Drawing.Point(173, 85);
            this.txtSerialUpgradeFileName.Name = "txtSerialUpgradeFileName";
            this.txtSerialUpgradeFileName.ReadOnly = true;
            this.txtSerialUpgradeFileName.Size = new System.Drawing.Size(687, 28);
            this.txtSerialUpgradeFileName.TabIndex = 53;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(8, 89);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(129, 25);
            this.label11.TabIndex = 52;
            this.label11.Text = "Upgrade File:";
            // 
            // lblSerialUpgradeChecksum
            // 
            this.lblSerialUpgradeChecksum.AutoSize = true;
            this.lblSerialUpgradeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialUpgradeChecksum.Location = new System.Drawing.Point(868, 91);
            this.lblSerialUpgradeChecksum.Name = "lblSerialUpgradeChecksum";
            this.lblSerialUpgradeChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblSerialUpgradeChecksum.TabIndex = 51;
            this.lblSerialUpgradeChecksum.Text = "0x00000";
            // 
            // txtSerialI2cSlaveAddress
            // 
            this.txtSerialI2cSlaveAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialI2cSlaveAddress.Location = new System.Drawing.Point(890, 44);
            this.txtSerialI2cSlaveAddress.Name = "txtSerialI2cSlaveAddress";
            this.txtSerialI2cSlaveAddress.ReadOnly = true;
            this.txtSerialI2cSlaveAddress.Size = new System.Drawing.Size(68, 28);
            this.txtSerialI2cSlaveAddress.TabIndex = 50;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(717, 49);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(182, 25);
            this.label6.TabIndex = 49;
            this.label6.Text = "I2C Slave Address:";
            // 
            // txtSerialPortName
            // 
            this.txtSerialPortName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialPortName.Location = new System.Drawing.Point(557, 44);
            this.txtSerialPortName.Name = "txtSerialPortName";
            this.txtSerialPortName.ReadOnly = true;
            this.txtSerialPortName.Size = new System.Drawing.Size(151, 28);
            this.txtSerialPortName.TabIndex = 48;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(492, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 25);
            this.label1.TabIndex = 47;
            this.label1.Text = "Port:";
            // 
            // lblSerialMfrChecksum
            // 
            this.lblSerialMfrChecksum.AutoSize = true;
            this.lblSerialMfrChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialMfrChecksum.Location = new System.Drawing.Point(868, 207);
            this.lblSerialMfrChecksum.Name = "lblSerialMfrChecksum";
            this.lblSerialMfrChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblSerialMfrChecksum.TabIndex = 46;
            this.lblSerialMfrChecksum.Text = "0x00000";
            // 
            // lblSerialMatrixChecksum
            // 
            this.lblSerialMatrixChecksum.AutoSize = true;
            this.lblSerialMatrixChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialMatrixChecksum.Location = new System.Drawing.Point(868, 168);
            this.lblSerialMatrixChecksum.Name = "lblSerialMatrixChecksum";
            this.lblSerialMatrixChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblSerialMatrixChecksum.TabIndex = 45;
            this.lblSerialMatrixChecksum.Text = "0x00000";
            // 
            // txtSerialMfrFileName
            // 
            this.txtSerialMfrFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialMfrFileName.Location = new System.Drawing.Point(173, 202);
            this.txtSerialMfrFileName.Name = "txtSerialMfrFileName";
            this.txtSerialMfrFileName.ReadOnly = true;
            this.txtSerialMfrFileName.Size = new System.Drawing.Size(687, 28);
            this.txtSerialMfrFileName.TabIndex = 44;
            // 
            // txtSerialMatrixFileName
            // 
            this.txtSerialMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialMatrixFileName.Location = new System.Drawing.Point(173, 163);
            this.txtSerialMatrixFileName.Name = "txtSerialMatrixFileName";
            this.txtSerialMatrixFileName.ReadOnly = true;
            this.txtSerialMatrixFileName.Size = new System.Drawing.Size(687, 28);
            this.txtSerialMatrixFileName.TabIndex = 43;
            // 
            // txtSerialCodeFileName
            // 
            this.txtSerialCodeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialCodeFileName.Location = new System.Drawing.Point(173, 123);
            this.txtSerialCodeFileName.Name = "txtSerialCodeFileName";
            this.txtSerialCodeFileName.ReadOnly = true;
            this.txtSerialCodeFileName.Size = new System.Drawing.Size(687, 28);
            this.txtSerialCodeFileName.TabIndex = 42;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(8, 163);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(153, 25);
            this.label9.TabIndex = 41;
            this.label9.Text = "Matrix Data File:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(8, 128);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(102, 25);
            this.label10.TabIndex = 40;
            this.label10.Text = "Code File:";
            // 
            // btnSerialLoadFiles
            // 
            this.btnSerialLoadFiles.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSerialLoadFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSerialLoadFiles.Location = new System.Drawing.Point(7, 9);
            this.btnSerialLoadFiles.Name = "btnSerialLoadFiles";
            this.btnSerialLoadFiles.Size = new System.Drawing.Size(176, 68);
            this.btnSerialLoadFiles.TabIndex = 35;
            this.btnSerialLoadFiles.Text = "Load Files";
            this.btnSerialLoadFiles.UseVisualStyleBackColor = true;
            this.btnSerialLoadFiles.Click += new System.EventHandler(this.btnSerialLoadFiles_Click);
            // 
            // lblSerialProgramCounter
            // 
            this.lblSerialProgramCounter.AutoSize = true;
            this.lblSerialProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialProgramCounter.Location = new System.Drawing.Point(750, 9);
            this.lblSerialProgramCounter.Name = "lblSerialProgramCounter";
            this.lblSerialProgramCounter.Size = new System.Drawing.Size(24, 25);
            this.lblSerialProgramCounter.TabIndex = 39;
            this.lblSerialProgramCounter.Text = "0";
            // 
            // btnSerialProgram
            // 
            this.btnSerialProgram.BackColor = System.Drawing.SystemColors.Control;
            this.btnSerialProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSerialProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSerialProgram.Location = new System.Drawing.Point(193, 9);
            this.btnSerialProgram.Name = "btnSerialProgram";
            this.btnSerialProgram.Size = new System.Drawing.Size(269, 68);
            this.btnSerialProgram.TabIndex = 34;
            this.btnSerialProgram.Text = "Program && Verify";
            this.btnSerialProgram.UseVisualStyleBackColor = false;
            this.btnSerialProgram.Click += new System.EventHandler(this.btnSerialProgram_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(492, 9);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(177, 25);
            this.label12.TabIndex = 38;
            this.label12.Text = "ProgramCounter:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(8, 196);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(128, 25);
            this.label13.TabIndex = 37;
            this.label13.Text = "Mfr Data File:";
            // 
            // lblSerialCodeChecksum
            // 
            this.lblSerialCodeChecksum.AutoSize = true;
            this.lblSerialCodeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialCodeChecksum.Location = new System.Drawing.Point(868, 129);
            this.lblSerialCodeChecksum.Name = "lblSerialCodeChecksum";
            this.lblSerialCodeChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblSerialCodeChecksum.TabIndex = 36;
            this.lblSerialCodeChecksum.Text = "0x00000";
            // 
            // tpgPs2Updater
            // 
            this.tpgPs2Updater.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgPs2Updater.Controls.Add(this.label21);
            this.tpgPs2Updater.Controls.Add(this.lblPs2MfrChecksum);
            this.tpgPs2Updater.Controls.Add(this.lblPs2MatrixChecksum);
            this.tpgPs2Updater.Controls.Add(this.txtPs2MfrFileName);
            this.tpgPs2Updater.Controls.Add(this.txtPs2MatrixFileName);
            this.tpgPs2Updater.Controls.Add(this.txtPs2CodeFileName);
            this.tpgPs2Updater.Controls.Add(this.label15);
            this.tpgPs2Updater.Controls.Add(this.label16);
            this.tpgPs2Updater.Controls.Add(this.btnPs2LoadFiles);
            this.tpgPs2Updater.Controls.Add(this.lblPs2ProgramCounter);
            this.tpgPs2Updater.Controls.Add(this.btnPs2Program);
            this.tpgPs2Updater.Controls.Add(this.label18);
            this.tpgPs2Updater.Controls.Add(this.label19);
            this.tpgPs2Updater.Controls.Add(this.lblPs2CodeChecksum);
            this.tpgPs2Updater.Location = new System.Drawing.Point(4, 28);
            this.tpgPs2Updater.Name = "tpgPs2Updater";
            this.tpgPs2Updater.Padding = new System.Windows.Forms.Padding(3);
            this.tpgPs2Updater.Size = new System.Drawing.Size(1014, 291);
            this.tpgPs2Updater.TabIndex = 3;
            this.tpgPs2Updater.Text = "PS/2 Updater";
            this.tpgPs2Updater.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point(8, 251);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(639, 25);
            this.label21.TabIndex = 47;
            this.label21.Text = "Hotkeys: <F4> Load   <F5>  Program && Verify   <F6> Verify   <F7> Save";
            // 
            // lblPs2MfrChecksum
            // 
            this.lblPs2MfrChecksum.AutoSize = true;
            this.lblPs2MfrChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPs2MfrChecksum.Location = new System.Drawing.Point(869, 167);
            this.lblPs2MfrChecksum.Name = "lblPs2MfrChecksum";
            this.lblPs2MfrChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblPs2MfrChecksum.TabIndex = 46;
            this.lblPs2MfrChecksum.Text = "0x00000";
            // 
            // lblPs2MatrixChecksum
            // 
            this.lblPs2MatrixChecksum.AutoSize = true;
            this.lblPs2MatrixChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPs2MatrixChecksum.Location = new System.Drawing.Point(869, 128);
            this.lblPs2MatrixChecksum.Name = "lblPs2MatrixChecksum";
            this.lblPs2MatrixChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblPs2MatrixChecksum.TabIndex = 45;
            this.lblPs2MatrixChecksum.Text = "0x00000";
            this.lblPs2MatrixChecksum.Visible = false;
            // 
            // txtPs2MfrFileName
            // 
            this.txtPs2MfrFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPs2MfrFileName.Location = new System.Drawing.Point(173, 162);
            this.txtPs2MfrFileName.Name = "txtPs2MfrFileName";
            this.txtPs2MfrFileName.ReadOnly = true;
            this.txtPs2MfrFileName.Size = new System.Drawing.Size(687, 28);
            this.txtPs2MfrFileName.TabIndex = 44;
            // 
            // txtPs2MatrixFileName
            // 
            this.txtPs2MatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPs2MatrixFileName.Location = new System.Drawing.Point(173, 123);
            this.txtPs2MatrixFileName.Name = "txtPs2MatrixFileName";
            this.txtPs2MatrixFileName.ReadOnly = true;
            this.txtPs2MatrixFileName.Size = new System.Drawing.Size(687, 28);
            this.txtPs2MatrixFileName.TabIndex = 43;
            this.txtPs2MatrixFileName.Visible = false;
            // 
            // txtPs2CodeFileName
            // 
            this.txtPs2CodeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPs2CodeFileName.Location = new System.Drawing.Point(173, 85);
            this.txtPs2CodeFileName.Name = "txtPs2CodeFileName";
            this.txtPs2CodeFileName.ReadOnly = true;
            this.txtPs2CodeFileName.Size = new System.Drawing.Size(687, 28);
            this.txtPs2CodeFileName.TabIndex = 42;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(8, 123);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(153, 25);
            this.label15.TabIndex = 41;
            this.label15.Text = "Matrix Data File:";
            this.label15.Visible = false;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(8, 89);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(102, 25);
            this.label16.TabIndex = 40;
            this.label16.Text = "Code File:";
            // 
            // btnPs2LoadFiles
            // 
            this.btnPs2LoadFiles.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPs2LoadFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPs2LoadFiles.Location = new System.Drawing.Point(7, 10);
            this.btnPs2LoadFiles.Name = "btnPs2LoadFiles";
            this.btnPs2LoadFiles.Size = new System.Drawing.Size(176, 67);
            this.btnPs2LoadFiles.TabIndex = 35;
            this.btnPs2LoadFiles.Text = "Load Files";
            this.btnPs2LoadFiles.UseVisualStyleBackColor = true;
            this.btnPs2LoadFiles.Click += new System.EventHandler(this.btnPs2LoadFiles_Click);
            // 
            // lblPs2ProgramCounter
            // 
            this.lblPs2ProgramCounter.AutoSize = true;
            this.lblPs2ProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPs2ProgramCounter.Location = new System.Drawing.Point(722, 34);
            this.lblPs2ProgramCounter.Name = "lblPs2ProgramCounter";
            this.lblPs2ProgramCounter.Size = new System.Drawing.Size(24, 25);
            this.lblPs2ProgramCounter.TabIndex = 39;
            this.lblPs2ProgramCounter.Text = "0";
            // 
            // btnPs2Program
            // 
            this.btnPs2Program.BackColor = System.Drawing.SystemColors.Control;
            this.btnPs2Program.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPs2Program.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPs2Program.Location = new System.Drawing.Point(194, 10);
            this.btnPs2Program.Name = "btnPs2Program";
            this.btnPs2Program.Size = new System.Drawing.Size(268, 67);
            this.btnPs2Program.TabIndex = 34;
            this.btnPs2Program.Text = "Program && Verify";
            this.btnPs2Program.UseVisualStyleBackColor = false;
            this.btnPs2Program.Click += new System.EventHandler(this.btnPs2Program_Click);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(492, 34);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(177, 25);
            this.label18.TabIndex = 38;
            this.label18.Text = "ProgramCounter:";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(8, 156);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(128, 25);
            this.label19.TabIndex = 37;
            this.label19.Text = "Mfr Data File:";
            // 
            // lblPs2CodeChecksum
            // 
            this.lblPs2CodeChecksum.AutoSize = true;
            this.lblPs2CodeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPs2CodeChecksum.Location = new System.Drawing.Point(869, 91);
            this.lblPs2CodeChecksum.Name = "lblPs2CodeChecksum";
            this.lblPs2CodeChecksum.Size = new System.Drawing.Size(95, 25);
            this.lblPs2CodeChecksum.TabIndex = 36;
            this.lblPs2CodeChecksum.Text = "0x00000";
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(10, 23);
            this.ClientSize = new System.Drawing.Size(1749, 719);
            this.Controls.Add(this.tabFunction);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lstResults);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(21, 28);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Rentarel FlexMatrix Programmer V1.0";
            this.Closed += new System.EventHandler(this.frmMain_Closed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.frmMain_Layout);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabFunction.ResumeLayout(false);
            this.tpgMatrixData.ResumeLayout(false);
            this.tpgMatrixData.PerformLayout();
            this.tpgUpgrade.ResumeLayout(false);
            this.tpgUpgrade.PerformLayout();
            this.tpgSerialUpdater.ResumeLayout(false);
            this.tpgSerialUpdater.PerformLayout();
            this.tpgPs2Updater.ResumeLayout(false);
            this.tpgPs2Updater.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
