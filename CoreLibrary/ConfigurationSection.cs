using System;
using ValsaTra.Library.Utility;

namespace CoreLibrary
{
    public class ConfigurationSection
    {
        /// <summary>
        /// The group settings that the notes' Groups menu lists: the same names as Groups.
        /// </summary>
        public enum Settings
        {
            group_1 = Groups.group_1,
            group_2 = Groups.group_2,
            group_3 = Groups.group_3,
            group_4 = Groups.group_4
        }
    }

    public static class CheckOSBit
    {
        /// <summary>
        /// On a 64-bit system the program sits in a folder that a user can't write to, so the
        /// database and the notifier's config are kept under the user's application data instead
        /// of the startup path.
        /// </summary>
        public static bool IsDBNotInStartupPath()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
