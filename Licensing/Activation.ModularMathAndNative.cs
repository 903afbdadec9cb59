/*
 * Provides the big-number modular arithmetic and the native Windows interop that the activation
 * code builds on. GreatestCommonDivisor and the two modular-inverse routines do the number theory.
 * They reach BigNumber and ModulusContext only through small static wrappers that take and return
 * object and cast inside, so callers must pass the right runtime type. MacAddressReader asks
 * iphlpapi for adapter data through an unmanaged buffer that it allocates, may regrow and then
 * frees, and it turns the first adapter's address bytes into a string. DiskDeviceNative holds
 * kernel32 entry points and constants for opening devices and sending control codes.
 */
using System;
using System.Runtime.InteropServices;

namespace Licensing
{
	internal sealed partial class Activation
	{
		private sealed partial class ModularMathHelpers
		{
			/// <summary>
			/// Finds the gcd by running big-number Euclid steps until the left operand is one word,
			/// then finishing with a shift-and-subtract gcd on uints. For 12 and 18: low is 12 and
			/// high is 18 mod 12 = 6. One shared factor of two gives high 3, low 6, shift 1. Low
			/// then drops to 3, high becomes (3 - 3) &gt;&gt; 1 = 0, and the result is 3 &lt;&lt; 1
			/// = 6.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static Activation.BigNumber GreatestCommonDivisor(object firstValue, object secondValue)
			{
				Activation.BigNumber left = (Activation.BigNumber)firstValue;
				Activation.BigNumber right = (Activation.BigNumber)secondValue;
				Activation.BigNumber previous = right;
				// Euclid on big values until the left operand fits in one 32-bit word, so the rest
				// can run on plain uints.
				while (left.DataLength > 1u)
				{
					previous = left;
					left = (Activation.BigNumber)Modulo(right, left);
					right = previous;
				}
				// A zero left operand means right already holds the gcd; this also covers a zero
				// single-word first argument.
				if (EqualsUInt(left, 0u))
				{
					return right;
				}
				uint low = ((uint[])left.Data)[0];
				// Reducing right modulo the one-word left brings both operands down to uints
				// without changing their gcd.
				uint high = ModuloUInt(right, low);
				int shift = 0;
				// Factors of two shared by both operands are counted in shift and put back on the
				// result at the end. After this loop at least one operand is odd.
				while (((high | low) & 1u) == 0u)
				{
					high >>= 1;
					low >>= 1;
					shift++;
				}
				while (high != 0u)
				{
					while ((high & 1u) == 0u)
					{
						high >>= 1;
					}
					while ((low & 1u) == 0u)
					{
						low >>= 1;
					}
					// Both operands are odd here, so their difference is even and halving it keeps
					// the gcd. Subtraction binds tighter than >>, so this computes (low - high) >>
					// 1.
					if (high < low)
					{
						low = low - high >> 1;
					}
					else
					{
						high = high - low >> 1;
					}
				}
				return (Activation.BigNumber)BoxUInt(low << shift);
			}

			/// <summary>
			/// Reached through ModInverseSmall for moduli that fit in one word.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static uint ModInverseUInt(object value, uint modulus)
			{
				// Single-word extended Euclid. It returns the inverse of value modulo modulus, or 0
				// when none exists because value and modulus share a factor. The factors stay
				// non-negative and the last step subtracts from modulus.
				uint dividend = modulus;
				uint divisor = ModuloUInt(value, modulus);
				uint lowFactor = 0u;
				uint highFactor = 1u;
				while (true)
				{
					// A zero remainder before reaching 1 means the gcd is above 1; this includes
					// any value that is a multiple of modulus.
					if (divisor == 0u)
					{
						return 0u;
					}
					if (divisor == 1u)
					{
						return highFactor;
					}
					// For value 3 and modulus 7: divisor 3 and dividend 7 give lowFactor 2, then
					// dividend 1, and the result is 7 - 2 = 5. Check: 3 * 5 = 15 ≡ 1 (mod 7).
					lowFactor += dividend / divisor * highFactor;
					dividend %= divisor;
					if (dividend == 0u)
					{
						return 0u;
					}
					if (dividend == 1u)
					{
						// The inverse is the negated accumulated factor, expressed in the range
						// 0..modulus-1.
						return modulus - lowFactor;
					}
					// For value 3 and modulus 11, the loop gets past the first pass: lowFactor 3,
					// dividend 2, highFactor 1 + 1 * 3 = 4, divisor 1. The top of the loop then
					// returns 4, and 3 * 4 = 12 ≡ 1 (mod 11).
					highFactor += divisor / dividend * lowFactor;
					divisor %= dividend;
				}
			}

