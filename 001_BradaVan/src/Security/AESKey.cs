/*
 * AES key that turns a stream into an encrypting or decrypting CryptoStream. On write it draws a
 * random IV and writes a 2-byte IV length and the IV bytes ahead of the ciphertext. On read it
 * expects that same header, rebuilds the cipher with the stored IV and decrypts whatever follows.
 * Keys can come from random bytes, Base64 text or raw bytes.
 */
using System;
using BradaVan.IO;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace BradaVan.Security
{
    /// <summary>
    /// A symmetric Key for AES encryption
    /// </summary>
    public class AESKey : CryptoKey
    {
        /// <summary>
        /// The default key size for new AES keys
        /// </summary>
        public const int DefaultKeySize = 256;

        /// <summary>
        /// Reading and writing only move forward from the current position, so the base stream need
        /// not support seeking.
        /// </summary>
        public override bool TransformRequiresSeek => false;

        /// <summary>
        /// Creates a new random AES key with the given size
        /// </summary>
        public AESKey(int size = DefaultKeySize) : this(RandomNumberGenerator.GetBytes(size / 8))
        {
        }

        /// <summary>
        /// Takes the input string as a Base64 string of key data
        /// </summary>
        public AESKey(string base64Key) : this(Convert.FromBase64String(base64Key))
        {
        }

        public AESKey(byte[] key) : base(key)
        {
        }

        /// <summary>
        /// Returns a new Aes that the caller owns. A given IV is used as is; otherwise a random one
        /// is generated, which the write path records in the stream header.
        /// </summary>
        public Aes CreateCipher(byte[]? iv = null)
        {
            var aes = Aes.Create();
            aes.Key = key;
            if (iv != null)
            {
                aes.IV = iv;
            }
            else
            {
                aes.GenerateIV();
            }
            return aes;
        }

        public override Stream TransformStream(Stream baseStream, StreamMode mode)
        {
            if (mode == StreamMode.Read)
            {
                // The reader is left open (last argument true) so the CryptoStream can keep using
                // the base stream after the header.
                using (BinaryReader reader = new BinaryReader(baseStream, Encoding.UTF8, true))
                {
                    // The length prefix is 16 for an IV made by GenerateIV, and exactly that many
                    // IV bytes follow.
                    int infoSize = reader.ReadUInt16();
                    byte[] iv = reader.ReadBytes(infoSize);
                    using (var aes = CreateCipher(iv))
                    {
                        return new CryptoStream(baseStream, aes.CreateDecryptor(), CryptoStreamMode.Read);
                    }
                }
            }
            if (mode == StreamMode.Write)
            {
                using (var aes = CreateCipher())
                {
                    using (var writer = new BinaryWriter(baseStream, Encoding.UTF8, true))
                    {
                        writer.Write((ushort)aes.IV.Length);
                        writer.Write(aes.IV);
                        // Callers must dispose the returned CryptoStream, because disposing it
                        // writes the final padded block that completes the ciphertext.
                        return new CryptoStream(baseStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                    }
                }
            }
            // Any mode other than Read or Write is rejected.
            throw new ArgumentException("Invalid StreamMode: " + mode);
        }
    }
}
