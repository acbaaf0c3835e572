/*
 * Base class for keys held as raw bytes that can wrap a stream for encryption. A factory maps each
 * known key type to its byte-array constructor. Subclasses supply TransformStream and state
 * whether it needs a seekable stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using BradaVan.IO;

namespace BradaVan.Security
{
    public abstract class CryptoKey : ICryptoTransformer
    {
        /// <summary>
        /// CreateKey can build only these four types; any other type throws ArgumentException.
        /// </summary>
        private static readonly Dictionary<Type, Func<byte[], CryptoKey>> Constructors = new Dictionary<Type, Func<byte[], CryptoKey>>()
        {
            [typeof(AESKey)] = k => new AESKey(k),
            [typeof(ProxyAESKey)] = k => new ProxyAESKey(k),
            [typeof(RSAPublicKey)] = k => new RSAPublicKey(k),
            [typeof(RSAPrivateKey)] = k => new RSAPrivateKey(k),
        };

        public static T CreateKey<T>(byte[] key) where T : CryptoKey
        {
            if (Constructors.TryGetValue(typeof(T), out var constructor))
            {
                // The lookup uses the exact type T, so asking for a base type such as CryptoKey
                // does not match.
                return (T)constructor(key);
            }
            throw new ArgumentException("Invalid key type: " + typeof(T).Name);
        }

        /// <summary>
        /// Shared with subclasses and with the indexer, which reads and writes the very array
        /// passed to the constructor.
        /// </summary>
        protected readonly byte[] key;
        /// <summary>
        /// Length in bytes, e.g. 32 for a 256-bit AES key.
        /// </summary>
        public int Size => key.Length;

        public abstract bool TransformRequiresSeek { get; }

        public CryptoKey(string base64Key) : this(Convert.FromBase64String(base64Key))
        {
        }

        public CryptoKey(byte[] key)
        {
            this.key = key;
        }

        public byte this[int index]
        {
            get => key[index];
            set => key[index] = value;
        }

        public byte[] ToBytes()
        {
            // Returns a copy, so changing the result does not alter the key, unlike writing
            // through the indexer.
            byte[] output = new byte[key.Length];
            Array.Copy(key, output, key.Length);
            return output;
        }

        public override string ToString()
        {
            // Base64 of the raw key bytes, which the string constructors can read back.
            return Convert.ToBase64String(key);
        }

        public abstract Stream TransformStream(Stream baseStream, StreamMode mode);
    }
}
