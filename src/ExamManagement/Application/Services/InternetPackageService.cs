using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace ExamManagement.Application.Services;

public class InternetPackageService : ApplicationService<ExamManagementDbContext>, IInternetPackageService
{
    public InternetPackageService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<InternetPackage?> GetByExamModuleAsync(int examModuleId)
    {
        return ExecuteAsync(ctx => ctx.InternetPackages.AsNoTracking().FirstOrDefaultAsync(p => p.ExamModuleId == examModuleId));
    }
}
