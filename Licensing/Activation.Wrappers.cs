/*
 * Static helpers behind the licensing activation code: each casts its object arguments to a
 * concrete framework or report type and forwards the call. The public entry points turn a string
 * into bytes one char per byte, copy the bytes into a MemoryStream, rewind it and hand it to the
 * instance-level stream cipher routines, then render the result as Base64 or as characters. The
 * static constructor initialises host services and resets every cached hardware string with its
 * Ready flag, unless string-table flag 48 is set. Hardware lookups, report building and hashing
 * reach WMI, the report types and SHA-256 through the same thin wrappers.
 */
using System;
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal sealed partial class Activation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptToBase64(object text, object key)
        {
            // One byte per char, so the text must hold only chars up to U+00FF: ToByteValue uses
            // Convert.ToByte, which throws OverflowException for anything higher, e.g. "é"
            // (U+00E9) becomes 233 but "€" fails.
            byte[] bytes = new byte[GetStringLength(text)];
            for (int i = 0; i < GetStringLength(text); i++)
            {
                bytes[i] = ToByteValue(GetCharAt(text, i));
            }
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // After Write the stream position sits at the end, so it is rewound before the cipher
            // reads it; without this the cipher would see no input.
            WriteStreamBlock(stream, bytes, 0, bytes.Length);
            SetStreamPosition(stream, 0L);
            Activation activation = new Activation();
            byte[] result = (byte[])EncryptStreamWithKey(activation, stream, key, true);
            // The EscapeDataString step on the Base64 text is the only difference from
            // EncryptWithKeyToBase64, which returns the raw Base64.
            return (string)EscapeDataString(ToBase64String(result));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptWithKeyToBase64(object text, object key)
        {
            byte[] bytes = new byte[GetStringLength(text)];
            for (int i = 0; i < GetStringLength(text); i++)
            {
                bytes[i] = ToByteValue(GetCharAt(text, i));
            }
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            WriteStreamBlock(stream, bytes, 0, bytes.Length);
            SetStreamPosition(stream, 0L);
            Activation activation = new Activation();
            byte[] result = (byte[])EncryptStreamWithKey(activation, stream, key, true);
            // Same byte packing and stream setup as EncryptToBase64, but the Base64 text is
            // returned as is.
            return (string)ToBase64String(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptFromBase64(object encoded, object key)
        {
            byte[] bytes = (byte[])FromBase64Text(encoded);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            WriteStreamBlock(stream, bytes, 0, bytes.Length);
            SetStreamPosition(stream, 0L);
            Activation activation = new Activation();
            // The decrypted bytes are widened back to chars by a plain cast, the inverse of
            // ToByteValue in the encrypt methods, so byte 233 becomes 'é' again.
            byte[] decrypted = (byte[])DecryptStreamWithKey(activation, stream, key, true);
            string result = "";
            for (int i = 0; i < decrypted.Length; i++)
            {
                // Builds the result one char at a time, so the number of chars equals the number
                // of decrypted bytes.
                result = (string)ConcatValues(result, (char)decrypted[i]);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptStringToText(object text)
        {
            // Same one-byte-per-char rule as EncryptToBase64; "AB" becomes {65, 66} before being
            // packed into text.
            byte[] bytes = new byte[GetStringLength(text)];
            for (int i = 0; i < GetStringLength(text); i++)
            {
                bytes[i] = ToByteValue(GetCharAt(text, i));
            }
            return (string)EncryptBytesToText(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecodeFromTripleChars(object text)
        {
            byte[] bytes = null;
            System.IO.MemoryStream stream = null;
            if (!Resources2.StringTable.IsFlagSet(44))
            {
                // Every three chars of input encode one byte; integer division drops a tail, so a
                // 10-char input gives 3 bytes from offsets 0, 3 and 6 and the last char is
                // ignored.
                bytes = new byte[GetStringLength(text) / 3];
                for (int i = 0; i < GetStringLength(text) / 3; i++)
                {
                    // Slice i spans chars i*3 to i*3+2 and is converted to a single byte.
                    bytes[i] = TextToByte(GetSubstring(text, i * 3, 3));
                }
                stream = new System.IO.MemoryStream();
                WriteStreamBlock(stream, bytes, 0, bytes.Length);
                SetStreamPosition(stream, 0L);
            }
            Activation activation = new Activation();
            // DecryptStream takes no key argument, unlike DecryptStreamWithKey in
            // DecryptFromBase64.
            bytes = (byte[])DecryptStream(activation, stream, true);
            string result = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                result = (string)ConcatValues(result, ByteToChar(bytes[i]));
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Activation()
        {
            // With flag 48 set, neither InitializeHostServices runs nor are the cached fields
            // reset here.
            if (Resources2.StringTable.IsFlagSet(48))
                return;
            InitializeHostServices();
            // Each cached hardware string is paired with a Ready flag; all pairs start as empty
            // text and false.
            firstIdentifier = "";
            firstIdentifierReady = false;
            secondIdentifier = "";
            secondIdentifierReady = false;
            associatedIdentifier = "";
            associatedIdentifierReady = false;
            driveSerial = "";
            driveSerialReady = false;
            machineModel = "";
            machineModelReady = false;
            cpuName = "";
            cpuNameReady = false;
            cpuInfo = "";
            cpuInfoReady = false;
            diskModel = "";
            diskModelReady = false;
            adapterAddress = "";
            adapterAddressReady = false;
            firstNonEmptyProperty = "";
            firstNonEmptyPropertyReady = false;
            spareText = "";
            spareReady = false;
            unusedText = "";
            unusedReady = false;
            reservedText = "";
            reservedReady = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetStringLength(object text)
        {
            // The argument must be a string: a non-string throws InvalidCastException and null
            // throws NullReferenceException; the same cast rules hold for the other object-typed
            // wrappers below.
            return ((string)text).Length;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // String.Concat treats a null argument as an empty string, so only a wrong type fails
            // here.
            return String.Concat((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReturnTrue()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReturnFalse()
        {
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeHostServices()
        {
            ApplicationHelpers.HostServices.Initialize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetStreamLength(object stream)
        {
            return ((System.IO.Stream)stream).Length;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadStreamBlock(object stream, object buffer, int offset, int count)
        {
            // Returns how many bytes were actually read, which may be fewer than count and is 0 at
            // end of stream.
            return ((System.IO.Stream)stream).Read((byte[])buffer, offset, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteStreamBlock(object stream, object buffer, int offset, int count)
        {
            ((System.IO.Stream)stream).Write((byte[])buffer, offset, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseStream(object stream)
        {
            ((System.IO.Stream)stream).Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUnicodeEncoding()
        {
            // UTF-16 little-endian, so GetEncodingBytes with this encoding yields two bytes per
            // char, e.g. "AB" gives 4 bytes, unlike the one-byte-per-char packing above.
            return System.Text.Encoding.Unicode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEncodingBytes(object encoding, object text)
        {
            return ((System.Text.Encoding)encoding).GetBytes((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDirectoryPath(object path)
        {
            // Returns null when the path has no directory part, such as a root path.
            return System.IO.Path.GetDirectoryName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDirectoryAt(object path)
        {
            // Succeeds without error when the directory already exists.
            return System.IO.Directory.CreateDirectory((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEncodingString(object encoding, object bytes, int index, int count)
        {
            // Decodes count bytes starting at index; with UTF-16 an odd count leaves a trailing
            // byte that cannot form a whole char.
            return ((System.Text.Encoding)encoding).GetString((byte[])bytes, index, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetCharAt(object text, int index)
        {
            return ((string)text)[index];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte ToByteValue(char value)
        {
            return System.Convert.ToByte(value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCipherMode(object algorithm, System.Security.Cryptography.CipherMode mode)
        {
            ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).Mode = mode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateEncryptor(object algorithm, object key, object iv)
        {
            // The key and IV lengths must match the algorithm's key and block sizes or creation
            // throws.
            return ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).CreateEncryptor((byte[])key, (byte[])iv);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToByteArray(object stream)
        {
            // ToArray copies only the bytes written so far and still works after the stream is
            // closed.
            return ((System.IO.MemoryStream)stream).ToArray();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FlushFinalBlock(object stream)
        {
            ((System.Security.Cryptography.CryptoStream)stream).FlushFinalBlock();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatFourStrings(object first, object second, object third, object fourth)
        {
            return String.Concat((string)first, (string)second, (string)third, (string)fourth);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowMessageBox(object text)
        {
            // Blocks the calling thread until the user closes the box.
            return System.Windows.Forms.MessageBox.Show((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDecryptor(object algorithm, object key, object iv)
        {
            return ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).CreateDecryptor((byte[])key, (byte[])iv);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetManagementInstances(object managementClass)
        {
            // Runs a WMI query for every instance of the class; results are read through
            // GetManagementEnumerator, MoveNextEntry and GetCurrentObject.
            return ((System.Management.ManagementClass)managementClass).GetInstances();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetManagementEnumerator(object collection)
        {
            return ((System.Management.ManagementObjectCollection)collection).GetEnumerator();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentObject(object enumerator)
        {
            // Only valid after MoveNextEntry has returned true.
            return ((System.Management.ManagementObjectCollection.ManagementObjectEnumerator)enumerator).Current;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetObjectProperties(object managementObject)
        {
            return ((System.Management.ManagementBaseObject)managementObject).Properties;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropertyByName(object properties, object name)
        {
            return ((System.Management.PropertyDataCollection)properties)[(string)name];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropertyValue(object property)
        {
            // The WMI value may be null when the property has no value on that instance.
            return ((System.Management.PropertyData)property).Value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSectionEntry(object section, object key, object value, object comment)
        {
            ((Activation.ReportSection)section).SetValue((string)key, (string)value, (string)comment);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetReportSections(object report)
        {
            return ((Activation.ReportDocument)report).GetSections();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddReportSection(object sections, object section)
        {
            ((Activation.SectionCollection)sections).AddSection((Activation.ReportSection)section);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MoveNextEntry(object enumerator)
        {
            // Must be called once before the first GetCurrentObject; false means no more
            // instances.
            return ((System.Management.ManagementObjectCollection.ManagementObjectEnumerator)enumerator).MoveNext();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object target)
        {
            ((System.IDisposable)target).Dispose();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SaveReportTo(object report, object writer)
        {
            ((Activation.ReportDocument)report).SaveTo((System.IO.TextWriter)writer);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateSha256()
        {
            // A fresh SHA-256 instance; ComputeHash on it always returns 32 bytes.
            return System.Security.Cryptography.SHA256.Create();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ComputeHash(object algorithm, object data)
        {
            return ((System.Security.Cryptography.HashAlgorithm)algorithm).ComputeHash((byte[])data);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object EncryptBytesToText(object bytes)
        {
            return PackToString(bytes);
        }

        /// <summary>
        /// Reverses the array in place and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReverseArray(object array) { System.Array.Reverse((System.Array)array); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ToBase64String(object bytes) { return System.Convert.ToBase64String((byte[])bytes); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetHardwareReport() { return CollectHardwareReport(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object SerializeReport(object report) { return Activation.ReportSerializer.ToBytes(report); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetMachineModel() { return ReadMachineModel(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCpuName() { return ReadCpuName(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCpuInfo() { return ReadCpuInfo(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetDiskModel() { return ReadDiskModel(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetDriveSerial() { return ReadDriveSerial(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetAdapterAddress() { return ReadAdapterAddress(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetFirstNonEmptyProperty() { return ReadFirstNonEmptyProperty(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetFirstIdentifier() { return ReadFirstIdentifier(); }
        /// <summary>
        /// A process-wide static switch that affects RSACryptoServiceProvider instances created
        /// after it is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetMachineKeyStore(bool value) { System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConcatThreeStrings(object first, object second, object third) { return String.Concat((string)first, (string)second, (string)third); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetSecondIdentifier() { return ReadSecondIdentifier(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetAssociatedIdentifier() { return CollectAssociatedIdentifiers(); }
        /// <summary>
        /// String == compares by ordinal value; two nulls are equal, a null and an empty string are
        /// not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool AreStringsEqual(object first, object second) { return (string)first == (string)second; }
        /// <summary>
        /// String.IndexOf(string) uses the current culture; it returns -1 when not found and 0 for
        /// an empty value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int IndexOfText(object text, object value) { return ((string)text).IndexOf((string)value); }
    }
}
