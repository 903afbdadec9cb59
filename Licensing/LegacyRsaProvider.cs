/*
 * Builds and checks RSA signature blocks laid out as 00 01, a run of FF bytes, a 00 separator,
 * then an optional digest prefix and the hash, all sized to the key's byte length held in
 * blockSize. SignData and VerifyData pick the hash kind from the algorithm's exact type, hash the
 * data, and pass the hash to SignHash or VerifySignature. Those two do the modular arithmetic
 * through ApplyPrivateKey and ApplyPublicKey. EncryptValue and DecryptValue bypass the padding
 * entirely. The static helpers wrap XmlReader, BigNumber, array and string calls behind
 * object-typed parameters and cast on entry, so an argument of the wrong type throws
 * InvalidCastException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml;
using Resources2;

namespace Licensing
{
	internal sealed partial class Activation
	{
		internal partial class LegacyRsaProvider : global::System.Security.Cryptography.RSA
		{
			/// <summary>
			/// Pads the hash into one blockSize-byte block and runs it through the private key. The
			/// padding length is whatever remains after the 3 fixed bytes and the payload. With
			/// blockSize 128 and SHA-1, 128 - 3 - 35 = 90 FF bytes fill offsets 2..91, the
			/// separator sits at 92, the 15-byte prefix at 93..107 and the hash at 108..127.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] SignHash(byte[] hash, Activation.HashId hashId)
			{
				int hashLength = hash.Length;
				int paddingLength = 0;
				switch (hashId)
				{
				case Activation.HashId.None:
					// With no hash kind the raw hash is the whole payload, so any hash length is
					// accepted as long as at least 8 padding bytes remain.
					paddingLength = this.blockSize - 3 - hashLength;
					break;
				case Activation.HashId.Sha1:
					if (hashLength != 20)
					{
						throw new ArgumentException(StringTable.GetString(7396));
					}
					// 35 is the 15-byte SHA-1 prefix plus the 20-byte hash.
					paddingLength = this.blockSize - 3 - 35;
					break;
				case Activation.HashId.Md2:
				case Activation.HashId.Md4:
				case Activation.HashId.Md5:
					if (hashLength != 16)
					{
						throw new ArgumentException(StringTable.GetString(7328));
					}
					// 34 is the 18-byte shared prefix plus the 16-byte hash. MD2, MD4 and MD5
					// share one prefix and differ only in byte 13.
					paddingLength = this.blockSize - 3 - 34;
					break;
				}
				// Requires at least 8 FF bytes. A hashId outside the switch leaves paddingLength
				// at 0, so it is rejected here.
				if (paddingLength < 8)
				{
					throw new ArgumentException(StringTable.GetString(7466));
				}
				byte[] block = new byte[this.blockSize];
				block[0] = 0;
				block[1] = 1;
				for (int i = 0; i < paddingLength; i++)
				{
					block[i + 2] = 255;
				}
				block[paddingLength + 2] = 0;
				switch (hashId)
				{
				case Activation.HashId.Md2:
				case Activation.HashId.Md4:
				case Activation.HashId.Md5:
					CopyBytes(mdDigestInfoPrefix, 0, block, paddingLength + 3, 18);
					// Overwrites offset 13 of the copied prefix with the enum value, so the HashId
					// values for this family must equal the byte that belongs at that position.
					block[paddingLength + 3 + 13] = (byte)hashId;
					CopyBytes(hash, 0, block, paddingLength + 3 + 18, hashLength);
					break;
				case Activation.HashId.Sha1:
					CopyBytes(sha1DigestInfoPrefix, 0, block, paddingLength + 3, 15);
					CopyBytes(hash, 0, block, paddingLength + 3 + 15, hashLength);
					break;
				case Activation.HashId.None:
					CopyBytes(hash, 0, block, paddingLength + 3, hashLength);
					break;
				}
				return this.ApplyPrivateKey(block);
			}

			/// <summary>
			/// ResolveHashId maps the name first, and verification then follows the same path as
			/// VerifySignature.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool VerifyHashByName(byte[] hash, string hashName, byte[] signature)
			{
				Activation.HashId hashId = this.ResolveHashId(hashName);
				return this.VerifySignature(hash, signature, hashId);
			}

			/// <summary>
			/// Runs the signature through the public key and parses the resulting block. Any layout
			/// mismatch yields false rather than an exception.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool VerifySignature(byte[] hash, byte[] signature, Activation.HashId hashId)
			{
				// A signature of any other length is rejected before any key arithmetic is done.
				if (signature.Length != this.blockSize)
				{
					return false;
				}
				byte[] block = this.ApplyPublicKey(signature);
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
				while (true)
				{
					// Stops before the last byte, so a block with no separator, or with the
					// separator as its final byte, is rejected.
					if (index >= length - 1)
					{
						return false;
					}
					byte value = block[index];
					if (value == 0)
					{
						break;
					}
					if (value != 255)
					{
						return false;
					}
					index++;
				}
				// Skips the separator, so index now points at the payload and remaining counts its
				// bytes.
				index++;
				int remaining = length - index;
				// A 34-byte payload is read as the shared MD prefix followed by a 16-byte hash.
				if (remaining == 34)
				{
					if (block[index + 13] != (byte)hashId)
					{
						return false;
					}
					// Zeroes the hash-kind byte after checking it, so the rest can be compared
					// against the stored prefix. A round trip with SignHash therefore works only
					// if the stored prefix holds 0 at offset 13.
					block[index + 13] = 0;
					if (!this.MatchBytes(block, index, (byte[])mdDigestInfoPrefix, 0, 18))
					{
						return false;
					}
					return this.MatchBytes(block, index + 18, hash, 0, 16);
				}
				// 35 bytes together with Sha1 means the 15-byte prefix followed by a 20-byte hash.
				if (remaining == 35 && hashId == Activation.HashId.Sha1)
				{
					if (!this.MatchBytes(block, index, (byte[])sha1DigestInfoPrefix, 0, 15))
					{
						return false;
					}
					return this.MatchBytes(block, index + 15, hash, 0, 20);
				}
				// Any other payload is taken as a bare hash. It is accepted only for HashId.None
				// and only when its length matches the hash exactly.
				if (remaining != hash.Length)
				{
					return false;
				}
				if (hashId != Activation.HashId.None)
				{
					return false;
				}
				return this.MatchBytes(block, index, hash, 0, remaining);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] SignData(byte[] data, global::System.Security.Cryptography.HashAlgorithm algorithm)
			{
				// The hash kind is resolved before hashing, so an unsupported algorithm throws
				// before any data is hashed.
				Activation.HashId hashId = this.GetHashFormat(algorithm);
				byte[] hash = (byte[])ComputeHash(algorithm, data);
				return this.SignHash(hash, hashId);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool VerifyData(byte[] data, global::System.Security.Cryptography.HashAlgorithm algorithm, byte[] signature)
			{
				Activation.HashId hashId = this.GetHashFormat(algorithm);
				byte[] hash = (byte[])ComputeHash(algorithm, data);
				return this.VerifySignature(hash, signature, hashId);
			}

			/// <summary>
			/// Performs raw RSA with no padding and no length checks of its own.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override byte[] EncryptValue(byte[] data)
			{
				return this.ApplyPublicKey(data);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override byte[] DecryptValue(byte[] data)
			{
				return this.ApplyPrivateKey(data);
			}

			public override string KeyExchangeAlgorithm
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return StringTable.GetString(7498);
				}
			}

			public override string SignatureAlgorithm
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return StringTable.GetString(7532);
				}
			}

			public override int KeySize
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					// A 128-byte block reports 1024 bits.
					return this.blockSize * 8;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					// The size is fixed by the loaded key, so any assignment throws.
					throw new ArgumentException();
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			protected override void Dispose(bool disposing)
			{
				this.privateExponent = null;
				this.coefficient = null;
				this.exponentDq = null;
				this.exponentDp = null;
				this.primeQ = null;
				this.primeP = null;
				this.exponent = null;
				this.modulus = null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private bool MatchBytes(byte[] left, int leftOffset, byte[] right, int rightOffset, int count)
			{
				for (int i = 0; i < count; i++)
				{
					if (left[i + leftOffset] != right[i + rightOffset])
					{
						return false;
					}
				}
				return true;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private byte[] ResizeBytes(byte[] data, int size)
			{
				// Left-pads with zeros to reach size. An array that is already at least size long
				// is returned as it is, without truncation. Length 126 with size 128 gives offset
				// 2, so two zero bytes come first and the data fills 2..127.
				int length = data.Length;
				if (length >= size)
				{
					return data;
				}
				byte[] result = new byte[size];
				int offset = size - length;
				for (int i = 0; i < offset; i++)
				{
					result[i] = 0;
				}
				CopyBytes(data, 0, result, offset, length);
				return result;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private string ToBase64Text(Activation.BigNumber value)
			{
				byte[] original = (byte[])ToByteArray(value);
				return (string)BytesToText(original);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private bool TryReadXmlElement(global::System.Xml.XmlReader reader, string name, string expectedName, ref Activation.BigNumber value)
			{
				// The name match ignores case. On a mismatch the reader is not advanced, so
				// callers can test several expected names against the same element.
				if (CompareStrings(name, expectedName, true) != 0)
				{
					return false;
				}
				// On a match the element's text is consumed, converted to bytes and stored as a
				// new BigNumber through the ref parameter.
				string text = (string)ReadText(reader);
				byte[] bytes = (byte[])TextToBytes(text);
				value = new Activation.BigNumber(bytes);
				return true;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private Activation.HashId GetHashFormat(global::System.Security.Cryptography.HashAlgorithm algorithm)
			{
				// Matches exact runtime types by Type reference, so derived classes and other MD5
				// or SHA-1 implementations fall through to the exception.
				Type type = algorithm.GetType();
				if (IsSameReference(type, typeof(MD5CryptoServiceProvider)))
				{
					return Activation.HashId.Md5;
				}
				if (IsSameReference(type, typeof(SHA1CryptoServiceProvider)))
				{
					return Activation.HashId.Sha1;
				}
				throw new ArgumentException(StringTable.GetString(7620));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeResources()
			{
				ApplicationHelpers.HostServices.Initialize();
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
			internal static XmlNodeType MoveToContent(object reader)
			{
				// Skips whitespace, comments and processing instructions to the next content node,
				// then returns that node's type.
				return ((global::System.Xml.XmlReader)reader).MoveToContent();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetNodeName(object reader)
			{
				return ((global::System.Xml.XmlReader)reader).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ReadText(object reader)
			{
				return ((global::System.Xml.XmlReader)reader).ReadString();
			}

			/// <summary>
			/// Throws XmlException unless the reader is positioned on an end tag.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ReadEndElement(object reader)
			{
				((global::System.Xml.XmlReader)reader).ReadEndElement();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsSameReference(object left, object right)
			{
				// For Type objects this amounts to an exact type test.
				return object.ReferenceEquals(left, right);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToByteArray(object value)
			{
				return ((Activation.BigNumber)value).GetBytes();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsGreaterOrEqual(object left, object right)
			{
				return (Activation.BigNumber)left >= (Activation.BigNumber)right;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ModPow(object value, object power, object divisor)
			{
				return ((Activation.BigNumber)value).ModPow((Activation.BigNumber)power, (Activation.BigNumber)divisor);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object Multiply(object left, object right)
			{
				return (Activation.BigNumber)left * (Activation.BigNumber)right;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool NotEquals(object left, object right)
			{
				return (Activation.BigNumber)left != (Activation.BigNumber)right;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object FromInt(int value)
			{
				return (Activation.BigNumber)value;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object Subtract(object left, object right)
			{
				return (Activation.BigNumber)left - (Activation.BigNumber)right;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object Mod(object value, object divisor)
			{
				return ((Activation.BigNumber)value).Remainder((Activation.BigNumber)divisor);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool NotEqualsUint(object left, uint right)
			{
				return (Activation.BigNumber)left != right;
			}

			/// <summary>
			/// Fills the entire buffer.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void FillRandomBytes(object generator, object buffer)
			{
				((global::System.Security.Cryptography.RandomNumberGenerator)generator).GetBytes((byte[])buffer);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyBytes(object source, int sourceIndex, object destination, int destinationIndex, int length)
			{
				// Array.Copy throws when either range runs past the end of its array.
				Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object MapNameToOid(object name)
			{
				// CryptoConfig returns null for a name it does not recognise.
				return CryptoConfig.MapNameToOID((string)name);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object left, object right, bool ignoreCase)
			{
				// Returns 0 when the strings are equal under the chosen case rule, and
				// TryReadXmlElement relies only on that zero test.
				return string.Compare((string)left, (string)right, ignoreCase);
			}
		}
	}
}
