/*
 * Password-based encryption. The string is stretched with PBKDF2 (Rfc2898DeriveBytes, SHA-512 and
 * 131072 iterations by default) into a ProxyAESKey. On write, a random salt is stored ahead of the
 * data as a 2-byte length plus the salt bytes, and the derived key wraps the rest. On read, the
 * salt is read back, the same key is derived and the stream is decrypted. Identity uses this class
 * with its Id as the password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BradaVan.IO;

namespace BradaVan.Security
{
    /// <summary>
    /// A string secret that can encrypt/decrypt any data with a given password and salt.
    /// </summary>
    public class Secret : ICryptoTransformer
    {
        public static HashAlgorithmName DefaultHashAlgorithm { get; } = HashAlgorithmName.SHA512;
        /// <summary>
        /// Given in bits; divided by 8 it gives a 32-byte salt.
        /// </summary>
        public const int DefaultSaltSize = 256;
        /// <summary>
        /// Every read or write runs this many PBKDF2 rounds once to derive its key.
        /// </summary>
        public const int DefaultPBKDFIterations = 131_072;

        private readonly string secret;

        public bool TransformRequiresSeek => true;


        public Secret(string secret)
        {
            this.secret = secret;
        }

        /// <summary>
        /// Creates a new AES encryption key for this secret. A random salt is generated and stored in the <paramref name="salt"/> field
        /// </summary>
        public ProxyAESKey CreateNewKey(out byte[] salt, int saltSize = DefaultSaltSize, int keySize = DefaultSaltSize, int iterations = DefaultPBKDFIterations, HashAlgorithmName? hashAlgorithm = null)
        {
            // saltSize/8 requests a random salt of that many bytes, e.g. 256 gives 32. keySize/8
            // sets the output length, 32 bytes by default. The salt must be kept to derive the
            // same key again.
            using (var derive = new Rfc2898DeriveBytes(secret, saltSize/8, iterations, hashAlgorithm ?? DefaultHashAlgorithm))
            {
                salt = derive.Salt;
                return new ProxyAESKey(derive.GetBytes(keySize / 8));
            }
        }

        /// <summary>
        /// Gets the value of the key given a known salt and size.
        /// </summary>
        public ProxyAESKey GetKey(byte[] salt, int keySize = DefaultSaltSize, int iterations = DefaultPBKDFIterations, HashAlgorithmName? hashAlgorithm = null)
        {
            // The same password, salt, iteration count and hash always give the same bytes, so
            // this recreates the key that CreateNewKey made for that salt. Any different input
            // yields an unrelated key.
            using (var derive = new Rfc2898DeriveBytes(secret, salt, iterations, hashAlgorithm ?? DefaultHashAlgorithm))
            {
                return new ProxyAESKey(derive.GetBytes(keySize / 8));
            }
        }

        public override string ToString()
        {
            return secret;
        }

        public Stream TransformStream(Stream baseStream, StreamMode mode)
        {
            if (mode == StreamMode.Read)
            {
                using (BinaryReader reader = new BinaryReader(baseStream, Encoding.UTF8, true))
                {
                    int size = reader.ReadUInt16();
                    byte[] salt = reader.ReadBytes(size);
                    // Uses the default key size, iterations and hash, which match what the write
                    // path used.
                    return GetKey(salt).TransformStream(baseStream, StreamMode.Read);
                }
            }
            if (mode == StreamMode.Write)
            {
                ProxyAESKey aes = CreateNewKey(out byte[] salt);
                using (BinaryWriter writer = new BinaryWriter(baseStream, Encoding.UTF8, true))
                {
                    // This salt header comes before the ProxyAESKey's own IV and encrypted-key
                    // header.
                    writer.Write((ushort)salt.Length);
                    writer.Write(salt);
                    return aes.TransformStream(baseStream, StreamMode.Write);
                }
            }
            throw new ArgumentException("Invalid StreamMode: " + mode);
        }

        /// <summary>
        /// Lets a plain string be passed wherever a Secret is expected.
        /// </summary>
        public static implicit operator Secret(string secret)
        {
            return new Secret(secret);
        }
    }
}
