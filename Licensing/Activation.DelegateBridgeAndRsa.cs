/*
 * Supplies two nested helpers of Activation. DelegateBridge is a set of static, non-inlined
 * forwarders. Some pass their arguments straight to Activation's summary, hashing and transform
 * methods. The rest wrap single framework calls, such as string concatenation, byte parsing and
 * icon drawing, behind object-typed parameters that are cast back inside. LegacyRsaProvider is an
 * RSA subclass that keeps its key parts as Activation.BigNumber values: ImportParameters must run
 * first, then PadForEncryption feeds ApplyPublicKey and UnpadDecryption reads the output of
 * ApplyPrivateKey, all on blocks exactly blockSize bytes long.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
    internal sealed partial class Activation
    {
        internal partial class DelegateBridge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BuildDescriptionFromFlags(bool useMachineModel, bool useCpuName, bool useCpuInfo, bool useDiskModel)
            {
                // Arguments are passed through unchanged and in the same order, so each flag means
                // whatever the called Activation method makes of it; the other forwarders below
                // follow the same rule.
                return Activation.BuildDescriptionFromFlags(useMachineModel, useCpuName, useCpuInfo, useDiskModel);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object HashObjectBytes(object text)
            {
                return Activation.HashObjectBytes(text);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ResetTransform()
            {
                // This method and TransformObject both reach Activation.Transformer through the
                // type rather than an instance, so any state it holds is shared by every caller of
                // the bridge, and a reset affects all later transforms.
                Activation.Transformer.Reset();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object TransformObject(object data)
            {
                return Activation.Transformer.Transform(data);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatPair(object first, object second)
            {
                // A non-string argument makes the cast throw InvalidCastException, while a null
                // string concatenates as empty; for example "ab" plus null gives "ab".
                return (string)first + (string)second;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SubstringOf(object text, int start, int length)
            {
                // Throws ArgumentOutOfRangeException when start or start plus length falls outside
                // the string; for example "license" with 2 and 3 gives "cen".
                return ((string)text).Substring(start, length);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatArray(object parts)
            {
                // parts must be a string[]; null elements count as empty, but a null array makes
                // string.Concat throw ArgumentNullException.
                return string.Concat((string[])parts);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysTrue()
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysFalse()
            {
                return false;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BuildSummaryFromFlags(bool useDriveSerial, bool useCpuName, bool useCpuInfo, bool useDiskModel)
            {
                return Activation.BuildSummaryFromFlags(useDriveSerial, useCpuName, useCpuInfo, useDiskModel);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BuildSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth)
            {
                return Activation.BuildSummary(useFirst, useSecond, useThird, useFourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BuildAlternateSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth)
            {
                return Activation.BuildAlternateSummary(useFirst, useSecond, useThird, useFourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ComputeMd5Hex(bool useFirst, bool useSecond, bool useThird, bool useFourth)
            {
                return Activation.ComputeMd5Hex(useFirst, useSecond, useThird, useFourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object HashObjectBytesChecked(object text)
            {
                return Activation.HashObjectBytesChecked(text);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ComputeMd5Digest(bool useFirst, bool useSecond, bool useThird, bool useFourth)
            {
                return Activation.ComputeMd5Digest(useFirst, useSecond, useThird, useFourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void FlushTrace()
            {
                ApplicationHelpers.HostServices.FlushTrace();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatTriple(object first, object second, object third)
            {
                // Same casting and null rules as ConcatPair, joined left to right.
                return (string)first + (string)second + (string)third;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static byte ParseByte(object text)
            {
                // Convert.ToByte returns 0 for a null string, throws FormatException on
                // non-numeric text and OverflowException outside 0 to 255; for example "200" gives
                // 200 but "256" throws.
                return Convert.ToByte((string)text);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color ColorFromArgb(int red, int green, int blue)
            {
                // Alpha is fixed at 255, and each channel must lie in 0 to 255 or Color.FromArgb
                // throws ArgumentException.
                return Color.FromArgb(red, green, blue);
            }

            /// <summary>
            /// graphics and icon must really be a Graphics and an Icon; x and y set the icon's
            /// upper-left corner, and the icon is drawn at its own size.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DrawIconAt(object graphics, object icon, int x, int y)
            {
                ((Graphics)graphics).DrawIcon((Icon)icon, x, y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetStringLength(object text)
            {
                // A null argument throws NullReferenceException rather than yielding 0.
                return ((string)text).Length;
            }
        }

        internal partial class LegacyRsaProvider : RSA
        {
            private const int PaddingPkcs1 = 1;

            private const int PaddingOaep = 2;

            // DER DigestInfo heads: MD2/MD4/MD5 with the algorithm byte (13) left 0, and SHA-1.
            private static object mdDigestInfoPrefix = new byte[] { 0x30, 0x20, 0x30, 0x0C, 0x06, 0x08, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };

            private static object sha1DigestInfoPrefix = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };

            /// <summary>
            /// Byte length of the modulus; ApplyPublicKey and ApplyPrivateKey accept and return
            /// blocks of exactly this length, and PadForEncryption builds blocks of it.
            /// </summary>
            private int blockSize;

            /// <summary>
            /// Set only by ImportParameters, together with exponent; the six fields after exponent
            /// stay null when the imported parameters lack them.
            /// </summary>
            private object modulus;

            private object exponent;

            private object primeP;

            private object primeQ;

            private object exponentDp;

            private object exponentDq;

            private object coefficient;

            private object privateExponent;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LegacyRsaProvider()
            {
                InitializeResources();
                SetupInstance(this);
                // 128 bytes corresponds to a 1024-bit modulus; ImportParameters never recomputes
                // blockSize, so the constructor choice must match the key that is imported later.
                this.blockSize = 128;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LegacyRsaProvider(int keySize)
            {
                InitializeResources();
                SetupInstance(this);
                // Integer division drops any remainder; for example 2048 gives 256 and 1020 gives
                // 127.
                this.blockSize = keySize / 8;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ImportParameters(RSAParameters parameters)
            {
                // Modulus and Exponent are wrapped unconditionally, so a public-only key is enough
                // for ApplyPublicKey; a missing D leaves privateExponent null, which
                // ApplyPrivateKey rejects.
                this.modulus = new Activation.BigNumber(parameters.Modulus);
                this.exponent = new Activation.BigNumber(parameters.Exponent);
                this.primeP = !IsSameReference(parameters.P, null) ? new Activation.BigNumber(parameters.P) : null;
                this.primeQ = !IsSameReference(parameters.Q, null) ? new Activation.BigNumber(parameters.Q) : null;
                this.exponentDp = !IsSameReference(parameters.DP, null) ? new Activation.BigNumber(parameters.DP) : null;
                this.exponentDq = !IsSameReference(parameters.DQ, null) ? new Activation.BigNumber(parameters.DQ) : null;
                this.coefficient = !IsSameReference(parameters.InverseQ, null) ? new Activation.BigNumber(parameters.InverseQ) : null;
                this.privateExponent = !IsSameReference(parameters.D, null) ? new Activation.BigNumber(parameters.D) : null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                // Only Modulus and Exponent are filled unless includePrivateParameters is true.
                RSAParameters result = default(RSAParameters);
                result.Modulus = (byte[])ToByteArray(this.modulus);
                result.Exponent = (byte[])ToByteArray(this.exponent);
                if (includePrivateParameters)
                {
                    result.P = (byte[])ToByteArray(this.primeP);
                    result.Q = (byte[])ToByteArray(this.primeQ);
                    result.DP = (byte[])ToByteArray(this.exponentDp);
                    result.DQ = (byte[])ToByteArray(this.exponentDq);
                    result.InverseQ = (byte[])ToByteArray(this.coefficient);
                    result.D = (byte[])ToByteArray(this.privateExponent);
                }
                return result;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ApplyPublicKey(byte[] block)
            {
                if (block.Length != this.blockSize)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6690));
                }
                if (IsSameReference(this.modulus, null))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6762));
                }
                // The block's bytes are read as one number, which must be below the modulus; a
                // value at or above n would wrap around modulo n and could not be recovered.
                Activation.BigNumber number = new Activation.BigNumber(block);
                if (IsGreaterOrEqual(number, this.modulus))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6788));
                }
                // Raw RSA with no padding: the result is block^e mod n. ResizeBytes then brings
                // the result back to blockSize bytes, so callers always receive a fixed-length
                // block.
                number = (Activation.BigNumber)ModPow(number, this.exponent, this.modulus);
                byte[] bytes = (byte[])ToByteArray(number);
                return ResizeBytes(bytes, this.blockSize);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ApplyPrivateKey(byte[] block)
            {
                if (block.Length != this.blockSize)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6834));
                }
                if (IsSameReference(this.privateExponent, null))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6906));
                }
                Activation.BigNumber number = new Activation.BigNumber(block);
                if (IsGreaterOrEqual(number, this.modulus))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6948));
                }
                // Same as the public path but with d: block^d mod n, computed directly from
                // privateExponent and modulus.
                number = (Activation.BigNumber)ModPow(number, this.privateExponent, this.modulus);
                byte[] bytes = (byte[])ToByteArray(number);
                return ResizeBytes(bytes, this.blockSize);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool ValidateKeyParts()
            {
                // This first confirms that the two stored primes, P and Q, multiply to the modulus.
                Activation.BigNumber product = (Activation.BigNumber)Multiply(this.primeP, this.primeQ);
                if (NotEquals(product, this.modulus))
                {
                    return false;
                }
                // Worked case: p = 61 and q = 53 give n = 3233 and (p-1)(q-1) = 3120. With e = 17
                // and d = 2753, e*d = 46801 = 15*3120 + 1, so the remainder is 1 and the check
                // passes.
                Activation.BigNumber firstFactor = (Activation.BigNumber)Subtract(this.primeP, FromInt(1));
                Activation.BigNumber secondFactor = (Activation.BigNumber)Subtract(this.primeQ, FromInt(1));
                Activation.BigNumber totient = (Activation.BigNumber)Multiply(firstFactor, secondFactor);
                // The key counts as consistent only when e * d leaves a remainder of exactly 1
                // modulo (p-1)(q-1).
                Activation.BigNumber remainder = (Activation.BigNumber)Mod(Multiply(this.exponent, this.privateExponent), totient);
                return !NotEqualsUint(remainder, 1U);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] PadForEncryption(byte[] message, bool useOaep)
            {
                // Only the PKCS #1 v1.5 layout is built here. Passing true for useOaep always
                // throws.
                if (useOaep)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6994));
                }
                int length = message.Length;
                // The PKCS #1 v1.5 type 2 layout is 00 02, then at least eight nonzero random
                // bytes, then 00, then the message. For a 128-byte block and a 20-byte message,
                // paddingLength is 105, and the longest message allowed is blockSize minus 11,
                // which is 117.
                int paddingLength = this.blockSize - 3 - length;
                if (paddingLength < 8)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(7064));
                }
                byte[] block = new byte[this.blockSize];
                block[0] = 0;
                block[1] = 2;
                byte[] padding = new byte[paddingLength];
                using (RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider())
                {
                    FillRandomBytes(rngcryptoServiceProvider, padding);
                }
                // No padding byte may be zero, because UnpadDecryption takes the first zero after
                // offset 2 as the separator. A zero byte becomes the low byte of its index, and
                // positions whose low byte is 0 (index 0, 256, ...) are set to 1 whatever was
                // drawn.
                for (int index = 0; index < paddingLength; index++)
                {
                    if (padding[index] == 0)
                    {
                        padding[index] = (byte)index;
                    }
                    if ((byte)index == 0)
                    {
                        padding[index] = 1;
                    }
                }
                CopyBytes(padding, 0, block, 2, paddingLength);
                // This zero is the separator that UnpadDecryption searches for; the message
                // follows it directly and fills the block to the end.
                block[paddingLength + 2] = 0;
                CopyBytes(message, 0, block, paddingLength + 3, length);
                // The padded block has exactly blockSize bytes and starts with 0, so its value is
                // below any modulus of that byte length and passes ApplyPublicKey's range check.
                return this.ApplyPublicKey(block);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] UnpadDecryption(byte[] data, bool useOaep)
            {
                // Only the PKCS #1 v1.5 layout is accepted. Passing true for useOaep always throws.
                if (useOaep)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(7096));
                }
                // ApplyPrivateKey returns blockSize bytes, which keeps the two header bytes at
                // fixed positions for the check below.
                byte[] block = this.ApplyPrivateKey(data);
                if (block[0] != 0 || block[1] != 2)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(7166));
                }
                int length = block.Length;
                int index = 2;
                // The scan stops before the last byte, so a separator found only in the final
                // position counts as missing and throws, which rejects an empty message.
                while (index < length - 1 && block[index] != 0)
                {
                    index++;
                }
                if (index >= length - 1)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(7216));
                }
                // The pre-increment steps past the separator. For example, in a 128-byte block
                // with the separator at 107, index becomes 108 and 20 message bytes are copied
                // out.
                int count = length - ++index;
                byte[] result = new byte[count];
                CopyBytes(block, index, result, 0, count);
                return result;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Activation.HashId ResolveHashId(string hashName)
            {
                // hashName is matched against the results of MapNameToOid for two names from the
                // string table, tried in order. Primary wins if both would match, and any other
                // name throws.
                if (CompareStrings(hashName, MapNameToOid(Resources2.StringTable.GetString(7250)), true) == 0)
                {
                    return Activation.HashId.Primary;
                }
                if (CompareStrings(hashName, MapNameToOid(Resources2.StringTable.GetString(7260)), true) == 0)
                {
                    return Activation.HashId.Secondary;
                }
                throw new ArgumentException(Resources2.StringTable.GetString(7272));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] SignDigest(byte[] hash, string hashName)
            {
                // ResolveHashId throws for an unrecognised name before SignHash runs, so no
                // signature is attempted for it.
                Activation.HashId hashId = this.ResolveHashId(hashName);
                return this.SignHash(hash, hashId);
            }
        }
    }
}
