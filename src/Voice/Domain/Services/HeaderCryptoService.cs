/*
 * Encrypts an Exam header, serialized as indented XML, into a stream, and reads one back from a
 * file by decrypting and deserializing it.
 */
using System.Xml;
using Kim.Serializer;
using Kim.Serializer.SimpleDecrypt;
using Voice.Domain.Shared.Models.Export;
using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class HeaderCryptoService : IHeaderCryptoService
{
    public async Task EncryptAsync(Exam exam, Stream output)
    {
        using var xml = new MemoryStream();
        Serializer.XSerializer.Serialize(exam, new XmlWriterSettings { Indent = true }, xml);
        xml.Position = 0;
        await output.WriteAsync(xml.Encrypt());
    }

    public async Task<Exam> DecryptAsync(string path)
    {
        // Failures other than InvalidOperationException, such as a missing file, become
        // InvalidOperationException naming the path; an InvalidOperationException passes through
        // unchanged.
        try
        {
            var xml = (await File.ReadAllBytesAsync(path)).Decrypt();
            return Serializer.XSerializer.Deserialize<Exam>(new MemoryStream(xml));
        }
        catch (Exception e) when (e is not InvalidOperationException)
        {
            throw new InvalidOperationException($"Не удалось прочитать заголовок {path}", e);
        }
    }
}
