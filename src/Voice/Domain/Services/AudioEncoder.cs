/*
 * ConvertWebmToOgg reads WAV input and returns mono 44.1 kHz Vorbis OGG via ffmpeg; Encode and
 * Decrypt apply Kim.Serializer's byte encryption.
 */
using Kim.Serializer.SimpleDecrypt;
using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class AudioEncoder : IAudioEncoder
{
    public byte[] ConvertWebmToOgg(byte[] wav) => Ffmpeg.Run("-f wav -i pipe:0 -ac 1 -ar 44100 -c:a libvorbis -f ogg pipe:1", wav);

    public byte[] Encode(byte[] data) => data.Encrypt();

    public byte[] Decrypt(byte[] data) => data.Decrypt();
}
