using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class AudioDecoder : IAudioDecoder
{
    public byte[] Decode(byte[] webm) => throw new NotImplementedException();
}
