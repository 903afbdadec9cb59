using System;
using System.Management;
using System.Runtime.CompilerServices;

namespace Licensing
{
    // Machine identity: the cached hardware values, the four flag builders, and the text helpers
    // of the WMI readers in Activation.Identifiers.cs.
    internal sealed partial class Activation
    {
        // One text and flag pair per cached reader; the static constructor sets them to "" and false.
        private static string cachedKeyText;
        private static bool cachedKeyReady;
        private static string cachedIvText;
        private static bool cachedIvReady;
        private static string lazyValue3;
        private static bool lazyReady3;
        private static string fourthResult;
        private static bool fourthResultReady;
        private static string lazyValue5;
        private static bool lazyReady5;
        private static string lazyValue6;
        private static bool lazyReady6;
        private static string lazyValue7;
        private static bool lazyReady7;
        private static string lazyValue8;
        private static bool lazyReady8;
        private static string hashText;
        private static bool hashReady;
        private static string lazyValue10;
        private static bool e7JbVmLshe;
        private static string lazyValue11;
        private static bool lazyReady11;
        private static string lazyValue12;
        private static bool lazyReady12;
        private static string headerText;
        private static bool headerReady;

        // Machine model, CPU name, CPU info and hard-disk model, as BuildDescriptionFromFlags names
        // them. The code holds no WMI names for these four, so the Win32 ones are written here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadMachineModel() { return ReadOnce(ref lazyValue5, ref lazyReady5, () => ReadFirstValue("Win32_ComputerSystem", "Model")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadCpuName() { return ReadOnce(ref lazyValue6, ref lazyReady6, () => ReadFirstValue("Win32_Processor", "Name")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadCpuInfo() { return ReadOnce(ref lazyValue7, ref lazyReady7, () => ReadFirstValue("Win32_Processor", "ProcessorId")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadDiskModel() { return ReadOnce(ref lazyValue8, ref lazyReady8, () => ReadFirstValue("Win32_DiskDrive", "Model")); }
        // The first adapter's address through iphlpapi, as AdapterQuery gives GetSenaryValue.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadAdapterAddress() { return ReadOnce(ref hashText, ref hashReady, MacAddressReader.ReadMacAddress); }
        // QueryFirstNonEmptyProperty, whose class and property are hidden texts (GetSeptenaryValue).
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadFirstNonEmptyProperty() { return ReadOnce(ref lazyValue10, ref e7JbVmLshe, QueryFirstNonEmptyProperty); }

        // The storage query is written once, on the AesCipher copy; GetFourthIdentifier catches its throws.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ComputeFourthIdentifier() { return App.Licensing.AesCipher.DiskDeviceNative.ReadDeviceSerial(); }

        // The flag is set before the read, so the first answer, even "", is kept for the process.
        private static string ReadOnce(ref string cache, ref bool ready, Func<string> read)
        {
            if (!ready)
            {
                ready = true;
                cache = read();
            }
            return cache;
        }

        /// <summary>
        /// QueryFirstNonEmptyProperty with the class and property as arguments: the first instance
        /// whose property holds a non-empty text gives it; a failing instance is skipped, and a
        /// failing query (WMI absent) gives "".
        /// </summary>
        internal static string ReadFirstValue(string className, string property)
        {
            try
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = new ManagementClass(className).GetInstances().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        try
                        {
                            object value = enumerator.Current.Properties[property].Value;
                            if (value != null && value.ToString().Length != 0)
                                return value.ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        // The four flag builders hand on to their twins on the AesCipher copy.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildExponentFlags(bool a, bool b, bool c, bool d) { return App.Licensing.AesCipher.BuildSummary(a, b, c, d); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildPrimeFlags(bool a, bool b, bool c, bool d) { return App.Licensing.AesCipher.BuildAlternateSummary(a, b, c, d); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildExponentPFlags(bool a, bool b, bool c, bool d) { return App.Licensing.AesCipher.ComputeMd5Hex(a, b, c, d); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildPrimeQFlags(bool a, bool b, bool c, bool d) { return App.Licensing.AesCipher.ComputeMd5Digest(a, b, c, d); }

        // True when the texts differ: the callers skip an entry when it is false, where the AesCipher
        // twin (GetMacAddress) skips on ==.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MatchesText(object text, object pattern) { return (string)text != (string)pattern; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string NormalizeText(object text) { return ((string)text).ToUpper(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string TrimText(object text) { return ((string)text).Trim(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char ToCharacter(int code) { return Convert.ToChar(code); }
    }
}
