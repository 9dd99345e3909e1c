using Audio.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Models;
using Microsoft.EntityFrameworkCore;
using Print.Application.Contracts.Models;
using Shared.Application.Contracts.Models;
using SymmetricKeys.Application.Contracts.Models;

namespace ExamManagement.Ef;

public class ExamManagementDbContext : DbContext
{
    public ExamManagementDbContext(DbContextOptions<ExamManagementDbContext> options) : base(options)
    {
    }

    public DbSet<ExamModule> ExamModules { get; set; }
    public DbSet<Auditorium> Auditoriums { get; set; }
    public DbSet<Equipment> Equipments { get; set; }
    public DbSet<InternetPackage> InternetPackages { get; set; }
    public DbSet<TokenCertificate> TokenCertificates { get; set; }
    public DbSet<SymmetricKey> SymmetricKeys { get; set; }
    public DbSet<PlaybackInfo> PlaybackInfos { get; set; }
    public DbSet<FinishExamInfo> FinishExamInfos { get; set; }
    public DbSet<TestPrintInfo> TestPrintInfos { get; set; }
    public DbSet<PrintKimRequest> PrintKimRequests { get; set; }
    public DbSet<KimPrintInfo> KimPrintInfos { get; set; }
}
