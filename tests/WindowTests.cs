/*
 * Opens the main form with the GUI flag set, then checks its state once pending messages have run.
 * The first test expects a visible form, no logo, a welcome line and four tabs; the second expects
 * the serial program button to stay enabled after the settings dialog is cancelled. Both tests
 * reset the flag and Common.frm in finally, so later tests run without the GUI.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GenericHid.Tests
{
    /// <summary>
    /// Opens the main window as a window run does (the tests run under Xvfb).
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void TheWindowOpensAfterTheLogoClosesItselfAndWelcomes()
        {
            globals.guiIndicator = true;
            try
            {
                using (frmMain form = new frmMain())
                {
                    // Load shows the modal logo, which closes itself before Show returns.
                    form.Show();
                    // Processes pending messages so the form's state and result list are settled
                    // before the checks.
                    Application.DoEvents();

                    Assert.True(form.Visible);
                    Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmMain);
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is frmLogo);
                    Assert.StartsWith("Welcome", form.lstResults.Items[0].ToString());
                    TabControl tabs = form.Controls.OfType<TabControl>().Single();
                    Assert.Equal(new[] { "Matrix Data", "USB Updater", "Serial Updater", "PS/2 Updater" },
                        tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
                    form.Close();
                }
            }
            finally
            {
                globals.guiIndicator = false;
                // Cleared so a value left in this static field does not reach later tests.
                Common.frm = null;
            }
        }

        [Fact]
        public void SerialProgramWithTheSettingsCancelledLeavesItsButtonEnabled()
        {
            globals.guiIndicator = true;
            try
            {
                using (frmMain form = new frmMain())
                using (Timer cancel = new Timer { Interval = 100 })
                {
                    form.Show();
                    // Index 2 is the Serial Updater tab, third in the order checked above.
                    form.Controls.OfType<TabControl>().Single().SelectedIndex = 2;
                    // No port is set, so the settings dialog opens; the user cancels it.
                    cancel.Tick += (s, e) => Application.OpenForms.OfType<frmSerialSettings>().ToList().ForEach(f => f.Close());
                    // Started before the click, since the click does not return while the dialog
                    // is open; the tick closes it about 100 ms later.
                    cancel.Start();
                    form.btnSerialProgram.PerformClick();

                    Assert.True(form.btnSerialProgram.Enabled);
                    form.Close();
                }
            }
            finally
            {
                globals.guiIndicator = false;
                Common.frm = null;
            }
        }
    }
}
