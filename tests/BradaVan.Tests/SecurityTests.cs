/*
 * Round-trip and rejection tests for the library's key types, all used through the stream-wrapping
 * ICryptoTransformer interface. Encrypt writes the shared 5000-byte sample through a write-mode
 * transform into memory and Decrypt reads it back through a read-mode one, so every test is a pair
 * of these calls. Symmetric keys, passwords and identities must decrypt only what they or an equal
 * key encrypted, and an RSA private key signs data that only its public key returns unchanged.
 * Keys are also rebuilt from their byte or string forms and must still work with the originals.
 */
using System.Security.Cryptography;
using BradaVan.IO;
using BradaVan.IO.Serialization;
using BradaVan.Security;
using Xunit;

namespace BradaVan.Tests;

public class SecurityTests
{
    /// <summary>
    /// 5000 bytes, each i*7 truncated to a byte, so the data is long and not all one value.
    /// </summary>
    private static readonly byte[] Data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
    /// <summary>
    /// One 1024-bit key pair shared by the tests, so only one is generated.
    /// </summary>
    private static readonly RSAPrivateKey PrivateKey = new(1024);

    private static byte[] Encrypt(ICryptoTransformer key, byte[] data)
    {
        MemoryStream output = new();
        using (Stream stream = key.TransformStream(output, StreamMode.Write))
            stream.Write(data);
        // The transform stream is disposed first so any final block reaches output;
        // MemoryStream.ToArray still works even if that disposal closed output.
        return output.ToArray();
    }

    private static byte[] Decrypt(ICryptoTransformer key, byte[] data)
    {
        using Stream stream = key.TransformStream(new MemoryStream(data), StreamMode.Read);
        MemoryStream output = new();
        stream.CopyTo(output);
        return output.ToArray();
    }

    [Fact]
    public void SymmetricKeysRoundTrip()
    {
        // The ProxyAESKey is built from another AES key's bytes, and the last key is a user
        // identity tied to a computer identity.
        ICryptoTransformer[] keys = { new AESKey(), new ProxyAESKey(new AESKey().ToBytes()), new Secret("password"),
            new UserIdentity("user", "S-1-5-21", new ComputerIdentity("pc", "hwid")) };
        foreach (ICryptoTransformer key in keys)
        {
            byte[] encrypted = Encrypt(key, Data);
            // Compares only the last Data.Length bytes of the output, so data that passed through
            // unchanged after a header would still be caught.
            Assert.NotEqual(Data, encrypted.Skip(encrypted.Length - Data.Length));
            Assert.Equal(Data, Decrypt(key, encrypted));
        }
    }

    [Fact]
    public void AnotherSecretOrIdentityCannotDecrypt()
    {
        // ThrowsAny also accepts subclasses of CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => Decrypt(new Secret("wrong"), Encrypt(new Secret("password"), Data)));
        // The two identities differ only in their second argument, which is enough to stop
        // decryption.
        byte[] encrypted = Encrypt(new UserIdentity("user", "S-1"), Data);
        Assert.ThrowsAny<CryptographicException>(() => Decrypt(new UserIdentity("user", "S-2"), encrypted));
    }

    [Fact]
    public void RsaSignaturesVerifyAndRefuseChanges()
    {
        // Writing through the private key signs; reading through the public key verifies and
        // returns the original data.
        byte[] signed = Encrypt(PrivateKey, Data);
        Assert.Equal(Data, Decrypt(PrivateKey.GetPublicKey(), signed));

        byte[] changed = (byte[])signed.Clone();
        // Flipping one bit of the last byte must make verification fail.
        changed[^1] ^= 1;
        Assert.Throws<CryptographicException>(() => Decrypt(PrivateKey.GetPublicKey(), changed));
        Assert.Throws<CryptographicException>(() => Decrypt(new RSAPrivateKey(1024).GetPublicKey(), signed));
        // A signed stream cut to its first byte is refused too, as is signing with a public key.
        Assert.Throws<CryptographicException>(() => Decrypt(PrivateKey.GetPublicKey(), signed[..1]));
        Assert.Throws<CryptographicException>(() => Encrypt(PrivateKey.GetPublicKey(), Data));
    }

    [Fact]
    public void KeysGoThroughStringsAndCreateKey()
    {
        // Two keys built from the same 32 bytes, one of them round-tripped through a string, must
        // work as a pair.
        AESKey aes = StringSerializer.Deserialize<AESKey>(StringSerializer.Serialize(new AESKey(new byte[32])))!;
        Assert.Equal(Data, Decrypt(aes, Encrypt(new AESKey(new byte[32]), Data)));
        ProxyAESKey proxy = CryptoKey.CreateKey<ProxyAESKey>(new byte[32]);
        // A key's ToString output is a form StringSerializer can read back.
        Assert.Equal(Data, Decrypt(StringSerializer.Deserialize<ProxyAESKey>(proxy.ToString())!, Encrypt(proxy, Data)));
        Secret secret = StringSerializer.Deserialize<Secret>(StringSerializer.Serialize(new Secret("pw")))!;
        Assert.Equal(Data, Decrypt(secret, Encrypt(new Secret("pw"), Data)));

        RSAPrivateKey privateKey = StringSerializer.Deserialize<RSAPrivateKey>(StringSerializer.Serialize(PrivateKey))!;
        RSAPublicKey publicKey = CryptoKey.CreateKey<RSAPublicKey>(PrivateKey.GetPublicKey().ToBytes());
        // CreateKey rebuilds each RSA key from its bytes; the rebuilt private key signs what the
        // rebuilt public key verifies.
        Assert.Equal(Data, Decrypt(publicKey, Encrypt(CryptoKey.CreateKey<RSAPrivateKey>(privateKey.ToBytes()), Data)));
        Assert.Equal(Data, Decrypt(StringSerializer.Deserialize<RSAPublicKey>(publicKey.ToString())!, Encrypt(privateKey, Data)));
        // Asking for the CryptoKey base type with one byte throws ArgumentException.
        Assert.Throws<ArgumentException>(() => CryptoKey.CreateKey<CryptoKey>(new byte[1]));
    }
}
