namespace TaltaTra.Common
{
    using System;
    using System.Linq;
    using System.Text;

    using PCLCrypto;

    /// <summary>
    /// Password-based AES helpers built on PCLCrypto.
    /// </summary>
    internal static class Crypto
    {
        internal static byte[] CreateSalt(uint lengthInBytes)
        {
            var salt = WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
            return salt;
        }

        /// <summary>
        /// Derives a key from the password and salt; the same password, salt, length and iteration
        /// count always yield the same key.
        /// </summary>
        internal static byte[] CreateDerivedKey(
            string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            var keyDerivation = PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
            return keyDerivation;
        }

        /// <summary>
        /// The salt has to be kept, because DecryptAes must use the same salt and password to
        /// rebuild the key.
        /// </summary>
        internal static string EncryptAes(string data, string password, byte[] salt)
        {
            var key = CreateDerivedKey(password, salt, 32, 1000);
            // A new random IV for each text goes in front of the cipher text, where DecryptAes
            // reads it back.
            var iv = CreateSalt(16);
            var aesAlgorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var keyObject = aesAlgorithm.CreateSymmetricKey(key);
            var encryptedBuffer = WinRTCrypto.CryptographicEngine.Encrypt(keyObject, Encoding.UTF8.GetBytes(data), iv);
            var encryptedText = Convert.ToBase64String(iv.Concat(encryptedBuffer).ToArray());

            return encryptedText;
        }

        /// <summary>
        /// Reverses EncryptAes, taking the IV from the first 16 bytes; input that is not Base64
        /// throws in the conversion, and a wrong password or salt fails in Decrypt.
        /// </summary>
        internal static string DecryptAes(string encryptedText, string password, byte[] salt)
        {
            var encryptedBuffer = Convert.FromBase64String(encryptedText);

            var key = CreateDerivedKey(password, salt, 32, 1000);
            var aesAlgorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var keyObject = aesAlgorithm.CreateSymmetricKey(key);

            var decryptedBuffer = WinRTCrypto.CryptographicEngine.Decrypt(keyObject, encryptedBuffer.Skip(16).ToArray(), encryptedBuffer.Take(16).ToArray());

            return Encoding.UTF8.GetString(decryptedBuffer, 0, decryptedBuffer.Length);
        }
    }
}
