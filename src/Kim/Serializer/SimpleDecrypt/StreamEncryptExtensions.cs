/*
 * AES-CBC encryption and decryption of byte arrays and streams with a fixed key derived by
 * SHA-256; each encrypted output starts with its random 16-byte IV, which Decrypt reads back.
 */
using System.Security.Cryptography;

namespace Kim.Serializer.SimpleDecrypt;

public static class StreamEncryptExtensions
{
    /// <summary>
    /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key.
    /// </summary>
    private static readonly byte[] Key = SHA256.HashData("Kim.Serializer.SimpleDecrypt"u8.ToArray());

    public static byte[] Encrypt(this Stream stream)
    {
        using var data = new MemoryStream();
        stream.CopyTo(data);
        return data.ToArray().Encrypt();
    }

    public static byte[] Encrypt(this byte[] data)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        aes.GenerateIV();
        // Layout is IV then PKCS7-padded ciphertext, e.g. 20 plaintext bytes give 16 + 32 = 48
        // bytes.
        return [.. aes.IV, .. aes.EncryptCbc(data, aes.IV)];
    }

    public static byte[] Decrypt(this byte[] data)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        // Input shorter than 16 bytes makes this slice throw ArgumentOutOfRangeException.
        var iv = data[..16];
        return aes.DecryptCbc(data[16..], iv);
    }
}
