/*
 * Gives lazily created single-instance access to two kinds of notifier settings. One is a string
 * value read through Win32 registry calls under the current-user root, from the key named by
 * subKeyPrefix plus a folder name. The other is the appSettings section of a config file, which is
 * taken from the roaming application-data folder or the current directory depending on
 * CheckOSBit.IsDBNotInStartupPath.
 */
namespace ZalvaTor
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using CoreLibrary;
    using Microsoft.Win32;
    using Environment = System.Environment;

    public class NotifierAccess
    {
        #region Singleton Implementation
        /// <summary>
        /// Created on the first read of Instance and returned unchanged on every later read.
        /// </summary>
        private static NotifierAccess _instance;

        /// <summary>
        /// Predefined Windows root handle for HKEY_CURRENT_USER, passed as the parent key to
        /// RegOpenKeyEx.
        /// </summary>
        private static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        private static string subKeyPrefix;

        public static NotifierAccess Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotifierAccess();
                }
                return _instance;
            }
        }
        #endregion Singleton Implementation

        /// <summary>
        /// Expression-bodied, so each access builds a new dictionary, and changes a caller makes to
        /// one copy never reach later reads.
        /// </summary>
        public static Dictionary<string, string> ProductFolderMapping => new Dictionary<string, string>
        {
            { "CameraCopain_.NET", "TalneniaPhoto"},
            { "CameraPhotoShare_.NET", "TalneniaPhotoShare"},
            { "CameraScanPro_.NET", "TalneniaScan"},
        };


        [DllImport("shlwapi.dll", EntryPoint = "PathFindFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr PathFindFilename(string pszFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, RegSAM samDesired, out UIntPtr hkResult);

        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000F003F
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, StringBuilder lpData, ref int lpcbData);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Opens the key formed from subKeyPrefix plus the folder name under the current user and reads
        /// the named value.
        /// </summary>
        public string ReadRegistryValue(string folderName, string valueName)
        {
            UIntPtr hKey;

            RegistryValueKind pType = RegistryValueKind.Unknown;
            StringBuilder lpData = new StringBuilder(100);
            // The size starts at the buffer capacity and is passed by reference, so the query call
            // can report the size it wrote.
            int lpcbData = lpData.Capacity ;

            //Calling the Method to get Value of the desired Registry Key
            int openResult = RegOpenKeyEx(HKEY_CURRENT_USER, subKeyPrefix + folderName, 0, RegSAM.QueryValue, out hKey);
            int queryResult = RegQueryValueEx(hKey, valueName, 0, ref pType, lpData, ref lpcbData);
            // Zero means the open succeeded, and hKey only holds a handle that needs closing in
            // that case.
            if (openResult == 0)
                RegCloseKey(hKey);
            // If nothing was written into the buffer, this returns an empty string.
            return lpData.ToString();
        }

        public KeyValueConfigurationCollection GetSettings(string folderName)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            string file;
            if (CheckOSBit.IsDBNotInStartupPath())
            {
                // For example, folderName "TalneniaPhoto" gives the file Doxplore_Notifier.config
                // inside a TalneniaPhoto folder under the roaming application-data folder.
                file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folderName + @"\Doxplore_Notifier.config");
            }
            else
            {
                // Uses the process working directory, which can differ from the executable's
                // folder.
                file = Path.Combine(Directory.GetCurrentDirectory(), "Talnenia_Notifier.config");
            }
            map.RoamingUserConfigFilename = file;
            // Both mappings point at the same file, and with ConfigurationUserLevel.None the exe
            // mapping is the one that gets opened.
            map.ExeConfigFilename = map.RoamingUserConfigFilename;
            Configuration configuration =
                ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            return configuration.AppSettings.Settings;
        }
        
    }
}
