using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace ExamManagement.Application.Services;

public class FinishExamService : ApplicationService<ExamManagementDbContext>, IFinishExamService
{
    public FinishExamService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<FinishExamInfo> GetExamProtocolAsync(int examModuleId, ModuleType moduleType)
    {
        return await ExecuteAsync(ctx => ctx.FinishExamInfos.AsNoTracking()
                   .FirstOrDefaultAsync(f => f.ExamModuleId == examModuleId && f.ModuleType == moduleType))
               ?? new FinishExamInfo { ExamModuleId = examModuleId, ModuleType = moduleType };
    }
}