			/// <summary>
			/// One-word moduli go to ModInverseUInt, which reports a missing inverse as 0. Longer
			/// moduli throw ArithmeticException instead.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static Activation.BigNumber ModInverseExtended(object value, object modulusValue)
			{
				Activation.BigNumber modulus = (Activation.BigNumber)modulusValue;
				if (modulus.DataLength == 1u)
				{
					return (Activation.BigNumber)BoxUInt(ModInverseSmall(value, ((uint[])modulus.Data)[0]));
				}
				// factors hold the last two coefficients of the recurrence, and quotients and
				// remainders hold the results of the last two divisions. Each new coefficient is
				// factors[0] minus factors[1] times the quotient from two divisions earlier,
				// formed through context.
				Activation.BigNumber[] factors = new Activation.BigNumber[2];
				factors[0] = (Activation.BigNumber)BoxInt(0);
				factors[1] = (Activation.BigNumber)BoxInt(1);
				Activation.BigNumber[] quotients = new Activation.BigNumber[2];
				Activation.BigNumber[] remainders = new Activation.BigNumber[2];
				remainders[0] = (Activation.BigNumber)BoxInt(0);
				remainders[1] = (Activation.BigNumber)BoxInt(0);
				int step = 0;
				Activation.BigNumber dividend = modulus;
				Activation.BigNumber divisor = (Activation.BigNumber)value;
				Activation.ModulusContext context = new Activation.ModulusContext(modulus);
				while (NotEqualsUInt(divisor, 0u))
				{
					// Coefficient updates lag the divisions by two steps, so the first two passes
					// only divide.
					if (step > 1)
					{
						Activation.BigNumber next = (Activation.BigNumber)SubtractModulo(context, factors[0], Multiply(factors[1], quotients[0]));
						factors[0] = factors[1];
						factors[1] = next;
					}
					Activation.BigNumber[] result = (Activation.BigNumber[])DivideAndRemainder(dividend, divisor);
					quotients[0] = quotients[1];
					quotients[1] = result[0];
					remainders[0] = remainders[1];
					remainders[1] = result[1];
					dividend = divisor;
					divisor = result[1];
					step++;
				}
				// The last non-zero remainder is the gcd; anything other than 1 means value has no
				// inverse modulo this modulus.
				if (NotEqualsUInt(remainders[0], 1u))
				{
					throw new ArithmeticException(Resources2.StringTable.GetString(7826));
				}
				// One more recurrence step after the loop gives the inverse. For value 3 and
				// modulus 7 on this path: 7 = 2 * 3 + 1 and 3 = 3 * 1 + 0. The loop ends after two
				// passes with no coefficient update, remainders[0] is 1, and the final step forms
				// 0 - 1 * 2 = -2, whose residue modulo 7 is 5.
				return (Activation.BigNumber)SubtractModulo(context, factors[0], Multiply(factors[1], quotients[0]));
			}

