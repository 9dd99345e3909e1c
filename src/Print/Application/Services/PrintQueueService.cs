/*
 * Reads the KIM print requests of one exam module, oldest request first, each with its used KIMs
 * ordered by print date. The query runs through the base class's ExecuteAsync with a context from
 * the injected factory, and AsNoTracking returns detached objects.
 */
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;
using Shared.Application.Services;

namespace Print.Application.Services;

public class PrintQueueService : ApplicationService<ExamManagementDbContext>, IPrintQueueService
{
    public PrintQueueService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<List<PrintKimRequest>> GetPrintKimRequestsAsync(int examModuleId)
    {
        // The filtered Include sorts each UsedKims collection itself; a module with no requests
        // yields an empty list.
        return ExecuteAsync(ctx => ctx.PrintKimRequests.AsNoTracking()
            .Include(r => r.UsedKims.OrderBy(k => k.PrintDate))
            .Where(r => r.ExamModuleId == examModuleId)
            .OrderBy(r => r.RequestDate)
            .ToListAsync());
    }
}
