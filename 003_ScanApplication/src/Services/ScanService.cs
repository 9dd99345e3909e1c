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

    public Task<List<ScannedImage>> GetDomainScansAsync(int scanAuditoriumExamId, bool withOriginalData) => throw new NotImplementedException();

    public Task<ScanWithFile?> GetScanWithFileAsync(Guid scanId) => throw new NotImplementedException();

    public Task UpdateScanAsync(Guid scanId, string? recognitionJson) => throw new NotImplementedException();

    public Task<int> ParseBlankSubjectCodeByQr(int scanSessionId, BlankBarcodeType blankType, string qr) => throw new NotImplementedException();

    public Task SaveScanAsync(ScannedImage scannedImage) => throw new NotImplementedException();
}
