/*
 * Wraps BigNumber.DivRem so that ModularMath callers get the quotient and remainder from one call
 * as a two-element array.
 */
using BigNumber = global::Licensing.Activation.BigNumber;

namespace App.Licensing
{
    sealed partial class AesCipher
    {
        private sealed partial class ModularMath
        {
            /// <summary>Returns { quotient, remainder }.</summary>
            internal static BigNumber[] DivideWithRemainder(BigNumber dividend, BigNumber divisor)
            {
                return BigNumber.DivRem(dividend, divisor);
            }
        }
    }
}
