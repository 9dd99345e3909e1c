using Microsoft.EntityFrameworkCore;
using Voice.Domain.Shared.Entities;

namespace Voice.Ef;

public class VoiceDbContext : DbContext
{
    public VoiceDbContext(DbContextOptions<VoiceDbContext> options) : base(options)
    {
    }

    public DbSet<VoiceKim> VoiceKims { get; set; }
    public DbSet<VoiceFile> VoiceFiles { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<VoiceRecord>().ToTable("VoiceRecords");
        modelBuilder.Entity<OggFile>();
        modelBuilder.Entity<WebmFile>();
    }
}
