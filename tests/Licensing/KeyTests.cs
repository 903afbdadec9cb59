/*
 * Checks the AesCipher copy's LicenseKey: it hands back the KeyProtector it was given as its
 * signer, those signatures match RSACryptoServiceProvider's, and its key text round-trips through
 * Base64. It also checks the Crc32 helper against the standard check value. Crc32 keeps its table
 * in static state built from the first polynomial passed, so the order of calls in that test
 * matters.
 */
using System;
using System.Security.Cryptography;
using Xunit;
using Aes = App.Licensing.AesCipher;

namespace Tests.Licensing
{
    public class KeyTests
    {
        [Fact]
        public void LicenseKeyGivesItsSignerWhichSignsAndVerifies()
        {
            var real = new RSACryptoServiceProvider(1024);
            var protector = new Aes.KeyProtector();
            protector.ImportParameters(real.ExportParameters(true));
            Aes.KeyProtector signer = new Aes.LicenseKey(protector).GetSigner();
            // GetSigner returns the very protector passed in.
            Assert.Same(protector, signer);
            byte[] data = { 9, 8, 7 };
            byte[] signature = signer.EncodeSignature(data, new SHA1CryptoServiceProvider());
            Assert.True(signer.VerifySignature(data, new SHA1CryptoServiceProvider(), signature));
            // The real provider accepts the signature too, so the SHA-1 signature layout matches
            // RSACryptoServiceProvider's.
            Assert.True(real.VerifyData(data, new SHA1CryptoServiceProvider(), signature));
            // Without a protector the key makes a default 1024-bit one on first use.
            Assert.Equal(1024, new Aes.LicenseKey(null).GetSigner().KeySize);
        }

        [Fact]
        public void KeyTextIsTheBase64OfTheKeyBytes()
        {
            var key = new Aes.LicenseKey();
            Assert.Empty(key.GetKeyBytes());
            // Surrounding spaces and the CR LF are ignored when reading the text.
            key.ParseKeyText(" AQID\r\n");
            Assert.Equal(new byte[] { 1, 2, 3 }, key.GetKeyBytes());
            Assert.Equal("AQID", key.ExportKeyText());
            // A character outside the Base64 alphabet throws and leaves the earlier key bytes in
            // place.
            Assert.Throws<FormatException>(() => key.ParseKeyText("AQ*D"));
            Assert.Equal(new byte[] { 1, 2, 3 }, key.GetKeyBytes());
        }

        [Fact]
        public void Crc32OfTheCheckString()
        {
            Aes.Crc32.UpdateWithPolynomial();
            // CRC-32 of "123456789" is CBF43926, returned low byte first (BitConverter order).
            Assert.Equal(new byte[] { 0x26, 0x39, 0xF4, 0xCB }, Aes.Crc32.ComputeAsciiCrc("123456789"));
            // Empty input gives four zero bytes.
            Assert.Equal(new byte[4], Aes.Crc32.ComputeCrc32(new byte[0]));
            // The first polynomial stays: a later one does not rebuild the table.
            Aes.Crc32.UpdateInt(0x12345678);
            Assert.Equal(Aes.Crc32.Polynomial, Aes.Crc32.CurrentCrc);
            Assert.Equal(new byte[] { 0x26, 0x39, 0xF4, 0xCB }, Aes.Crc32.ComputeAsciiCrc("123456789"));
        }
    }
}
