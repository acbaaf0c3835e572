/*
 * AES key that does not encrypt the payload itself. On write it makes a fresh random AESKey,
 * encrypts that key with this one, and lets the fresh key encrypt the data. The stream layout is:
 * IV length, IV, 2-byte encrypted-key length, encrypted key, then the inner AESKey's own IV header
 * and ciphertext. On read it decrypts the inner key from the stored length and hands the rest of
 * the stream to that key. The write path rewinds to fill in the length, so the stream must support
 * seeking.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BradaVan.Extensions;
using BradaVan.IO;

namespace BradaVan.Security
{
    public class ProxyAESKey : AESKey
    {
        public override bool TransformRequiresSeek => true;

        public ProxyAESKey(string base64Key) : this(Convert.FromBase64String(base64Key))
        {
        }

        public ProxyAESKey(byte[] key) : base(key)
        {
        }

        public override Stream TransformStream(Stream baseStream, StreamMode mode)
        {
            // The info is an AESKey used to encrypt/decrypt data
            if (mode == StreamMode.Read)
            {
                using (BinaryReader reader = new BinaryReader(baseStream, Encoding.UTF8, true))
                {
                    int infoSize = reader.ReadUInt16();
                    byte[] initializationVector = reader.ReadBytes(infoSize);

                    // Number of encrypted-key bytes that follow, as written by the write path.
                    int keySize = reader.ReadUInt16();

                    using (var aes = CreateCipher(initializationVector))
                    {
                        // The ChunkStream is given the current position and keySize, so the
                        // decryptor works only on the encrypted-key bytes.
                        using (ChunkStream keyStream = new ChunkStream(baseStream, baseStream.Position, keySize, true))
                        {
                            using (Stream decryptStream = new CryptoStream(keyStream, aes.CreateDecryptor(), CryptoStreamMode.Read, true))
                            {
                                MemoryStream memoryStream = new MemoryStream();
                                decryptStream.CopyTo(memoryStream);
                                // The decrypted bytes become an AESKey, which then reads the inner
                                // IV header and the payload from the base stream.
                                return (new AESKey(memoryStream.ToArray())).TransformStream(baseStream, StreamMode.Read);
                            }
                        }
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

                        // A fresh 256-bit key is made for every write, so each stream's payload
                        // uses a different key.
                        AESKey key = new AESKey();

                        // Skips two bytes as a placeholder for the encrypted-key length, which is
                        // known only after encryption.
                        baseStream.Position += 2;
                        long position = baseStream.Position;

                        using (Stream encryptStream = new CryptoStream(baseStream, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
                        {
                            // Disposing this CryptoStream (leaveOpen true) writes the final padded
                            // block but leaves baseStream open. For example, a 32-byte key with
                            // the default PKCS7 padding becomes 48 bytes.
                            encryptStream.Write(key.ToBytes(), 0, key.Size);
                        }

                        // The encrypted length is measured as how far the position advanced, e.g.
                        // 48.
                        int keySize = (byte)(baseStream.Position - position);

                        // Rewinds to the placeholder, writes the length, then returns to the end
                        // of the encrypted key so the inner key's header follows it.
                        baseStream.Position = position - 2;
                        writer.Write((ushort)keySize);
                        baseStream.Position = position + keySize;

                        return key.TransformStream(baseStream, StreamMode.Write);
                    }
                }
            }
            throw new ArgumentException("Invalid StreamMode: " + mode);
        }
    }
}
