using System;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
    // Machine identity: the cached hardware values, the four flag builders the 002 copy has as
    // BuildSummary, BuildAlternateSummary, ComputeMd5Hex and ComputeMd5Digest, and the text
    // helpers of the WMI readers in Activation.2.cs.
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
        internal static string eEXakLuPW() { return ReadOnce(ref lazyValue5, ref lazyReady5, () => ReadFirstValue("Win32_ComputerSystem", "Model")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string eHnjhHGie() { return ReadOnce(ref lazyValue6, ref lazyReady6, () => ReadFirstValue("Win32_Processor", "Name")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string eQtJB4VLL() { return ReadOnce(ref lazyValue7, ref lazyReady7, () => ReadFirstValue("Win32_Processor", "ProcessorId")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string eKafsaEXf() { return ReadOnce(ref lazyValue8, ref lazyReady8, () => ReadFirstValue("Win32_DiskDrive", "Model")); }
        // The first adapter's address through iphlpapi, as AdapterQuery gives GetSenaryValue.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string eMMXhETYS() { return ReadOnce(ref hashText, ref hashReady, MacAddressReader.ReadMacAddress); }
        // QueryFirstNonEmptyProperty, whose class and property are hidden texts (GetSeptenaryValue).
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string eU6N9U8ak() { return ReadOnce(ref lazyValue10, ref e7JbVmLshe, QueryFirstNonEmptyProperty); }

        // The storage query is written once, on the 002 copy; GetFourthIdentifier catches its throws.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ComputeFourthIdentifier() { return App.Licensing.AesCipher.ConfigurationReader.ReadDeviceSerial(); }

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

        // Ports of the 002 builders, at their text ids less 940 (the shift between the two tables).
        // GetSecondaryValue, GetSeptenaryValue and GetOctonaryValue are GetStaticValueTwo, Seven and
        // Eight here; the fourth values Senary, Nonary, Special and CachedToken are Six, Nine, Ten
        // and Five.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildExponentFlags(bool a, bool b, bool c, bool d) { return JoinValues(2900, a, b, c, d, GetStaticValueSix); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildPrimeFlags(bool a, bool b, bool c, bool d) { return JoinValues(2918, a, b, c, d, GetStaticValueNine); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildExponentPFlags(bool a, bool b, bool c, bool d) { return HashValues(2936, a, b, c, d, GetStaticValueTen); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildPrimeQFlags(bool a, bool b, bool c, bool d) { return HashValues(3120, a, b, c, d, GetStaticValueFive); }

        // As BuildDescriptionFromFlags: the chosen values in order, a separator only after text.
        private static string JoinValues(int id, bool a, bool b, bool c, bool d, Func<object> fourth)
        {
            string text = a ? (string)GetStaticValueTwo() : "";
            text = JoinValue(text, b, id, GetStaticValueSeven);
            text = JoinValue(text, c, id + 6, GetStaticValueEight);
            return JoinValue(text, d, id + 12, fourth);
        }

        private static string JoinValue(string text, bool use, int separatorId, Func<object> value)
        {
            if (!use)
                return text;
            if (text.Length > 0)
                text = String.Concat(text, Resources2.StringTable.eh1msj65w(separatorId));
            return String.Concat(text, (string)value());
        }

        // As ComputeMd5Hex: a chosen value gives bytes 3 and 11 of its MD5; an unchosen one hashes
        // the text built so far (bytes 15/7, 2/14, 1/9; the first is a fixed text instead); the
        // whole text then gives bytes 1 and 9.
        private static string HashValues(int id, bool a, bool b, bool c, bool d, Func<object> fourth)
        {
            SetMachineKeyStore(true);
            MD5 md5 = new MD5CryptoServiceProvider();
            string text = a ? HashPick(md5, "", GetStaticValueTwo(), 3, 11, id) : Resources2.StringTable.eh1msj65w(id + 22);
            text = b ? HashPick(md5, text, GetStaticValueSeven(), 3, 11, id + 36) : HashPick(md5, text, text, 15, 7, id + 58);
            text = c ? HashPick(md5, text, GetStaticValueEight(), 3, 11, id + 80) : HashPick(md5, text, text, 2, 14, id + 102);
            text = d ? HashPick(md5, text, fourth(), 3, 11, id + 124) : HashPick(md5, text, text, 1, 9, id + 146);
            byte[] bytes = (byte[])ComputeHash2(md5, GetEncodingBytes(GetUnicodeEncoding(), text));
            return (string)ConcatThreeStrings(text, bytes[1].ToString(Resources2.StringTable.eh1msj65w(id + 168)), bytes[9].ToString(Resources2.StringTable.eh1msj65w(id + 176)));
        }

        // Appends two bytes of the value's MD5 (UTF-16 bytes), each in its format text, and a separator.
        private static string HashPick(MD5 md5, string text, object value, int first, int second, int id)
        {
            byte[] bytes = (byte[])ComputeHash2(md5, GetEncodingBytes(GetUnicodeEncoding(), value));
            return (string)ConcatFourStrings(text, bytes[first].ToString(Resources2.StringTable.eh1msj65w(id)), bytes[second].ToString(Resources2.StringTable.eh1msj65w(id + 8)), Resources2.StringTable.eh1msj65w(id + 16));
        }

        // True when the texts differ: the callers skip an entry when it is false, where the 002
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
