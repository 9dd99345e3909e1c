namespace Audio.Application.Contracts.Models
{
    public class PlaybackInfo
    {
        public int Id { get; set; }
        public int ExamModuleId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}

namespace Audio.Application.Contracts.Services
{
    using Audio.Application.Contracts.Models;

    public interface IAudioService
    {
        Task<PlaybackInfo?> GetPlaybackInfoAsync(int examModuleId);
    }
}
