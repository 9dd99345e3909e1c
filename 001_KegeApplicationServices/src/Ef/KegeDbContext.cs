using Kege.Domain.Shared.Entities;
using Microsoft.EntityFrameworkCore;

namespace Kege.Ef;

public class KegeDbContext(DbContextOptions<KegeDbContext> options) : DbContext(options)
{
    public DbSet<KegeKim> KegeKims { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<KegeKim>().ToTable("KegeKims");
        modelBuilder.Entity<KegeTask>().ToTable("KegeTasks");
        modelBuilder.Entity<KegeAnswer>().ToTable("KegeAnswers");
        modelBuilder.Entity<AnswerStructure>().ToTable("AnswerStructures");
        modelBuilder.Entity<KegeTask>()
            .HasOne(t => t.AnswerStructure)
            .WithOne()
            .HasForeignKey<AnswerStructure>(s => s.KegeTaskId);
    }
}
