/*
 * Integration tests that start an external adapter program on a pseudo-terminal in the test's
 * folder and drive SerialUpdater the way the window does. Loaded writes and loads the files;
 * OnDevice opens the port, finds the device, runs one job and always closes the port. The adapter
 * process is shared state: the constructor starts it, Restart replaces it with a run under one
 * environment switch, and Dispose kills it. The tests check the returned result and the report
 * text, including exact sizes and addresses.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    /// <summary>
    /// Serial Updater jobs as the window runs them (open the port, find the device, act, close),
    /// against the SK6100 adapter stand-in (stubs/sk6100.c) on a pty, started afresh with a new
    /// flash for each test. Its SMBus chip 0x5295 sits at 0x2C, its HID-over-I2C chip 0x5294 at 0x2A.
    /// </summary>
    public class SerialTests : WorkingFolderTest
    {
        /// <summary>
        /// I2C addresses of the two chips the adapter answers for; ProtocolOf maps each one to its
        /// boot protocol.
        /// </summary>
        private const byte SmbusChip = 0x2C, HidChip = 0x2A;
        private const string Password = "pw";
        private readonly string port;
        /// <summary>
        /// Not readonly, because Restart replaces it with a new process.
        /// </summary>
        private Process adapter;

        public SerialTests()
        {
            // The adapter creates its link at this path inside the test folder, and the same path
            // is the port name given to SerialUpdater.
            port = Path.Combine(folder, "ttySK6100");
            adapter = Start(null);
        }

        /// <summary>Starts the stand-in, with one of its switches (README) when given, e.g. "SK6100_NO_APP=1".</summary>
        private Process Start(string setting)
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sk6100"), port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["SK6100_FLASH_DIR"] = folder;
            // Splits the switch at '=' into a name and a value and sets it only in the child
            // process's environment.
            if (setting != null) start.EnvironmentVariables[setting.Split('=')[0]] = setting.Split('=')[1];
            Process process = Process.Start(start);
            // Blocking on the first output line ensures the port exists before any test opens it.
            process.StandardOutput.ReadLine(); // the pty path, printed once the link is there
            return process;
        }

        private void Stop()
        {
            // Kill, then WaitForExit, so the old process is gone before a new one uses the same
            // port path.
            adapter.Kill();
            adapter.WaitForExit();
            adapter.Dispose();
        }

        private void Restart(string setting)
        {
            Stop();
            adapter = Start(setting);
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
        }

        private static SkCommunicationProtocol ProtocolOf(byte chip)
        {
            return chip == SmbusChip ? SkCommunicationProtocol.SMBUS_BOOT : SkCommunicationProtocol.HID_OVER_I2C_BOOT;
        }

        private static byte[] Bytes(int size, int seed)
        {
            var data = new byte[size];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>Writes the files (code and upgrade encrypted) and loads them as Load Files does.</summary>
        private SerialUpdater Loaded(byte address, SkCommunicationProtocol protocol, byte[] code, byte[] upgrade, byte[] mfr, byte[] matrix)
        {
            var updater = new SerialUpdater();
            updater.SetSettings(port, address, protocol);
            if (code != null) File.WriteAllBytes("code.bin", EncDec.Encrypt(code, Password));
            if (upgrade != null) File.WriteAllBytes("upgrade.bin", EncDec.Encrypt(upgrade, Password));
            if (mfr != null) File.WriteAllBytes("mfr.bin", mfr);
            if (matrix != null) File.WriteAllBytes("matrix.bin", matrix);
            // A null array means that file is not given: nothing is written and an empty name is
            // passed, so the updater runs without that file.
            updater.SetFiles(code == null ? "" : "code.bin", upgrade == null ? "" : "upgrade.bin", Password,
                mfr == null ? "" : "mfr.bin", matrix == null ? "" : "matrix.bin");
            Assert.True(updater.Load());
            return updater;
        }

        /// <summary>Opens the port, finds the device, runs the job and closes the port.</summary>
        private static bool OnDevice(SerialUpdater updater, Func<bool> job)
        {
            updater.Commander.OpenComPort(updater.ComPortName);
            try
            {
                // && short-circuits, so the job runs only when FindDevice succeeds.
                return updater.FindDevice() && job();
            }
            finally
            {
                // Closes the port even when FindDevice, the job or an assertion inside the job
                // throws.
                updater.Commander.CloseComPort();
            }
        }

        private void ProgramVerifyAndSave(byte address, SkCommunicationProtocol protocol, int codeSize, int upgradeSize, int mfrSize, int matrixSize)
        {
            byte[] code = Bytes(codeSize, 1), upgrade = Bytes(upgradeSize, 2), mfr = Bytes(mfrSize, 3), matrix = Bytes(matrixSize, 4);
            SerialUpdater updater = Loaded(address, protocol, code, upgrade, mfr, matrix);

            Assert.True(OnDevice(updater, () => updater.Program(false)), Report());
            // ProgramCounter is read from the class, not the instance; the test expects 1 after
            // this single successful Program call.
            Assert.Equal(1, SerialUpdater.ProgramCounter);
            Assert.True(OnDevice(updater, () => updater.Verify(true, false)), Report());

            // Read and then Save write all four areas back. Code and upgrade are saved encrypted
            // with Password, so they are decrypted before being compared with the original bytes.
            Assert.True(OnDevice(updater, () => updater.Read(true, true) && updater.Save("s_Code.bin", "s_Upgrade.bin", Password, "s_MfrData.bin", "s_MatrixData.bin")), Report());
            Assert.Equal(code, EncDec.Decrypt(File.ReadAllBytes("s_Code.bin"), Password));
            Assert.Equal(upgrade, EncDec.Decrypt(File.ReadAllBytes("s_Upgrade.bin"), Password));
            Assert.Equal(mfr, File.ReadAllBytes("s_MfrData.bin"));
            Assert.Equal(matrix, File.ReadAllBytes("s_MatrixData.bin"));
        }

        [Fact]
        public void SmbusChipIsProgrammedVerifiedAndSaved()
        {
            ProgramVerifyAndSave(SmbusChip, SkCommunicationProtocol.SMBUS_BOOT, 0x2000, 0x1000, 0x20, 0xA00);
        }

        [Fact]
        public void HidOverI2cChipIsProgrammedVerifiedAndSaved()
        {
            ProgramVerifyAndSave(HidChip, SkCommunicationProtocol.HID_OVER_I2C_BOOT, 0x1000, 0x800, 0x40, 0x400);
        }

        [Fact]
        public void ACodeFileOfTheWrongSizeIsRefusedAndTheChipGoesBackToItsApplication()
        {
            // 0x1001 bytes is one more than the chip's 0x1000 code area, which gives the 4097 vs
            // 4096 message.
            SerialUpdater updater = Loaded(HidChip, SkCommunicationProtocol.HID_OVER_I2C_BOOT, Bytes(0x1001, 1), null, null, null);

            Assert.False(OnDevice(updater, () => updater.Program(false)));

            string report = Report();
            Assert.Contains("Code File: Size is not matched. LoadedBufferSize = 4097 vs Target Size = 4096", report);
            Assert.DoesNotContain("programmed", report);
            // The report must end with the AppCode line, showing the chip is back in its
            // application after the refusal.
            Assert.EndsWith("AppType = AppCode", report);
        }

        [Fact]
        public void AMatrixFileOfTheWrongSizeIsRefusedWithTheSettingAreaSize()
        {
            // 0x9FF is 2559 bytes, against the 2560-byte (0xA00) area that the report gives as the
            // target size.
            SerialUpdater updater = Loaded(SmbusChip, SkCommunicationProtocol.SMBUS_BOOT, null, null, null, Bytes(0x9FF, 1));

            Assert.False(OnDevice(updater, () => updater.Program(false)));
            Assert.Contains("Matrix Data File: Size is not matched. LoadedBufferSize = 2559 vs Target Size = 2560", Report());
        }

        // With the mfr area inside the setting page, only the mfr bytes are left out of the check.
        [Theory]
        [InlineData(null, 0x123)]
        [InlineData("SK6100_MFR_IN_SETTING=1", 0x40)]
        public void VerifyReportsTheFirstByteThatDiffersFromTheChip(string setting, int changed)
        {
            if (setting != null) Restart(setting);
            byte[] matrix = Bytes(0xA00, 4);
            // The mfr file is given only in the row that places the mfr area inside the setting
            // page.
            SerialUpdater updater = Loaded(SmbusChip, SkCommunicationProtocol.SMBUS_BOOT, null, null, setting == null ? null : Bytes(0x20, 3), matrix);
            Assert.True(OnDevice(updater, () => updater.Program(false)), Report());

            // Flips one bit at the offset under test. The file is rewritten and loaded again so
            // that Verify compares the changed buffer with the programmed chip.
            matrix[changed] ^= 0x40;
            File.WriteAllBytes("matrix.bin", matrix);
            Assert.True(updater.Load());

            Assert.False(OnDevice(updater, () => updater.Verify(true, false)));
            // The reported address equals the changed offset in hex, for example "at address
            // 0x123".
            Assert.Contains("Matrix Data File: not matched at address 0x" + changed.ToString("X"), Report());
        }

        [Theory]
        [InlineData(null, SmbusChip, 0x2000)]                    // matrix area outside the code
        [InlineData("SK6100_SMBUS_PART=5291", SmbusChip, 0x38FF)] // the chip stores a checksum in the code
        public void ACodeFileAloneIsProgrammedAndVerified(string setting, byte chip, int codeSize)
        {
            if (setting != null) Restart(setting);
            SerialUpdater updater = Loaded(chip, ProtocolOf(chip), Bytes(codeSize, 1), null, null, null);

            Assert.True(OnDevice(updater, () => updater.Program(false)), Report());
            Assert.EndsWith("AppType = AppCode", Report());
            Assert.True(OnDevice(updater, () => updater.Verify(true, false)), Report());
        }

        [Theory]
        [InlineData("SK6100_FAIL=C4", SmbusChip, "Device is not found.")]           // flash reads
        [InlineData("SK6100_FAIL=86", HidChip, "Device is not found.")]             // flash reads
        [InlineData("SK6100_FAIL=82", HidChip, "Erase Page Failed.")]               // status, polled while erasing
        [InlineData("SK6100_FAIL=8", HidChip, "Code file was programmed with failure.")] // flash data
        [InlineData("SK6100_FAIL=C2", SmbusChip, "Calculate Setting Checksum Failed.")]
        [InlineData("SK6100_NO_APP=1", SmbusChip, "Reset to AppCode failed.")]
        public void AChipThatFailsAStepFailsTheProgramming(string setting, byte chip, string reportLine)
        {
            // Each row restarts the adapter with one switch; the switch values are passed to the
            // adapter as they stand.
            Restart(setting);
            // Uses the code sizes the other tests program successfully, 0x2000 for SMBus and
            // 0x1000 for HID over I2C, so the size itself does not cause the failure.
            SerialUpdater updater = Loaded(chip, ProtocolOf(chip), Bytes(chip == SmbusChip ? 0x2000 : 0x1000, 1), null, null, null);

            Assert.False(OnDevice(updater, () => updater.Program(false)));
            Assert.Contains(reportLine, Report());
        }

        [Fact]
        public void AnAdapterThatDoesNotAnswerLeavesTheDeviceNotFound()
        {
            // SIGSTOP freezes the adapter without ending it, so the port still exists but nothing
            // answers; Stop in Dispose can still kill it.
            Process.Start("kill", "-STOP " + adapter.Id).WaitForExit();
            SerialUpdater updater = Loaded(SmbusChip, SkCommunicationProtocol.SMBUS_BOOT, null, null, Bytes(0x20, 3), null);

            Assert.False(OnDevice(updater, () => updater.Program(false)));
            // Because FindDevice fails, Program never runs, and the not-found line is the last
            // line of the report.
            Assert.EndsWith("Device is not found.", Report());
        }
    }
}
