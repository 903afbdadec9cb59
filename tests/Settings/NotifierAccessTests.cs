/*
 * Writes an appSettings config file into a fresh folder under the user's application data and
 * checks that NotifierAccess.GetSettings reads its Interval value from there. The first assertion
 * requires IsDBNotInStartupPath to be true, the case in which the per-user file is picked. The
 * folder is deleted even when an assertion fails.
 */
using System;
using System.IO;
using CoreLibrary;
using Xunit;
using ZalvaTor;

namespace Tests.Settings
{
    public class NotifierAccessTests
    {
        [Fact]
        public void GetSettingsReadsTheAppSettingsOfThePickedConfigFile()
        {
            Assert.True(CheckOSBit.IsDBNotInStartupPath(), "this machine is 64-bit: the per-user file is picked");
            string folderName = "notifier-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folderName);
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Doxplore_Notifier.config"),
                    "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Interval\" value=\"15\" /></appSettings></configuration>");
                // GetSettings is given only the folder name, not a full path.
                var settings = NotifierAccess.Instance.GetSettings(folderName);
                Assert.Equal("15", settings["Interval"].Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
