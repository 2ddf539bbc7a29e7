/*
 * Tests of the static Common helpers: report output, the header checksum and the COM port lookup.
 * Dispose resets HideDisplay so that a failing test cannot leave later tests with their output
 * suppressed.
 */
using System;
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    public class CommonTests : WorkingFolderTest
    {
        public override void Dispose()
        {
            Common.HideDisplay = false;
            base.Dispose();
        }

        [Fact]
        public void BatchOutputGoesToTheReportAndNothingWhileHidden()
        {
            Common.DisplayResultNextLine("Read");
            Common.DisplayResultSameLine(":..");
            Common.HideDisplay = true;
            Common.DisplayResultNextLine("probe");
            Common.DisplayResultSameLine("x");
            Common.HideDisplay = false;
            Common.DisplayResultSameLine(". Done");
            Common.DisplayResultNextLine("Next");

            // Text written while HideDisplay is true never reaches the report. NextLine adds a
            // line break only when earlier output exists, so the report starts with "Read".
            Assert.Equal("Read:... Done" + Environment.NewLine + "Next", Report());
        }

        [Fact]
        public void HeaderChecksumIsA16BitRunningSum()
        {
            byte[] data = new byte[600];
            for (int i = 0; i < data.Length; i++) data[i] = 0xFF;
            data[599] = 0x55;

            // With length 599, only bytes 0 to 598 count: 599 × 0xFF = 152745, which is kept
            // modulo 0x10000 as 21673 (0x54A9). The final 0x55 byte is left out.
            Assert.Equal((ushort)(599 * 0xFF % 0x10000), Common.CalculateChecksum(data, 599, true));
        }

        [Fact]
        public void NoComPortMatchesWhenTheDeviceIsAbsent()
        {
            Assert.Empty(Common.ComPortNames("3166", "6102"));
        }
    }
}
