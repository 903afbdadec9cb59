using System;
using System.IO;
using Licensing;
using Xunit;

namespace Tests.Licensing
{
    // Machine identity in both copies. The hardware values come from WMI and Win32 calls (absent
    // under Mono) and from hidden texts, so no test asserts a value, only the flag rules and the
    // report file.
    public class HardwareTests
    {
        [Fact]
        public void JoinedValuesAreEmptyWithNoFlagSet()
        {
            Func<bool, bool, bool, bool, string>[] builders =
            {
                Activation.BuildDescriptionFromFlags, Activation.BuildSummaryFromFlags, Activation.BuildSummary,
                Activation.BuildAlternateSummary,
            };
            foreach (var build in builders)
                Assert.Equal("", build(false, false, false, false));
        }

        [Fact]
        public void ReportFileHoldsTheReportBytesAndReplacesAnOldFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".report");
            try
            {
                File.WriteAllText(path, new string('x', 4096));
                Activation.SaveReportToFile(path);
                Assert.Equal((byte[])Activation.SerializeReport(Activation.CollectHardwareReport()), File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
