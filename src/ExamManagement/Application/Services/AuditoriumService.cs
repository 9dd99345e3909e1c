using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace ExamManagement.Application.Services;

public class AuditoriumService : ApplicationService<ExamManagementDbContext>, IAuditoriumService
{
    public AuditoriumService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<Auditorium?> GetSingleAuditoriumAsync(int examModuleId, bool throwIfNotFound = true)
    {
        var auditorium = await ExecuteAsync(ctx => ctx.Auditoriums.AsNoTracking().FirstOrDefaultAsync(a => a.ExamModuleId == examModuleId));
        if (auditorium == null && throwIfNotFound)
        {
            throw new InvalidOperationException($"Аудитория не найдена. ExamModuleId = {examModuleId}");
        }

        return auditorium;
    }
}
