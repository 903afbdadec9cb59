/*
 * Implements raw-RSA signing and verification on a custom RSA subclass whose key is held in
 * BigNumber fields. It also provides static wrappers that the rest of the class uses for BigNumber
 * arithmetic, XML reading and byte copying. EncodeSignature and VerifySignature choose a padding
 * kind from the hash algorithm's exact type, hash the data, and pass the result to SignHash or
 * VerifyPadded. SignHash builds a key-sized PKCS#1 v1.5 type-1 block (00 01 FF…FF 00, then an
 * optional DigestInfo prefix and the hash) and runs it through ApplyPrivateKey. VerifyPadded runs
 * the signature through ApplyPublicKey and parses the same layout back, with keySizeBytes fixing
 * the block length on both sides.
 */
namespace App.Licensing
{
    using System;
    using System.Security.Cryptography;
    using System.Xml;
    using BigNumber = global::Licensing.Activation.BigNumber;

    sealed partial class AesCipher
    {
        internal partial class KeyProtector : RSA
        {
            /// <summary>
            /// Builds the padded block for an already computed hash and signs it with the private
            /// key. The hash length must match the padding kind: 20 bytes for Sha1 and 16 for the
            /// MD kinds, while None accepts any length. A padding value outside the listed cases
            /// leaves paddingLength at 0, and the minimum-length check then rejects it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] SignHash(Byte[] hash, PaddingKind padding)
            {
                int hashLength = hash.Length;
                int paddingLength = 0;

                switch (padding)
                {
                    case PaddingKind.None:
                        // For None the payload is the bare hash, so the FF run fills whatever is
                        // left after the 3 fixed bytes (00, 01 and the 00 separator) and the hash.
                        paddingLength = keySizeBytes - 3 - hashLength;
                        break;
                    case PaddingKind.Sha1:
                        if (hashLength != 20)
                        {
                            throw new ArgumentException(Literals.LiteralTable.GetString(8336));
                        }

                        // 35 is the 15-byte prefix plus the 20-byte hash. With a 128-byte key this
                        // gives 128 - 3 - 35 = 90 bytes of FF.
                        paddingLength = keySizeBytes - 3 - 35;
                        break;
                    case PaddingKind.Md2:
                    case PaddingKind.Md4:
                    case PaddingKind.Md5:
                        if (hashLength != 16)
                        {
                            throw new ArgumentException(Literals.LiteralTable.GetString(8268));
                        }

                        // 34 is the 18-byte prefix plus the 16-byte hash.
                        paddingLength = keySizeBytes - 3 - 34;
                        break;
                }

                // At least 8 FF bytes are required. A key too small for the payload gives a small
                // or negative paddingLength and is rejected here, before the block is written.
                if (paddingLength < 8)
                {
                    throw new ArgumentException(Literals.LiteralTable.GetString(8406));
                }

                // The block starts with 00 at byte 0 and 01 at byte 1, then FF from byte 2 to
                // paddingLength+1, one 00 separator, and the payload from paddingLength+3 to the
                // end. In the 128-byte SHA-1 example that is FF at 2..91, 00 at 92, the prefix at
                // 93..107 and the hash at 108..127.
                Byte[] block = new Byte[keySizeBytes];
                block[0] = 0;
                block[1] = 1;

                for (int index = 0; index < paddingLength; index++)
                {
                    block[index + 2] = 255;
                }

                block[paddingLength + 2] = 0;

                switch (padding)
                {
                    case PaddingKind.None:
                        CopyBytes(hash, 0, block, paddingLength + 3, hashLength);
                        break;
                    case PaddingKind.Sha1:
                        CopyBytes(sha1DigestInfoPrefix, 0, block, paddingLength + 3, 15);
                        CopyBytes(hash, 0, block, paddingLength + 3 + 15, hashLength);
                        break;
                    case PaddingKind.Md2:
                    case PaddingKind.Md4:
                    case PaddingKind.Md5:
                        CopyBytes(mdDigestInfoPrefix, 0, block, paddingLength + 3, 18);
                        // The three MD kinds share one prefix. The byte at offset 13 inside it is
                        // overwritten with the numeric value of the padding kind, and VerifyPadded
                        // checks that byte and zeroes it again before comparing the prefix.
                        block[paddingLength + 3 + 13] = (Byte)padding;
                        CopyBytes(hash, 0, block, paddingLength + 3 + 18, hashLength);
                        break;
                }

                return ApplyPrivateKey(block);
            }

            /// <summary>
            /// Maps the hash name to a padding kind with ResolvePaddingKind, then verifies with
            /// that kind.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Boolean VerifyWithHashName(Byte[] hash, String hashName, Byte[] signature)
            {
                PaddingKind padding = ResolvePaddingKind(hashName);
                return VerifyPadded(hash, signature, padding);
            }

