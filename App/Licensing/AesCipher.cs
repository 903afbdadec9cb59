/*
 * Encrypts and decrypts files, strings, byte arrays and memory streams with Rijndael in CBC mode.
 * The key is either one of two key and IV pairs that the constructor loads as text from the
 * literal table, or a key that the caller passes in. The file methods read the whole file into a
 * buffer, close the file and hand the bytes to EncryptStream, DecryptToBytes or
 * EncryptBytesWithKey. The core encrypt methods build an encryptor, push the data through a
 * CryptoStream and return the bytes it wrote, or a one-byte array after showing any exception in a
 * message box. Data must be decrypted with the same key choice it was encrypted with, which is why
 * EncryptStringToFile and DecryptFileToString both fix that choice to the alternate pair.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace App.Licensing
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Management;
    using System.IO.Pipes;
    internal sealed partial class AesCipher
    {
        #region Fields
        /// <summary>
        /// defaultKey belongs with defaultIv, and alternateKey with alternateIv. The
        /// useAlternateKey flag switches the key and the IV together, so the two halves of a pair
        /// are never mixed.
        /// </summary>
        private string defaultKey;
        private string alternateKey;
        private string defaultIv;
        private string alternateIv;
        private static string diskSerial;
        private static bool diskSerialRead;
        private static string diskSerialFallback;
        private static bool diskSerialFallbackRead;
        private static string macAddress;
        private static bool macAddressRead;
        private static string hardwareFingerprint;
        private static bool hardwareFingerprintRead;
        private static string adapterAddress;
        private static bool adapterAddressRead;
        private static string CachedText6;
        private static bool CachedFlag06;
        private static string CachedText7;
        private static bool CachedFlag07;
        private static string CachedText8;
        private static bool CachedFlag08;
        private static string CachedText9;
        private static bool CachedFlag09;
        private static string CachedText10;
        private static bool CachedFlag10;
        private static string CachedText11;
        private static bool CachedFlag11;
        private static string CachedText12;
        private static bool CachedFlag12;
        private static string CachedText13;
        private static bool CachedFlag13;
        #endregion

        internal void PrepareKeyMaterial()
        {
            var text = Literals.LiteralTable.GetString(2510);
            if (StringLength(text) == 12)
            {
                text = (string)ConcatStrings(text, Literals.LiteralTable.GetString(2562));
            }
        }

        public AesCipher()
        {
            // The constructor fills all four key and IV strings, so every cipher method can read
            // them on any instance without further setup.
            InitializeRuntime();
            defaultKey = Literals.LiteralTable.GetString(2568);
            defaultIv = Literals.LiteralTable.GetString(2636);
            alternateKey = Literals.LiteralTable.GetString(2672);
            alternateIv = Literals.LiteralTable.GetString(2740);
        }

        /// <summary>
        /// Reads the whole file into memory, copies it into a MemoryStream and encrypts that stream
        /// with the pair chosen by useAlternateKey. DecryptFileToBytes reverses it, given the same
        /// flag.
        /// </summary>
        public byte[] EncryptFileToBytes(string path, bool useAlternateKey)
        {
            FileStream fileStream;
            byte[] buffer = null;
            MemoryStream memoryStream;

            // FileShare.Read lets other readers open the file at the same time. The file is closed
            // once its bytes are in memory and before encryption starts.
            fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            buffer = new byte[GetStreamLength(fileStream)];
            ReadStreamBlock(fileStream, buffer, 0, buffer.Length);
            memoryStream = new MemoryStream();
            WriteStreamBlock(memoryStream, buffer, 0, buffer.Length);
            CloseStream(fileStream);
            return EncryptStream(memoryStream, useAlternateKey);
        }

        public void EncryptStringToFile(string text, string path)
        {
            FileStream fileStream;
            byte[] textBytes = null;
            byte[] encrypted = null;
            MemoryStream memoryStream;

            // Unicode here is UTF-16, at two bytes per character. For example, "abc" becomes 6
            // bytes, which the cipher pads to one 16-byte block.
            textBytes = (byte[])GetEncodingBytes(GetUnicodeEncoding(), text);
            memoryStream = new MemoryStream();
            WriteStreamBlock(memoryStream, textBytes, 0, textBytes.Length);
            // The alternate pair is always used here. DecryptFileToString also passes true, so a
            // file written by this method can be read back by that one.
            encrypted = EncryptStream(memoryStream, true);
            // The directory is created first because FileStream does not create missing folders.
            // FileMode.Create then overwrites any existing file at the path.
            CreateDirectoryAt(GetDirectoryNameOf(path));
            fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            WriteStreamBlock(fileStream, encrypted, 0, encrypted.Length);
            CloseStream(fileStream);
        }

        public string DecryptFileToString(string path)
        {
            FileStream fileStream;
            byte[] buffer = null;
            MemoryStream memoryStream;

            fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            buffer = new byte[GetStreamLength(fileStream)];
            ReadStreamBlock(fileStream, buffer, 0, buffer.Length);
            CloseStream(fileStream);
            memoryStream = new MemoryStream();
            WriteStreamBlock(memoryStream, buffer, 0, buffer.Length);
            byte[] result;
            // The true flag and the Unicode decoding below mirror the choices in
            // EncryptStringToFile. A file encrypted with the default pair or another encoding
            // would not decode correctly here.
            result = DecryptToBytes(memoryStream, true);
            return (string)GetEncodingString(GetUnicodeEncoding(), result, 0, result.Length);
        }

        public byte[] EncryptFileWithKey(string path, byte[] key)
        {
            FileStream fileStream;
            byte[] buffer = null;

            fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            buffer = new byte[GetStreamLength(fileStream)];
            ReadStreamBlock(fileStream, buffer, 0, buffer.Length);
            CloseStream(fileStream);
            // The caller supplies the key bytes, and the file bytes go straight to
            // EncryptBytesWithKey without passing through a MemoryStream.
            return EncryptBytesWithKey(buffer, key);
        }

        public byte[] EncryptStream(MemoryStream source, bool useAlternateKey)
        {
            var stage = 0;
            try
            {
                var keyText = defaultKey;
                var ivText = defaultIv;
                if (useAlternateKey)
                {
                    keyText = alternateKey;
                    ivText = alternateIv;
                }
                // Each character of the key text becomes one byte, so the key's byte length equals
                // its text length. The IV is converted in the same way below.
                var keyBytes = new Byte[StringLength(keyText)];
                for (int i = 0; i < StringLength(keyText); i++)
                {
                    keyBytes[i] = ToByteValue(GetCharAt(keyText, i));
                }
                byte[] ivBytes = new Byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    ivBytes[i] = ToByteValue(GetCharAt(ivText, i));
                }
                // RijndaelManaged accepts keys of 16, 24 or 32 bytes and, at its default 128-bit
                // block size, a 16-byte IV. A key or IV text of any other length fails inside the
                // try and ends in the catch below.
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);

                ICryptoTransform encryptor = (ICryptoTransform)CreateEncryptorFor(rijndael, keyBytes, ivBytes);

                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                var bytes = (byte[])GetStreamBytes(source);
                WriteStreamBlock(cryptoStream, bytes, 0, bytes.Length);
                // CryptoStream holds back the last block until its final flush. Reading output
                // before this step would miss the padded tail.
                FlushCryptoStream(cryptoStream);
                // With RijndaelManaged's default PKCS7 padding, the output length is the input
                // length rounded up to the next multiple of 16. For example, 20 bytes become 32,
                // and exactly 16 bytes also become 32.
                var result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                // The message box call has its own try, so an error while showing it is swallowed
                // and the method still returns normally.
                try
                {
                    ShowMessageBox(ConcatFourStrings(Literals.LiteralTable.GetString(2776), stage.ToString(), Literals.LiteralTable.GetString(2814), ex.ToString()));
                }
                catch
                {
                }
            }
            // A real ciphertext is at least 16 bytes long, so a one-byte result tells the caller
            // that encryption failed.
            return new byte[1];
        }

        /// <summary>
        /// The parameters arrive as data, iv, key, but the encryptor below is built from key then
        /// iv. A caller who swaps the two arrays gets an IV-sized key and a key-sized IV.
        /// </summary>
        public byte[] EncryptBytesWithKeyAndIv(byte[] data, byte[] iv, byte[] key)
        {
            var stage = 0;
            try
            {
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);

                ICryptoTransform encryptor = (ICryptoTransform)CreateEncryptorFor(rijndael, key, iv);

                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                FlushCryptoStream(cryptoStream);
                var result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    ShowMessageBox(ConcatFourStrings(Literals.LiteralTable.GetString(2820), stage.ToString(), Literals.LiteralTable.GetString(2858), ex.ToString()));
                }
                catch
                {
                }
            }
            return new byte[1];
        }

        /// <summary>
        /// Works like EncryptStream, but takes the plaintext as an array instead of reading it out
        /// of a MemoryStream.
        /// </summary>
        public byte[] EncryptBytes(byte[] data, bool useAlternateKey)
        {
            var stage = 0;
            try
            {
                var keyText = defaultKey;
                var ivText = defaultIv;
                if (useAlternateKey)
                {
                    keyText = alternateKey;
                    ivText = alternateIv;
                }
                var keyBytes = new Byte[StringLength(keyText)];
                for (int i = 0; i < StringLength(keyText); i++)
                {
                    keyBytes[i] = ToByteValue(GetCharAt(keyText, i));
                }
                byte[] ivBytes = new Byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    ivBytes[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);

                ICryptoTransform encryptor = (ICryptoTransform)CreateEncryptorFor(rijndael, keyBytes, ivBytes);

                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                FlushCryptoStream(cryptoStream);
                var result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    ShowMessageBox(ConcatFourStrings(Literals.LiteralTable.GetString(2864), stage.ToString(), Literals.LiteralTable.GetString(2902), ex.ToString()));
                }
                catch
                {
                }
            }
            return new byte[1];
        }

        /// <summary>
        /// Only the IV comes from the stored text and is chosen by useAlternateIv. The key is the
        /// caller's byte array and must itself be 16, 24 or 32 bytes long.
        /// </summary>
        public byte[] EncryptStreamWithKey(MemoryStream source, byte[] key, bool useAlternateIv)
        {
            var stage = 0;
            try
            {
                var ivText = defaultIv;
                if (useAlternateIv)
                {
                    ivText = alternateIv;
                }
                byte[] ivBytes = new Byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    ivBytes[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);

                ICryptoTransform encryptor = (ICryptoTransform)CreateEncryptorFor(rijndael, key, ivBytes);

                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                var bytes = (byte[])GetStreamBytes(source);
                WriteStreamBlock(cryptoStream, bytes, 0, bytes.Length);
                FlushCryptoStream(cryptoStream);
                var result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    ShowMessageBox(ConcatFourStrings(Literals.LiteralTable.GetString(2908), stage.ToString(), Literals.LiteralTable.GetString(2946), ex.ToString()));
                }
                catch
                {
                }
            }
            return new byte[1];
        }

        /// <summary>
        /// Mirror of EncryptFileToBytes. The useAlternateKey value must match the one used when the
        /// file was encrypted.
        /// </summary>
        public byte[] DecryptFileToBytes(string path, bool useAlternateKey)
        {
            FileStream fileStream;
            byte[] buffer = null;
            MemoryStream memoryStream;

            fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            buffer = new byte[GetStreamLength(fileStream)];
            ReadStreamBlock(fileStream, buffer, 0, buffer.Length);
            memoryStream = new MemoryStream();
            WriteStreamBlock(memoryStream, buffer, 0, buffer.Length);
            CloseStream(fileStream);
            return DecryptToBytes(memoryStream, useAlternateKey);
        }
    }
}
