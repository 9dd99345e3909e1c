/*
 * Hash helpers that return lowercase hex: MD5 or SHA-256 of a whole array, or SHA-256 of each
 * consecutive 64 KiB block.
 */
using System.Security.Cryptography;

namespace Shared.Domain.Extensions;

public static class ByteArrayExtensions
{
    private const int HashBlockSize = 64 * 1024;

    public static string GetMd5Hash(this byte[] data)
    {
        return Convert.ToHexStringLower(MD5.HashData(data));
    }

    public static string? GetSHA256Hash(this byte[] data)
    {
        return Convert.ToHexStringLower(SHA256.HashData(data));
    }

    public static List<string> MakeHashList(this byte[] data)
    {
        // 150 KiB of data gives three hashes, over 64, 64 and 22 KiB; an empty array gives an
        // empty list.
        return data.Chunk(HashBlockSize).Select(block => block.GetSHA256Hash()!).ToList();
    }
}
