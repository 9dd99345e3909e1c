/*
 * A base class for services that run each database operation on a new context from
 * IDbContextFactory. The context is disposed as soon as the operation's task completes.
 */
using Microsoft.EntityFrameworkCore;

namespace Shared.Application.Services;

public abstract class ApplicationService<TContext> where TContext : DbContext
{
    private readonly IDbContextFactory<TContext> _dbContextFactory;

    protected ApplicationService(IDbContextFactory<TContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// The delegate must finish its query before returning, because the context is disposed right
    /// after. A deferred IQueryable would fail on enumeration, and returned entities are detached.
    /// </summary>
    protected async Task<T> ExecuteAsync<T>(Func<TContext, Task<T>> action)
    {
        await using var ctx = await _dbContextFactory.CreateDbContextAsync();
        return await action(ctx);
    }

    protected async Task ExecuteAsync(Func<TContext, Task> action)
    {
        await using var ctx = await _dbContextFactory.CreateDbContextAsync();
        await action(ctx);
    }
}
