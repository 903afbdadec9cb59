using System;
using System.Numerics;

namespace Licensing
{
	internal sealed partial class Activation
	{
		/// <summary>
		/// Arbitrary-precision integer over System.Numerics.BigInteger, shared by both licensing
		/// copies (AesCipher names it through a using alias). Bytes in and out are big-endian and
		/// unsigned, as in RSAParameters.
		/// </summary>
		internal sealed class BigNumber
		{
			internal BigInteger value;

			internal BigNumber(BigInteger value)
			{
				this.value = value;
			}

			public BigNumber(byte[] bytes)
			{
				byte[] little = new byte[bytes.Length + 1];
				for (int i = 0; i < bytes.Length; i++)
				{
					little[i] = bytes[bytes.Length - 1 - i];
				}
				this.value = new BigInteger(little);
			}

			/// <summary>Number of 32-bit words in use, at least 1 (zero counts as one word).</summary>
			public int DataLength
			{
				get { return (this.Magnitude().Length + 3) / 4; }
			}

			/// <summary>The magnitude as 32-bit words, lowest word first.</summary>
			public uint[] Data
			{
				get
				{
					byte[] bytes = this.Magnitude();
					uint[] words = new uint[(bytes.Length + 3) / 4];
					for (int i = 0; i < bytes.Length; i++)
					{
						words[i / 4] |= (uint)bytes[i] << (8 * (i % 4));
					}
					return words;
				}
			}

			public void Clear()
			{
				this.value = BigInteger.Zero;
			}

			/// <summary>Big-endian magnitude without leading zero bytes (one byte for zero).</summary>
			public byte[] GetBytes()
			{
				byte[] result = this.Magnitude();
				Array.Reverse(result);
				return result;
			}

			/// <summary>Little-endian magnitude without the sign byte (one byte for zero).</summary>
			private byte[] Magnitude()
			{
				byte[] bytes = BigInteger.Abs(this.value).ToByteArray();
				if (bytes.Length > 1 && bytes[bytes.Length - 1] == 0)
				{
					Array.Resize(ref bytes, bytes.Length - 1);
				}
				return bytes;
			}

			public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
			{
				return new BigNumber(BigInteger.ModPow(this.value, exponent.value, modulus.value));
			}

			public BigNumber Remainder(BigNumber divisor)
			{
				return this % divisor;
			}

			/// <summary>Quotient and remainder, in that order.</summary>
			internal static BigNumber[] DivRem(BigNumber dividend, BigNumber divisor)
			{
				BigInteger remainder;
				BigInteger quotient = BigInteger.DivRem(dividend.value, divisor.value, out remainder);
				return new BigNumber[] { new BigNumber(quotient), new BigNumber(remainder) };
			}

			public static implicit operator BigNumber(int value) { return new BigNumber(value); }
			public static implicit operator BigNumber(uint value) { return new BigNumber(value); }
			public static BigNumber operator %(BigNumber left, BigNumber right) { return new BigNumber(left.value % right.value); }
			public static uint operator %(BigNumber left, uint right) { return (uint)(left.value % right); }
			public static BigNumber operator *(BigNumber left, BigNumber right) { return new BigNumber(left.value * right.value); }
			public static BigNumber operator -(BigNumber left, BigNumber right) { return new BigNumber(left.value - right.value); }
			public static BigNumber operator <<(BigNumber left, int shift) { return new BigNumber(left.value << shift); }
			public static BigNumber operator >>(BigNumber left, int shift) { return new BigNumber(left.value >> shift); }
			public static bool operator ==(BigNumber left, BigNumber right) { return left.value == right.value; }
			public static bool operator !=(BigNumber left, BigNumber right) { return left.value != right.value; }
			public static bool operator ==(BigNumber left, uint right) { return left.value == right; }
			public static bool operator !=(BigNumber left, uint right) { return left.value != right; }
			public static bool operator >=(BigNumber left, BigNumber right) { return left.value >= right.value; }
			public static bool operator <=(BigNumber left, BigNumber right) { return left.value <= right.value; }
		}

		/// <summary>Arithmetic modulo a fixed modulus (AesCipher's ModularContext is this type).</summary>
		internal sealed class ModulusContext
		{
			private readonly BigNumber modulus;

			public ModulusContext(BigNumber modulus)
			{
				this.modulus = modulus;
			}

			/// <summary>(left - right) mod modulus, in 0..modulus-1.</summary>
			public BigNumber SubtractModulo(BigNumber left, BigNumber right)
			{
				BigInteger result = (left.value - right.value) % this.modulus.value;
				return new BigNumber(result.Sign < 0 ? result + this.modulus.value : result);
			}
		}

		/// <summary>A value divided by a modulus: the quotient and what is left.</summary>
		internal sealed class ReductionResult
		{
			public BigNumber Quotient;

			public BigNumber Remainder;
		}

		private sealed partial class ModularMathHelpers
		{
			internal static ReductionResult ReduceCore(object dividend, object divisor)
			{
				BigNumber[] parts = BigNumber.DivRem((BigNumber)dividend, (BigNumber)divisor);
				return new ReductionResult { Quotient = parts[0], Remainder = parts[1] };
			}

			internal static object ShiftCore(object value, uint shift)
			{
				return (BigNumber)value << (int)shift;
			}

			internal static object DivideCore(object dividend, object divisor)
			{
				return BigNumber.DivRem((BigNumber)dividend, (BigNumber)divisor);
			}
		}
	}
}
