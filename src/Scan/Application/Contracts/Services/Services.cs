/*
 * Service contracts for scanning: auditorium settings and lists, scan sessions and image
 * processing through recognition, stored scans, per-auditorium statistics, scanner test pages and
 * test scanning for an exam module.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Application.Contracts.Models;
using Scan.Domain.Shared.Models;

namespace Scan.Application.Contracts.Services;

public interface IScanAuditoriumService
{
    Task<ScanAuditorium> GetAsync(int scanAuditoriumExamId);
    Task<List<ScanAuditoriumListItem>> GetListAsync(int examModuleId);
    Task<List<ScanAuditoriumLog>> GetLogAsync(int scanAuditoriumExamId);
    Task SaveAsync(int scanAuditoriumExamId, ScanAuditorium scanAuditorium);
}

public interface IScanProcessService
{
    /// <summary>
    /// Returns the new session's id, which ProcessImageAsync and CloseScanSessionAsync take.
    /// </summary>
    Task<int> CreateScanSessionAsync(Scanner scanner, int scanAuditoriumExamId);
    Task<ScanSessionResult> CloseScanSessionAsync(int scanSessionId);
    Task InitRecognitionModule();
    /// <summary>
    /// Three overloads: raw bytes with their file name, a ProcessImageInput with a cancellation
    /// token, or a stored scan by its id.
    /// </summary>
    Task ProcessImageAsync(string fileName, byte[] fileData, int examModuleId, int scanSessionId);
    Task ProcessImageAsync(ProcessImageInput input, CancellationToken token);
    Task ProcessImageAsync(Guid scanId);
}

public interface IScanService
{
    Task<List<ScannedImage>> GetDomainScansAsync(int scanAuditoriumExamId, bool withOriginalData);
    /// <summary>
    /// Nullable result, so callers must handle a scan that is not found.
    /// </summary>
    Task<ScanWithFile?> GetScanWithFileAsync(Guid scanId);
    Task UpdateScanAsync(Guid scanId, string? recognitionJson);
    Task<int> ParseBlankSubjectCodeByQr(int scanSessionId, BlankBarcodeType blankType, string qr);
    Task SaveScanAsync(ScannedImage scannedImage);
}

public interface IScanStatsService
{
    Task<List<StatItem>> GetStatItemsAsync(int scanAuditoriumExamId);
}

public interface ITestPageScanService
{
    Task<Scanner> GetScannerAsync();
    Task SaveScannerAsync(Scanner scanner);
    Task<TestScanResult> GetTestScanResultAsync(string scannerName);
    Task<TestScanResult> ProcessImageAsync(TestScanProcessImageInput input);
    Task<ScanFile> GetImageAsync(string scannerName);
    Task<Models.FileInfo> GetTestPagePathAsync();
    Task<TestScanResult> SaveTestPageScanAsync(TestScanResult testScan);
}

public interface ITestScanService
{
    Task<TestScanningInfo> GetTestScanningInfoAsync(int examModuleId);
    Task SaveScansAsync(int examModuleId, int scanAuditoriumExamId, string path);
    Task<TestScanningInfo> SetTestScanState(int scanAuditoriumExamId, bool isCompleted);
    Task ResetTestScan(int examModuleId);
    Task<bool> HasTestFormsAsync(int examModuleId);
    Task<Models.FileInfo> CopyTestFormsAsync();
}
