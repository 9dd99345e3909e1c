/*
 * Converts WebM audio bytes to WAV by piping them through ffmpeg.
 */
using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class AudioDecoder : IAudioDecoder
{
    public byte[] Decode(byte[] webm) => Ffmpeg.Run("-i pipe:0 -f wav pipe:1", webm);
}
