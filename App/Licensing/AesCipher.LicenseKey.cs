/*
 * Signs and verifies license data through a KeyProtector, and computes a table-driven CRC-32 over
 * bytes and strings, as nested parts of AesCipher. LicenseKey holds a KeyProtector and creates a
 * default one on demand. SignData and VerifyData pass the data and a hash algorithm, named from
 * the literal table, to that protector, and turn any exception into an empty signature or false.
 * Crc32 keeps its lookup table, polynomial and ready flag in static fields that every caller
 * shares. That table must be built through InitializeCrcTable or an Update method before
 * ComputeCrc32 or the string variants, which encode text and then hash the bytes with
 * ComputeCrc32. Most other members are one-call wrappers that cast object arguments to the types
 * they need.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
		internal sealed partial class LicenseKey
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public LicenseKey(AesCipher.KeyProtector keyProtector)
			{
				// Runs the shared bootstrap first, and gives the key defined empty values before
				// InitializeState sees the instance.
				AesCipher.LicenseKey.Prepare();
				this.keyBytes = new byte[0];
				this.keyId = "";
				AesCipher.LicenseKey.InitializeState(this);

				// The empty handler swallows every exception here, including the
				// ArgumentNullException for a null protector; in that case SetSigner and the
				// isLoaded assignment are skipped and construction still completes.
				try
				{
					if (keyProtector == null)
					{
						throw new ArgumentNullException(Literals.LiteralTable.GetString(8902));
					}
					this.SetSigner(keyProtector);
					this.isLoaded = false;
				}
				catch
				{
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public AesCipher.KeyProtector GetSigner()
			{
				// Lazily creates a default KeyProtector so callers get a protector even when none
				// was set; an exception from that construction is swallowed and the field's
				// current value, possibly null, is returned.
				try
				{
					if (this.protector == null)
					{
						this.protector = new AesCipher.KeyProtector();
					}
				}
				catch
				{
				}
				return (AesCipher.KeyProtector)this.protector;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public void SetSigner(AesCipher.KeyProtector keyProtector)
			{
				// No null check; a null here makes the next GetSigner call create a default
				// protector.
				this.protector = keyProtector;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static byte[] SignData(object signer, object data)
			{
				byte[] result;
				try
				{
					// The hash algorithm is created by name on each call, and HashAlgorithm.Create
					// returns null for an unknown name; any exception from casting, creation or
					// signing yields a zero-length array, so callers must treat an empty result as
					// failure.
					result = (byte[])AesCipher.LicenseKey.SignWithSigner(signer, data, AesCipher.LicenseKey.CreateHashAlgorithm(Literals.LiteralTable.GetString(8912)));
				}
				catch
				{
					result = new byte[0];
				}
				return result;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool VerifyData(object signer, object data, object signature)
			{
				bool result;
				try
				{
					// Mirrors SignData: any exception, including a wrong-type argument, reports
					// the signature as invalid instead of propagating.
					result = AesCipher.LicenseKey.VerifyWithSigner(signer, data, AesCipher.LicenseKey.CreateHashAlgorithm(Literals.LiteralTable.GetString(8922)), signature);
				}
				catch
				{
					result = false;
				}
				return result;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void Prepare()
			{
				RuntimeBootstrap.BootstrapInitializer.Initialize();
			}

			/// <summary>
			/// These wrappers each make one framework call after casting their object arguments;
			/// none catch, so a wrong type raises InvalidCastException to the caller.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void FillRandomBytes(object generator, object buffer)
			{
				((RandomNumberGenerator)generator).GetBytes((byte[])buffer);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool OpaqueTrue()
			{
				// Constant result; no state is read.
				return true;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool OpaqueFalse()
			{
				return false;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBaseStream(object reader)
			{
				return ((BinaryReader)reader).BaseStream;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long GetStreamLength(object stream)
			{
				return ((Stream)stream).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ReadBytes2(object reader, int count)
			{
				// Returns fewer than count bytes when the stream ends first, so callers must check
				// the array length.
				return ((BinaryReader)reader).ReadBytes(count);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CloseReader(object reader)
			{
				((BinaryReader)reader).Close();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CloseStream(object stream)
			{
				((Stream)stream).Close();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ReadLine2(object reader)
			{
				// Returns null at end of input.
				return ((TextReader)reader).ReadLine();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SplitString(object text, object separators)
			{
				// No split options are passed, so adjacent separators produce empty entries.
				return ((string)text).Split((char[])separators);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object DecodeBase64(object text)
			{
				// Throws FormatException on text that is not valid Base64.
				return Convert.FromBase64String((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ImportKeyFromXml(object algorithm, object xml)
			{
				((AsymmetricAlgorithm)algorithm).FromXmlString((string)xml);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetLength(object text)
			{
				return ((string)text).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ExportKeyToXml(object algorithm, bool includePrivate)
			{
				// Passing true includes the private key parameters in the XML.
				return ((AsymmetricAlgorithm)algorithm).ToXmlString(includePrivate);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void DisposeObject(object disposable)
			{
				((IDisposable)disposable).Dispose();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object TrimString(object text)
			{
				return ((string)text).Trim();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AreStringsEqual(object left, object right)
			{
				// Ordinal value comparison; two nulls compare equal.
				return (string)left == (string)right;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToCharArray2(object text)
			{
				return ((string)text).ToCharArray();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSubstring(object text, int start, int length)
			{
				return ((string)text).Substring(start, length);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static byte ParseByte(object text)
			{
				// Parses decimal text and throws OverflowException above 255; a null string gives
				// 0.
				return Convert.ToByte((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object EncodeBase64(object data)
			{
				return Convert.ToBase64String((byte[])data);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatThreeStrings(object first, object second, object third)
			{
				return ((string)first + (string)second + (string)third);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void WriteString(object writer, object text)
			{
				((TextWriter)writer).Write((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object OpenFile(object path, FileMode mode, FileAccess access, FileShare share)
			{
				return File.Open((string)path, mode, access, share);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int ReadStream(object stream, object buffer, int offset, int count)
			{
				// Returns the count actually read, which can be less than requested, and 0 at end
				// of stream.
				return ((Stream)stream).Read((byte[])buffer, offset, count);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object CreateHashAlgorithm(object name)
			{
				// Returns null for a name the framework does not recognize.
				return HashAlgorithm.Create((string)name);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SignWithSigner(object signer, object data, object hashAlgorithm)
			{
				return ((AesCipher.KeyProtector)signer).EncodeSignature((byte[])data, (HashAlgorithm)hashAlgorithm);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool VerifyWithSigner(object signer, object data, object hashAlgorithm, object signature)
			{
				return ((AesCipher.KeyProtector)signer).VerifySignature((byte[])data, (HashAlgorithm)hashAlgorithm, (byte[])signature);
			}
		}

		internal sealed partial class Crc32
		{
			/// <summary>
			/// One entry per possible byte value.
			/// </summary>
			public const int TableSize = 256;

			[CLSCompliant(false)]
			public const uint Polynomial = 3988292384U;

			/// <summary>
			/// Stored as object and cast at each use; allocated by the static constructor and
			/// filled by InitializeCrcTable.
			/// </summary>
			private static object crcTable;

			private static uint crcValue;

			/// <summary>
			/// Once true, InitializeCrcTable and every Update method leave the table unchanged for
			/// the rest of the process.
			/// </summary>
			private static bool tableReady;

			[MethodImpl(MethodImplOptions.NoInlining)]
			static Crc32()
			{
				AesCipher.Crc32.Warmup();
				// The table is all zeros and tableReady stays false until InitializeCrcTable runs.
				AesCipher.Crc32.crcTable = new uint[AesCipher.Crc32.TableSize];
				AesCipher.Crc32.crcValue = AesCipher.Crc32.Polynomial;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private Crc32()
			{
				AesCipher.Crc32.Warmup();
				AesCipher.Crc32.InitializeInstance(this);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public static bool IsTableReady()
			{
				return AesCipher.Crc32.tableReady;
			}

			[CLSCompliant(false)]
			public static uint CurrentCrc
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return AesCipher.Crc32.crcValue;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[CLSCompliant(false)]
			public static void InitializeCrcTable(uint polynomial)
			{
				// When literal-table flag 280 is set the table is never built, so ComputeCrc32
				// will throw unless flag 284 is also set.
				if (Literals.LiteralTable.IsFlagSet(280))
				{
					return;
				}
				if (AesCipher.Crc32.tableReady)
				{
					return;
				}
				// Stored before the loop because the inner step reads the polynomial from this
				// field.
				AesCipher.Crc32.crcValue = polynomial;
				for (uint index = 0U; index < 256U; index += 1U)
				{
					uint value = index;
					// Shifts the index right eight times, XORing in the polynomial whenever the
					// bit shifted out is 1; with the default polynomial index 1 ends as
					// 0x77073096, index 128 as 0xEDB88320 and index 0 stays 0.
					for (uint bit = 8U; bit > 0U; bit -= 1U)
					{
						if ((value & 1U) == 0U)
						{
							value >>= 1;
						}
						else
						{
							value = (value >> 1 ^ AesCipher.Crc32.crcValue);
						}
					}
					((int[])AesCipher.Crc32.crcTable)[(int)index] = (int)value;
				}
				// Set only after every entry is written.
				AesCipher.Crc32.tableReady = true;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static void UpdateInt(int value)
			{
				// Round-trips through bytes in machine order, which keeps the same 32 bits (-1
				// becomes 0xFFFFFFFF); the value is then used as the polynomial.
				byte[] array = (byte[])AesCipher.Crc32.IntToBytes(value);
				uint converted = AesCipher.Crc32.BytesToUInt(array, 0);
				AesCipher.Crc32.UpdateCrc(converted);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static void UpdateLong(long value)
			{
				// Keeps only the low 32 bits: 0x100000005 gives 5.
				uint lowPart = (uint)(value & 4294967295L);
				AesCipher.Crc32.UpdateCrc(lowPart);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static void UpdateWithPolynomial()
			{
				// Builds the table with the default polynomial if it is not built yet.
				AesCipher.Crc32.UpdateCrc(AesCipher.Crc32.Polynomial);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static byte[] ComputeCrc32(object data)
			{
				// When flag 284 is set, crc and length stay 0, the loop is skipped, and the result
				// is the bytes of 0xFFFFFFFF whatever the data.
				uint crc = 0U;
				uint length = 0U;
				if (!Literals.LiteralTable.IsFlagSet(284))
				{
					if (!AesCipher.Crc32.tableReady)
					{
						// An Update or InitializeCrcTable call must come first, or this throws.
						throw new InvalidOperationException(Literals.LiteralTable.GetString(8932));
					}
					length = (uint)((Array)data).Length;
					crc = uint.MaxValue;
				}
				for (uint index = 0U; index < length; index += 1U)
				{
					// Each step indexes the table with the data byte XOR the low byte of crc, then
					// XORs in crc shifted right by 8; for empty data no step runs and the final
					// XOR turns 0xFFFFFFFF into 0, returned as four zero bytes.
					crc = (crc >> 8 ^ ((uint[])AesCipher.Crc32.crcTable)[((byte[])data)[index] ^ crc & 255U]);
				}
				crc ^= uint.MaxValue;
				// Four bytes in BitConverter's machine byte order.
				return (byte[])AesCipher.Crc32.UIntToBytes(crc);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static byte[] ComputeAsciiCrc(object text)
			{
				// ASCII encoding replaces characters outside ASCII with '?' before hashing, so
				// such strings can share a CRC.
				return (byte[])AesCipher.Crc32.ForwardEncodedCrc(text, AesCipher.Crc32.GetAsciiEncoding());
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static string ToDecimalString(object text)
			{
				string result = "";
				byte[] crc = (byte[])AesCipher.Crc32.ForwardEncodedCrc(text, AesCipher.Crc32.GetAsciiEncoding());
				for (int index = 0; index < crc.Length; index++)
				{
					// Each of the four CRC bytes is formatted with a format string from the
					// literal table and appended, in machine byte order.
					result = (string)AesCipher.Crc32.ConcatStrings(result, crc[index].ToString(Literals.LiteralTable.GetString(9102)));
				}
				return result;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static byte[] ComputeEncodedCrc(object text, object encoding)
			{
				// A null text makes GetBytes throw ArgumentNullException.
				byte[] bytes = (byte[])AesCipher.Crc32.EncodeString(encoding, text);
				return (byte[])AesCipher.Crc32.ComputeCrcOfBytes(bytes);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void Warmup()
			{
				RuntimeBootstrap.BootstrapInitializer.Initialize();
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
			internal static object IntToBytes(int value)
			{
				return BitConverter.GetBytes(value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static uint BytesToUInt(object bytes, int startIndex)
			{
				return BitConverter.ToUInt32((byte[])bytes, startIndex);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void UpdateCrc(uint value)
			{
				// Has an effect only before the table is first built; after that the value is
				// ignored.
				AesCipher.Crc32.InitializeCrcTable(value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object UIntToBytes(uint value)
			{
				return BitConverter.GetBytes(value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetAsciiEncoding()
			{
				return Encoding.ASCII;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ForwardEncodedCrc(object text, object encoding)
			{
				// ComputeAsciiCrc and ToDecimalString reach ComputeEncodedCrc through this
				// wrapper.
				return AesCipher.Crc32.ComputeEncodedCrc(text, encoding);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second)
			{
				return (string)first + (string)second;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object EncodeString(object encoding, object text)
			{
				return ((Encoding)encoding).GetBytes((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ComputeCrcOfBytes(object data)
			{
				return AesCipher.Crc32.ComputeCrc32(data);
			}
		}

		internal sealed partial class ByteBuffer
		{
			private object buffer;
		}
	}
}
