/*
 * RSA public key held as PKCS#1 bytes. CreateCipher imports them into a new
 * RSACryptoServiceProvider owned by the caller, and TransformStream wraps the stream in a
 * SignedStream that uses this key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using BradaVan.Extensions;
using BradaVan.IO;

namespace BradaVan.Security
{
    /// <summary>
    /// An asymmetric encrypt key, applied with RSA encryption
    /// </summary>
    public class RSAPublicKey : CryptoKey
    {
        public HashAlgorithmName HashAlgorithm { get; set; }

        /// <summary>
        /// Reported as needing a seekable stream for the SignedStream transform.
        /// </summary>
        public override bool TransformRequiresSeek => true;

        public RSAPublicKey(string base64Key) : this(Convert.FromBase64String(base64Key))
        {
        }

        public RSAPublicKey(byte[] key) : base(key)
        {
        }

        public virtual RSACryptoServiceProvider CreateCipher()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportRSAPublicKey(key, out _);
            return rsa;
        }

        public override Stream TransformStream(Stream baseStream, StreamMode mode)
        {
            return new SignedStream(baseStream, this, mode, false);
        }
    }

}
