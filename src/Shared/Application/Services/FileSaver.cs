/*
 * Writes bytes to a path, creating parent folders first, and returns GetMd5Hash of the file.
 */
using Shared.Application.Contracts.Services;
using Shared.Domain.Extensions;

namespace Shared.Application.Services;

public class FileSaver : IFileSaver
{
    public async Task<string> SaveAsync(string path, byte[] data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        await File.WriteAllBytesAsync(path, data);
        // The hash is taken from the bytes read back from disk, not from the input array.
        return (await File.ReadAllBytesAsync(path)).GetMd5Hash();
    }
}
