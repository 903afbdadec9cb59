using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.Licensing;
using Licensing;
using Xunit;

namespace Tests.Licensing
{
    // Rijndael, three-digit byte text, SHA-256 and CRC-32 of both licensing copies. The built-in
    // key and IV texts are hidden table texts (the stand-in answers ""), so the cipher gets known
    // texts put into its key fields; every step then runs through the library's own code.
    public class CipherTests
    {
        const string Key = "0123456789abcdef0123456789ABCDEF", Iv = "fedcba9876543210";
        const string AltKey = "abcdefghijklmnop", AltIv = "ponmlkjihgfedcba";
        static readonly byte[] Data = Encoding.ASCII.GetBytes("Licence data, 23 bytes!");

        static object NewCipher(Type type)
        {
            object cipher = Activator.CreateInstance(type);
            foreach (var field in new[] { ("defaultKey", Key), ("defaultIv", Iv), ("alternateKey", AltKey), ("alternateIv", AltIv) })
                type.GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cipher, field.Item2);
            return cipher;
        }

        static object Call(object cipher, string name, params object[] args)
        {
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            return cipher.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, types, null).Invoke(cipher, args);
        }

        static byte[] Reference(byte[] data, string key, string iv, bool encrypt)
        {
            var rijndael = new RijndaelManaged { Mode = CipherMode.CBC };
            byte[] k = Encoding.ASCII.GetBytes(key), v = Encoding.ASCII.GetBytes(iv);
            return (encrypt ? rijndael.CreateEncryptor(k, v) : rijndael.CreateDecryptor(k, v)).TransformFinalBlock(data, 0, data.Length);
        }

        static MemoryStream Stream(byte[] bytes) { return new MemoryStream(bytes); }

        [Fact]
        public void Rijndael_RoundTripsBytesStreamsTextAndFiles()
        {
            object cipher = NewCipher(typeof(AesCipher));
            byte[] key = Encoding.ASCII.GetBytes(AltKey);

            // Bytes and streams with the built-in key texts: the same output as RijndaelManaged.
            byte[] encrypted = (byte[])Call(cipher, "EncryptBytes", Data, false);
            Assert.Equal(Reference(Data, Key, Iv, true), encrypted);
            Assert.Equal(Data, (byte[])Call(cipher, "DecryptToBytes", Stream(encrypted), false));
            byte[] alternate = (byte[])Call(cipher, "EncryptStream", Stream(Data), true);
            Assert.Equal(Reference(Data, AltKey, AltIv, true), alternate);
            Assert.Equal(Data, ((MemoryStream)Call(cipher, "DecryptToStream", Stream(alternate), true)).ToArray());

            // A given key (with a built-in IV), and a given key and IV.
            Assert.Equal(Data, (byte[])Call(cipher, "DecryptWithKeyBytes", Stream((byte[])Call(cipher, "EncryptStreamWithKey", Stream(Data), key, true)), key, true));
            Assert.Equal(Data, (byte[])Call(cipher, "DecryptStreamWithKey", Stream((byte[])Call(cipher, "EncryptBytesWithKey", Data, key)), key));
            Assert.Equal(Reference(Data, AltKey, Iv, true), (byte[])Call(cipher, "EncryptBytesWithKeyAndIv", Data, Encoding.ASCII.GetBytes(Iv), key));

            // Text through a file (UTF-16), and a file's bytes.
            string dir = Path.Combine(Path.GetTempPath(), "CipherTests", Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "sub", "licence.bin");
            try
            {
                Call(cipher, "EncryptStringToFile", "Grüße ☃ licence", path);
                Assert.Equal(Reference(Encoding.Unicode.GetBytes("Grüße ☃ licence"), AltKey, AltIv, true), File.ReadAllBytes(path));
                Assert.Equal("Grüße ☃ licence", Call(cipher, "DecryptFileToString", path));
                File.WriteAllBytes(path, Data);
                File.WriteAllBytes(path, (byte[])Call(cipher, "EncryptFileToBytes", path, false));
                Assert.Equal(Data, (byte[])Call(cipher, "DecryptFileToBytes", path, false));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Rijndael_DecryptFailuresGiveOneZeroByte()
        {
            object cipher = NewCipher(typeof(AesCipher));
            // A length that is not a whole number of 16-byte blocks.
            Assert.Equal(new byte[1], (byte[])Call(cipher, "DecryptToBytes", Stream(new byte[17]), false));
            Assert.Null(Call(cipher, "DecryptToStream", Stream(new byte[17]), false));
            // Decrypting with the other key leaves bad PKCS#7 padding.
            byte[] encrypted = (byte[])Call(cipher, "EncryptBytes", Data, false);
            Assert.Equal(new byte[1], (byte[])Call(cipher, "DecryptToBytes", Stream(encrypted), true));
            Assert.Equal(new byte[1], (byte[])Call(cipher, "DecryptWithKeyBytes", Stream(encrypted), Encoding.ASCII.GetBytes(AltKey), false));
            // The Activation entry points hand on to AesCipher: a partial block decrypts to one zero char.
            Assert.Equal("\0", Activation.DecryptFromBase64(Convert.ToBase64String(new byte[17]), Encoding.ASCII.GetBytes(AltKey)));
        }

        [Fact]
        public void MalformedByteTextAndBase64_Throw()
        {
            // Three digits per byte: a non-digit or a value over 255 fails before any decryption.
            Assert.Throws<FormatException>(() => Activation.DecodeFromTripleChars("07210x"));
            Assert.Throws<OverflowException>(() => Activation.DecodeFromTripleChars("072256"));
            Assert.Throws<FormatException>(() => Activation.DecodeDate("0202x0"));
            Assert.Throws<FormatException>(() => Activation.DecryptFromBase64("not*base64", new byte[32]));
        }

        [Fact]
        public void Sha256AndBase64_MatchTheFramework()
        {
            byte[] text = Encoding.Unicode.GetBytes("Machine ✓ 42");
            byte[] digest = SHA256.Create().ComputeHash(text);
            Assert.Equal(digest, Activation.HashObjectBytes("Machine ✓ 42"));
            Assert.Equal(Convert.ToBase64String(digest), Activation.HashObjectToEncodedText("Machine ✓ 42"));
            Array.Reverse(text);
            Assert.Equal(SHA256.Create().ComputeHash(text), Activation.HashObjectBytesChecked("Machine ✓ 42"));
        }

        [Fact]
        public void Transformer_GivesCrc32()
        {
            Activation.DelegateBridge.ResetTransform();
            Assert.Equal(BitConverter.GetBytes(0xCBF43926U), (byte[])Activation.DelegateBridge.TransformObject(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(new byte[4], (byte[])Activation.DelegateBridge.TransformObject(new byte[0]));
        }
    }
}
