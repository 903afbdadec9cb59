/*
 * Each wrapper casts its object arguments to the framework type it needs and forwards one call, so
 * a wrong argument type fails with InvalidCastException at run time rather than at compile time.
 * The cipher methods chain them in a fixed order. StringLength, GetCharAt and ToByteValue build
 * the key bytes, and SetCipherMode with CreateEncryptorFor or CreateDecryptorFor makes the
 * transform. WriteStreamBlock and FlushCryptoStream run it, and GetStreamBytes and CloseStream
 * collect the result.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Licensing
{
    // One-line wrappers over framework calls (strings, streams, encodings, Rijndael, hashing) used by the
    // cipher, summary and hash code of this class.
    internal sealed partial class AesCipher
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            RuntimeBootstrap.BootstrapInitializer.Initialize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int StringLength(object text)
        {
            // A null text passes the cast and then throws NullReferenceException on Length.
            return ((string)text).Length;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // String.Concat treats null parts as empty, so ConcatStrings(null, "x") gives "x"; the
            // three- and four-part forms do the same.
            return String.Concat((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return String.Concat((string)first, (string)second, (string)third);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatFourStrings(object first, object second, object third, object fourth)
        {
            return String.Concat((string)first, (string)second, (string)third, (string)fourth);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetStreamLength(object stream)
        {
            return ((System.IO.Stream)stream).Length;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadStreamBlock(object stream, object buffer, int offset, int count)
        {
            // May return fewer than count bytes, and returns 0 only at end of stream, so filling a
            // buffer needs a loop.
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
        internal static object GetStreamBytes(object stream)
        {
            // The cast requires a MemoryStream, so passing the CryptoStream itself throws
            // InvalidCastException.
            return ((System.IO.MemoryStream)stream).ToArray();
        }
        /// <summary>
        /// FlushFinalBlock may run only once per CryptoStream; a second call throws
        /// NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FlushCryptoStream(object stream)
        {
            ((System.Security.Cryptography.CryptoStream)stream).FlushFinalBlock();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUnicodeEncoding()
        {
            // Encoding.Unicode is UTF-16 little-endian, so "ab" encodes to 4 bytes, and
            // GetEncodingString needs an even count to avoid splitting a character.
            return System.Text.Encoding.Unicode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEncodingBytes(object encoding, object text)
        {
            return ((System.Text.Encoding)encoding).GetBytes((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEncodingString(object encoding, object bytes, int index, int count)
        {
            return ((System.Text.Encoding)encoding).GetString((byte[])bytes, index, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDirectoryNameOf(object path)
        {
            // Path.GetDirectoryName returns null for a root path such as C:\, and passing that
            // null to CreateDirectoryAt would throw ArgumentNullException.
            return System.IO.Path.GetDirectoryName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDirectoryAt(object path)
        {
            // Directory.CreateDirectory does nothing to a folder that exists and also creates any
            // missing parent folders.
            return System.IO.Directory.CreateDirectory((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetCharAt(object text, int index)
        {
            return ((string)text)[index];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte ToByteValue(char value)
        {
            // Convert.ToByte(char) accepts codes 0 to 255; code 233 passes, while 256 throws
            // OverflowException.
            return System.Convert.ToByte(value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCipherMode(object algorithm, System.Security.Cryptography.CipherMode mode)
        {
            ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).Mode = mode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateEncryptorFor(object algorithm, object key, object iv)
        {
            return ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).CreateEncryptor((byte[])key, (byte[])iv);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDecryptorFor(object algorithm, object key, object iv)
        {
            return ((System.Security.Cryptography.SymmetricAlgorithm)algorithm).CreateDecryptor((byte[])key, (byte[])iv);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowMessageBox(object text)
        {
            // Blocks until the user closes the box, then returns the button that closed it.
            return System.Windows.Forms.MessageBox.Show((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMachineKeyStore(bool value)
        {
            // This is a static setting, so it affects every RSACryptoServiceProvider created
            // afterwards in the process, not just one instance.
            System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ComputeHashBytes(object algorithm, object data)
        {
            return ((System.Security.Cryptography.HashAlgorithm)algorithm).ComputeHash((byte[])data);
        }
    }
}
