/*
 * Maps the KegeKim, KegeTask, KegeAnswer and AnswerStructure entities to tables of the same plural
 * names through Entity Framework Core, and links each task one-to-one with its answer structure.
 * Provider and connection come in through the constructor options.
 */
using Kege.Domain.Shared.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Kege.Ef;

public class KegeDbContext(DbContextOptions<KegeDbContext> options) : DbContext(options)
{
    public DbSet<KegeKim> KegeKims { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Queries that include several collections would otherwise log this warning; it is turned
        // off for every query on this context.
        optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.MultipleCollectionIncludeWarning));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<KegeKim>().ToTable("KegeKims");
        modelBuilder.Entity<KegeTask>().ToTable("KegeTasks");
        modelBuilder.Entity<KegeAnswer>().ToTable("KegeAnswers");
        modelBuilder.Entity<AnswerStructure>().ToTable("AnswerStructures");
        // The foreign key KegeTaskId sits on AnswerStructure, making it the dependent side, and
        // WithOne() with no argument leaves AnswerStructure without a navigation back to its task.
        modelBuilder.Entity<KegeTask>()
            .HasOne(t => t.AnswerStructure)
            .WithOne()
            .HasForeignKey<AnswerStructure>(s => s.KegeTaskId);
    }
}
