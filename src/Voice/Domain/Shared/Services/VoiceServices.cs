/*
 * Contracts for audio conversion, audio byte encryption and the encrypted Exam header, implemented
 * by AudioDecoder, AudioEncoder and HeaderCryptoService.
 */
using Voice.Domain.Shared.Models.Export;

namespace Voice.Domain.Shared.Services;

public interface IAudioDecoder
{
    byte[] Decode(byte[] webm);
}

public interface IAudioEncoder
{
    byte[] ConvertWebmToOgg(byte[] wav);
    byte[] Encode(byte[] data);
    byte[] Decrypt(byte[] data);
}

public interface IHeaderCryptoService
{
    Task EncryptAsync(Exam exam, Stream output);
    Task<Exam> DecryptAsync(string path);
}
