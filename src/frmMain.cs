/*
 * Runs the main window of a chip programmer: menu items, buttons and function keys on four tab
 * pages drive four device helpers (Programmer, Bootloader, SerialUpdater and Ps2Updater) through
 * load, program and verify, verify, and save-from-chip actions. Each action handler selects its
 * tab, looks for the device, asks for files when none are loaded, runs the operation and writes an
 * OK or FAILED line to the results list through Common. The serial and PS/2 paths open a port
 * before the device search and close it afterwards. The helpers and file dialogs are created once
 * per form, so chosen files and settings carry over from one action to the next. Most handlers
 * catch errors and show them through DisplayException instead of rethrowing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GenericHid
{
    internal partial class frmMain
    {
        /// <summary>
        /// Set to this form in frmMain_Load, after the logo dialog closes.
        /// </summary>
        internal System.Windows.Forms.Form frmMy;
        /// <summary>
        /// Splash dialog shown modally during frmMain_Load, before the main form is shown.
        /// </summary>
        private frmLogo fLogo;
        /// <summary>
        /// Path shared by the matrix-data load and save handlers and reused as scratch by the three
        /// save-to-files handlers, so a save can change what the next matrix save dialog offers.
        /// </summary>
        private string file_name;
        /// <summary>
        /// Helper for the Matrix Data tab; Shutdown also closes communications through its
        /// Commander when the form closes.
        /// </summary>
        private Programmer MyProgrammer = new Programmer();
        private Bootloader MyBootloader = new Bootloader();
        private SerialUpdater MySerialUpdater = new SerialUpdater();
        private Ps2Updater MyPs2Updater = new Ps2Updater();
        /// <summary>
        /// Dialogs are kept for the form's lifetime and refilled from the helper before each
        /// ShowDialog, so reopening one shows the files chosen last time.
        /// </summary>
        private frmUpgradeSetFiles MyUpgradeSetFilesForm = new frmUpgradeSetFiles();
        private frmSerialSetFiles MySerialSetFilesForm = new frmSerialSetFiles();
        private frmSerialSettings MySerialSettingsForm = new frmSerialSettings();
        /// <summary>
        /// The PS/2 tab reuses the USB file dialog type as a separate instance, set to hide the
        /// matrix data entry in Ps2LoadFilesToolStripMenuItem_Click.
        /// </summary>
        private frmUpgradeSetFiles MyPs2SetFilesForm = new frmUpgradeSetFiles();
        /// <summary>
        /// Selects what AccessForm does with the text it receives.
        /// </summary>
        public enum FormActions
        {
            /// <summary>
            /// Adds a new line and selects it, which scrolls the list to it.
            /// </summary>
            AddItemToListBoxNextLine,
            /// <summary>
            /// Appends to the last line instead of starting a new one.
            /// </summary>
            AddItemToListBoxSameLine,
            ScrollToBottomOfListBox
        }
        /// <summary>
        /// Signature matches AccessForm, so Invoke can run AccessForm on the form's own thread.
        /// </summary>
        private delegate void MarshalDataToForm(FormActions action, string textToAdd);

        public frmMain()
        {
            // Builds every control, menu and event hookup from the designer part before the form
            // is used.
            InitializeComponent();
        }

        /// <summary>
        /// Applies one list-box change. Errors are shown in a message box and then rethrown, so a
        /// caller going through MyMarshalDataToForm also gets the exception.
        /// </summary>
        public void AccessForm(FormActions action, string formText)
        {
            try
            {
                switch (action)
                {
                    case FormActions.AddItemToListBoxNextLine:
                        lstResults.Items.Add(formText);
                        // Selecting the newest item keeps it in view as lines pile up.
                        lstResults.SelectedIndex = lstResults.Items.Count - 1;
                        break;

                    case FormActions.AddItemToListBoxSameLine:

                        // With an empty list there is no line to append to, so the text starts the
                        // first line. For example, last line "Program" plus " OK" becomes "Program
                        // OK".
                        if (lstResults.Items.Count > 0)
                            lstResults.Items[lstResults.Items.Count - 1] = lstResults.Items[lstResults.Items.Count - 1]?.ToString() + formText;
                        else
                            lstResults.Items.Add(formText);

                        break;

                    case FormActions.ScrollToBottomOfListBox:
                        // Guarded so an empty list is left alone rather than given an index of -1.
                        if (lstResults.Items.Count >= 1)
                            lstResults.SelectedIndex = lstResults.Items.Count - 1;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Shows the error, then rethrows so the caller still sees it.
                DisplayException(Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Runs AccessForm through Control.Invoke, which executes it on the thread that owns the
        /// form's window and waits until it is done. Callers on a worker thread therefore block
        /// until the list box has been updated.
        /// </summary>
        public void MyMarshalDataToForm(FormActions action, string textToDisplay)
        {
            try
            {
                //  Define an array of two Objects: the first is the ListBox action, determined by the parent
                //  sub and passed through here to the form. The second is the text to display in the listbox.
                object[] args = new object[2] { action, textToDisplay };

                //  Instantiate the delegate. It points to AccessForm in this form.
                MarshalDataToForm caller = new MarshalDataToForm(this.AccessForm);

                // Execute the callback method using the Invoke method of the underlying Control class.
                //  The Invoke method takes care of marshal-ling the data between threads for you and
                //  forces the marshal-ling to use the thread that owns the underlying window handle.
                Invoke(caller, args);
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Only writes debug output for the three device-change events it knows. No helper state
        /// changes here, so a plugged or unplugged device is found again only when the next action
        /// calls FindDevice.
        /// </summary>
        internal void OnDeviceChange(System.Windows.Forms.Message m)
        {
            Debug.WriteLine("WM_DEVICECHANGE");

            try
            {
                // Identify whether this is device removal or arrival.
                //---------------------------------------------------

                if (m.WParam.ToInt32() == Constants.DBT_DEVICEARRIVAL)
                {
                    //A device has been attached.
                    Debug.WriteLine("A device has been attached.");
                }
                else
                {
                    // The checks are nested else branches, so at most one message is logged per
                    // event.
                    if (m.WParam.ToInt32() == Constants.DBT_DEVICEREMOVECOMPLETE)
                    {
                        //A device has been removed.
                        Debug.WriteLine("A device has been removed.");
                    }
                    else
                    {
                        if (m.WParam.ToInt32() == Constants.DBT_DEVNODES_CHANGED)
                        {
                            Debug.WriteLine("A device node has been added or removed.");

                            // The Automatic Program check box is hidden and checked in the
                            // designer, and this branch does nothing with it.
                            if (chkAutoincrement.Checked)
                            {
                            }
                        }
                    }
                }
                // Runs for every WM_DEVICECHANGE, including ones that match none of the three
                // events.
                ScrollToBottomOfListBox();
            }
            catch (Exception ex)
            {
                // Error is shown but not rethrown, so WndProc goes on to the base handler.
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        private void frmMain_Closed(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                // Closing the form closes the matrix Programmer's communication channel.
                Shutdown();
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the title, shows the splash, then shows the form and runs Startup. Any error is
        /// shown and swallowed, so a failure here leaves the form running without Startup.
        /// </summary>
        private void frmMain_Load(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                // set version to application title
                int n = System.Windows.Forms.Application.ProductVersion.IndexOf(".");
                n = System.Windows.Forms.Application.ProductVersion.IndexOf(".", n + 1);
                Text = System.Windows.Forms.Application.ProductName + " " + String.Format("{0}", System.Windows.Forms.Application.ProductVersion.Substring(0, n));

                fLogo = new frmLogo();
                // ShowDialog blocks, so the main form appears only after the splash is closed.
                fLogo.ShowDialog();

                frmMy = this;
                // The form is shown before Startup so the welcome line goes into a visible list.
                Show();
                Startup();
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        private void InitializeDisplay()
        {
            try
            {
                // First line of the results list; ScrollToBottomOfListBox keeps the first four
                // lines when it trims.
                Common.DisplayResultNextLine("Welcome to use FlexMatrix products. One chip for everything!", false);
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Selects the last line to scroll it into view, then trims the list once it holds more
        /// than 1000 lines.
        /// </summary>
        private void ScrollToBottomOfListBox()
        {
            try
            {
                int i = 0;

                // With an empty list this sets -1, which clears the selection rather than failing.
                lstResults.SelectedIndex = lstResults.Items.Count - 1;

                // keep the list box from getting too full.
                if (lstResults.Items.Count > 1000)
                {
                    i = 1;

                    while (i <= 500)
                    {
                        lstResults.Items.RemoveAt(4);
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

        private void Shutdown()
        {
            try
            {
                MyProgrammer.Commander.CloseCommunications();
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

        private void Startup()
        {
            try
            {
                // Common.frm is set before InitializeDisplay writes the first line through Common.
                Common.frm = this;
                InitializeDisplay();
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

        ~frmMain()
        {
        }

        /// <summary>
        /// Hooks the window procedure to see WM_DEVICECHANGE, which has no Windows Forms event.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                if (m.Msg == Constants.WM_DEVICECHANGE)
                {
                    // WM_DEVICECHANGE can be sent for reasons not use in this application.
                    // OnDeviceChange logs the messages but does not take any  action.
                    OnDeviceChange(m);
                }

                // Called for every message, including device changes, so the default window
                // handling still runs.
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Static, so it can be called without a form instance. It shows a modal box naming the
        /// module and the method that threw, then writes the same text to the debug output.
        /// </summary>
        internal static void DisplayException(String moduleName, Exception e)
        {
            String message = null;
            String caption = null;

            // Create the message string.
            message = "Exception: " + e.Message + "\r\n" + "Module: " + moduleName + "\r\n"
                      + "Method: " + e.TargetSite.Name;

            // Create the caption string.
            caption = "Unexpected Exception";

            // Display the message box.
            _ = MessageBox.Show(message, caption, MessageBoxButtons.OK);

            Debug.Write(message); // give message a method
        }

        /// <summary>
        /// The big Program button and the menu item share one handler.
        /// </summary>
        private void btnProgram_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            programToolStripMenuItem_Click(eventSender, eventArgs);
        }

        private void exitToolStripMenuItem_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            Close();
        }

        /// <summary>
        /// Asks for a .bin file and loads it into MyProgrammer. The name and checksum boxes are
        /// filled only when data was loaded; a load that yields no data clears the name and shows a
        /// checksum of 0x0.
        /// </summary>
        private void loadFileToolStripMenuItem1_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                tabFunction.SelectedTab = tpgMatrixData;

                // Cleared so the dialog does not open with an old name.
                openFileDialog1.FileName = "";
                openFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";

                // On Cancel nothing changes, which programToolStripMenuItem_Click and
                // verifyToolStripMenuItem_Click rely on when they see LoadedDataSize still 0.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    file_name = openFileDialog1.FileName;
                    MyProgrammer.Load(file_name);

                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        txtMatrixFileName.Text = "";
                        lblLoadedBufferChecksum.Text = "0x0";
                    }
                    else
                    {
                        txtMatrixFileName.Text = file_name;
                        // Shown in upper-case hex with no padding, so a checksum of 6699 reads
                        // 0x1A2B.
                        lblLoadedBufferChecksum.Text = "0x" + MyProgrammer.LoadedChecksum.ToString("X");
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failed load the box and file_name are both cleared, so the next save
                // dialog opens without a name.
                txtMatrixFileName.Text = file_name = "";
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Reads the chip's matrix data and writes it to a chosen file. Without a detected device
        /// the method does nothing and prints no line.
        /// </summary>
        private void saveToFileToolStripMenuItem1_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                tabFunction.SelectedTab = tpgMatrixData;

                MyProgrammer.FindDevice();

                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    // The save dialog opens with the last loaded or saved name.
                    saveFileDialog1.FileName = file_name;
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";

                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;

                        // The file is written only after the chip read succeeds, so a failed read
                        // leaves any existing file untouched. A file that cannot be written fails too.
                        if (MyProgrammer.Read() && MyProgrammer.Save(file_name))
                        {
                            Common.DisplayResultNextLine("Save --- OK", false);
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Programs the loaded matrix data and shows the program counter. The button is disabled
        /// during the run and enabled again after the try block on every path, because the catch
        /// does not rethrow.
        /// </summary>
        private void programToolStripMenuItem_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                cmdProgram.Enabled = false;
                tabFunction.SelectedTab = tpgMatrixData;

                // FindDevice runs first, so the file dialog appears only when a device is present.
                MyProgrammer.FindDevice();

                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        // With nothing loaded the user is asked for a file; the check below runs
                        // again because the dialog may have been cancelled or may have loaded no
                        // data.
                        loadFileToolStripMenuItem1_Click(eventSender, eventArgs);
                    }

                    if (MyProgrammer.LoadedDataSize != 0)
                    {
                        if (MyProgrammer.Program())
                            Common.DisplayResultNextLine("Program --- OK (" + MyProgrammer.ProgramCounter.ToString() + ")", false);
                        else
                            Common.DisplayResultNextLine("Program --- FAILED (" + MyProgrammer.ProgramCounter.ToString() + ")", false);
                        // The counter label is updated whether programming passed or failed.
                        lblProgramCounter.Text = MyProgrammer.ProgramCounter.ToString();
                    }
                    Common.FlushMouseMessages();
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
            cmdProgram.Enabled = true;
        }

        private void aboutToolStripMenuItem_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            // The about box is modal and a new instance is made each time.
            Form AboutForm = new AboutBox();
            AboutForm.ShowDialog();
        }

        private void cmdLoad_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            loadFileToolStripMenuItem1_Click(eventSender, eventArgs);
        }

        /// <summary>
        /// Compares the chip with the loaded data, loading a file first if needed; the device check
        /// comes before any file prompt.
        /// </summary>
        private void verifyToolStripMenuItem_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            try
            {
                tabFunction.SelectedTab = tpgMatrixData;
                MyProgrammer.FindDevice();

                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        //  show the open file dialog to have the user select a file to load
                        loadFileToolStripMenuItem1_Click(eventSender, eventArgs);
                    }

                    if (MyProgrammer.LoadedDataSize != 0)
                    {
                        // The meaning of the true argument is set inside Programmer.Verify.
                        if (MyProgrammer.Verify(true))
                            Common.DisplayResultNextLine("Verification --- OK", false);
                        else
                            Common.DisplayResultNextLine("Verification --- FAILED", false);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for dialogs such as the file open and
        /// save boxes.
        /// </summary>
        [STAThread]
        internal static void Main()
        {
            // Runs the message loop until this form closes.
            Application.Run(new frmMain());
        }
        private static frmMain transDefaultFormFrmMain;

        /// <summary>
        /// Created on first get and returned unchanged afterwards. It is a separate instance from
        /// the one Main passes to Application.Run.
        /// </summary>
        internal static frmMain TransDefaultFormFrmMain
        {
            get
            {
                if (transDefaultFormFrmMain is null)
                {
                    transDefaultFormFrmMain = new frmMain();
                }

                return transDefaultFormFrmMain;
            }
        }

        /// <summary>
        /// Lets the user choose code, password, manufacturer and matrix files for the USB updater,
        /// then loads them and shows each name with its checksum.
        /// </summary>
        private void UpgradeSetFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;

                MyUpgradeSetFilesForm.CodeFileName = MyBootloader.CodeFileName;
                MyUpgradeSetFilesForm.MfrDataFileName = MyBootloader.MfrDataFileName;
                MyUpgradeSetFilesForm.MatrixDataFileName = MyBootloader.MatrixDataFileName;
                // The dialog is prefilled with the bootloader's current choices, so OK with no
                // edits reloads the same files.
                MyUpgradeSetFilesForm.CodeFilePassword = MyBootloader.CodeFilePassword;

                if (MyUpgradeSetFilesForm.ShowDialog() == DialogResult.OK)
                {
                    // SetFiles must come before Load so that Load reads the newly chosen files.
                    MyBootloader.SetFiles(MyUpgradeSetFilesForm.CodeFileName, MyUpgradeSetFilesForm.CodeFilePassword, MyUpgradeSetFilesForm.MfrDataFileName, MyUpgradeSetFilesForm.MatrixDataFileName);
                    MyBootloader.Load();
                    txtUpgradeCodeFileName.Text = MyBootloader.CodeFileName;
                    txtUpgradeMatrixFileName.Text = MyBootloader.MatrixDataFileName;
                    txtUpgradeMfrFileName.Text = MyBootloader.MfrDataFileName;
                    lblUpgradeCodeChecksum.Text = "0x" + MyBootloader.LoadedCodeChecksum.ToString("X");
                    lblUpgradeMatrixChecksum.Text = "0x" + MyBootloader.LoadedMatrixDataChecksum.ToString("X");
                    lblUpgradeMfrChecksum.Text = "0x" + MyBootloader.LoadedMfrDataChecksum.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Program and verify over USB. Files are asked for first, then the device is searched. The
        /// button is enabled again on both the normal and the error path.
        /// </summary>
        private void UpgradeProgramVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                btnUpgradeProgram.Enabled = false;

                tabFunction.SelectedTab = tpgUpgrade;

                // Checked again after the prompt, since the user may have cancelled the file
                // dialog.
                if (!MyBootloader.AreFilesSelected())
                {
                    UpgradeSetFilesToolStripMenuItem_Click(sender, e);
                }

                if (MyBootloader.AreFilesSelected())
                {
                    MyBootloader.FindDevice();
                    if (MyBootloader.Commander.myDeviceDetected)
                    {
                        // The false argument is passed on to Bootloader.Program, which sets its
                        // meaning.
                        if (MyBootloader.Program(false))
                            Common.DisplayResultNextLine("Program --- OK (" + MyBootloader.ProgramCounter.ToString() + ")", false);
                        else
                            Common.DisplayResultNextLine("Program --- FAILED (" + MyBootloader.ProgramCounter.ToString() + ")", false);
                        lblUpgradeProgramCounter.Text = MyBootloader.ProgramCounter.ToString();
                    }
                }
                Common.FlushMouseMessages();
                btnUpgradeProgram.Enabled = true;
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                btnUpgradeProgram.Enabled = true;
            }
        }

        /// <summary>
        /// The menu action never includes the code file; only the Ctrl+F12 key in ProcessCmdKey
        /// passes saveCode true with a password.
        /// </summary>
        private void UpgradeSaveToFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpgradeSave(false, "");
        }

        /// <summary>
        /// Reads the chip over USB and saves it as a set of files that share one base name. The
        /// base comes from the chosen name with its extension and any known suffix removed, so
        /// choosing an existing part file recreates the whole set.
        /// </summary>
        private void UpgradeSave(bool saveCode, string password)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;

                MyBootloader.FindDevice();

                if (MyBootloader.Commander.myDeviceDetected)
                {
                    saveFileDialog1.Title = "Save Files";
                    saveFileDialog1.FileName = "";
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";

                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;
                        // Only the file's own name, from index nameStart on, is cut below, so a folder
                        // whose name holds a dot or a part suffix is kept whole.
                        int nameStart = file_name.Length - Path.GetFileName(file_name).Length;

                        // The extension is dropped only when the dot is after the name's first
                        // character. A name that starts with a dot is kept whole.
                        int p = file_name.LastIndexOf(".");
                        // Example: "C:\out.v2\Board_MfrData.bin" becomes "C:\out.v2\Board_MfrData"
                        // here. The dot in the folder name lies before nameStart and is ignored.
                        if (p > nameStart)
                            file_name = file_name.Substring(0, p);

                        // The searches start at nameStart, so only the file's own name is cut. The
                        // first suffix found in the order _Code, _MfrData, _MatrixData wins. In
                        // the example, _MfrData is found and the base becomes "C:\out.v2\Board".
                        p = file_name.IndexOf("_Code", nameStart);
                        if (p < 0)
                            p = file_name.IndexOf("_MfrData", nameStart);
                        if (p < 0)
                            p = file_name.IndexOf("_MatrixData", nameStart);

                        if (p >= 0)
                            file_name = file_name.Substring(0, p);

                        // The arguments tell Read whether to include the code area. No file is
                        // written if the read fails.
                        if (MyBootloader.Read(true, saveCode))
                        {
                            bool saved;
                            // With saveCode false, empty code and password values are passed so
                            // only the two data files are written.
                            if (saveCode)
                                saved = MyBootloader.Save(file_name + "_Code.bin", password, file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            else
                                saved = MyBootloader.Save("", "", file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            Common.DisplayResultNextLine(saved ? "Save --- OK" : "Save --- FAILED", false);
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }
        /// <summary>
        /// Verify over USB. Unlike program, the device search comes first, so without a device no
        /// file prompt appears.
        /// </summary>
        private void UpgradeVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;

                MyBootloader.FindDevice();

                if (MyBootloader.Commander.myDeviceDetected)
                {
                    if (!MyBootloader.AreFilesSelected())
                    {
                        //  show the open file dialog to have the user select a file to load
                        UpgradeSetFilesToolStripMenuItem_Click(sender, e);
                    }

                    if (MyBootloader.AreFilesSelected())
                    {
                        // The two flags are passed on to Bootloader.Verify, which sets their
                        // meaning.
                        if (MyBootloader.Verify(true, false))
                            Common.DisplayResultNextLine("Verification --- OK", false);
                        else
                            Common.DisplayResultNextLine("Verification --- FAILED", false);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        private void btnUpgradeLoad_Click(object sender, EventArgs e)
        {
            UpgradeSetFilesToolStripMenuItem_Click(sender, e);
        }

        private void btnUpgradeProgram_Click(object sender, EventArgs e)
        {
            UpgradeProgramVerifyToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Function keys act on the tab that is selected: F4 load, F5 program and verify, F6
        /// verify, F7 save, and F3 settings on the serial tab only. Returning true marks the key as
        /// handled, so the focused control never sees it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (tabFunction.SelectedIndex)
            {
                case 0: // Matrix Programmer
                    // keyData holds the modifiers too, so Ctrl+F4 or Alt+F4 match none of these
                    // cases. Alt+F4 therefore reaches base.ProcessCmdKey and closes the form as
                    // usual.
                    switch (keyData)
                    {
                        case Keys.F4:
                            // Null sender and arguments are fine because these handlers only pass
                            // them on to other handlers.
                            loadFileToolStripMenuItem1_Click(null, null);
                            return true;
                        case Keys.F5:
                            programToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F6:
                            verifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F7:
                            saveToFileToolStripMenuItem1_Click(null, null);
                            return true;
                    }
                    break;
                case 1: // USB Matrix Updater
                    switch (keyData)
                    {
                        case Keys.F4:
                            UpgradeSetFilesToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F5:
                            UpgradeProgramVerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F6:
                            UpgradeVerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F7:
                            UpgradeSaveToFilesToolStripMenuItem_Click(null, null);
                            return true;
                    }
                    break;
                case 2:  // Serial Matrix Updater
                    switch (keyData)
                    {
                        case Keys.F3:
                            SerialSettingsToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F4:
                            SerialLoadFilesToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F5:
                            SerialProgramVerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F6:
                            SerialVerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F7:
                            SerialSaveFromICToFilesToolStripMenuItem_Click(null, null);
                            return true;
                    }
                    break;
                case 3:  // PS/2 Matrix Updater
                    switch (keyData)
                    {

                        case Keys.F4:
                            Ps2LoadFilesToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F5:
                            Ps2ProgramVerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F6:
                            Ps2VerifyToolStripMenuItem_Click(null, null);
                            return true;
                        case Keys.F7:
                            Ps2SaveFromICToFilesToolStripMenuItem_Click(null, null);
                            return true;
                    }
                    break;
            }

            // The Ctrl function keys work on any tab and have no menu entries. Ctrl+F12, F11 and
            // F10 save including the code file for USB, serial and PS/2, each after a password is
            // entered. Ctrl+F9 and F8 encrypt or decrypt a file.
            if (keyData == (Keys.Control | Keys.F12))
            {
                frmInputPassword frm = new frmInputPassword();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    UpgradeSave(true, frm.Password);
                }
                // Handled even when the password dialog is cancelled, so the key is not passed on.
                return true;
            }
            if (keyData == (Keys.Control | Keys.F11))
            {
                frmInputPassword frm = new frmInputPassword();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    SerialSave(true, frm.Password);
                }
                return true;
            }
            if (keyData == (Keys.Control | Keys.F10))
            {
                frmInputPassword frm = new frmInputPassword();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    Ps2Save(true, frm.Password);
                }
                return true;
            }
            if (keyData == (Keys.Control | Keys.F9))
            {
                ConvertFilePlainToEncrypt();
                return true;
            }
            if (keyData == (Keys.Control | Keys.F8))
            {
                ConvertFileEncryptToPlain();
                return true;
            }

            // Any other key gets the default handling, including menu shortcuts.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Chooses and loads the serial updater's files. A port name must be set first: the
        /// settings dialog opens if it is empty, and the method stops if it is still empty
        /// afterwards.
        /// </summary>
        private void SerialLoadFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    SerialSettingsToolStripMenuItem_Click(null, null);

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    return;

                MySerialSetFilesForm.CodeFileName = MySerialUpdater.CodeFileName;
                MySerialSetFilesForm.UpgradeFileName = MySerialUpdater.UpgradeFileName;
                MySerialSetFilesForm.MfrDataFileName = MySerialUpdater.MfrDataFileName;
                MySerialSetFilesForm.MatrixDataFileName = MySerialUpdater.MatrixDataFileName;
                MySerialSetFilesForm.CodeFilePassword = MySerialUpdater.CodeFilePassword;

                if (MySerialSetFilesForm.ShowDialog() == DialogResult.OK)
                {
                    // Serial uses one more file than USB: an upgrade file, loaded and shown with
                    // its own checksum.
                    MySerialUpdater.SetFiles(MySerialSetFilesForm.CodeFileName, MySerialSetFilesForm.UpgradeFileName, MySerialSetFilesForm.CodeFilePassword, MySerialSetFilesForm.MfrDataFileName, MySerialSetFilesForm.MatrixDataFileName);
                    MySerialUpdater.Load();
                    txtSerialCodeFileName.Text = MySerialUpdater.CodeFileName;
                    txtSerialUpgradeFileName.Text = MySerialUpdater.UpgradeFileName;
                    txtSerialMatrixFileName.Text = MySerialUpdater.MatrixDataFileName;
                    txtSerialMfrFileName.Text = MySerialUpdater.MfrDataFileName;
                    lblSerialCodeChecksum.Text = "0x" + MySerialUpdater.LoadedCodeChecksum.ToString("X");
                    lblSerialUpgradeChecksum.Text = "0x" + MySerialUpdater.LoadedUpgradeChecksum.ToString("X");
                    lblSerialMatrixChecksum.Text = "0x" + MySerialUpdater.LoadedMatrixDataChecksum.ToString("X");
                    lblSerialMfrChecksum.Text = "0x" + MySerialUpdater.LoadedMfrDataChecksum.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        private void btnSerialLoadFiles_Click(object sender, EventArgs e)
        {
            SerialLoadFilesToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Program and verify over the serial port. The port is opened only after settings and
        /// files are in place, and it is closed on the normal path and again in the catch.
        /// </summary>
        private void SerialProgramVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                btnSerialProgram.Enabled = false;

                tabFunction.SelectedTab = tpgSerialUpdater;

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    SerialSettingsToolStripMenuItem_Click(null, null);

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                {
                    // The early return must re-enable the button itself, because the enable at the
                    // end is skipped.
                    btnSerialProgram.Enabled = true;
                    return;
                }

                if (!MySerialUpdater.AreFilesSelected())
                {
                    SerialLoadFilesToolStripMenuItem_Click(sender, e);
                }

                if (MySerialUpdater.AreFilesSelected())
                {
                    // The port is opened before FindDevice, which needs the link to be open.
                    MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                    MySerialUpdater.FindDevice();
                    if (MySerialUpdater.Commander.myDeviceDetected)
                    {
                        if (MySerialUpdater.Program(false))
                            Common.DisplayResultNextLine("Program --- OK (" + SerialUpdater.ProgramCounter.ToString() + ")", false);
                        else
                            Common.DisplayResultNextLine("Program --- FAILED (" + SerialUpdater.ProgramCounter.ToString() + ")", false);
                        // ProgramCounter is read through the type name, so it is a static member
                        // of SerialUpdater rather than of MySerialUpdater.
                        lblSerialProgramCounter.Text = SerialUpdater.ProgramCounter.ToString();
                    }
                    // Closed whether or not a device answered.
                    MySerialUpdater.Commander.CloseComPort();
                }
                Common.FlushMouseMessages();
                btnSerialProgram.Enabled = true;
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                btnSerialProgram.Enabled = true;
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        private void btnSerialProgram_Click(object sender, EventArgs e)
        {
            SerialProgramVerifyToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Verify over the serial port, with the same port and file checks as program, then the
        /// device search.
        /// </summary>
        private void SerialVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    SerialSettingsToolStripMenuItem_Click(null, null);

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    return;

                if (!MySerialUpdater.AreFilesSelected())
                {
                    SerialLoadFilesToolStripMenuItem_Click(sender, e);
                }

                if (MySerialUpdater.AreFilesSelected())
                {
                    MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                    MySerialUpdater.FindDevice();
                    if (MySerialUpdater.Commander.myDeviceDetected)
                    {
                        if (MySerialUpdater.Verify(true, false))
                            Common.DisplayResultNextLine("Verification --- OK", false);
                        else
                            Common.DisplayResultNextLine("Verification --- FAILED", false);
                    }
                    MySerialUpdater.Commander.CloseComPort();
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        private void SerialSaveFromICToFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SerialSave(false, "");
        }

        /// <summary>
        /// Serial version of UpgradeSave: same base-name trimming, plus the _Upgrade suffix and a
        /// fifth file when the code is saved. Because the port is opened before the dialog, it
        /// stays open while the user picks a name.
        /// </summary>
        private void SerialSave(bool saveCode, string password)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    SerialSettingsToolStripMenuItem_Click(null, null);

                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName))
                    return;

                MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                MySerialUpdater.FindDevice();

                if (MySerialUpdater.Commander.myDeviceDetected)
                {
                    saveFileDialog1.Title = "Save Files";
                    saveFileDialog1.FileName = "";
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";

                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;
                        int nameStart = file_name.Length - Path.GetFileName(file_name).Length;

                        int p = file_name.LastIndexOf(".");
                        if (p > nameStart)
                            file_name = file_name.Substring(0, p);

                        // _Upgrade is looked for after _Code, so choosing "X_Upgrade.bin" also
                        // gives the base "X".
                        p = file_name.IndexOf("_Code", nameStart);
                        if (p < 0)
                            p = file_name.IndexOf("_Upgrade", nameStart);
                        if (p < 0)
                            p = file_name.IndexOf("_MfrData", nameStart);
                        if (p < 0)
                            p = file_name.IndexOf("_MatrixData", nameStart);

                        if (p >= 0) 
                            file_name = file_name.Substring(0, p);

                        if (MySerialUpdater.Read(true, saveCode))
                        {
                            // With saveCode true, five files are written: code, upgrade,
                            // manufacturer data and matrix data, with the password going to Save.
                            // Otherwise only the two data files are written.
                            if (saveCode)
                                MySerialUpdater.Save(file_name + "_Code.bin", file_name + "_Upgrade.bin", password, file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            else
                                MySerialUpdater.Save("", "", "", file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            Common.DisplayResultNextLine("Save --- OK", false);
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED", false);
                        }
                    }
                }
                // Also reached when no device was found, so the port is always closed on the
                // normal path.
                MySerialUpdater.Commander.CloseComPort();
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        /// <summary>
        /// Edits port, I2C slave address and protocol, prefilled from the updater. On OK they are
        /// stored and the port and address boxes are updated.
        /// </summary>
        private void SerialSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;

                MySerialSettingsForm.ComPortName = MySerialUpdater.ComPortName;
                MySerialSettingsForm.I2cSlaveAddress = MySerialUpdater.I2cSlaveAddress;
                MySerialSettingsForm.Protocol = MySerialUpdater.Protocol;

                if (MySerialSettingsForm.ShowDialog() == DialogResult.OK)
                {
                    MySerialUpdater.SetSettings(MySerialSettingsForm.ComPortName, MySerialSettingsForm.I2cSlaveAddress, MySerialSettingsForm.Protocol);
                    txtSerialPortName.Text = MySerialUpdater.ComPortName;
                    // The address is shown in upper-case hex with no prefix; for example 80 shows
                    // as "50".
                    txtSerialI2cSlaveAddress.Text = MySerialUpdater.I2cSlaveAddress.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Chooses the PS/2 code and manufacturer files. The matrix field is hidden and not
        /// prefilled, and the boxes update only when Load returns true.
        /// </summary>
        private void Ps2LoadFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgPs2Updater;

                MyPs2SetFilesForm.CodeFileName = MyPs2Updater.CodeFileName;
                MyPs2SetFilesForm.MfrDataFileName = MyPs2Updater.MfrDataFileName;
                MyPs2SetFilesForm.CodeFilePassword = MyPs2Updater.CodeFilePassword;
                MyPs2SetFilesForm.NoMatrixData = true;

                if (MyPs2SetFilesForm.ShowDialog() == DialogResult.OK)
                {
                    MyPs2Updater.SetFiles(MyPs2SetFilesForm.CodeFileName, MyPs2SetFilesForm.CodeFilePassword, MyPs2SetFilesForm.MfrDataFileName, MyPs2SetFilesForm.MatrixDataFileName);
                    if (MyPs2Updater.Load())
                    {
                        txtPs2CodeFileName.Text = MyPs2Updater.CodeFileName;
                        txtPs2MatrixFileName.Text = MyPs2Updater.MatrixDataFileName;
                        txtPs2MfrFileName.Text = MyPs2Updater.MfrDataFileName;
                        lblPs2CodeChecksum.Text = "0x" + MyPs2Updater.LoadedCodeChecksum.ToString("X");
                        lblPs2MatrixChecksum.Text = "0x" + MyPs2Updater.LoadedMatrixDataChecksum.ToString("X");
                        lblPs2MfrChecksum.Text = "0x" + MyPs2Updater.LoadedMfrDataChecksum.ToString("X");
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Program and verify over PS/2. The port is opened without a name, and the method goes on
        /// only if a port device and then the target are both found. The port is closed after the
        /// try block on every path, even after an error.
        /// </summary>
        private void Ps2ProgramVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                btnPs2Program.Enabled = false;
                tabFunction.SelectedTab = tpgPs2Updater;

                if (!MyPs2Updater.AreFilesSelected())
                {
                    Ps2LoadFilesToolStripMenuItem_Click(sender, e);
                }

                if (MyPs2Updater.AreFilesSelected())
                {
                    // Opened after the file prompt, so the dialog does not hold the port open.
                    MyPs2Updater.Commander.OpenComPort();
                    
                    if (MyPs2Updater.Commander.myComPortDeviceDetected)
                    {
                        MyPs2Updater.FindDevice();
                        if (MyPs2Updater.Commander.myDeviceDetected)
                        {
                            if (MyPs2Updater.Program(false))
                                Common.DisplayResultNextLine("Program --- OK (" + MyPs2Updater.ProgramCounter.ToString() + ")", false);
                            else
                                Common.DisplayResultNextLine("Program --- FAILED (" + MyPs2Updater.ProgramCounter.ToString() + ")", false);
                            lblPs2ProgramCounter.Text = MyPs2Updater.ProgramCounter.ToString();
                            // CmdEnable is sent after a programming run, whether it passed or
                            // failed, and before the port is closed below.
                            MyPs2Updater.Commander.CmdEnable();
                        }
                    }
                }
                Common.FlushMouseMessages();
                btnPs2Program.Enabled = true;
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                btnPs2Program.Enabled = true;
            }
            MyPs2Updater.Commander.CloseComPort();
        }

        /// <summary>
        /// Verify over PS/2. Here the port is opened and the device found before any file prompt,
        /// so the port stays open while the dialog is shown.
        /// </summary>
        private void Ps2VerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgPs2Updater;

                MyPs2Updater.Commander.OpenComPort();

                if (MyPs2Updater.Commander.myComPortDeviceDetected)
                {
                    MyPs2Updater.FindDevice();
                    if (MyPs2Updater.Commander.myDeviceDetected)
                    {
                        if (!MyPs2Updater.AreFilesSelected())
                        {
                            Ps2LoadFilesToolStripMenuItem_Click(sender, e);
                        }

                        if (MyPs2Updater.AreFilesSelected())
                        {
                            if (MyPs2Updater.Verify(true, false))
                                Common.DisplayResultNextLine("Verification --- OK", false);
                            else
                                Common.DisplayResultNextLine("Verification --- FAILED", false);
                        }
                    }
                    // Sent whenever the port device answered, even if the target was not found.
                    MyPs2Updater.Commander.CmdEnable();
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
            MyPs2Updater.Commander.CloseComPort();
        }

        private void Ps2SaveFromICToFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Ps2Save(false, "");
        }

        /// <summary>
        /// PS/2 version of the save: same base-name trimming, but only the code and manufacturer
        /// files are written and the matrix file name is passed empty.
        /// </summary>
        private void Ps2Save(bool saveCode, string password)
        {
            try
            {
                tabFunction.SelectedTab = tpgPs2Updater;

                MyPs2Updater.Commander.OpenComPort();

                if (MyPs2Updater.Commander.myComPortDeviceDetected)
                {
                    MyPs2Updater.FindDevice();
                    if (MyPs2Updater.Commander.myDeviceDetected)
                    {
                        saveFileDialog1.Title = "Save Files";
                        saveFileDialog1.FileName = "";
                        saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";

                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            file_name = saveFileDialog1.FileName;
                            int nameStart = file_name.Length - Path.GetFileName(file_name).Length;

                            int p = file_name.LastIndexOf(".");
                            if (p > nameStart)
                                file_name = file_name.Substring(0, p);

                            p = file_name.IndexOf("_Code", nameStart);
                            if (p < 0)
                                p = file_name.IndexOf("_MfrData", nameStart);
                            if (p < 0)
                                p = file_name.IndexOf("_MatrixData", nameStart);

                            if (p >= 0)
                                file_name = file_name.Substring(0, p);

                            if (MyPs2Updater.Read(true, saveCode))
                            {
                                // With saveCode true the code file is written under the password;
                                // otherwise only _MfrData.bin is written.
                                if (saveCode)
                                    MyPs2Updater.Save(file_name + "_Code.bin", password, file_name + "_MfrData.bin", "");
                                else
                                    MyPs2Updater.Save("", "", file_name + "_MfrData.bin", "");
                                Common.DisplayResultNextLine("Save --- OK", false);
                            }
                            else
                            {
                                Common.DisplayResultNextLine("Save --- FAILED", false);
                            }
                        }
                        // Sent after a found device even when the save dialog was cancelled.
                        MyPs2Updater.Commander.CmdEnable();
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
            // After the try block, so the port is closed even when an error was shown.
            MyPs2Updater.Commander.CloseComPort();
        }

        private void btnPs2LoadFiles_Click(object sender, EventArgs e)
        {
            Ps2LoadFilesToolStripMenuItem_Click(sender, e);
        }

        private void btnPs2Program_Click(object sender, EventArgs e)
        {
            Ps2ProgramVerifyToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Reads a whole file, encrypts it with a typed password and writes the result to a second
        /// chosen file. Cancelling any of the three dialogs stops without writing.
        /// </summary>
        private void ConvertFilePlainToEncrypt()
        {
            try
            {
                openFileDialog1.Title = "Select a plain binary file";
                openFileDialog1.FileName = "";
                openFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileStream fileHandle;
                    fileHandle = File.OpenRead(openFileDialog1.FileName);
                    BinaryReader reader = new BinaryReader(fileHandle);
                    // The buffer is sized from the stream length. The cast to int limits the read
                    // to files under 2 GB.
                    byte[] source = new byte[fileHandle.Length];
                    reader.ReadBytes((int)fileHandle.Length).CopyTo(source, 0);
                    // The input is closed before the password prompt, so the same file can be
                    // picked as the output.
                    fileHandle.Close();
                    Common.DisplayResultNextLine("Load file: " + openFileDialog1.FileName + " Size = " + source.Length, false);

                    frmInputPassword frm = new frmInputPassword();
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        byte[] destination = new byte[source.Length];
                        Buffer.BlockCopy(source, 0, destination, 0, source.Length);
                        // Encrypt returns its own array, which replaces the copy; its length is
                        // what is written and reported.
                        destination = EncDec.Encrypt(destination, frm.Password);
                        saveFileDialog1.Title = "Save Encrypted File";
                        saveFileDialog1.FileName = "";
                        saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            // File.Create replaces any existing file with the same name.
                            FileStream fileHandle1 = File.Create(saveFileDialog1.FileName);
                            BinaryWriter write = new BinaryWriter(fileHandle1);
                            write.Write(destination);
                            fileHandle1.Close();
                            Common.DisplayResultNextLine("Save file: " + saveFileDialog1.FileName + " Size = " + destination.Length, false);
                            Common.DisplayResultNextLine("Convert File --- OK", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Reverse of ConvertFilePlainToEncrypt: reads a file, decrypts it with a typed password
        /// and writes the result to a chosen file.
        /// </summary>
        private void ConvertFileEncryptToPlain()
        {
            try
            {
                openFileDialog1.Title = "Select a encrypted binary file";
                openFileDialog1.FileName = "";
                openFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileStream fileHandle;
                    fileHandle = File.OpenRead(openFileDialog1.FileName);
                    BinaryReader reader = new BinaryReader(fileHandle);
                    byte[] source = new byte[fileHandle.Length];
                    reader.ReadBytes((int)fileHandle.Length).CopyTo(source, 0);
                    fileHandle.Close();
                    Common.DisplayResultNextLine("Load file: " + openFileDialog1.FileName + " Size = " + source.Length, false);

                    frmInputPassword frm = new frmInputPassword();
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        byte[] destination = new byte[source.Length];
                        Buffer.BlockCopy(source, 0, destination, 0, destination.Length);
                        // Decrypt is given source, and its result replaces destination, so the
                        // output length is whatever Decrypt returns.
                        destination = EncDec.Decrypt(source, frm.Password);
                        saveFileDialog1.Title = "Save Plain File";
                        saveFileDialog1.FileName = "";
                        saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            FileStream fileHandle1 = File.Create(saveFileDialog1.FileName);
                            BinaryWriter write = new BinaryWriter(fileHandle1);
                            write.Write(destination);
                            fileHandle1.Close();
                            Common.DisplayResultNextLine("Save file: " + saveFileDialog1.FileName + " Size = " + destination.Length, false);
                            Common.DisplayResultNextLine("Convert File --- OK", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
            }
        }

        /// <summary>
        /// Keeps the form large enough for the tabs and logo, pins the logo to the right edge and
        /// stretches the results list to fill the rest. The list's left offset x serves as the
        /// margin everywhere.
        /// </summary>
        private void frmMain_Layout(object sender, LayoutEventArgs e)
        {
            int x = lstResults.Location.X;
            // With the designer sizes (x = 10, logo 220 wide, tabs 1022 by 323, list top 378) the
            // minimum is 220 + 1022 + 30 = 1272 wide and 378 + 161 + 20 = 559 high, using integer
            // division for half the tab height.
            int minWidth = pictureBox1.Width + tabFunction.Width + x * 3;
            int minHeight = lstResults.Top + tabFunction.Height / 2 + x * 2;
            MinimumSize = new Size(minWidth, minHeight);
            pictureBox1.Left = ClientSize.Width - x - pictureBox1.Width;

            // Leaves one margin on each side and below the list.
            lstResults.Size = new Size(ClientSize.Width - x * 2, ClientSize.Height - lstResults.Top - x);
        }
    }
}
