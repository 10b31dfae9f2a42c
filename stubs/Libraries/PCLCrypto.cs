// Stands in for the PCLCrypto library (WinRTCrypto / NetFxCrypto), which no registry here serves.
// Only the members the shared code calls exist; each hands on to System.Security.Cryptography.
namespace PCLCrypto
{
    using System.Security.Cryptography;

    public enum HashAlgorithm
    {
        Md5
    }

    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();

        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();

        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } =
            new SymmetricKeyAlgorithmProviderFactory();

        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public static class NetFxCrypto
    {
        public static DeriveBytes DeriveBytes { get; } = new DeriveBytes();
    }

    public class HashAlgorithmProviderFactory
    {
        /// <summary>
        /// Ignores the algorithm argument and always hashes with MD5, unlike PCLCrypto, which opens
        /// the algorithm asked for; this stub's enum offers only Md5.
        /// </summary>
        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            return new HashAlgorithmProvider();
        }
    }

    public class HashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }
    }

    public class CryptographicBuffer
    {
        public byte[] GenerateRandom(uint length)
        {
            var buffer = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(buffer);
            }

            return buffer;
        }
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// Ignores the algorithm argument, so every key is used for AES-CBC with PKCS7, whereas
        /// PCLCrypto opens the algorithm asked for.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return new SymmetricKeyAlgorithmProvider();
        }
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new CryptographicKey((byte[])keyMaterial.Clone());
        }
    }

    public class CryptographicKey
    {
        internal CryptographicKey(byte[] key)
        {
            this.Key = key;
        }

        internal byte[] Key { get; }
    }

    /// <summary>
    /// AES-CBC with PKCS7 padding; a zero IV when none is given, as PCLCrypto does.
    /// </summary>
    public class CryptographicEngine
    {
        public byte[] Encrypt(CryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = CreateAes(key, iv))
            using (var encryptor = aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Decrypt(CryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = CreateAes(key, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static Aes CreateAes(CryptographicKey key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key.Key;
            aes.IV = iv ?? new byte[aes.BlockSize / 8];
            return aes;
        }
    }

    /// <summary>
    /// PBKDF2 (HMAC-SHA1).
    /// </summary>
    public class DeriveBytes
    {
        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(countBytes);
            }
        }
    }
}
