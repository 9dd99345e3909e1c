/*
 * Stores scanned page images, reads them back per auditorium exam or per scan id, and records
 * recognition results against them. When a QR code carries no usable subject code, the subject is
 * found through the scan session's auditorium exam and IExamModulesService instead. Every query
 * runs on its own context through ExecuteAsync.
 */
using ExamManagement.Application.Contracts.Services;
using Kim.Common.Infrastructure.Enums;
using Microsoft.EntityFrameworkCore;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Domain.Shared.Models;
using Scan.Ef;
using Shared.Application.Services;

namespace Scan.Application.Services;

internal class ScanService : ApplicationService<ScanDbContext>, IScanService
{
    private readonly IExamModulesService _examModulesService;

    public ScanService(IDbContextFactory<ScanDbContext> dbContextFactory, IExamModulesService examModulesService) : base(dbContextFactory)
    {
        _examModulesService = examModulesService;
    }

    public async Task<List<ScannedImage>> GetDomainScansAsync(int scanAuditoriumExamId, bool withOriginalData)
    {
        // A scan belongs to the auditorium exam through its session, tested with a correlated Any.
        // Results are sorted by scan time and not tracked, since they leave the context.
        var scans = await ExecuteAsync(ctx => ctx.ScannedImages.AsNoTracking()
            .Where(s => ctx.ScanSessions.Any(ss => ss.Id == s.ScanSessionId && ss.AuditoriumExamId == scanAuditoriumExamId))
            .OrderBy(s => s.ScanTime)
            .ToListAsync());
        // OriginalData is still read from the database. Only the returned objects get an empty
        // array, so callers never see null there.
        if (!withOriginalData)
        {
            scans.ForEach(s => s.OriginalData = []);
        }

        return scans;
    }

    public async Task<ScanWithFile?> GetScanWithFileAsync(Guid scanId)
    {
        var scan = await ExecuteAsync(ctx => ctx.ScannedImages.AsNoTracking().FirstOrDefaultAsync(s => s.ScanId == scanId));
        // An unknown scan id gives null rather than an exception. The subject code is resolved
        // before the object is built.
        return scan == null ? null : new ScanWithFile
        {
            SubjectCode = await ParseBlankSubjectCodeByQr(scan.ScanSessionId, scan.BlankType, scan.QrCode),
            Type = scan.BlankType,
            SubType = scan.BlankSubType,
            PageNo = scan.PageNo,
            Data = scan.OriginalData
        };
    }

    /// <summary>
    /// A bulk update that loads no entity. Null clears both the result and its completion time; any
    /// text stamps local DateTime.Now.
    /// </summary>
    public Task UpdateScanAsync(Guid scanId, string? recognitionJson) =>
        ExecuteAsync(ctx => ctx.ScannedImages.Where(s => s.ScanId == scanId).ExecuteUpdateAsync(u => u
            .SetProperty(s => s.RecognitionJson, recognitionJson)
            .SetProperty(s => s.RecognitionCompletedTime, recognitionJson == null ? null : DateTime.Now)));

    /// <summary>
    /// qr must not be null, since Split is called on it. Example: "27;x" returns 27 straight away.
    /// "0;x", an empty string or non-numeric text fall through to the lookup below. A missing
    /// session, auditorium exam or module gives 0.
    /// </summary>
    public async Task<int> ParseBlankSubjectCodeByQr(int scanSessionId, BlankBarcodeType blankType, string qr)
    {
        if (int.TryParse(qr.Split(';')[0], out var code) && code > 0)
        {
            return code;
        }

        // The cast to int? makes FirstOrDefaultAsync return null rather than 0 when the join finds
        // no row.
        var examModuleId = await ExecuteAsync(ctx => ctx.ScanSessions.Where(s => s.Id == scanSessionId)
            .Join(ctx.ScanAuditoriumExams, s => s.AuditoriumExamId, e => e.Id, (s, e) => (int?)e.Auditorium.ExamModuleId)
            .FirstOrDefaultAsync());
        return examModuleId == null ? 0 : (await _examModulesService.GetExamModuleAsync(examModuleId.Value))?.SubjectCode ?? 0;
    }

    public Task SaveScanAsync(ScannedImage scannedImage) =>
        ExecuteAsync(async ctx =>
        {
            // ScanId is the key, so inserting a ScannedImage whose ScanId already exists fails on
            // save.
            ctx.ScannedImages.Add(scannedImage);
            await ctx.SaveChangesAsync();
        });
}
