using Audio.Application.Contracts.Models;
using Audio.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace Audio.Application.Services;

public class AudioService : ApplicationService<ExamManagementDbContext>, IAudioService
{
    public AudioService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<PlaybackInfo?> GetPlaybackInfoAsync(int examModuleId)
    {
        return ExecuteAsync(ctx => ctx.PlaybackInfos.AsNoTracking().FirstOrDefaultAsync(p => p.ExamModuleId == examModuleId));
    }
}
