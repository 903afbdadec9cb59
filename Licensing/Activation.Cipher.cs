using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Licensing
{
    // The one-line helpers of Activation.QueriesAndEncoding.cs and Activation.Wrappers.cs. The four
    // Rijndael wrappers call App.Licensing.AesCipher, which holds the cipher code and its key texts.
    internal sealed partial class Activation
    {
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object EncryptStream(object activation, object stream, bool useAlternate) { return new App.Licensing.AesCipher().EncryptStream((MemoryStream)stream, useAlternate); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object DecryptStream(object activation, object stream, bool useAlternate) { return new App.Licensing.AesCipher().DecryptToBytes((MemoryStream)stream, useAlternate); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object EncryptStreamWithKey(object activation, object stream, object key, bool useAlternateIv) { return new App.Licensing.AesCipher().EncryptStreamWithKey((MemoryStream)stream, (byte[])key, useAlternateIv); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object DecryptStreamWithKey(object activation, object stream, object key, bool useAlternateIv) { return new App.Licensing.AesCipher().DecryptWithKeyBytes((MemoryStream)stream, (byte[])key, useAlternateIv); }
        // The three-digit byte text: each byte in the table's byte format (BytesToHex).
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object BytesToString(object bytes) { return BytesToHex(bytes); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetStreamPosition(object stream, long offset) { ((Stream)stream).Position = offset; }
        // Makes the Base64 text ('+', '/', '=') safe to pass in a URL.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object EscapeDataString(object text) { return Uri.EscapeDataString((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object FromBase64Text(object text) { return Convert.FromBase64String((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConcatValues(object first, object second) { return String.Concat(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static byte TextToByte(object text) { return Convert.ToByte((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetSubstring(object text, int start, int length) { return ((string)text).Substring(start, length); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static char ByteToChar(byte value) { return Convert.ToChar(value); }

        // CRC-32 (reflected, polynomial 0xEDB88320), the part of AesCipher.Crc32 that
        // DelegateBridge reaches: Reset builds the table once, Transform gives the checksum of a
        // byte array, low byte first.
        internal static class Transformer
        {
            internal static void Reset()
            {
                App.Licensing.AesCipher.Crc32.InitializeCrcTable(App.Licensing.AesCipher.Crc32.Polynomial);
            }

            internal static object Transform(object data)
            {
                return App.Licensing.AesCipher.Crc32.ComputeCrc32(data);
            }
        }
    }
}
