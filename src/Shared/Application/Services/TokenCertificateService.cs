/*
 * Looks up the token certificate of one exam module through the inherited ExecuteAsync, using the
 * context factory handed to the base class. The read is untracked and yields null when no row
 * matches.
 */
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Contracts.Models;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class TokenCertificateService : ApplicationService<ExamManagementDbContext>, ITokenCertificateService
{
    public TokenCertificateService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<TokenCertificate?> GetTokenCertificateAsync(int examModuleId)
    {
        return ExecuteAsync(ctx => ctx.TokenCertificates.AsNoTracking().FirstOrDefaultAsync(c => c.ExamModuleId == examModuleId));
    }
}
