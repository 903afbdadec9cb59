using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace App.Licensing {
  internal sealed partial class AesCipher {

    internal sealed partial class ReportBuilder {
        /// <summary>
        /// NoInlining keeps each wrapper a real call frame, so the JIT never folds the cast and
        /// call into its caller; a wrong argument type shows up here as an InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool AlwaysTrue() {
        return true;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool AlwaysFalse() {
        return false;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetLabelObject(object e) {
        return ((LicenseKey)e).GetSigner();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void ClearAsymmetricKey(object e) {
        ((AsymmetricAlgorithm)e).Clear();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void ImportKeyParts(object e, object o, object ap, object aq) {
        ((ReportSection)e).SetValue((string)o, (string)ap, (string)aq);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReadNameObject(object e) {
        return ((LicenseKey)e).GetKeyBytes();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatTwo(object e, object o) {
        // string.Concat treats a null argument as "".
        return string.Concat((string)e, (string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReadItemObject(object e) {
        return ((LicenseKey)e).ExportKeyText();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetHashtableEnumerator(object e) {
        return ((Hashtable)e).GetEnumerator();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetEntryKey(object e) {
        return ((IDictionaryEnumerator)e).Key;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReplaceText(object e, object o, object ap) {
        // An empty old value throws ArgumentException, and a null new value removes each match.
        return ((string)e).Replace((string)o, (string)ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetEntryValue(object e) {
        return ((IDictionaryEnumerator)e).Value;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatStrings(object e) {
        // Null elements become ""; a null array throws.
        return string.Concat((string[])e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool MoveNextEnumerator(object e) {
        return ((IEnumerator)e).MoveNext();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ExportKeyBlob(object e) {
        return ((ReportDocument)e).ExportBlob();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void WriteItemTo(object e, object o) {
        ((SectionCollection)e).AddSection((ReportSection)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatThree(object e, object o, object ap) {
        return string.Concat((string)e, (string)o, (string)ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ColorToName(Color e) {
        return StringDecoder.ColorToHexString(e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ToBase64Text(object e) {
        return System.Convert.ToBase64String((byte[])e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SaveToWriter(object e, object o) {
        ((ReportDocument)e).SaveTo((TextWriter)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object MemoryStreamToArray(object e) {
        // ToArray still works after the stream has been closed.
        return ((MemoryStream)e).ToArray();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void CloseWriter(object e) {
        ((TextWriter)e).Close();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void CloseStream(object e) {
        ((Stream)e).Close();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReadFromMemory(object e, object o, bool ap) {
        return ((AesCipher)e).EncryptStream((MemoryStream)o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object Evaluate(object e, object o) {
        return LicenseKey.SignData(e, o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void WriteBytes(object e, object o, int ap, int aq) {
        ((Stream)e).Write((byte[])o, ap, aq);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetDirectoryPath(object e) {
        // This returns null for a root path such as "C:\" and for null input.
        return System.IO.Path.GetDirectoryName((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ToUpperText(object e) {
        // ToUpper uses the current culture, so the result can differ between machines, for example
        // with a Turkish locale.
        return ((string)e).ToUpper();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int IndexOfText(object e, object o) {
        // This is a culture-sensitive search. It returns -1 when the text is absent and 0 for an
        // empty search string.
        return ((string)e).IndexOf((string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int GetTextLength(object e) {
        return ((string)e).Length;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SubstringFrom(object e, int o) {
        // A start equal to Length gives ""; a larger start throws ArgumentOutOfRangeException.
        return ((string)e).Substring(o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object TrimChars(object e, object o) {
        // A null or empty char array trims whitespace instead.
        return ((string)e).Trim((char[])o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static char GetCharAt(object e, int o) {
        return ((string)e)[o];
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool IsRootedPath(object e) {
        return System.IO.Path.IsPathRooted((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatObjects(object e, object o, object ap) {
        // Each argument is turned into text with ToString, and null adds nothing.
        return string.Concat(e, o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object TrimText(object e) {
        return ((string)e).Trim();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetText(object e, object o) {
        ((ReportDocument)e).Load((string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ParseText(object e, object o) {
        return ((SectionCollection)e)[(string)o];
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ResolveText(object e, object o) {
        return ((ReportSection)e).GetValue((string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool ParseBool(object e) {
        // Accepts "true" or "false" in any case, with surrounding whitespace. Anything else throws
        // FormatException, and null throws ArgumentNullException.
        return bool.Parse((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int ParseInt(object e) {
        // Convert.ToInt32 on a null string returns 0 instead of throwing. Text outside the int
        // range throws OverflowException.
        return System.Convert.ToInt32((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetLabel(object e, object o) {
        ((LicenseKey)e).ParseKeyText((string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SplitText(object e, object o) {
        // A null or empty separator array splits on whitespace. Empty entries between adjacent
        // separators are kept.
        return ((string)e).Split((char[])o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void AddHashEntry(object e, object o, object ap) {
        ((Hashtable)e).Add(o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle e) {
        return System.Type.GetTypeFromHandle(e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ParseEnum(System.Type e, object o) {
        // Matching is case-sensitive. Numeric text parses even when no member has that value, and
        // comma-separated names combine as flags.
        return System.Enum.Parse(e, (string)o);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool StringEquals(object e, object o) {
        // This is an ordinal value comparison: two nulls are equal, and null never equals "".
        return (string)e == (string)o;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SubstringRange(object e, int o, int ap) {
        // The start plus the length must not exceed Length.
        return ((string)e).Substring(o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static Color ColorFromValue(object e) {
        return StringDecoder.HexStringToColor(e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object FromBase64Bytes(object e) {
        // Text that is not valid Base64 throws FormatException.
        return System.Convert.FromBase64String((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static byte ParseByte(object e) {
        // A null string gives 0 here too, and "256" or any negative value throws
        // OverflowException.
        return System.Convert.ToByte((string)e);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetStreamPosition(object e, long o) {
        ((Stream)e).Position = o;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void ClearHashtable(object e) {
        ((Hashtable)e).Clear();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReadMemoryStream(object e, object o, bool ap) {
        return ((AesCipher)e).DecryptToBytes((MemoryStream)o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static long GetStreamLength(object e) {
        return ((Stream)e).Length;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int ReadStreamBytes(object e, object o, int ap, int aq) {
        // A read may return fewer bytes than asked for, and 0 at the end of the stream, so callers
        // must loop.
        return ((Stream)e).Read((byte[])o, ap, aq);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool ComparePair(object e, object o, object ap) {
        return LicenseKey.VerifyData(e, o, ap);
      }
    }

    private struct StoragePropertyQuery {
        public StoragePropertyId Key;
        public DiskQueryFlag Value;
        public IntPtr Handle;
    }

    internal struct NameBuffer {
        /// <summary>
        /// ByValTStr embeds a fixed 16-character ANSI buffer in the struct. A longer string is cut
        /// so that the terminator fits, which leaves 15 usable characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
    }

    internal struct ChainRecord {
        public IntPtr Handle;
        public NameBuffer FirstName;
        public NameBuffer SecondName;
        public int Flags;
    }

    internal struct AdapterInfo {
        public IntPtr Handle;
        public int Attributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
        public string AlternateName;
        public uint AddressLength;
        /// <summary>
        /// ByValArray needs exactly 8 elements when marshalled to native; an array of any other
        /// length throws ArgumentException.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Address;
        public int Count2;
        /// <summary>
        /// LowPart and HighPart form one 64-bit value: ((ulong)HighPart &lt;&lt; 32) | LowPart. For
        /// example, HighPart 1 and LowPart 5 give 4294967301.
        /// </summary>
        public uint LowPart;
        public uint HighPart;
        public IntPtr Token;
        public ChainRecord Primary;
        public ChainRecord Secondary;
        public ChainRecord Tertiary;
        /// <summary>
        /// A bool field marshals as a 4-byte Win32 BOOL by default, not as 1 byte.
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Sequential layout places every field in declaration order. Moving, adding or removing a
        /// field shifts every later offset and breaks the native read.
        /// </summary>
        public ChainRecord Quaternary;
        public ChainRecord Quinary;
        public int Width;
        public int Height;
    }

    private struct StorageBuffer {
        public uint Ascent;
        public uint Descent;
        /// <summary>
        /// Under the default ANSI charset a char field marshals as 1 byte, not 2, which shifts the
        /// offsets of the fields that follow.
        /// </summary>
        public char Prefix;
        public char Suffix;
        public byte Weight;
        public byte Style;
        public uint Leading;
        public uint Spacing;
        public uint Baseline;
        public uint Extent;
        public StorageBusType Face;
        public uint Offset;
        public IntPtr Handle;
    }
  }
}
