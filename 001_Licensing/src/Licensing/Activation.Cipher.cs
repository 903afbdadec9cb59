using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
    // Rijndael (CBC) instance code, ported from AesCipher.cs and AesCipher.2.cs of the 002 copy
    // under the same names. As there, EncryptToBytes, EncryptWithKeyBytes, the two-argument
    // EncryptStreamWithKey and EncryptToStream decrypt, and DecryptBytes encrypts. The key and IV
    // texts come from the hidden table (ids at the 002 ids less 940, the shift between the two
    // tables); each char gives one key byte. Encryption failures show a message box and give
    // new byte[1]; decryption failures give new byte[1] quietly.
    internal sealed partial class Activation
    {
        private string defaultKey;
        private string alternateKey;
        private string defaultIv;
        private string alternateIv;

        public Activation()
        {
            InitializeStaticHolder();
            defaultKey = Resources2.StringTable.GetString(1628);
            defaultIv = Resources2.StringTable.GetString(1696);
            alternateKey = Resources2.StringTable.GetString(1732);
            alternateIv = Resources2.StringTable.GetString(1800);
        }

        private static byte[] TextToBytes(string text)
        {
            byte[] bytes = new byte[GetStringLength(text)];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = ToByteValue(GetCharAt(text, i));
            return bytes;
        }

        private byte[] KeyBytes(bool alternate) { return TextToBytes(alternate ? alternateKey : defaultKey); }
        private byte[] IvBytes(bool alternate) { return TextToBytes(alternate ? alternateIv : defaultIv); }

        // Writes the data through a CBC encryptor or decryptor; the returned stream is closed,
        // but ToByteArray still reads it.
        private static MemoryStream RunRijndael(byte[] data, byte[] key, byte[] iv, bool encrypt)
        {
            RijndaelManaged rijndael = new RijndaelManaged();
            SetCipherMode(rijndael, CipherMode.CBC);
            ICryptoTransform transform = (ICryptoTransform)(encrypt ? CreateEncryptor2(rijndael, key, iv) : CreateDecryptor2(rijndael, key, iv));
            MemoryStream output = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
            WriteStreamBlock(cryptoStream, data, 0, data.Length);
            FlushFinalBlock2(cryptoStream);
            CloseStream(output);
            CloseStream(cryptoStream);
            return output;
        }

        private static byte[] Run(byte[] data, byte[] key, byte[] iv, bool encrypt)
        {
            return (byte[])ToByteArray(RunRijndael(data, key, iv, encrypt));
        }

        private static byte[] ReportFailure(int firstText, int secondText, Exception ex)
        {
            try
            {
                ShowMessageBox(ConcatFourStrings(Resources2.StringTable.GetString(firstText), "0", Resources2.StringTable.GetString(secondText), ex.ToString()));
            }
            catch
            {
            }
            return new byte[1];
        }

        private static byte[] ReadFileBytes(string path)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[GetStreamLength(fileStream)];
            ReadStreamBlock(fileStream, buffer, 0, buffer.Length);
            CloseStream(fileStream);
            return buffer;
        }

        private static MemoryStream ToMemoryStream(byte[] data)
        {
            MemoryStream memoryStream = new MemoryStream();
            WriteStreamBlock(memoryStream, data, 0, data.Length);
            return memoryStream;
        }

        public byte[] EncryptFileToBytes(string path, bool useAlternateKey) { return EncryptStream(ToMemoryStream(ReadFileBytes(path)), useAlternateKey); }
        public byte[] DecryptFileToBytes(string path, bool useAlternateKey) { return EncryptToBytes(ToMemoryStream(ReadFileBytes(path)), useAlternateKey); }
        public byte[] DecryptFileWithKey(string path, byte[] key) { return DecryptBytes(ReadFileBytes(path), key); }

        public void EncryptStringToFile(string text, string path)
        {
            byte[] encrypted = EncryptStream(ToMemoryStream((byte[])GetEncodingBytes(GetUnicodeEncoding(), text)), true);
            CreateDirectoryAt(GetDirectoryPath(path));
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            WriteStreamBlock(fileStream, encrypted, 0, encrypted.Length);
            CloseStream(fileStream);
        }

        public string DecryptFileToString(string path)
        {
            byte[] result = EncryptToBytes(ToMemoryStream(ReadFileBytes(path)), true);
            return (string)GetEncodingString(GetUnicodeEncoding(), result, 0, result.Length);
        }

        public byte[] EncryptStream(MemoryStream source, bool useAlternateKey)
        {
            try { return Run((byte[])ToByteArray(source), KeyBytes(useAlternateKey), IvBytes(useAlternateKey), true); }
            catch (Exception ex) { return ReportFailure(1836, 1874, ex); }
        }

        public byte[] EncryptBytesWithKeyAndIv(byte[] data, byte[] iv, byte[] key)
        {
            try { return Run(data, key, iv, true); }
            catch (Exception ex) { return ReportFailure(1880, 1918, ex); }
        }

        public byte[] EncryptBytes(byte[] data, bool useAlternateKey)
        {
            try { return Run(data, KeyBytes(useAlternateKey), IvBytes(useAlternateKey), true); }
            catch (Exception ex) { return ReportFailure(1924, 1962, ex); }
        }

        public byte[] EncryptStreamWithKey(MemoryStream source, byte[] key, bool useAlternateIv)
        {
            try { return Run((byte[])ToByteArray(source), key, IvBytes(useAlternateIv), true); }
            catch (Exception ex) { return ReportFailure(1968, 2006, ex); }
        }

        public byte[] EncryptToBytes(MemoryStream input, bool useAlternate)
        {
            try { return Run((byte[])ToByteArray(input), KeyBytes(useAlternate), IvBytes(useAlternate), false); }
            catch { return new byte[1]; }
        }

        public byte[] EncryptWithKeyBytes(MemoryStream input, byte[] key, bool useAlternate)
        {
            try { return Run((byte[])ToByteArray(input), key, IvBytes(useAlternate), false); }
            catch { return new byte[1]; }
        }

        public byte[] DecryptBytes(byte[] input, byte[] key)
        {
            try { return Run(input, key, IvBytes(false), true); }
            catch { return new byte[1]; }
        }

        public byte[] EncryptStreamWithKey(MemoryStream input, byte[] key)
        {
            try { return Run((byte[])ToByteArray(input), key, IvBytes(false), false); }
            catch { return new byte[1]; }
        }

        public MemoryStream EncryptToStream(MemoryStream input, bool useAlternate)
        {
            try { return RunRijndael((byte[])ToByteArray(input), KeyBytes(useAlternate), IvBytes(useAlternate), false); }
            catch { return null; }
        }

        // Static wrappers called by Activation.3.cs and Activation.4.cs.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object EncryptStream(object activation, object stream, bool useAlternate) { return ((Activation)activation).EncryptStream((MemoryStream)stream, useAlternate); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object DecryptStream(object activation, object stream, bool useAlternate) { return ((Activation)activation).EncryptToBytes((MemoryStream)stream, useAlternate); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object SXG7p0eFJ5l050kSkFt(object activation, object stream, object key, bool flag) { return ((Activation)activation).EncryptStreamWithKey((MemoryStream)stream, (byte[])key, flag); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object of9fjdeleTuBQacSTnx(object activation, object stream, object key, bool flag) { return ((Activation)activation).EncryptWithKeyBytes((MemoryStream)stream, (byte[])key, flag); }
        // The three-digit byte text: each byte in the table's byte format (BytesToHex).
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object BytesToString(object bytes) { return BytesToHex(bytes); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void Iq9UPgeygO0bdLLXj3R(object stream, long offset) { ((Stream)stream).Position = offset; }
        // Makes the Base64 text ('+', '/', '=') safe to pass in a URL.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object T7JZvwepDn4L39tJ4UG(object text) { return Uri.EscapeDataString((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object JjHPQ9etVhRlNpuaNsW(object text) { return Convert.FromBase64String((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object JdCPsxeRcUfGGqobKfU(object first, object second) { return String.Concat(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static byte WRS3QQe95HWb6klwcYQ(object text) { return Convert.ToByte((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object aOp5G0exjMIOaJd3LbJ(object text, int start, int length) { return ((string)text).Substring(start, length); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static char zHSeaReY29NjOxOQL7w(byte value) { return Convert.ToChar(value); }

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
