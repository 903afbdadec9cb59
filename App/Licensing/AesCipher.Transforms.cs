/*
 * Decrypts and encrypts bytes with Rijndael in CBC mode, always through the same pipeline: build
 * the key and IV bytes, create a transform, and write the whole input through a CryptoStream into
 * a MemoryStream. After that, FlushFinalBlock is called and the output is copied out. The key
 * comes either from the stored default or alternate text, picked by useAlternate, or from the
 * caller; the IV always comes from stored text. Any exception in the pipeline is swallowed. The
 * byte methods then return a one-byte array and DecryptToStream returns null, so callers detect
 * failure by those values, not by catching.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptToBytes(MemoryStream input, bool useAlternate)
        {
            try
            {
                // Key and IV text are chosen as a pair, so useAlternate swaps both at once and
                // never mixes the alternate key with the default IV.
                string keyText = defaultKey;
                string ivText = defaultIv;
                if (useAlternate)
                {
                    keyText = alternateKey;
                    ivText = alternateIv;
                }
                // Each character becomes one byte through Convert.ToByte, so a 16-character text
                // gives a 16-byte key, and a character code above 255 throws OverflowException,
                // which the catch turns into the failure value.
                byte[] key = new byte[StringLength(keyText)];
                for (int i = 0; i < StringLength(keyText); i++)
                {
                    key[i] = ToByteValue(GetCharAt(keyText, i));
                }
                byte[] iv = new byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    iv[i] = ToByteValue(GetCharAt(ivText, i));
                }
                // Only the mode is set, so the default 128-bit block and PKCS7 padding apply; the
                // IV must therefore be 16 bytes and the key 16, 24 or 32 bytes, or creating the
                // transform throws and the catch answers.
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateDecryptorFor(rijndael, key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                // ToArray copies the whole stream contents whatever its Position, so an input
                // stream already read to its end still decrypts in full.
                byte[] data = (byte[])GetStreamBytes(input);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                // FlushFinalBlock processes the last block and strips its padding, and without it
                // the output would lack its final bytes; a wrong key or damaged data usually fails
                // the padding check here and lands in the catch.
                FlushCryptoStream(cryptoStream);
                // The output is copied before either stream is closed; closing output first and
                // then the CryptoStream leaves both closed, and a MemoryStream accepts the second
                // close.
                byte[] result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch
            {
                // A one-byte array holding 0 signals failure, so a genuine plaintext of exactly
                // one zero byte cannot be told apart from it.
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptWithKeyBytes(MemoryStream input, byte[] key, bool useAlternate)
        {
            try
            {
                // Only the IV follows useAlternate here; the key is the caller's bytes as given.
                string ivText = defaultIv;
                if (useAlternate)
                {
                    ivText = alternateIv;
                }
                byte[] iv = new byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    iv[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateDecryptorFor(rijndael, key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] data = (byte[])GetStreamBytes(input);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch
            {
            }
            // Reached only through the empty catch, since the try returns on success; it is the
            // same one-byte failure value as in the other methods.
            return new byte[1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptBytesWithKey(byte[] input, byte[] key)
        {
            try
            {
                // Always the default IV, so with the same key this output decrypts through
                // DecryptStreamWithKey, or through DecryptWithKeyBytes with useAlternate false.
                string ivText = defaultIv;
                byte[] iv = new byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    iv[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateEncryptorFor(rijndael, key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                // PKCS7 padding makes the result a whole number of 16-byte blocks; for example, 20
                // input bytes give 32 output bytes, and 16 give 32.
                WriteStreamBlock(cryptoStream, input, 0, input.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch
            {
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptStreamWithKey(MemoryStream input, byte[] key)
        {
            try
            {
                string ivText = defaultIv;
                byte[] iv = new byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    iv[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateDecryptorFor(rijndael, key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] data = (byte[])GetStreamBytes(input);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])GetStreamBytes(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch
            {
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryStream DecryptToStream(MemoryStream input, bool useAlternate)
        {
            try
            {
                string keyText = defaultKey;
                string ivText = defaultIv;
                if (useAlternate)
                {
                    keyText = alternateKey;
                    ivText = alternateIv;
                }
                byte[] key = new byte[StringLength(keyText)];
                for (int i = 0; i < StringLength(keyText); i++)
                {
                    key[i] = ToByteValue(GetCharAt(keyText, i));
                }
                byte[] iv = new byte[StringLength(ivText)];
                for (int i = 0; i < StringLength(ivText); i++)
                {
                    iv[i] = ToByteValue(GetCharAt(ivText, i));
                }
                RijndaelManaged rijndael = new RijndaelManaged();
                SetCipherMode(rijndael, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateDecryptorFor(rijndael, key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] data = (byte[])GetStreamBytes(input);
                WriteStreamBlock(cryptoStream, data, 0, data.Length);
                FlushCryptoStream(cryptoStream);
                // output is closed before it is returned. MemoryStream.ToArray still works on a
                // closed stream, but reading, seeking or writing it throws
                // ObjectDisposedException.
                CloseStream(output);
                CloseStream(cryptoStream);
                return output;
            }
            catch
            {
                // This stream-returning form marks failure with null rather than a one-byte array.
                return null;
            }
        }
    }
}
