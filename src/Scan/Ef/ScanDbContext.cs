/*
 * The EF Core context for the scan module's tables. Services get it from IDbContextFactory, one
 * instance per operation.
 */
using Microsoft.EntityFrameworkCore;
using Scan.Domain.Shared.Entities;
using Scan.Domain.Shared.Models;
using Scan.Ef.EfEntities;
using Scan.Ef.EfEntities.Ex;

namespace Scan.Ef;

public class ScanDbContext : DbContext
{
    public ScanDbContext(DbContextOptions<ScanDbContext> options) : base(options)
    {
    }

    public DbSet<TestScanning> TestScannings { get; set; }
    public DbSet<ScanSession> ScanSessions { get; set; }
    public DbSet<TestScan> TestScans { get; set; }
    public DbSet<ScannedImage> ScannedImages { get; set; }
    public DbSet<ScanAuditoriumExam> ScanAuditoriumExams { get; set; }
    public DbSet<Auditorium> Auditoriums { get; set; }
    public DbSet<ScanStatItem> ScanStatItems { get; set; }
    public DbSet<ScanAuditoriumExamLog> ScanAuditoriumExamLogs { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ScanId matches neither EF's Id nor its ScannedImageId key convention, so the key is set
        // here; without it the model fails validation.
        modelBuilder.Entity<ScannedImage>().HasKey(s => s.ScanId);
    }
}
