using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BradaVan.IO;

namespace BradaVan.Security
{
    /// <summary>
    /// Data stored with its RSA signature. Layout: ushort signature length, signature, then the
    /// data. Written data is signed with the private key when the stream is disposed; read data is
    /// checked against the public key before any of it is given.
    /// </summary>
    public class SignedStream : Stream
    {
        private readonly Stream baseStream;
        private readonly RSAPublicKey key;
        private readonly StreamMode mode;
        private readonly bool leaveOpen;
        private readonly MemoryStream data = new MemoryStream();
        private bool disposed;

        /// <exception cref="CryptographicException">In Read mode, the data, the signature or the key does not match; in Write mode, the key is not private.</exception>
        public SignedStream(Stream baseStream, RSAPublicKey key, StreamMode mode, bool leaveOpen)
        {
            this.baseStream = baseStream;
            this.key = key;
            this.mode = mode;
            this.leaveOpen = leaveOpen;

            if (mode == StreamMode.Write)
            {
                if (key is not RSAPrivateKey)
                    throw new CryptographicException("Signing requires a private key");
                return;
            }

            byte[] signature;
            try
            {
                using (BinaryReader reader = new BinaryReader(baseStream, Encoding.UTF8, true))
                {
                    signature = reader.ReadBytes(reader.ReadUInt16());
                }
            }
            catch (EndOfStreamException e)
            {
                throw new CryptographicException("The signed data is incomplete", e);
            }
            baseStream.CopyTo(data);
            data.Position = 0;
            using (RSACryptoServiceProvider rsa = key.CreateCipher())
            {
                if (!rsa.VerifyData(data.ToArray(), signature, HashAlgorithm, RSASignaturePadding.Pkcs1))
                    throw new CryptographicException("The signature does not match the data");
            }
        }

        /// <summary>
        /// The key's hash algorithm, or SHA-256 where the key leaves it unset.
        /// </summary>
        private HashAlgorithmName HashAlgorithm => key.HashAlgorithm.Name == null ? HashAlgorithmName.SHA256 : key.HashAlgorithm;

        public override bool CanRead => mode == StreamMode.Read;
        public override bool CanSeek => false;
        public override bool CanWrite => mode == StreamMode.Write;
        public override long Length => data.Length;
        public override long Position { get => data.Position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead)
                throw new NotSupportedException();
            return data.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite)
                throw new NotSupportedException();
            data.Write(buffer, offset, count);
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                if (mode == StreamMode.Write)
                {
                    using (RSACryptoServiceProvider rsa = key.CreateCipher())
                    {
                        byte[] signature = rsa.SignData(data.ToArray(), HashAlgorithm, RSASignaturePadding.Pkcs1);
                        using (BinaryWriter writer = new BinaryWriter(baseStream, Encoding.UTF8, true))
                        {
                            writer.Write((ushort)signature.Length);
                            writer.Write(signature);
                            writer.Write(data.ToArray());
                        }
                    }
                }
                if (!leaveOpen)
                    baseStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
