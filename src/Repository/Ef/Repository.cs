/*
 * Runs data actions against one lazily created DbContext: the first ExecuteAsync call creates it
 * from the factory, later calls reuse the same context, and DisposeAsync releases it. Because of
 * this reuse, tracked entities carry over between calls, and since a DbContext does not support
 * parallel operations, calls are to be awaited one after another.
 */
using Microsoft.EntityFrameworkCore;

namespace Repository.Ef;

public interface IRepository<TContext> where TContext : DbContext
{
    Task<T> ExecuteAsync<T>(Func<TContext, Task<T>> action);
    Task ExecuteAsync(Func<TContext, Task> action);
}

public sealed class Repository<TContext> : IRepository<TContext>, IAsyncDisposable where TContext : DbContext
{
    private readonly IDbContextFactory<TContext> _dbContextFactory;
    private TContext? _context;

    public Repository(IDbContextFactory<TContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public async Task<T> ExecuteAsync<T>(Func<TContext, Task<T>> action)
    {
        _context ??= await _dbContextFactory.CreateDbContextAsync();
        return await action(_context);
    }

    public async Task ExecuteAsync(Func<TContext, Task> action)
    {
        _context ??= await _dbContextFactory.CreateDbContextAsync();
        await action(_context);
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing to release when no action ever ran.
        if (_context != null)
        {
            await _context.DisposeAsync();
        }
    }
}
