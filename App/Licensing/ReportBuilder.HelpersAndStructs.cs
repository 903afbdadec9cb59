/*
 * Provides typed forwarding helpers and native memory layouts for the licensing code. Each helper
 * inside ReportBuilder takes untyped object arguments, casts them to a string, stream, hashtable,
 * key, document, section or cipher type, and makes exactly one call. A wrong argument type
 * therefore surfaces as an InvalidCastException inside the helper, not at the caller. The helpers
 * cover text handling, hashtable enumeration, document load and save, stream copying, encryption
 * and signing, and they share no state. The structs after ReportBuilder fix byte layouts for
 * exchanging adapter and storage data with unmanaged code.
 */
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
        /// Every helper here is marked NoInlining, so the JIT keeps each one as its own call; this
        /// one's constant result therefore cannot be folded into a caller's branch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool AlwaysTrue() {
        return true;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool AlwaysFalse() {
        return false;
      }
        /// <summary>
        /// A null key passes the cast and then throws NullReferenceException on the member call;
        /// the same holds for every helper here that calls an instance member.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetSigner(object key) {
        return ((LicenseKey)key).GetSigner();
      }
        /// <summary>
        /// Clear disposes the algorithm object, so call this only after all work with that object
        /// is finished.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void ClearAsymmetricKey(object algorithm) {
        ((AsymmetricAlgorithm)algorithm).Clear();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetSectionValue(object section, object key, object value, object comment) {
        ((ReportSection)section).SetValue((string)key, (string)value, (string)comment);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetKeyBytes(object key) {
        return ((LicenseKey)key).GetKeyBytes();
      }
        /// <summary>
        /// string.Concat treats null as empty, so ConcatTwo("ab", null) gives "ab".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatTwo(object first, object second) {
        return string.Concat((string)first, (string)second);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ExportKeyText(object key) {
        return ((LicenseKey)key).ExportKeyText();
      }
        /// <summary>
        /// Hashtable enumeration follows hash buckets, not insertion order. The enumerator starts
        /// before the first entry, so MoveNextEnumerator must return true before GetEntryKey or
        /// GetEntryValue is called; otherwise they throw InvalidOperationException. Adding or
        /// clearing entries during the walk makes the next MoveNext throw.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetHashtableEnumerator(object table) {
        return ((Hashtable)table).GetEnumerator();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetEntryKey(object enumerator) {
        return ((IDictionaryEnumerator)enumerator).Key;
      }
        /// <summary>
        /// Every occurrence is replaced using ordinal matching. An empty oldValue throws
        /// ArgumentException, and a null newValue removes the matches, so ("a-b-c", "-", null)
        /// gives "abc".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ReplaceText(object text, object oldValue, object newValue) {
        return ((string)text).Replace((string)oldValue, (string)newValue);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetEntryValue(object enumerator) {
        return ((IDictionaryEnumerator)enumerator).Value;
      }
        /// <summary>
        /// The argument must be a string[]; null elements count as empty, so {"x", null, "y"} gives
        /// "xy".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatStrings(object parts) {
        return string.Concat((string[])parts);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool MoveNextEnumerator(object enumerator) {
        return ((IEnumerator)enumerator).MoveNext();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ExportDocumentBlob(object document) {
        return ((ReportDocument)document).ExportBlob();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void AddSection(object sections, object section) {
        ((SectionCollection)sections).AddSection((ReportSection)section);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatThree(object first, object second, object third) {
        return string.Concat((string)first, (string)second, (string)third);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ColorToHexString(Color color) {
        return StringDecoder.ColorToHexString(color);
      }
        /// <summary>
        /// Base64 turns each 3 bytes into 4 characters with padding, so a 5-byte array becomes 8
        /// characters. FromBase64Bytes reverses this.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ToBase64Text(object bytes) {
        return System.Convert.ToBase64String((byte[])bytes);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SaveToWriter(object document, object writer) {
        ((ReportDocument)document).SaveTo((TextWriter)writer);
      }
        /// <summary>
        /// ToArray copies the whole contents regardless of Position and still works after the
        /// MemoryStream is closed, so CloseStream may run first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object MemoryStreamToArray(object stream) {
        return ((MemoryStream)stream).ToArray();
      }
        /// <summary>
        /// Close flushes buffered text, so output from SaveToWriter may not reach the underlying
        /// stream until this runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void CloseWriter(object writer) {
        ((TextWriter)writer).Close();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void CloseStream(object stream) {
        ((Stream)stream).Close();
      }
        /// <summary>
        /// Takes the same MemoryStream cast and bool flag as DecryptToBytes, and the flag is
        /// forwarded unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object EncryptStream(object cipher, object source, bool useAlternateKey) {
        return ((AesCipher)cipher).EncryptStream((MemoryStream)source, useAlternateKey);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SignData(object signer, object data) {
        return LicenseKey.SignData(signer, data);
      }
        /// <summary>
        /// Writes count bytes starting at offset; an offset plus count beyond the buffer length
        /// throws ArgumentException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void WriteBytes(object stream, object buffer, int offset, int count) {
        ((Stream)stream).Write((byte[])buffer, offset, count);
      }
        /// <summary>
        /// GetDirectoryName returns null for a root path such as "C:\" and an empty string for a
        /// bare name such as "a.txt".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetDirectoryPath(object path) {
        return System.IO.Path.GetDirectoryName((string)path);
      }
        /// <summary>
        /// ToUpper uses the current culture, so results can differ between machines, for example
        /// under Turkish casing rules. IndexOfText below is also culture-sensitive; it returns -1
        /// when the value is absent and 0 when the value is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ToUpperText(object text) {
        return ((string)text).ToUpper();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int IndexOfText(object text, object value) {
        return ((string)text).IndexOf((string)value);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int GetTextLength(object text) {
        return ((string)text).Length;
      }
        /// <summary>
        /// A start equal to the length returns an empty string, and a larger start throws
        /// ArgumentOutOfRangeException. For example, ("KEY=42", 4) gives "42".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SubstringFrom(object text, int start) {
        return ((string)text).Substring(start);
      }
        /// <summary>
        /// Only the listed characters are trimmed from both ends; a null or empty array trims
        /// whitespace instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object TrimChars(object text, object trimChars) {
        return ((string)text).Trim((char[])trimChars);
      }
        /// <summary>
        /// The index must run from 0 to length minus 1, otherwise IndexOutOfRangeException is
        /// thrown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static char GetCharAt(object text, int index) {
        return ((string)text)[index];
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool IsRootedPath(object path) {
        return System.IO.Path.IsPathRooted((string)path);
      }
        /// <summary>
        /// Unlike ConcatThree, these arguments are not cast. Any objects are joined by their
        /// ToString results with nulls as empty, so ("id", 7, null) gives "id7".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ConcatObjects(object first, object second, object third) {
        return string.Concat(first, second, third);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object TrimText(object text) {
        return ((string)text).Trim();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void LoadDocument(object document, object path) {
        ((ReportDocument)document).Load((string)path);
      }
        /// <summary>
        /// Indexes a SectionCollection with the string argument and returns that entry as an
        /// object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ParseText(object e, object o) {
        return ((SectionCollection)e)[(string)o];
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object GetSectionValue(object section, object key) {
        return ((ReportSection)section).GetValue((string)key);
      }
        /// <summary>
        /// bool.Parse ignores case and surrounding whitespace, so " TRUE " gives true. Any other
        /// text throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool ParseBool(object text) {
        return bool.Parse((string)text);
      }
        /// <summary>
        /// Convert.ToInt32 returns 0 for null. An empty or non-numeric string throws
        /// FormatException, and values outside Int32 throw OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int ParseInt(object text) {
        return System.Convert.ToInt32((string)text);
      }
        /// <summary>
        /// Casts e to LicenseKey and passes it o as the text for ParseKeyText.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetLabel(object e, object o) {
        ((LicenseKey)e).ParseKeyText((string)o);
      }
        /// <summary>
        /// Empty entries are kept, so "a,,b" split on ',' yields three parts with an empty middle
        /// one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SplitText(object text, object separators) {
        return ((string)text).Split((char[])separators);
      }
        /// <summary>
        /// Hashtable.Add throws ArgumentException on a duplicate key and ArgumentNullException on a
        /// null key; a null value is allowed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void AddHashEntry(object e, object o, object ap) {
        ((Hashtable)e).Add(o, ap);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle handle) {
        return System.Type.GetTypeFromHandle(handle);
      }
        /// <summary>
        /// Enum.Parse is case-sensitive in this overload and also accepts numeric text, so "5"
        /// parses even when no member has that value. Unknown names throw ArgumentException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object ParseEnum(System.Type enumType, object text) {
        return System.Enum.Parse(enumType, (string)text);
      }
        /// <summary>
        /// String == compares character values, not references, and treats two nulls as equal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool StringEquals(object first, object second) {
        return (string)first == (string)second;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object SubstringRange(object text, int start, int length) {
        return ((string)text).Substring(start, length);
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static Color HexStringToColor(object text) {
        return StringDecoder.HexStringToColor(text);
      }
        /// <summary>
        /// The input must be valid Base64; once whitespace is removed, its length must be a
        /// multiple of 4, or FormatException is thrown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object FromBase64Bytes(object e) {
        return System.Convert.FromBase64String((string)e);
      }
        /// <summary>
        /// Convert.ToByte accepts 0 through 255; "256" throws OverflowException, and null gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static byte ParseByte(object text) {
        return System.Convert.ToByte((string)text);
      }
        /// <summary>
        /// After writing to a MemoryStream, setting the position to 0 makes later reads start at
        /// the beginning rather than at the end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void SetStreamPosition(object stream, long position) {
        ((Stream)stream).Position = position;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static void ClearHashtable(object e) {
        ((Hashtable)e).Clear();
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static object DecryptToBytes(object cipher, object input, bool useAlternate) {
        return ((AesCipher)cipher).DecryptToBytes((MemoryStream)input, useAlternate);
      }
        /// <summary>
        /// Length is the full stream size. ReadStreamBytes may return fewer bytes than requested
        /// and returns 0 at the end, so a caller filling a Length-sized buffer has to loop.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static long GetStreamLength(object stream) {
        return ((Stream)stream).Length;
      }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static int ReadStreamBytes(object stream, object buffer, int offset, int count) {
        return ((Stream)stream).Read((byte[])buffer, offset, count);
      }
        /// <summary>
        /// Passes the untyped signer, data and signature through unchanged, in the same form
        /// SignData takes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal static bool VerifyData(object signer, object data, object signature) {
        return LicenseKey.VerifyData(signer, data, signature);
      }
    }

    /// <summary>
    /// C# structs default to sequential layout, so the declared field order here and in the structs
    /// below fixes the native byte layout. Reordering, adding or retyping a field breaks interop.
    /// </summary>
    private struct StoragePropertyQuery {
        public StoragePropertyId PropertyId;
        public DiskQueryFlag QueryType;
        public IntPtr AdditionalParameters;
    }

    /// <summary>
    /// ByValTStr embeds a fixed 16-slot buffer inline, and the terminating null takes the last
    /// slot. At most 15 characters survive marshaling, and under the default Ansi character set
    /// each slot is one byte.
    /// </summary>
    internal struct NameBuffer {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Text;
    }

    /// <summary>
    /// Next is a raw pointer, so following the chain means marshaling another ChainRecord from that
    /// address. The two NameBuffer fields sit inline, not behind pointers.
    /// </summary>
    internal struct ChainRecord {
        public IntPtr Next;
        public NameBuffer IpAddress;
        public NameBuffer IpMask;
        public int Context;
    }

    /// <summary>
    /// The IntPtr fields are 4 bytes in 32-bit processes and 8 in 64-bit ones, which shifts every
    /// later offset. The embedded ChainRecord fields also carry pointers, so the total size depends
    /// on process bitness.
    /// </summary>
    internal struct AdapterInfo {
        public IntPtr Next;
        public int ComboIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
        public string Description;
        public uint AddressLength;
        /// <summary>
        /// The address is always marshaled as exactly 8 bytes, and AddressLength is stored
        /// separately alongside it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Address;
        public int Index;
        public uint Type;
        public uint DhcpEnabled;
        public IntPtr CurrentIpAddress;
        public ChainRecord IpAddressList;
        public ChainRecord GatewayList;
        public ChainRecord DhcpServer;
        /// <summary>
        /// A bool field marshals by default as a 4-byte Win32 BOOL, not as a single byte.
        /// </summary>
        public bool HaveWins;
        public ChainRecord PrimaryWinsServer;
        public ChainRecord SecondaryWinsServer;
        public int LeaseObtained;
        public int LeaseExpires;
    }

    /// <summary>
    /// Under the default Ansi character set, the two char fields marshal as one byte each. Changing
    /// them to another type would move every offset field that follows.
    /// </summary>
    private struct StorageBuffer {
        public uint Version;
        public uint Size;
        public char DeviceType;
        public char DeviceTypeModifier;
        public byte RemovableMedia;
        public byte CommandQueueing;
        public uint VendorIdOffset;
        public uint ProductIdOffset;
        public uint ProductRevisionOffset;
        public uint SerialNumberOffset;
        public StorageBusType BusType;
        public uint RawPropertiesLength;
        public IntPtr RawDeviceProperties;
    }
  }
}
