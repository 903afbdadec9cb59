/*
 * Builds machine-bound strings from up to four machine values, each slot switched on by its own
 * flag. The two hashing routines MD5-hash the text of each chosen value and append two formatted
 * digest bytes plus a separator literal. For a slot that is switched off, they hash the string
 * built so far instead, so later parts depend on every earlier part. A last hash over the whole
 * string adds two more bytes. The two summary routines join the raw values with separators and do
 * no hashing.
 */
using System.Security.Cryptography;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        /// <summary>
        /// Slots are processed in a fixed order: first, second, third, fourth, then a closing step.
        /// Reordering blocks or changing a byte index changes every code this produces.
        /// </summary>
        internal static string ComputeMd5Hex(bool useFirst, bool useSecond, bool useThird, bool useFourth)
        {
            // Starts empty. When useFirst is false it is replaced by a fixed literal instead, so
            // the later fallback hashes never start from an empty input.
            string md5String = "";
            // Both hashing routines call this with true before they create their MD5 provider.
            SetMachineKeyStore(true);
            // One provider is reused for every hash in this call. Each MD5 digest is 16 bytes, so
            // the byte indices used below (1 to 15) are always in range.
            MD5 md5Provider = new MD5CryptoServiceProvider();
            byte[] bytes;
            if (useFirst)
            {
                // The value is converted to bytes with the Unicode encoding before hashing. Only
                // bytes 3 and 11 of the digest are kept, each formatted with its own literal, and
                // a separator literal follows them.
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetCpuName()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(3876)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(3884)), Literals.LiteralTable.GetString(3892));
            }
            else
            {
                // The seed literal stands in for the first slot. The fallback in the second slot
                // then hashes this literal rather than an empty string.
                md5String = Literals.LiteralTable.GetString(3898);
            }
            if (useSecond)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetFirstNonEmptyProperty()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(3912)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(3920)), Literals.LiteralTable.GetString(3928));
            }
            else
            {
                // Fallback: hashes the accumulated string itself and takes bytes 15 and 7 instead
                // of 3 and 11. An off slot therefore still adds characters, and those depend on
                // the earlier slots.
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                md5String = (string)ConcatStrings(md5String, bytes[15].ToString(Literals.LiteralTable.GetString(3934)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[7].ToString(Literals.LiteralTable.GetString(3942)), Literals.LiteralTable.GetString(3950));
            }
            if (useThird)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetDiskSerial()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(3956)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(3964)), Literals.LiteralTable.GetString(3972));
            }
            else
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                // The third-slot fallback uses byte pair 2 and 14, which differs from the other
                // fallbacks. Two off slots in a row therefore do not repeat the same picks.
                md5String = (string)ConcatStrings(md5String, bytes[2].ToString(Literals.LiteralTable.GetString(3978)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[14].ToString(Literals.LiteralTable.GetString(3986)), Literals.LiteralTable.GetString(3994));
            }
            if (useFourth)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetMacAddress()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(4000)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(4008)), Literals.LiteralTable.GetString(4016));
            }
            else
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                // The fourth-slot fallback takes bytes 1 and 9.
                md5String = (string)ConcatStrings(md5String, bytes[1].ToString(Literals.LiteralTable.GetString(4022)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[9].ToString(Literals.LiteralTable.GetString(4030)), Literals.LiteralTable.GetString(4038));
            }
            // Closing step over the full string, whatever the flags. It appends two formatted
            // bytes with no trailing separator literal, unlike the slot steps.
            bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
            md5String = (string)ConcatStrings(md5String, bytes[1].ToString(Literals.LiteralTable.GetString(4044)));
            md5String = (string)ConcatStrings(md5String, bytes[9].ToString(Literals.LiteralTable.GetString(4052)));
            // With all four flags true, the result is four groups of (byte 3 text, byte 11 text,
            // separator), then byte 1 and byte 9 text from the hash of those four groups.
            return md5String;
        }
        /// <summary>
        /// Joins the raw, unhashed values of the chosen slots in slot order. A separator is added
        /// only when something already precedes the value.
        /// </summary>
        internal static string BuildSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth)
        {
            string summary = "";
            if (useFirst)
            {
                // The first value is assigned directly and never gets a separator in front.
                summary = (string)GetCpuName();
            }
            if (useSecond)
            {
                // This test is on the length, not on the flag. With flags (false, true, true,
                // false) the result is value two, then the 3846 literal, then value three, with no
                // leading separator. If an earlier value was empty, no separator is added either.
                if (StringLength(summary) > 0)
                {
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3840));
                }
                summary = (string)ConcatStrings(summary, GetFirstNonEmptyProperty());
            }
            if (useThird)
            {
                if (StringLength(summary) > 0)
                {
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3846));
                }
                summary = (string)ConcatStrings(summary, GetDiskSerial());
            }
            if (useFourth)
            {
                if (StringLength(summary) > 0)
                {
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3852));
                }
                // The fourth slot here comes from GetAdapterAddress, whereas ComputeMd5Hex uses
                // GetMacAddress for its fourth slot.
                summary = (string)ConcatStrings(summary, GetAdapterAddress());
            }
            // Returns an empty string when all flags are false.
            return summary;
        }
        /// <summary>
        /// Same joining rules as BuildSummary, but with its own separator literals and
        /// GetDiskSerialFallback as the fourth value. Changes to one routine's structure should be
        /// mirrored in the other.
        /// </summary>
        internal static string BuildAlternateSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth)
        {
            string summary = "";
            if (useFirst)
            {
                summary = (string)GetCpuName();
            }
            if (useSecond)
            {
                if (StringLength(summary) > 0)
                {
                    // Separator literals 3858, 3864 and 3870 replace 3840, 3846 and 3852, so the
                    // two summaries differ even when every value is the same.
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3858));
                }
                summary = (string)ConcatStrings(summary, GetFirstNonEmptyProperty());
            }
            if (useThird)
            {
                if (StringLength(summary) > 0)
                {
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3864));
                }
                summary = (string)ConcatStrings(summary, GetDiskSerial());
            }
            if (useFourth)
            {
                if (StringLength(summary) > 0)
                {
                    summary = (string)ConcatStrings(summary, Literals.LiteralTable.GetString(3870));
                }
                // Only this fourth slot reads GetDiskSerialFallback. The third slot still reads
                // GetDiskSerial, so with both flags on, both disk readings appear.
                summary = (string)ConcatStrings(summary, GetDiskSerialFallback());
            }
            return summary;
        }
        /// <summary>
        /// Same steps, byte picks and order as ComputeMd5Hex. Only the literal indices and the
        /// fourth value, GetHardwareFingerprint, differ. Keep the two routines in step so each keeps
        /// producing its own established codes.
        /// </summary>
        internal static string ComputeMd5Digest(bool useFirst, bool useSecond, bool useThird, bool useFourth)
        {
            string md5String = "";
            // The call is repeated here, so this routine does not depend on ComputeMd5Hex having
            // run first.
            SetMachineKeyStore(true);
            MD5 md5Provider = new MD5CryptoServiceProvider();
            byte[] bytes;
            if (useFirst)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetCpuName()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(4060)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(4068)), Literals.LiteralTable.GetString(4076));
            }
            else
            {
                // The seed literal differs from the one in ComputeMd5Hex, so with useFirst false
                // the two routines diverge from the first character on.
                md5String = Literals.LiteralTable.GetString(4082);
            }
            if (useSecond)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetFirstNonEmptyProperty()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(4096)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(4104)), Literals.LiteralTable.GetString(4112));
            }
            else
            {
                // Same fallback picks as ComputeMd5Hex (15 and 7), but with different format
                // literals.
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                md5String = (string)ConcatStrings(md5String, bytes[15].ToString(Literals.LiteralTable.GetString(4118)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[7].ToString(Literals.LiteralTable.GetString(4126)), Literals.LiteralTable.GetString(4134));
            }
            if (useThird)
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetDiskSerial()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(4140)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(4148)), Literals.LiteralTable.GetString(4156));
            }
            else
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                md5String = (string)ConcatStrings(md5String, bytes[2].ToString(Literals.LiteralTable.GetString(4162)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[14].ToString(Literals.LiteralTable.GetString(4170)), Literals.LiteralTable.GetString(4178));
            }
            if (useFourth)
            {
                // Only this slot differs in its input: it hashes GetHardwareFingerprint instead of
                // GetMacAddress.
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), GetHardwareFingerprint()));
                md5String = (string)ConcatStrings(md5String, bytes[3].ToString(Literals.LiteralTable.GetString(4184)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[11].ToString(Literals.LiteralTable.GetString(4192)), Literals.LiteralTable.GetString(4200));
            }
            else
            {
                bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
                md5String = (string)ConcatStrings(md5String, bytes[1].ToString(Literals.LiteralTable.GetString(4206)));
                md5String = (string)ConcatThreeStrings(md5String, bytes[9].ToString(Literals.LiteralTable.GetString(4214)), Literals.LiteralTable.GetString(4222));
            }
            // Closing step as in ComputeMd5Hex: bytes 1 and 9 of the hash of everything built so
            // far.
            bytes = (byte[])ComputeHashBytes(md5Provider, GetEncodingBytes(GetUnicodeEncoding(), md5String));
            md5String = (string)ConcatStrings(md5String, bytes[1].ToString(Literals.LiteralTable.GetString(4228)));
            md5String = (string)ConcatStrings(md5String, bytes[9].ToString(Literals.LiteralTable.GetString(4236)));
            return md5String;
        }
    }
}
