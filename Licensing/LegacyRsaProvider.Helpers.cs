using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
	internal sealed partial class Activation
	{
		/// <summary>
		/// Hash layouts of the signature padding. Md2/Md4/Md5 are the algorithm byte written into
		/// the DigestInfo prefix; Primary and Secondary are the two names ResolveHashId accepts.
		/// </summary>
		internal enum HashId
		{
			None = 0,
			Sha1 = 1,
			Md2 = 2,
			Md4 = 4,
			Md5 = 5,
			Primary = Md5,
			Secondary = Sha1
		}

		internal partial class LegacyRsaProvider : global::System.Security.Cryptography.RSA
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetupInstance(Activation.LegacyRsaProvider instance)
			{
				// The constructors' shared part: every key field starts empty until ImportParameters.
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object BytesToText(object bytes)
			{
				return Convert.ToBase64String((byte[])bytes);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object TextToBytes(object text)
			{
				return Convert.FromBase64String((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ComputeHash(object algorithm, object data)
			{
				return ((HashAlgorithm)algorithm).ComputeHash((byte[])data);
			}
		}
	}
}
