using System;
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    /// <summary>
    /// The PS/2 Updater jobs on the HID stand-in's SK5210 adapter and its PS/2 keyboard chip
    /// (stubs/hidstub.c), driven as frmMain drives them, each test from a fresh flash file in its
    /// own working folder; each job starts with a new Ps2Updater.
    /// </summary>
    public class Ps2Tests : WorkingFolderTest
    {
        // The chip's application (code) and manufacturer area sizes.
        private const int CodeSize = 2048, MfrSize = 128;

        public Ps2Tests()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_PS2_FLASH", Path.Combine(folder, "ps2.bin"));
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_PS2_FLASH", null);
            Environment.SetEnvironmentVariable("HIDSTUB_NO_PS2", null);
            Environment.SetEnvironmentVariable("HIDSTUB_PS2_BAD_PAGE", null);
            base.Dispose();
        }

        // An encrypted code file and a mfr file, each with the sum of its other bytes in its last
        // two; a wrong byte is added to the one named.
        private static byte[] Files(int codeSize, int seed, out byte[] mfr, string wrong = "")
        {
            Random random = new Random(seed);
            byte[] code = new byte[codeSize];
            mfr = new byte[MfrSize];
            random.NextBytes(code);
            random.NextBytes(mfr);
            foreach (byte[] file in new[] { code, mfr })
            {
                ushort sum = Ps2Updater.CalculateChecksum(file, file.Length);
                file[file.Length - 2] = (byte)sum;
                file[file.Length - 1] = (byte)(sum >> 8);
            }
            if (wrong == "code") code[0]++;
            if (wrong == "mfr") mfr[0]++;
            File.WriteAllBytes("code.bin", EncDec.Encrypt(code, "pw"));
            File.WriteAllBytes("mfr.bin", mfr);
            return code;
        }

        // As frmMain does: open the adapter, find the chip, run the job, enable, close.
        private static bool Job(Func<Ps2Updater, bool> job, bool load = true)
        {
            Ps2Updater updater = new Ps2Updater();
            updater.SetFiles("code.bin", "pw", "mfr.bin", "");
            if (load) Assert.True(updater.Load());
            try
            {
                if (!updater.Commander.OpenComPort()) return false;
                Assert.True(updater.FindDevice());
                bool ok = job(updater);
                Assert.True(updater.Commander.CmdEnable());
                return ok;
            }
            finally
            {
                updater.Commander.CloseComPort();
            }
        }

        [Fact]
        public void ProgramAndVerify()
        {
            Files(CodeSize, 1, out _);

            Assert.True(Job(u => u.Program(false) && u.ProgramCounter == 1));
            Assert.Contains("PartNo = 7106, Version = 10, Revision = 1, AppType = AppCode", Report());
            Assert.True(Job(u => u.Verify(true, false)));
        }

        [Fact]
        public void SaveWithCodeReadsBackWhatWasProgrammed()
        {
            byte[] code = Files(CodeSize, 2, out byte[] mfr);
            Assert.True(Job(u => u.Program(false)));

            // As Ctrl+F10 does, with another password.
            Assert.True(Job(u => u.Read(true, true) && u.Save("x_Code.bin", "pw2", "x_MfrData.bin", ""), false));
            Assert.Equal(mfr, File.ReadAllBytes("x_MfrData.bin"));
            Assert.Equal(code, EncDec.Decrypt(File.ReadAllBytes("x_Code.bin"), "pw2"));
        }

        [Fact]
        public void CodeOfAnotherSizeIsRefused()
        {
            Files(CodeSize / 2, 3, out _);

            Assert.False(Job(u => u.Program(false)));
            Assert.Contains("Code File: Size is not matched. LoadedBufferSize = 1024 vs Target Size = 2048", Report());
        }

        [Fact]
        public void VerifyOfOtherCodeFails()
        {
            Files(CodeSize, 4, out _);

            Assert.False(Job(u => u.Verify(true, false)));
            Assert.Contains("Code File: checksum not matched.", Report());
        }

        // As Program & Verify does after the Load Files dialog: it programs what AreFilesSelected.
        [Theory]
        [InlineData("code", "Load code file failed: wrong checksum.")]
        [InlineData("mfr", "Load Mfr data file failed: wrong checksum.")]
        public void AFileWithAWrongChecksumIsNeitherLoadedNorProgrammed(string wrong, string message)
        {
            Files(CodeSize, 6, out _, wrong);

            Assert.False(Job(u => { u.Load(); return u.AreFilesSelected() && u.Program(false); }, false));
            Assert.Contains(message, Report());
            Assert.DoesNotContain("programmed successfully", Report());
        }

        [Fact]
        public void APartialPageWriteStopsWhenThePageCannotBeRead()
        {
            Files(CodeSize, 7, out _);
            Assert.True(Job(u => u.Program(false)));

            // The first manufacturer page (36) cannot be read, so 8 bytes into it cannot be merged.
            Environment.SetEnvironmentVariable("HIDSTUB_PS2_BAD_PAGE", "36");
            Assert.False(Job(u => u.Commander.ResetToBootCodeIfNeeded() &&
                u.Commander.Write(u.Commander.AppInfo.MfrFlashStartAddr + 8, 8, new byte[8], 0)));
            Environment.SetEnvironmentVariable("HIDSTUB_PS2_BAD_PAGE", null);
            Assert.True(Job(u => u.Verify(true, false)));
        }

        [Fact]
        public void WithNoAdapterNoDeviceIsFoundAndProgramAndReadFail()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_NO_PS2", "1");
            Files(CodeSize, 5, out _);

            Assert.False(Job(u => u.Program(false)));
            Assert.Contains("Comport Device is not found.", Report());

            // Program and Read themselves fail when their own device search finds nothing.
            Ps2Updater updater = new Ps2Updater();
            updater.SetFiles("code.bin", "pw", "mfr.bin", "");
            Assert.True(updater.Load());
            Assert.False(updater.Program(false));
            Assert.False(updater.Read(false, true));
        }
    }
}