			/// <summary>
			/// Constructing an instance only runs InitializeCore; every arithmetic member is
			/// static.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public ModularMathHelpers()
			{
				InitializeCore();
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void ReleaseValue(object value)
			{
				((Activation.BigNumber)value).Clear();
			}

			/// <summary>
			/// BoxUInt and BoxInt go through BigNumber's conversion operators and return the result
			/// as object, so callers cast it back to BigNumber.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object BoxUInt(uint value)
			{
				return (Activation.BigNumber)value;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static Activation.ReductionResult Reduce(object dividend, object divisor)
			{
				return ReduceCore(dividend, divisor);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object BoxInt(int value)
			{
				return (Activation.BigNumber)value;
			}

			/// <summary>
			/// Unlike ShiftLeft and ShiftRight, which use BigNumber's shift operators, this
			/// delegates to ShiftCore.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ShiftValue(object value, uint shift)
			{
				return ShiftCore(value, shift);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ShiftLeft(object value, int shift)
			{
				return (Activation.BigNumber)value << shift;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ShiftRight(object value, int shift)
			{
				return (Activation.BigNumber)value >> shift;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object Modulo(object value, object divisor)
			{
				return (Activation.BigNumber)value % (Activation.BigNumber)divisor;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool EqualsUInt(object left, uint right)
			{
				return (Activation.BigNumber)left == right;
			}

			/// <summary>
			/// Yields the remainder as a uint; the gcd and inverse routines use it to drop a big
			/// value to one word.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static uint ModuloUInt(object value, uint divisor)
			{
				return (Activation.BigNumber)value % divisor;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static uint ModInverseSmall(object value, uint modulus)
			{
				return ModInverseUInt(value, modulus);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object Multiply(object left, object right)
			{
				return (Activation.BigNumber)left * (Activation.BigNumber)right;
			}

			/// <summary>
			/// The context carries the modulus; ModInverseExtended builds one context per call and
			/// reuses it for every coefficient step.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object SubtractModulo(object context, object left, object right)
			{
				return ((Activation.ModulusContext)context).SubtractModulo((Activation.BigNumber)left, (Activation.BigNumber)right);
			}

			/// <summary>
			/// ModInverseExtended reads the returned array with the quotient at index 0 and the
			/// remainder at index 1.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object DivideAndRemainder(object dividend, object divisor)
			{
				return DivideCore(dividend, divisor);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool NotEqualsUInt(object left, uint right)
			{
				return (Activation.BigNumber)left != right;
			}

			/// <summary>
			/// Both constructors in this file reach HostServices.Initialize through a wrapper like
			/// this one.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void InitializeCore()
			{
				ApplicationHelpers.HostServices.Initialize();
			}
		}

		/// <summary>
		/// Builds a string from an adapter's hardware address bytes. Any failure yields whatever
		/// text had been built, which is often empty.
		/// </summary>
		internal class MacAddressReader
		{
			/// <summary>
			/// bufferSize is passed by reference so the call can write back the size it needs.
			/// </summary>
			[DllImport("iphlpapi.dll", CharSet = CharSet.Ansi, EntryPoint = "GetAdaptersInfo")]
			public static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long bufferSize);

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static string ReadMacAddress()
			{
				string text = string.Empty;
				try
				{
					// The first attempt sizes the buffer for a single adapter record.
					long size = MarshalSizeOf(typeof(App.Licensing.AesCipher.AdapterInfo));
					IntPtr buffer = AllocateUnmanaged(new IntPtr(size));
					int result = GetAdaptersInfo(buffer, ref size);
					// A result of 111 comes back with size updated by the call, so the buffer is
					// regrown to that size and the call is repeated once.
					if (result == 111)
					{
						buffer = ReallocateUnmanaged(buffer, new IntPtr(size));
						result = GetAdaptersInfo(buffer, ref size);
					}
					if (result == 0)
					{
						// Only the record at the start of the buffer is read, so when several
						// adapters exist, the first one listed supplies the address.
						App.Licensing.AesCipher.AdapterInfo adapter = (App.Licensing.AesCipher.AdapterInfo)ReadStructure(buffer, typeof(App.Licensing.AesCipher.AdapterInfo));
						// AddressLength bounds the loop, so unused trailing bytes of Address are
						// skipped. Each byte is formatted with the table's format string and
						// appended in order.
						for (int i = 0; i < adapter.AddressLength; i++)
						{
							text = (string)ConcatStrings(text, adapter.Address[i].ToString(Resources2.StringTable.GetString(7852)));
						}
						FreeUnmanaged(buffer);
					}
					else
					{
						FreeUnmanaged(buffer);
					}
				}
				catch
				{
				}
				// Exceptions are swallowed, so callers always get a string, never an error.
				return text;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public MacAddressReader()
			{
				InitializeRuntime();
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static Type TypeFromHandle(RuntimeTypeHandle handle)
			{
				return Type.GetTypeFromHandle(handle);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static int MarshalSizeOf(Type type)
			{
				return Marshal.SizeOf(type);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static IntPtr AllocateUnmanaged(IntPtr size)
			{
				return Marshal.AllocHGlobal(size);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static IntPtr ReallocateUnmanaged(IntPtr pointer, IntPtr size)
			{
				return Marshal.ReAllocHGlobal(pointer, size);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ReadStructure(IntPtr pointer, Type type)
			{
				return Marshal.PtrToStructure(pointer, type);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second)
			{
				return string.Concat((string)first, (string)second);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void FreeUnmanaged(IntPtr pointer)
			{
				Marshal.FreeHGlobal(pointer);
			}

			/// <summary>
			/// Uses string ==, which compares contents and treats two nulls as equal.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool StringsEqual(object first, object second)
			{
				return (string)first == (string)second;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void InitializeRuntime()
			{
				ApplicationHelpers.HostServices.Initialize();
			}
		}

		internal partial class DiskDeviceNative
		{
			private const int StorageQueryPropertyControl = 2954240;

			private const int SecondControlCode = 2952208;

			private const uint GenericRead = 2147483648u;

			private const uint GenericWrite = 1073741824u;

			private const int FileShareRead = 1;

			private const int FileShareWrite = 2;

			private const int OpenExisting = 3;

			/// <summary>
			/// CreateFile reports failure with a handle value of -1.
			/// </summary>
			private const int InvalidHandleValue = -1;

			private const int ShareModeFlag = 1;

			/// <summary>
			/// No CharSet is given, so the file name is marshaled with the default ANSI setting.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "CreateFile")]
			private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

			[DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
			private static extern bool CloseHandle(IntPtr handle);

			/// <summary>
			/// SetLastError lets callers read the failure reason with Marshal.GetLastWin32Error
			/// after a false return. bytesReturned receives the count of bytes written to
			/// outBuffer.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
			internal static extern bool DeviceIoControl(IntPtr device, uint controlCode, IntPtr inBuffer, uint inBufferSize, [Out] IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
		}
	}
}
