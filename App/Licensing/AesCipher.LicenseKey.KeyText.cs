using System.Runtime.CompilerServices;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
		internal sealed partial class LicenseKey
		{
			/// <summary>The key's own bytes; its text form is their Base64.</summary>
			private byte[] keyBytes;

			private string keyId;

			/// <summary>True once a key text has been read in.</summary>
			private bool isLoaded;

			/// <summary>The signer (a KeyProtector), created on first use when none was given.</summary>
			private object protector;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public LicenseKey()
			{
				AesCipher.LicenseKey.Prepare();
				this.keyBytes = new byte[0];
				this.keyId = "";
				AesCipher.LicenseKey.InitializeState(this);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeState(AesCipher.LicenseKey key)
			{
				key.isLoaded = false;
				key.protector = null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] GetKeyBytes()
			{
				return this.keyBytes;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string ExportKeyText()
			{
				return (string)AesCipher.LicenseKey.EncodeBase64(this.keyBytes);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ParseKeyText(string text)
			{
				// Text that is not Base64 throws FormatException and leaves the key as it was.
				this.keyBytes = (byte[])AesCipher.LicenseKey.DecodeBase64(AesCipher.LicenseKey.TrimString(text));
				this.isLoaded = true;
			}
		}

		internal sealed partial class Crc32
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeInstance(AesCipher.Crc32 instance)
			{
				// All of the checksum's state is static; an instance has nothing of its own to set.
			}
		}
	}
}
