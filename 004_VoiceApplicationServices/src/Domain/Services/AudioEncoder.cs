using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class AudioEncoder : IAudioEncoder
{
    public byte[] ConvertWebmToOgg(byte[] wav) => throw new NotImplementedException();

    public byte[] Encode(byte[] data) => throw new NotImplementedException();

    public byte[] Decrypt(byte[] data) => throw new NotImplementedException();
}
