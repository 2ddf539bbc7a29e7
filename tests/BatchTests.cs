/*
 * xUnit tests that call GenericHid.Main with command-line arguments and check both the exit code
 * and the report it writes. Each test creates its input files by relative name in the working
 * folder that WorkingFolderTest provides. Parallel runs are switched off for the whole assembly
 * because the tests rely on the process's current folder.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GenericHid.Tests
{
    /// <summary>
    /// Runs the program's batch entry point in a fresh working folder, where it writes its report.
    /// </summary>
    public class BatchTests : WorkingFolderTest
    {
        /// <summary>
        /// Each row gives the ExecutionErrCode member name first and Main's arguments after it.
        /// Only m.bin is created, so names such as missing.bin, mfr.bin and code.bin do not exist
        /// on disk.
        /// </summary>
        [Theory]
        [InlineData("wrongCommand", "/X", "f.bin")]
        [InlineData("fileNotExist", "/V", "missing.bin")]
        [InlineData("fileNameMissing", "/P")]
        [InlineData("wrongCommand", "/X", "m.bin", "mfr.bin")]
        [InlineData("codePassWordMissing", "/P", "m.bin", "mfr.bin", "code.bin")]
        [InlineData("tooManyParameters", "/P", "m.bin", "mfr.bin", "code.bin", "pw", "extra")]
        [InlineData("tooManyParameters", "/R", "m.bin", "mfr.bin", "code.bin")]
        [InlineData("fileNotExist", "/V", "m.bin", "missing.bin")]
        public void RejectedArgumentsReportTheirCodeAndExitWithIt(string codeName, params string[] args)
        {
            // Enum.Parse turns the row's name into the code, so a misspelt name throws
            // ArgumentException instead of passing.
            var expected = (SkProgrammer.ExecutionErrCode)Enum.Parse(typeof(SkProgrammer.ExecutionErrCode), codeName);
            File.WriteAllBytes("m.bin", new byte[] { 1 });

            int exitCode = GenericHid.Main(args);

            // The exit code must equal ErrValue of the expected code and must not be 0, which the
            // success cases return. The report line pairs that number with its ExecutionErrString
            // text.
            Assert.Equal(SkProgrammer.ErrValue(expected), exitCode);
            Assert.NotEqual(0, exitCode);
            Assert.Contains("ReturnValue: " + exitCode + " (" + SkProgrammer.ExecutionErrString[(int)expected] + ")", Report());
        }

        [Fact]
        public void LoadWithOneFileUsesTheProgrammerAndExitsWithZero()
        {
            File.WriteAllBytes("m.bin", new byte[] { 0xFF, 0x02, 0x10 });

            int exitCode = GenericHid.Main(new[] { "/L", "m.bin" });

            Assert.Equal(0, exitCode);
            string report = Report();
            Assert.Contains("LoadedBufferSize: 3", report);
            // 0xFF + 0x02 + 0x10 = 0x111, the plain sum of the three bytes.
            Assert.Contains("LoadedBufferChecksum: 0x111", report);
            Assert.Contains("ReturnValue: 0 (Success)", report);
        }

        [Fact]
        public void LoadWithMatrixAndMfrFilesUsesTheBootloader()
        {
            File.WriteAllBytes("m.bin", new byte[] { 1, 2 });
            File.WriteAllBytes("mfr.bin", new byte[] { 3, 4, 5 });

            int exitCode = GenericHid.Main(new[] { "/L", "m.bin", "mfr.bin" });

            Assert.Equal(0, exitCode);
            string report = Report();
            Assert.Contains("LoadedMatrixDataSize: 2", report);
            // 3 + 4 + 5 = 12 = 0xC. With two files, m.bin is reported as the matrix data and
            // mfr.bin as the manufacturer data, and the code file name stays empty.
            Assert.Contains("LoadedMfrDataChecksum: 0xC", report);
            Assert.Contains("CodeFileName: " + Environment.NewLine, report);
        }

        [Fact]
        public void LoadOfAnEmptyFileExitsWithEmptyFile()
        {
            File.WriteAllBytes("empty.bin", new byte[0]);

            int exitCode = GenericHid.Main(new[] { "/L", "empty.bin" });

            Assert.Equal(SkProgrammer.ErrValue(SkProgrammer.ExecutionErrCode.emptyFile), exitCode);
            Assert.Contains("LoadedBufferSize: 0", Report());
        }

        [Fact]
        public void LoadOfACodeFileWithAWrongPasswordIsRefused()
        {
            File.WriteAllBytes("m.bin", new byte[] { 1 });
            File.WriteAllBytes("mfr.bin", new byte[] { 2 });
            // The code file is encrypted with "right" but Main receives "wrong"; the report shows
            // asterisks instead of the password.
            File.WriteAllBytes("code.bin", EncDec.Encrypt(new byte[] { 1, 2, 3 }, "right"));

            int exitCode = GenericHid.Main(new[] { "/L", "m.bin", "mfr.bin", "code.bin", "wrong" });

            Assert.Equal(SkProgrammer.ErrValue(SkProgrammer.ExecutionErrCode.wrongPassWordOrWrongCodeFile), exitCode);
            Assert.Contains("CodeFilePassword: ********", Report());
        }
    }
}
