/*
 * EF Core context for voice data. VoiceRecord has no set of its own but is mapped to table
 * VoiceRecords, and OggFile and WebmFile join VoiceFile's hierarchy under EF's default
 * single-table mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Voice.Domain.Shared.Entities;

namespace Voice.Ef;

public class VoiceDbContext : DbContext
{
    public VoiceDbContext(DbContextOptions<VoiceDbContext> options) : base(options)
    {
    }

    public DbSet<VoiceKim> VoiceKims { get; set; }
    public DbSet<VoiceFile> VoiceFiles { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Silences the warning EF logs when one query includes several collections.
        optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.MultipleCollectionIncludeWarning));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<VoiceRecord>().ToTable("VoiceRecords");
        modelBuilder.Entity<OggFile>();
        modelBuilder.Entity<WebmFile>();
    }
}
