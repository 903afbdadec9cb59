/*
 * Holds the low-level helpers of the cipher's licensing code: big-number arithmetic and Win32
 * calls used to read machine identifiers. ModularMath computes greatest common divisors and
 * modular inverses, and ExtendedEuclid hands single-word moduli to ModInverse. AdapterQuery turns
 * the first network adapter's hardware address into a string through GetAdaptersInfo, returning an
 * empty string on failure. DiskDeviceNative only declares kernel32 entry points and constants for
 * opening devices and sending control codes.
 */
using System;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using BigNumber = global::Licensing.Activation.BigNumber;
using ModularContext = global::Licensing.Activation.ModulusContext;

namespace App.Licensing
{
    sealed partial class AesCipher
    {
        private sealed partial class ModularMath
        {
            /// <summary>
            /// Returns the greatest common divisor of the two numbers. Euclid's remainder steps run
            /// on full numbers until first fits in one word, then a binary gcd finishes on 32-bit
            /// values.
            /// </summary>
            public static BigNumber GreatestCommonDivisor(object firstValue, object secondValue)
            {
                BigNumber first = (BigNumber)firstValue;
                BigNumber second = (BigNumber)secondValue;
                BigNumber previous = second;
                // Each pass moves the pair one remainder step down, keeping the previous divisor,
                // until first fits in one 32-bit word.
                while (first.DataLength > 1u)
                {
                    previous = first;
                    first = second % first;
                    second = previous;
                }
                // A zero remainder means the previous divisor divided evenly, so it is the gcd.
                if (first == 0u)
                {
                    return previous;
                }
                uint u = first.Data[0];
                // Reducing second by the single word brings both values into 32 bits for the
                // binary phase.
                uint v = second % u;
                int shift = 0;
                // Common factors of two are removed here and counted in shift, then restored at
                // the end. For example, 12 and 18 give u=12, v=6, then u=6, v=3 with shift 1. The
                // loop below ends with u=3, so 3<<1 = 6 is returned.
                while (((v | u) & 1u) == 0u)
                {
                    v >>= 1;
                    u >>= 1;
                    shift++;
                }
                while (v != 0u)
                {
                    while ((v & 1u) == 0u)
                    {
                        v >>= 1;
                    }
                    while ((u & 1u) == 0u)
                    {
                        u >>= 1;
                    }
                    // Both values are odd here, so their difference is even and can be halved at
                    // once.
                    if (v < u)
                    {
                        u = (u - v) >> 1;
                    }
                    else
                    {
                        v = (v - u) >> 1;
                    }
                }
                return (BigNumber)(u << shift);
            }

            /// <summary>
            /// Inverse of value modulo modulus, built by alternating extended-Euclid steps on a and b
            /// with coefficients r and s. Returns 0 when no inverse exists, that is, when the gcd is
            /// not 1. For example, value=3 and modulus=7 give r=2 and then a=1, so it returns
            /// 7-2=5, and 3*5=15 leaves 1 mod 7.
            /// </summary>
            public static uint ModInverse(object value, uint modulus)
            {
                uint a = modulus;
                uint b = (BigNumber)value % modulus;
                uint r = 0u;
                uint s = 1u;
                while (b != 0u)
                {
                    if (b == 1u)
                    {
                        return s;
                    }
                    // r and s hold the sizes of the coefficients, whose signs alternate, so the
                    // arithmetic stays unsigned.
                    r += a / b * s;
                    a %= b;
                    // A zero remainder means b divides modulus with a gcd above 1, so there is no
                    // inverse. A value that is a multiple of modulus also ends with 0, because b
                    // starts at 0.
                    if (a == 0u)
                    {
                        break;
                    }
                    if (a == 1u)
                    {
                        // When a reaches 1, its coefficient is the negated r, so modulus-r gives
                        // the positive inverse.
                        return modulus - r;
                    }
                    s += b / a * r;
                    b %= a;
                }
                return 0u;
            }

