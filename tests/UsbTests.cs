/*
 * Drives the command-line entry point and the programmer, bootloader and USB commander objects
 * against a simulated chip whose flash lives in a file named by an environment variable. Each test
 * then checks exit codes, the report and the bytes read back. Input data comes from seeded random
 * bytes, so every run of a test sees the same data. Environment flags set inside a test pick the
 * chip variant and are cleared in Dispose, before the base class restores the old working folder
 * and deletes this one.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GenericHid.Tests
{
    /// <summary>
    /// The USB jobs on the HID stand-in's simulated SK5211 chip (stubs/hidstub.c), each test from a
    /// fresh flash file in its own working folder. Every batch run starts with new programmer
    /// objects, as a new process would.
    /// </summary>
    public class UsbTests : WorkingFolderTest
    {
        // The chip's area sizes: setting (matrix), manufacturer and application (code).
        private const int MatrixSize = 1024, MfrSize = 128, CodeSize = 10240;

        public UsbTests()
        {
            // Set after the base constructor has made the folder, so the flash file lies inside it
            // and is deleted with it; each test therefore starts with no flash file at all.
            Environment.SetEnvironmentVariable("HIDSTUB_FLASH", Path.Combine(folder, "flash.bin"));
        }

        public override void Dispose()
        {
            // These variables are process-wide, so each is cleared here; otherwise a flag set by
            // one test would reach the tests that follow.
            Environment.SetEnvironmentVariable("HIDSTUB_FLASH", null);
            Environment.SetEnvironmentVariable("HIDSTUB_NO_CHIP", null);
            Environment.SetEnvironmentVariable("HIDSTUB_SETTING_IN_APP", null);
            Environment.SetEnvironmentVariable("HIDSTUB_SK51", null);
            base.Dispose();
        }

        private static byte[] Data(string fileName, int size, int seed)
        {
            byte[] data = new byte[size];
            // The same seed gives the same bytes, so seed 1 always yields the same 1024-byte
            // matrix; a null file name only returns the bytes, for data that is encrypted first or
            // sent directly.
            new Random(seed).NextBytes(data);
            if (fileName != null) File.WriteAllBytes(fileName, data);
            return data;
        }

        private static int Run(params string[] args)
        {
            // Fresh static programmer and bootloader objects before each Main call, so nothing
            // from a previous run carries into the next.
            GenericHid.cMLProgrammer = new Programmer();
            GenericHid.bootloader = new Bootloader();
            return GenericHid.Main(args);
        }

        private static int Code(SkProgrammer.ExecutionErrCode code)
        {
            // Converts the enum to the integer form that the tests compare with Main's exit code.
            return SkProgrammer.ErrValue(code);
        }

        [Fact]
        public void MatrixProgramVerifyAndReadInSeparateRuns()
        {
            byte[] matrix = Data("m.bin", MatrixSize, 1);

            // /P programs, /V verifies and /R reads the matrix, each in its own run, so the data
            // must persist in the flash file between runs.
            Assert.Equal(0, Run("/P", "m.bin"));
            Assert.Contains("Device is found. PartNo = 5211", Report());
            Assert.Equal(0, Run("/V", "m.bin"));
            Assert.Equal(0, Run("/R", "out.bin"));
            Assert.Equal(matrix, File.ReadAllBytes("out.bin"));
        }

        [Fact]
        public void MatrixVerifyOfAChangedFileFails()
        {
            byte[] matrix = Data("m.bin", MatrixSize, 2);
            Assert.Equal(0, Run("/P", "m.bin"));
            // Flipping every bit of one byte after programming makes the file differ from the
            // flash in exactly one place.
            matrix[100] ^= 0xFF;
            File.WriteAllBytes("m.bin", matrix);

            Assert.Equal(Code(SkProgrammer.ExecutionErrCode.verifyMatrixDataBufferNotMatch), Run("/V", "m.bin"));
        }

        [Fact]
        public void MatrixOfAnotherSizeIsRefused()
        {
            Programmer programmer = new Programmer();
            // 1022 bytes: loading still succeeds, and only Program rejects the size.
            Data("m.bin", MatrixSize - 2, 3);

            Assert.True(programmer.Load("m.bin"));
            Assert.False(programmer.Program());
            Assert.Equal(SkProgrammer.ExecutionErrCode.programMatrixDataSizeNotMatched, programmer.ErrCode);
            Assert.Equal(1, programmer.ProgramCounter);
        }

        [Fact]
        public void WithNoChipProgramReportsDeviceNotFound()
        {
            // With this flag the chip is absent, so Main fails with the deviceNotFound value and
            // writes a line to the report.
            Environment.SetEnvironmentVariable("HIDSTUB_NO_CHIP", "1");
            Data("m.bin", MatrixSize, 4);

            Assert.Equal(Code(SkProgrammer.ExecutionErrCode.deviceNotFound), Run("/P", "m.bin"));
            Assert.Contains("Device is not found.", Report());
        }

        [Fact]
        public void UpdaterProgramsCodeMfrAndMatrixThenReadsThemBack()
        {
            byte[] matrix = Data("m.bin", MatrixSize, 5), mfr = Data("mfr.bin", MfrSize, 6), code = Data(null, CodeSize, 7);
            // The code is given as a file encrypted with the password that follows it on the
            // command line; the matrix and manufacturer files are raw.
            File.WriteAllBytes("code.bin", EncDec.Encrypt(code, "pw"));

            Assert.Equal(0, Run("/P", "m.bin", "mfr.bin", "code.bin", "pw"));
            Assert.Equal(0, Run("/V", "m.bin", "mfr.bin", "code.bin", "pw"));
            // With two names /R reads back the matrix and the manufacturer data; the code is
            // checked separately below.
            Assert.Equal(0, Run("/R", "rm.bin", "rmfr.bin"));
            Assert.Equal(matrix, File.ReadAllBytes("rm.bin"));
            Assert.Equal(mfr, File.ReadAllBytes("rmfr.bin"));

            // As Ctrl+F12 does: the code comes back encrypted, equal but for the two bytes in
            // which the chip keeps its checksum, which Verify skips too.
            Bootloader bootloader = new Bootloader();
            Assert.True(bootloader.Read(true, true));
            Assert.True(bootloader.Save("_Code.bin", "pw2", "_MfrData.bin", "_MatrixData.bin"));
            byte[] read = EncDec.Decrypt(File.ReadAllBytes("_Code.bin"), "pw2");
            long at = bootloader.Commander.MyCodeInfo.AppChecksumInAppIndex;
            Assert.Equal(CodeSize, read.Length);
            // Lists every index where decrypted and original code differ, drops the two checksum
            // positions, and requires nothing to remain.
            Assert.Equal(Enumerable.Range(0, CodeSize).Where(i => read[i] != code[i]).Where(i => i != at && i != at + 1), new int[0]);
            Assert.Equal(matrix, File.ReadAllBytes("_MatrixData.bin"));
        }

        [Fact]
        public void UpdaterRefusesACodeFileOfAnotherSize()
        {
            Data("m.bin", MatrixSize, 8);
            Data("mfr.bin", MfrSize, 9);
            File.WriteAllBytes("code.bin", EncDec.Encrypt(Data(null, CodeSize / 2, 10), "pw"));

            Assert.Equal(Code(SkProgrammer.ExecutionErrCode.programCodeDataSizeNotMatched), Run("/P", "m.bin", "mfr.bin", "code.bin", "pw"));
        }

        [Fact]
        public void UpdaterProgramsAMfrFileAloneOnAChipWithItsSettingsInTheCode()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_SETTING_IN_APP", "1");
            Data("mfr.bin", MfrSize, 11);
            Bootloader bootloader = new Bootloader();
            // Only one file name is given, the manufacturer file.
            bootloader.SetFiles("", "", "mfr.bin", "");

            Assert.True(bootloader.Load());
            // Programming must succeed with only that file loaded, with the flag set so the chip
            // keeps its settings in the code area.
            Assert.True(bootloader.Program(false));
        }

        // An SK51-family chip: its setting area moves block by block through a temp buffer.
        [Fact]
        public void Sk51WriteFromInsideABlockLandsAtItsAddress()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_SK51", "1");
            UsbCommander usb = new UsbCommander();
            Assert.True(usb.FindTheHid());
            // The write starts 44 bytes into the first setting block, so committing the block must
            // keep that offset.
            long block = usb.MyCodeInfo.SettingArea.StartAddr, at = block + 44;
            byte[] data = Data(null, 20, 12), read = new byte[usb.MyCodeInfo.FlashPageSize];

            Assert.True(usb.CmdFwuSetWriteAddress(at, at + data.Length - 1));
            Assert.True(usb.CmdFwuData(data.Length, data, 0));
            Assert.True(usb.Read(block, read.Length, read));
            Assert.Equal(data, read.Skip(44).Take(data.Length));
            // The 44 bytes before the written range stay 0xFF, showing the data did not shift to
            // the block start.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 44), read.Take(44));
        }

        [Fact]
        public void Sk51ChipThatRefusesTheBlockCommitFailsTheWrite()
        {
            // Value 2 selects a chip that refuses the block commit, so programming the matrix
            // fails with its write error.
            Environment.SetEnvironmentVariable("HIDSTUB_SK51", "2");
            Data("m.bin", MatrixSize, 13);

            Assert.Equal(Code(SkProgrammer.ExecutionErrCode.programWriteMatrixFileFailed), Run("/P", "m.bin"));
        }
    }
}