            /// <summary>
            /// Reverses SignHash. It returns true only if the signature is exactly key-sized and,
            /// after ApplyPublicKey, the block parses as 00 01, a run of FF, a 00 separator, and a
            /// payload that matches the padding kind and the hash. Any other shape returns false
            /// rather than throwing.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Boolean VerifyPadded(Byte[] hash, Byte[] signature, PaddingKind padding)
            {
                if (signature.Length != keySizeBytes)
                {
                    return false;
                }

                Byte[] block = ApplyPublicKey(signature);

                if (block[0] != 0)
                {
                    return false;
                }

                if (block[1] != 1)
                {
                    return false;
                }

                int length = block.Length;
                int index = 2;

                // Scans the FF run up to the first 00. Any other byte fails, and so does reaching
                // the last byte without finding a separator. After the loop, index points at the
                // first payload byte.
                while (true)
                {
                    if (index >= length - 1)
                    {
                        return false;
                    }

                    Byte value = block[index];
                    index++;

                    if (value == 0)
                    {
                        break;
                    }

                    if (value != 255)
                    {
                        return false;
                    }
                }

                // The payload size alone picks the branch. 34 bytes means an MD prefix plus hash,
                // 35 bytes together with Sha1 means the SHA-1 prefix plus hash, and anything else
                // is treated as a bare hash.
                int remaining = length - index;

                if (remaining == 34)
                {
                    // The kind byte at offset 13 must equal the requested padding kind. It is then
                    // zeroed so the rest of the payload can be compared with the stored prefix,
                    // which means that prefix must hold 0 at that offset.
                    if (block[index + 13] != (Byte)padding)
                    {
                        return false;
                    }

                    block[index + 13] = 0;

                    if (!MatchBytes(block, index, (Byte[])mdDigestInfoPrefix, 0, 18))
                    {
                        return false;
                    }

                    return MatchBytes(block, index + 18, hash, 0, 16);
                }

                if (remaining == 35 && padding == PaddingKind.Sha1)
                {
                    if (!MatchBytes(block, index, (Byte[])sha1DigestInfoPrefix, 0, 15))
                    {
                        return false;
                    }

                    return MatchBytes(block, index + 15, hash, 0, 20);
                }

                // The bare-hash form is accepted only for PaddingKind.None, and only when the
                // payload length equals the hash length.
                if (remaining != hash.Length)
                {
                    return false;
                }

                if (padding != PaddingKind.None)
                {
                    return false;
                }

                return MatchBytes(block, index, hash, 0, remaining);
            }

            /// <summary>
            /// Signs arbitrary data. The hash algorithm's type chooses the padding kind, and
            /// GetHashMode throws before any hashing unless that type is MD5 or SHA-1. The data is
            /// then hashed and passed to SignHash.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Byte[] EncodeSignature(Byte[] data, HashAlgorithm hashAlgorithm)
            {
                PaddingKind padding = GetHashMode(hashAlgorithm);
                Byte[] hash = (Byte[])ComputeHash(hashAlgorithm, data);
                return SignHash(hash, padding);
            }

            /// <summary>
            /// Counterpart of EncodeSignature. An unsupported hash algorithm throws instead of
            /// returning false.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Boolean VerifySignature(Byte[] data, HashAlgorithm hashAlgorithm, Byte[] signature)
            {
                PaddingKind padding = GetHashMode(hashAlgorithm);
                Byte[] hash = (Byte[])ComputeHash(hashAlgorithm, data);
                return VerifyPadded(hash, signature, padding);
            }

            /// <summary>
            /// These are the raw RSA primitives for the base class; no padding is added or checked
            /// here.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override Byte[] EncryptValue(Byte[] rgb)
            {
                return ApplyPublicKey(rgb);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override Byte[] DecryptValue(Byte[] rgb)
            {
                return ApplyPrivateKey(rgb);
            }

            public override String KeyExchangeAlgorithm
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return Literals.LiteralTable.GetString(8438);
                }
            }

