/*
 * RSA key stored as PKCS#1 private-key bytes. It can be generated, loaded from bytes or Base64,
 * turned into an RSACryptoServiceProvider, or reduced to its public key. It inherits
 * RSAPublicKey's SignedStream transform.
 */
using System;
using System.Security.Cryptography;

namespace BradaVan.Security
{
    public class RSAPrivateKey : RSAPublicKey
    {
        /// <summary>
        /// Key size in bits for newly generated keys.
        /// </summary>
        public const int DefaultKeySize = 4096;
        private static byte[] GeneratePrivateKey(int keySize)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                return rsa.ExportRSAPrivateKey();
            }
        }

        public RSAPrivateKey(int keySize = DefaultKeySize) : this(GeneratePrivateKey(keySize))
        {
        }

        public RSAPrivateKey(string base64Key) : this(Convert.FromBase64String(base64Key))
        {
        }

        public RSAPrivateKey(byte[] key) : base(key)
        {
        }

        /// <summary>
        /// Imports the private key instead of the public one, so the returned cipher can also sign
        /// and decrypt. The caller disposes it.
        /// </summary>
        public override RSACryptoServiceProvider CreateCipher()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportRSAPrivateKey(key, out _);
            return rsa;
        }

        public RSAPublicKey GetPublicKey()
        {
            using (RSACryptoServiceProvider rsa = CreateCipher())
            {
                // Exports only the public part, as PKCS#1 RSAPublicKey bytes.
                return new RSAPublicKey(rsa.ExportRSAPublicKey());
            }
        }
    }
}
