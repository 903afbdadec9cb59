using System;
using System.IO;
using App.Licensing;
using Licensing;
using Xunit;

namespace Tests.Licensing
{
    // Machine identity in both copies. The hardware values come from WMI and Win32 calls (absent
    // under Mono) and from hidden texts, so no test asserts a value: only that the readers hold
    // their first answer, that the flag rules hold, and that each ported builder gives what its
    // twin on the other copy gives.
    public class HardwareTests
    {
        [Fact]
        public void HardwareValuesRunWithoutThrowingAndKeepTheirFirstAnswer()
        {
            Func<object>[] readers =
            {
                Activation.eEXakLuPW, Activation.eHnjhHGie, Activation.eQtJB4VLL, Activation.eKafsaEXf,
                Activation.eMMXhETYS, Activation.eU6N9U8ak, Activation.GetStaticValueFive, Activation.GetStaticValueEight,
                Activation.GetStaticValueNine, Activation.GetStaticValueTen,
                AesCipher.GetSecondaryValue, AesCipher.GetSenaryValue, AesCipher.GetSeptenaryValue, AesCipher.GetOctonaryValue,
                AesCipher.GetNonaryValue, AesCipher.GetSpecialValue, AesCipher.GetCachedToken,
            };
            foreach (Func<object> read in readers)
            {
                object first = read();
                Assert.IsType<string>(first);
                Assert.Same(first, read());
            }
        }

        [Fact]
        public void JoinedValuesAreEmptyWithNoFlagSet()
        {
            Func<bool, bool, bool, bool, string>[] builders =
            {
                Activation.BuildDescriptionFromFlags, Activation.BuildSummaryFromFlags, Activation.BuildExponentFlags,
                Activation.BuildPrimeFlags, AesCipher.BuildSummary, AesCipher.BuildAlternateSummary,
            };
            foreach (var build in builders)
                Assert.Equal("", build(false, false, false, false));
        }

        [Fact]
        public void PortedBuildersGiveWhatTheirTwinsGiveForEveryFlagSet()
        {
            for (int flags = 0; flags < 16; flags++)
            {
                bool a = (flags & 1) != 0, b = (flags & 2) != 0, c = (flags & 4) != 0, d = (flags & 8) != 0;
                Assert.Equal(AesCipher.BuildSummary(a, b, c, d), Activation.BuildExponentFlags(a, b, c, d));
                Assert.Equal(AesCipher.BuildAlternateSummary(a, b, c, d), Activation.BuildPrimeFlags(a, b, c, d));
                Assert.Equal(AesCipher.ComputeMd5Hex(a, b, c, d), Activation.BuildExponentPFlags(a, b, c, d));
                Assert.Equal(AesCipher.ComputeMd5Digest(a, b, c, d), Activation.BuildPrimeQFlags(a, b, c, d));
            }
        }

        [Fact]
        public void ReportFileHoldsTheReportBytesAndReplacesAnOldFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".report");
            try
            {
                File.WriteAllText(path, new string('x', 4096));
                Activation.SaveReportToFile(path);
                Assert.Equal((byte[])Activation.GetHolderValue(Activation.CollectHardwareReport()), File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