            public override String SignatureAlgorithm
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return Literals.LiteralTable.GetString(8472);
                }
            }

            /// <summary>
            /// The size is derived from keySizeBytes, so 128 bytes reports 1024 bits. The setter
            /// throws for every value, so the size cannot be changed through this property.
            /// </summary>
            public override Int32 KeySize
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return keySizeBytes * 8;
                }

                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    throw new ArgumentException();
                }
            }

            /// <summary>
            /// Drops the references to all eight key components held by this instance.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void Dispose(Boolean disposing)
            {
                privateExponent = null;
                coefficient = null;
                exponentDq = null;
                exponentDp = null;
                primeQ = null;
                primeP = null;
                exponent = null;
                modulus = null;
            }

            /// <summary>
            /// Compares count bytes from the two offsets and stops at the first difference. Offsets
            /// are not range-checked here, so a range past the end of either array throws
            /// IndexOutOfRangeException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private Boolean MatchBytes(Byte[] source, Int32 sourceOffset, Byte[] other, Int32 otherOffset, Int32 count)
            {
                for (Int32 index = 0; index < count; index++)
                {
                    if (source[index + sourceOffset] != other[index + otherOffset])
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Left-pads data with zero bytes up to size. Data that is already size or longer is
            /// returned as the same array, neither copied nor truncated. For example, 3 bytes
            /// padded to size 5 gives offset 2, zeros at 0 and 1, and the data at 2..4.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private Byte[] PadTo(Byte[] data, Int32 size)
            {
                Int32 length = data.Length;

                if (length >= size)
                {
                    return data;
                }

                Byte[] padded = new Byte[size];
                Int32 offset = size - length;

                for (Int32 index = 0; index < offset; index++)
                {
                    padded[index] = 0;
                }

                CopyBytes(data, 0, padded, offset, length);
                return padded;
            }

            /// <summary>
            /// Exports the number's bytes with ExportBytes and converts them to text with
            /// BytesToText.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private String ToBase64Text(BigNumber value)
            {
                Byte[] bytes = (Byte[])ExportBytes(value);
                return (String)BytesToText(bytes);
            }

            /// <summary>
            /// Reads one key component from the current element if its name matches expectedName
            /// under CompareText. On a mismatch nothing is read, value is left unchanged, and the
            /// method returns false. On a match the element's text goes through TextToBytes into a
            /// new BigNumber, which is stored in value.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private Boolean TryReadKeyValue(XmlReader reader, String elementName, String expectedName, ref BigNumber value)
            {
                if (CompareText(elementName, expectedName, true) != 0)
                {
                    return false;
                }

                String text = (String)ReadContentString(reader);
                Byte[] bytes = (Byte[])TextToBytes(text);
                BigNumber number = new BigNumber(bytes);
                value = number;
                return true;
            }

            /// <summary>
            /// Matches the exact runtime type by reference. A subclass of MD5CryptoServiceProvider
            /// or SHA1CryptoServiceProvider, or any other MD5 or SHA-1 implementation, is rejected
            /// with ArgumentException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private PaddingKind GetHashMode(HashAlgorithm hashAlgorithm)
            {
                Type hashType = hashAlgorithm.GetType();

                if (IsSameReference(hashType, typeof(MD5CryptoServiceProvider)))
                {
                    return PaddingKind.Md5;
                }

                if (IsSameReference(hashType, typeof(SHA1CryptoServiceProvider)))
                {
                    return PaddingKind.Sha1;
                }

                throw new ArgumentException(Literals.LiteralTable.GetString(8560));
            }

            /// <summary>
            /// Delegates to the runtime bootstrap initializer.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void Initialize()
            {
                RuntimeBootstrap.BootstrapInitializer.Initialize();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean AlwaysTrue()
            {
                return true;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean AlwaysFalse()
            {
                return false;
            }

            /// <summary>
            /// The static members from here on are thin wrappers that take Object arguments and
            /// cast them to XmlReader, BigNumber, RandomNumberGenerator or Array. Passing any other
            /// type throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static XmlNodeType MoveToContent(Object reader)
            {
                return ((XmlReader)reader).MoveToContent();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object ReadElementName(Object reader)
            {
                return ((XmlReader)reader).Name;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object ReadContentString(Object reader)
            {
                // XmlReader.ReadString returns the text content of the current element.
                return ((XmlReader)reader).ReadString();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void EndElement(Object reader)
            {
                ((XmlReader)reader).ReadEndElement();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean IsSameReference(Object first, Object second)
            {
                return Object.ReferenceEquals(first, second);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object ExportBytes(Object value)
            {
                return ((BigNumber)value).GetBytes();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean IsGreaterOrEqual(Object first, Object second)
            {
                // Compares the two values as BigNumbers.
                return (BigNumber)first >= (BigNumber)second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object ModPow(Object value, Object exponent, Object modulus)
            {
                // Raises value to exponent modulo modulus, the core step behind the public and
                // private key operations.
                return ((BigNumber)value).ModPow((BigNumber)exponent, (BigNumber)modulus);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object Multiply(Object first, Object second)
            {
                return (BigNumber)first * (BigNumber)second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean NotEquals(Object first, Object second)
            {
                return (BigNumber)first != (BigNumber)second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object ToBigNumber(Int32 value)
            {
                return (BigNumber)value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object Subtract(Object first, Object second)
            {
                return (BigNumber)first - (BigNumber)second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Object Mod(Object value, Object other)
            {
                // Uses BigNumber.Remainder.
                return ((BigNumber)value).Remainder((BigNumber)other);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Boolean NotEqualsUInt(Object first, UInt32 second)
            {
                // Compares a BigNumber directly against an unsigned 32-bit value.
                return (BigNumber)first != second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void FillRandom(Object generator, Object buffer)
            {
                ((RandomNumberGenerator)generator).GetBytes((Byte[])buffer);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void CopyBytes(Object source, Int32 sourceIndex, Object destination, Int32 destinationIndex, Int32 length)
            {
                // Array.Copy throws when either range runs past the end of its array.
                Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
            }
        }
    }
}
