/*
 * Reads an exam module's symmetric key record, untracked, through the inherited ExecuteAsync, and
 * turns a missing record into InvalidOperationException instead of null.
 */
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;
using SymmetricKeys.Application.Contracts.Models;
using SymmetricKeys.Application.Contracts.Services;

namespace SymmetricKeys.Application.Services;

public class SymmetricKeyService : ApplicationService<ExamManagementDbContext>, ISymmetricKeyService
{
    public SymmetricKeyService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<SymmetricKey> GetSymmetricKeyAsync(int examModuleId)
    {
        // The message ends with the module id, for example ExamModuleId = 2, so the failing module
        // can be told apart.
        return await ExecuteAsync(ctx => ctx.SymmetricKeys.AsNoTracking().FirstOrDefaultAsync(k => k.ExamModuleId == examModuleId))
               ?? throw new InvalidOperationException($"Ключ не загружен. ExamModuleId = {examModuleId}");
    }
}