            /// <summary>
            /// Returns the inverse of value modulo a multi-word modulus. It keeps two coefficients
            /// reduced modulo modulus and applies the quotient from two divisions earlier, starting
            /// at the third pass. For instance, the numbers 3 and 7 leave quotients 2,3 and
            /// remainders 1,0. The last line then gives 0-1*2, which is 5 modulo 7.
            /// </summary>
            public static BigNumber ExtendedEuclid(object value, object modulusValue)
            {
                BigNumber modulus = (BigNumber)modulusValue;
                // A one-word modulus takes the faster 32-bit path.
                if (modulus.DataLength == 1u)
                {
                    return (BigNumber)ModInverse(value, modulus.Data[0]);
                }
                BigNumber[] coefficients = new BigNumber[2];
                coefficients[0] = (BigNumber)0;
                coefficients[1] = (BigNumber)1;
                BigNumber[] quotients = new BigNumber[2];
                BigNumber[] remainders = new BigNumber[2];
                remainders[0] = (BigNumber)0;
                remainders[1] = (BigNumber)0;
                int step = 0;
                BigNumber dividend = modulus;
                BigNumber divisor = (BigNumber)value;
                ModularContext context = new ModularContext(modulus);
                while (divisor != 0u)
                {
                    if (step > 1)
                    {
                        BigNumber next = context.SubtractModulo(coefficients[0], coefficients[1] * quotients[0]);
                        coefficients[0] = coefficients[1];
                        coefficients[1] = next;
                    }
                    BigNumber[] division = DivideWithRemainder(dividend, divisor);
                    quotients[0] = quotients[1];
                    quotients[1] = division[0];
                    remainders[0] = remainders[1];
                    remainders[1] = division[1];
                    dividend = divisor;
                    divisor = division[1];
                    step++;
                }
                // When the loop stops, the last remainder is 0, so remainders[0] holds the gcd.
                // Only a gcd of 1 allows an inverse.
                if (remainders[0] != 1u)
                {
                    throw new ArithmeticException(Literals.LiteralTable.GetString(8766));
                }
                // This last coefficient update covers the final quotient, which the loop did not
                // apply.
                return context.SubtractModulo(coefficients[0], coefficients[1] * quotients[0]);
            }
        }

        //Trova hardware ID
        internal class AdapterQuery
        {
            [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
            public static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long bufferSize);

            /// <summary>
            /// Reads only the first adapter record in the list. Each address byte is formatted with
            /// a format string from the literal table and appended in order. Any exception is
            /// swallowed, and the string built so far is returned, usually empty.
            /// </summary>
            internal static string ReadAdapterAddress()
            {
                string result = string.Empty;
                try
                {
                    // The first call uses room for one adapter. If that is too small, bufferSize is
                    // updated to the size required.
                    long bufferSize = (long)System.Runtime.InteropServices.Marshal.SizeOf(typeof(AdapterInfo));
                    IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(new IntPtr(bufferSize));
                    int status = GetAdaptersInfo(buffer, ref bufferSize);
                    // Status 111 is the too-small reply. The buffer is resized to the reported
                    // size and the call is repeated once.
                    if (status == 111)
                    {
                        buffer = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferSize));
                        status = GetAdaptersInfo(buffer, ref bufferSize);
                    }
                    if (status == 0)
                    {
                        // The buffer starts with the first adapter's record, so only that adapter
                        // is read.
                        AdapterInfo adapterInfo = (AdapterInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, typeof(AdapterInfo));
                        for (int i = 0; i < adapterInfo.AddressLength; i++)
                        {
                            result += adapterInfo.Address[i].ToString(Literals.LiteralTable.GetString(8792));
                        }
                    }
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                }
                catch
                {
                }
                return result;
            }
        }

        //Kernel function
        internal partial class DiskDeviceNative
        {
            [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
            private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr template);

            [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
            private static extern bool CloseHandle(IntPtr handle);

            private const int IoctlStorageQueryProperty = 2954240;
            private const int IoctlStorageControl = 2952208;

            /// <summary>
            /// These access masks are separate bits and can be OR-ed together into desiredAccess.
            /// </summary>
            private const uint GenericRead = 0x80000000;
            private const uint GenericWrite = 0x40000000;

            private const int FileShareRead = 1;

            private const int FileShareWrite = 0x00000002;
            private const int OpenExisting = 3;
            private const int InvalidHandleValue = -1;

            private const int SharedReadFlag = 0x00000001;

            /// <summary>
            /// SetLastError makes the Win32 error code readable through Marshal.GetLastWin32Error
            /// after a false return.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
            internal static extern bool DeviceIoControl(
                IntPtr device,
                uint controlCode,
                IntPtr inBuffer,
                uint inBufferSize,
                [Out] IntPtr outBuffer,
                uint outBufferSize,
                ref uint bytesReturned,
                IntPtr overlapped);
        }
    }
}
