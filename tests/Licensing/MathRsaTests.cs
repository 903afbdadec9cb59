/*
 * Compares the two RSA and big-number copies, Licensing.Activation and App.Licensing.AesCipher,
 * with System.Numerics.BigInteger and RSACryptoServiceProvider. BigNumber takes and gives
 * big-endian bytes, while BigInteger uses little-endian two's complement, so ToBN and FromBN
 * reverse the bytes. The private gcd and inverse helpers are reached by reflection. The Rsa class
 * wraps each copy's block, sign and verify methods as delegates so one theory runs over both.
 * Every key comes from the one static 1024-bit provider Real.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;
using Act = Licensing.Activation;
using Aes = App.Licensing.AesCipher;
using BN = Licensing.Activation.BigNumber;

namespace Tests.Licensing
{
    public class MathRsaTests
    {
        /// <summary>
        /// One 1024-bit key is shared by every test, so block operations use 128-byte blocks.
        /// </summary>
        static readonly RSACryptoServiceProvider Real = new RSACryptoServiceProvider(1024);
        static readonly byte[] Data = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

        static BigInteger Big(Random r)
        {
            // 129 bytes give 1024 bits of value plus a zero sign byte, which keeps the BigInteger
            // positive. Setting the top bit of byte 127 makes the value exactly 1024 bits long, so
            // its BigNumber form fills 32 words.
            byte[] b = new byte[129];
            r.NextBytes(b);
            b[128] = 0;
            b[127] |= 0x80;
            return new BigInteger(b);
        }

        static BN ToBN(BigInteger v) => new BN(Enumerable.Reverse(v.ToByteArray()).ToArray());

        /// <summary>
        /// Reversing the big-endian bytes and appending a zero byte makes BigInteger read them as a
        /// non-negative value.
        /// </summary>
        static BigInteger FromBN(BN v) => new BigInteger(Enumerable.Reverse(v.GetBytes()).Concat(new byte[] { 0 }).ToArray());

        // The gcd and inverse helpers of each copy are private nested classes.
        static BN Call(Type owner, string type, string method, params object[] args)
        {
            MethodInfo m = owner.GetNestedType(type, BindingFlags.NonPublic).GetMethod(method);
            // Invoke wraps exceptions in TargetInvocationException; rethrowing the inner one lets
            // Assert.Throws see the helper's own exception type.
            try { return (BN)m.Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        [Fact]
        public void ArithmeticAgreesWithSystemNumerics()
        {
            Random r = new Random(7);
            for (int i = 0; i < 3; i++)
            {
                // OR with 1 makes the modulus odd.
                BigInteger a = Big(r), b = Big(r), m = Big(r) | 1;
                BN x = ToBN(a), y = ToBN(b), n = ToBN(m);
                Assert.Equal(a * b, FromBN(x * y));
                Assert.Equal(a % m, FromBN(x % n));
                // The uint overload of % returns a plain uint remainder.
                Assert.Equal((uint)(a % 4000000007u), x % 4000000007u);
                Assert.Equal(BigInteger.ModPow(a, b, m), FromBN(x.ModPow(y, n)));
                // The BigNumber difference is compared with the absolute difference, so the order
                // of a and b does not change the result here.
                Assert.Equal(BigInteger.Abs(a - b), FromBN(x - y));
                Assert.Equal(a << 33, FromBN(x << 33));
                Assert.Equal(a >> 33, FromBN(x >> 33));
                Assert.True(x >= x && !(x != ToBN(a)) && x != y);
                // Data holds 32-bit words low word first, and DataLength counts the words in use,
                // which is 32 for a 1024-bit value.
                Assert.Equal((uint)(a & uint.MaxValue), x.Data[0]);
                Assert.Equal(32, x.DataLength);
            }
            // Zero still occupies one word and one byte, and uint.MaxValue times 2 spills into a
            // second word.
            Assert.Equal(new byte[] { 0 }, ((BN)0).GetBytes());
            Assert.Equal(1, ((BN)0).DataLength);
            Assert.Equal(2, ((BN)uint.MaxValue * (BN)2).DataLength);
        }

        [Fact]
        public void GcdAndInverseAgreeWithSystemNumerics()
        {
            Random r = new Random(11);
            // Multiplying both numbers by a shared g of about 512 bits makes their gcd large.
            BigInteger g = Big(r) >> 512, a = Big(r) * g, b = Big(r) * g;
            BigInteger gcd = BigInteger.GreatestCommonDivisor(a, b);
            Assert.Equal(gcd, FromBN(Call(typeof(Act), "ModularMathHelpers", "GreatestCommonDivisor", ToBN(a), ToBN(b))));
            Assert.Equal(gcd, FromBN(Call(typeof(Aes), "ModularMath", "GreatestCommonDivisor", ToBN(a), ToBN(b))));
            // The gcd is also checked with a one-word second operand, 18.
            Assert.Equal(BigInteger.GreatestCommonDivisor(a * 12, 18), FromBN(Call(typeof(Act), "ModularMathHelpers", "GreatestCommonDivisor", ToBN(a * 12), (BN)18u)));

            BigInteger m = Big(r) | 1, x = Big(r);
            while (BigInteger.GreatestCommonDivisor(x, m) != 1) x++;
            foreach (var (owner, type, method) in new[] { (typeof(Act), "ModularMathHelpers", "ModInverseExtended"), (typeof(Aes), "ModularMath", "ExtendedEuclid") })
            {
                BigInteger inv = FromBN(Call(owner, type, method, ToBN(x), ToBN(m)));
                // The inverse is reduced below m and multiplies x to 1 modulo m.
                Assert.True(inv < m);
                Assert.Equal(BigInteger.One, x * inv % m);
                // One-word modulus: 3 * 5 = 1 (mod 7); 6 has no inverse mod 9, which gives 0.
                Assert.Equal(new BigInteger(5), FromBN(Call(owner, type, method, (BN)3, (BN)7)));
                Assert.Equal(BigInteger.Zero, FromBN(Call(owner, type, method, (BN)6, (BN)9)));
                // A many-word modulus sharing a factor with the value has no inverse and throws.
                Assert.Throws<ArithmeticException>(() => Call(owner, type, method, ToBN(x * 2), ToBN(m * 2)));
            }
        }

        // The two RSA copies behind one face.
        public sealed class Rsa
        {
            /// <summary>
            /// Alg provides key import and export; Public and Private apply the raw key to one
            /// block, and Sign and Verify take the data and a hash algorithm.
            /// </summary>
            public RSA Alg;
            public Func<byte[], byte[]> Public, Private;
            public Func<byte[], HashAlgorithm, byte[]> Sign;
            public Func<byte[], HashAlgorithm, byte[], bool> Verify;
        }

        static Rsa Copy(string which)
        {
            if (which == "Activation")
            {
                var p = new Act.LegacyRsaProvider(1024);
                // On the Activation copy, Sign and Verify map to SignData and VerifyData; on the
                // AesCipher copy they map to EncodeSignature and VerifySignature.
                return new Rsa { Alg = p, Public = p.ApplyPublicKey, Private = p.ApplyPrivateKey, Sign = p.SignData, Verify = p.VerifyData };
            }
            var k = new Aes.KeyProtector();
            return new Rsa { Alg = k, Public = k.ApplyPublicKey, Private = k.ApplyPrivateKey, Sign = k.EncodeSignature, Verify = k.VerifySignature };
        }

        static Rsa Loaded(string which)
        {
            Rsa rsa = Copy(which);
            rsa.Alg.ImportParameters(Real.ExportParameters(true));
            return rsa;
        }

        // The padding and the key check are on the Activation copy only.
        static Act.LegacyRsaProvider Legacy(RSAParameters key)
        {
            var p = new Act.LegacyRsaProvider(1024);
            p.ImportParameters(key);
            return p;
        }

        /// <summary>
        /// Feeds each theory the name of one copy.
        /// </summary>
        public static IEnumerable<object[]> Copies => new[] { new object[] { "Activation" }, new object[] { "AesCipher" } };

        [Theory, MemberData(nameof(Copies))]
        public void ImportsKeysFromXml(string which)
        {
            Rsa fromXml = Copy(which);
            fromXml.Alg.FromXmlString(Real.ToXmlString(true));
            Assert.Equal(Real.ExportParameters(false).Modulus, fromXml.Alg.ExportParameters(false).Modulus);
            // Leading zero bytes of the reference D are skipped, because the copy gives D without
            // them.
            Assert.Equal(Real.ExportParameters(true).D.SkipWhile(b => b == 0), fromXml.Alg.ExportParameters(true).D);
        }

        [Fact]
        public void KeyCheckHoldsForARealKeyOnly()
        {
            Assert.True(Legacy(Real.ExportParameters(true)).ValidateKeyParts());
            RSAParameters bad = Real.ExportParameters(true);
            // A changed public exponent, or a flipped bit in P, breaks the relations between the
            // key parts, so the check fails.
            bad.Exponent = new byte[] { 1, 0, 2 };
            Assert.False(Legacy(bad).ValidateKeyParts());
            bad = Real.ExportParameters(true);
            bad.P[bad.P.Length - 1] ^= 2;
            Assert.False(Legacy(bad).ValidateKeyParts());
        }

        [Fact]
        public void EncryptsAndDecryptsLikeRsaCryptoServiceProvider()
        {
            var rsa = Legacy(Real.ExportParameters(true));
            // 117 bytes is the most PKCS#1 v1.5 encryption padding fits in a 128-byte block: 128
            // minus 11.
            byte[] message = Enumerable.Range(0, 117).Select(i => (byte)i).ToArray();
            byte[] cipher = rsa.PadForEncryption(message, false);
            Assert.Equal(128, cipher.Length);
            Assert.Equal(message, rsa.UnpadDecryption(cipher, false));
            // The real provider decrypts the copy's output, and the copy decrypts the real
            // provider's output, so the padding agrees in both directions.
            Assert.Equal(message, Real.Decrypt(cipher, false));
            Assert.Equal(Data, rsa.UnpadDecryption(Real.Encrypt(Data, false), false));
        }

        [Fact]
        public void EncryptionPaddingErrors()
        {
            var rsa = Legacy(Real.ExportParameters(true));
            // The true flag, which selects OAEP in RSACryptoServiceProvider, is refused here; 118
            // bytes is one byte over the limit.
            Assert.Throws<ArgumentException>(() => rsa.PadForEncryption(Data, true));
            Assert.Throws<ArgumentException>(() => rsa.UnpadDecryption(new byte[128], true));
            Assert.Throws<ArgumentException>(() => rsa.PadForEncryption(new byte[118], false));
            // Decrypted blocks must start 00 02 and hold a zero separator before the last byte.
            byte[] type1 = new byte[128];
            // Applying the public key and then unpadding, which uses the private key, gives this
            // block back; its 00 01 start is refused.
            type1[1] = 1;
            type1[127] = 9;
            Assert.Throws<ArgumentException>(() => rsa.UnpadDecryption(rsa.ApplyPublicKey(type1), false));
            // All bytes are 02 apart from the zero first and last bytes, so the block starts 00 02
            // but has no zero separator before its last byte.
            byte[] noSeparator = Enumerable.Repeat((byte)2, 128).ToArray();
            noSeparator[0] = 0;
            noSeparator[127] = 0;
            Assert.Throws<ArgumentException>(() => rsa.UnpadDecryption(rsa.ApplyPublicKey(noSeparator), false));
        }

        [Theory, MemberData(nameof(Copies))]
        public void BlockOperationsRejectWrongBlocksAndMissingKeys(string which)
        {
            Rsa rsa = Loaded(which), publicOnly = Copy(which);
            publicOnly.Alg.ImportParameters(Real.ExportParameters(false));
            // A block must be exactly 128 bytes and below the modulus, so a block of all 0xFF is
            // refused. The private operation needs the private key, and a copy holding no key
            // refuses even the public one.
            Assert.Throws<ArgumentException>(() => rsa.Public(new byte[129]));
            Assert.Throws<ArgumentException>(() => rsa.Private(new byte[127]));
            Assert.Throws<ArgumentException>(() => rsa.Public(Enumerable.Repeat((byte)255, 128).ToArray()));
            Assert.Throws<ArgumentException>(() => publicOnly.Private(new byte[128]));
            Assert.Throws<ArgumentException>(() => Copy(which).Public(new byte[128]));
        }

        [Theory, MemberData(nameof(Copies))]
        public void SignsAndVerifiesLikeRsaCryptoServiceProvider(string which)
        {
            Rsa rsa = Loaded(which);
            foreach (Func<HashAlgorithm> hash in new Func<HashAlgorithm>[] { () => new MD5CryptoServiceProvider(), () => new SHA1CryptoServiceProvider() })
            {
                byte[] signature = rsa.Sign(Data, hash());
                // PKCS#1 v1.5 signatures are deterministic, so the copy's signature must equal the
                // real provider's byte for byte.
                Assert.Equal(signature, Real.SignData(Data, hash()));
                Assert.True(Real.VerifyData(Data, hash(), signature));
                Assert.True(rsa.Verify(Data, hash(), signature));
                byte[] changed = (byte[])Data.Clone();
                changed[3] ^= 1;
                Assert.False(rsa.Verify(changed, hash(), signature));
                // A signature one byte short makes verification return false instead of throwing.
                Assert.False(rsa.Verify(Data, hash(), signature.Take(127).ToArray()));
            }
            // An MD5 signature does not pass as SHA-1, nor the reverse.
            Assert.False(rsa.Verify(Data, new SHA1CryptoServiceProvider(), rsa.Sign(Data, new MD5CryptoServiceProvider())));
            Assert.False(rsa.Verify(Data, new MD5CryptoServiceProvider(), rsa.Sign(Data, new SHA1CryptoServiceProvider())));
            // SHA-256 is not among the supported hashes and is refused.
            Assert.Throws<ArgumentException>(() => rsa.Sign(Data, new SHA256Managed()));
        }

        [Fact]
        public void DigestPaddingChecksLengthsAndLayout()
        {
            var p = (Act.LegacyRsaProvider)Loaded("Activation").Alg;
            var k = (Aes.KeyProtector)Loaded("AesCipher").Alg;
            // A 16-byte digest is refused as SHA-1 and a 20-byte one as MD5. 118 bytes is refused
            // even without a digest prefix, since 118 plus 11 bytes of padding exceeds 128.
            Assert.Throws<ArgumentException>(() => p.SignHash(new byte[16], Act.HashId.Sha1));
            Assert.Throws<ArgumentException>(() => k.SignHash(new byte[20], Aes.PaddingKind.Md5));
            Assert.Throws<ArgumentException>(() => k.SignHash(new byte[118], Aes.PaddingKind.None));
            byte[] md2 = new byte[16];
            Assert.True(p.VerifySignature(md2, p.SignHash(md2, Act.HashId.Md2), Act.HashId.Md2));
            // Signing as MD2 and checking as MD4 fails: both digests are 16 bytes and differ only
            // in their prefix.
            Assert.False(k.VerifyPadded(md2, k.SignHash(md2, Aes.PaddingKind.Md2), Aes.PaddingKind.Md4));
            // With no prefix, the raw data is signed and verified as it is.
            Assert.True(k.VerifyPadded(Data, k.SignHash(Data, Aes.PaddingKind.None), Aes.PaddingKind.None));
            Assert.False(p.VerifySignature(Data, p.SignHash(Data, Act.HashId.None), Act.HashId.Sha1));
        }
    }
}
