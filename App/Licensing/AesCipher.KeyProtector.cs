/*
 * Implements RSA block arithmetic on BigNumber for the licensing code. ImportParameters turns the
 * byte arrays of RSAParameters into BigNumber fields, ApplyPublicKey and ApplyPrivateKey raise one
 * fixed-size block to e or d modulo n, and ExportParameters turns the fields back into byte
 * arrays. Block length is fixed in keySizeBytes, which only the constructor sets, so every block
 * passed in must be exactly that long whatever key was imported. A key must be imported before
 * either block operation, because the key fields start null. ResolvePaddingKind maps a hash name
 * to a PaddingKind, and the static helpers wrap hashing, Base64 and string comparison.
 */
namespace App.Licensing
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using BigNumber = global::Licensing.Activation.BigNumber;

    sealed partial class AesCipher
    {
        /// <summary>
        /// Signature padding layouts. Md2/Md4/Md5 are the algorithm byte written into the
        /// DigestInfo prefix, so their values are fixed.
        /// </summary>
        internal enum PaddingKind
        {
            None = 0,
            Sha1 = 1,
            Md2 = 2,
            Md4 = 4,
            Md5 = 5
        }

        // RSA on BigNumber: the raw public- and private-key block operations and PKCS#1 v1.5
        // signatures.
        internal partial class KeyProtector : RSA
        {
            // DER DigestInfo heads: MD2/MD4/MD5 with the algorithm byte (13) left 0, and SHA-1.
            private static object mdDigestInfoPrefix = new byte[] { 0x30, 0x20, 0x30, 0x0C, 0x06, 0x08, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };

            /// <summary>
            /// Both prefix tables are typed as object, so any use must cast them back to byte[];
            /// they are static and shared by every instance.
            /// </summary>
            private static object sha1DigestInfoPrefix = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };

            /// <summary>
            /// Length in bytes of every block the two key operations accept; the constructor sets
            /// it and ImportParameters leaves it unchanged.
            /// </summary>
            private int keySizeBytes;

            // The key parts, as BigNumber; Dispose clears them.
            private object modulus;
            private object exponent;
            private object primeP;
            private object primeQ;
            private object exponentDp;
            private object exponentDq;
            private object coefficient;
            private object privateExponent;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public KeyProtector()
            {
                Initialize();
                // A 1024-bit key gives a 128-byte block.
                keySizeBytes = 128;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ImportParameters(RSAParameters parameters)
            {
                // Every call replaces all eight fields, so importing a public key after a private
                // one also drops the private parts imported earlier.
                modulus = new BigNumber(parameters.Modulus);
                exponent = new BigNumber(parameters.Exponent);
                // Missing private parts stay null, so a public-only key cannot decrypt or sign.
                primeP = !IsSameReference(parameters.P, null) ? new BigNumber(parameters.P) : null;
                primeQ = !IsSameReference(parameters.Q, null) ? new BigNumber(parameters.Q) : null;
                exponentDp = !IsSameReference(parameters.DP, null) ? new BigNumber(parameters.DP) : null;
                exponentDq = !IsSameReference(parameters.DQ, null) ? new BigNumber(parameters.DQ) : null;
                coefficient = !IsSameReference(parameters.InverseQ, null) ? new BigNumber(parameters.InverseQ) : null;
                privateExponent = !IsSameReference(parameters.D, null) ? new BigNumber(parameters.D) : null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override RSAParameters ExportParameters(Boolean includePrivateParameters)
            {
                // Starting from default leaves the six private fields null in the result when
                // includePrivateParameters is false.
                RSAParameters result = default(RSAParameters);
                result.Modulus = (Byte[])ExportBytes(modulus);
                result.Exponent = (Byte[])ExportBytes(exponent);
                if (includePrivateParameters)
                {
                    result.P = (Byte[])ExportBytes(primeP);
                    result.Q = (Byte[])ExportBytes(primeQ);
                    result.DP = (Byte[])ExportBytes(exponentDp);
                    result.DQ = (Byte[])ExportBytes(exponentDq);
                    result.InverseQ = (Byte[])ExportBytes(coefficient);
                    result.D = (Byte[])ExportBytes(privateExponent);
                }
                return result;
            }

            /// <summary>The public-key operation on one block (block ^ e mod n).</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public Byte[] ApplyPublicKey(Byte[] block)
            {
                // The length check comes first, so a 127-byte block is rejected even if its value
                // is below the modulus; callers must left-pad to keySizeBytes.
                if (block.Length != keySizeBytes)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6690));
                }
                if (IsSameReference(modulus, null))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6762));
                }
                BigNumber number = new BigNumber(block);
                // The block, read as a number, must be strictly below the modulus; a block equal
                // to n is rejected as well.
                if (IsGreaterOrEqual(number, modulus))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6788));
                }
                // The result is handed to PadTo with keySizeBytes, the same length the input check
                // demands.
                number = (BigNumber)ModPow(number, exponent, modulus);
                return PadTo((Byte[])ExportBytes(number), keySizeBytes);
            }

            /// <summary>The private-key operation on one block (block ^ d mod n).</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public Byte[] ApplyPrivateKey(Byte[] block)
            {
                if (block.Length != keySizeBytes)
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6834));
                }
                // Only the private exponent is checked because the block is raised to d directly;
                // P, Q, DP, DQ and the coefficient are not used here.
                if (IsSameReference(privateExponent, null))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6906));
                }
                BigNumber number = new BigNumber(block);
                if (IsGreaterOrEqual(number, modulus))
                {
                    throw new ArgumentException(Resources2.StringTable.GetString(6948));
                }
                number = (BigNumber)ModPow(number, privateExponent, modulus);
                return PadTo((Byte[])ExportBytes(number), keySizeBytes);
            }

            /// <summary>Maps a hash name to its layout; names are compared case-insensitively with the OIDs of the two hidden names.</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public PaddingKind ResolvePaddingKind(String hashName)
            {
                // hashName must already be in OID form, since each stored name is mapped through
                // CryptoConfig.MapNameToOID before the case-insensitive compare; a plain name that
                // is not itself that OID matches neither and reaches the exception.
                if (CompareText(hashName, CryptoConfig.MapNameToOID(Resources2.StringTable.GetString(7250)), true) == 0)
                {
                    return PaddingKind.Md5;
                }
                if (CompareText(hashName, CryptoConfig.MapNameToOID(Resources2.StringTable.GetString(7260)), true) == 0)
                {
                    return PaddingKind.Sha1;
                }
                throw new ArgumentException(Resources2.StringTable.GetString(7272));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Object ComputeHash(Object algorithm, Object data)
            {
                // Hashes the whole array; an algorithm that is not a HashAlgorithm or data that is
                // not a byte[] throws InvalidCastException.
                return ((HashAlgorithm)algorithm).ComputeHash((Byte[])data);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Object BytesToText(Object bytes)
            {
                // BytesToText and TextToBytes are inverses, so TextToBytes(BytesToText(b)) gives
                // back the bytes of b.
                return Convert.ToBase64String((Byte[])bytes);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Int32 CompareText(Object first, Object second, Boolean ignoreCase)
            {
                // Returns 0 when equal and a negative or positive number otherwise; with
                // ignoreCase true, strings differing only in case count as equal.
                return String.Compare((String)first, (String)second, ignoreCase);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Object TextToBytes(Object text)
            {
                // Throws FormatException on text that is not valid Base64.
                return Convert.FromBase64String((String)text);
            }
        }
    }
}
