/*
 * Builds a service container from the shipped appsettings.json and then overrides every connection
 * string and the spool folder so they point into a new temporary directory. Caller settings are
 * added last, so they win. The constructor creates the databases and opens one scope; Get resolves
 * from that scope, so scoped services are shared within a test. SeedAsync and NewContext each take
 * a new context from the registered factory. Dispose tears everything down in reverse order.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EnterpriseApplications.Tests;

/// <summary>The program's own wiring (Program.AddServices) over temp SQLite files and a temp folder.</summary>
public sealed class TestHost : IDisposable
{
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public TestHost(Dictionary<string, string?>? settings = null)
    {
        // The prefix directory is unique for each host, so no two hosts share databases or files.
        Root = Directory.CreateTempSubdirectory("exam-tests-").FullName;
        // For the same key, later sources override earlier ones.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:ExamManagement"] = $"Data Source={PathOf("exam-management.db")}",
                ["ConnectionStrings:Kege"] = $"Data Source={PathOf("kege.db")}",
                ["ConnectionStrings:Voice"] = $"Data Source={PathOf("voice.db")}",
                ["ConnectionStrings:Scan"] = $"Data Source={PathOf("scan.db")}",
                ["Printing:SpoolFolder"] = PathOf("spool")
            })
            .AddInMemoryCollection(settings ?? new())
            .Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        Program.AddServices(services, configuration);
        _provider = services.BuildServiceProvider();
        // This blocks because a constructor cannot await. It must finish before any service
        // touches the databases.
        Program.CreateDatabasesAsync(_provider).GetAwaiter().GetResult();
        _scope = _provider.CreateScope();
    }

    public string Root { get; }

    public string PathOf(params string[] parts) => Path.Combine([Root, .. parts]);

    /// <summary>
    /// GetRequiredService throws when T is not registered, instead of returning null.
    /// </summary>
    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    public async Task SeedAsync<TContext>(params object[] entities) where TContext : DbContext
    {
        // A separate, short-lived context keeps seeded entities out of the change trackers of
        // contexts that services use.
        await using var ctx = await Get<IDbContextFactory<TContext>>().CreateDbContextAsync();
        ctx.AddRange(entities);
        await ctx.SaveChangesAsync();
    }

    /// <summary>
    /// The caller owns the returned context and should dispose it.
    /// </summary>
    public TContext NewContext<TContext>() where TContext : DbContext => Get<IDbContextFactory<TContext>>().CreateDbContext();

    public void Dispose()
    {
        ((IAsyncDisposable)_scope).DisposeAsync().AsTask().GetAwaiter().GetResult();
        _provider.DisposeAsync().AsTask().GetAwaiter().GetResult();
        // Pooled SQLite connections can keep the .db files open. Clearing the pools first lets the
        // recursive delete remove them.
        SqliteConnection.ClearAllPools();
        Directory.Delete(Root, true);
    }
}
