using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace ExamManagement.Application.Services;

public class ExamModulesService : ApplicationService<ExamManagementDbContext>, IExamModulesService
{
    public ExamModulesService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<ExamModule?> GetExamModuleAsync(int examModuleId)
    {
        return ExecuteAsync(ctx => ctx.ExamModules.AsNoTracking().FirstOrDefaultAsync(m => m.Id == examModuleId));
    }
}
