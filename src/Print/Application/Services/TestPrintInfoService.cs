/*
 * Returns the newest test print record of an exam module, or null when it has none; the untracked
 * query runs through the base class's ExecuteAsync.
 */
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;
using Shared.Application.Services;

namespace Print.Application.Services;

public class TestPrintInfoService : ApplicationService<ExamManagementDbContext>, ITestPrintInfoService
{
    public TestPrintInfoService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<TestPrintInfo?> GetAsync(int examModuleId)
    {
        // Descending PrintDate with FirstOrDefault picks the latest record; for equal dates the
        // database decides which one comes first.
        return ExecuteAsync(ctx => ctx.TestPrintInfos.AsNoTracking()
            .Where(t => t.ExamModuleId == examModuleId)
            .OrderByDescending(t => t.PrintDate)
            .FirstOrDefaultAsync());
    }
}
