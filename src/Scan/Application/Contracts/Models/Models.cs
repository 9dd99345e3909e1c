/*
 * Data carriers for the scanning module: image processing inputs, auditorium settings and list
 * rows, scan files, session results, scanner identity, statistics rows and test scan results. They
 * hold no logic; the services in Scan.Application.Contracts.Services take and return them.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Application.Contracts.Enums;

namespace Scan.Application.Contracts.Models;

/// <summary>
/// Shares its name with System.IO.FileInfo, so the service contracts write it as Models.FileInfo.
/// </summary>
public class FileInfo
{
    public string Path { get; set; }
}

public class ProcessImageInput
{
    public string FileName { get; set; }
    public int ScanSessionId { get; set; }
    /// <summary>
    /// Bundles the file name, exam module and session that the other ProcessImageAsync overload
    /// takes as separate arguments.
    /// </summary>
    public int ExamModuleId { get; set; }
}

public class ScanAuditorium
{
    public int Code { get; set; }
    public int Printed { get; set; }
    public bool RegRequired { get; set; }
    public bool A1Required { get; set; }
    public bool A2Required { get; set; }
    public bool DopRequired { get; set; }
}

public class ScanAuditoriumListItem
{
    public int Id { get; set; }
    public int Code { get; set; }
    public int Printed { get; set; }
    public bool IsStaff { get; set; }
    /// <summary>
    /// Statistics rows for this auditorium, one StatItem each.
    /// </summary>
    public List<StatItem> BlankStats { get; set; }
    public int WorkCount { get; set; }
    public DateTime? ExportDateTime { get; set; }
    public int NotFullWorkCount { get; set; }
    public bool IsSummary { get; set; }
    public bool HasScans { get; set; }
    public int Warnings { get; set; }
}

public class ScanAuditoriumLog
{
    public int Code { get; set; }
}

public class ScanFile
{
    /// <summary>
    /// Raw file bytes, paired with their content type.
    /// </summary>
    public byte[] Data { get; set; }
    public string ContentType { get; set; }
}

public class ScanSessionResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
}

public class ScanWithFile
{
    public int SubjectCode { get; set; }
    /// <summary>
    /// A flags enum, so one value can combine several blank types.
    /// </summary>
    public BlankBarcodeType Type { get; set; }
    public BlankSubType SubType { get; set; }
    public int PageNo { get; set; }
    public byte[] Data { get; set; }
}

public class Scanner
{
    public string Name { get; set; }
    public string Vendor { get; set; }
    public string Model { get; set; }
}

public class StatItem
{
    public int Order { get; set; }
    public string Name { get; set; }
    public ScanStats StatType { get; set; }
    public int Total { get; set; }
    public int Count { get; set; }
    public bool IsBlankStat { get; set; }
}

public class TestScanProcessImageInput
{
    public string FileName { get; set; }
    public string ScannerName { get; set; }
    public string ScannerDisplayName { get; set; }
}

public class TestScanResult
{
    public int Id { get; set; }
    public bool Success { get; set; }
    public bool BarcodeDetected { get; set; }
    public bool QrDetected { get; set; }
}

public class TestScanningInfo
{
    public int ScanAuditoriumExamId { get; set; }
    public string ScannerName { get; set; }
    public string ScannerVendor { get; set; }
    public string ScannerModel { get; set; }
    public bool Completed { get; set; }
}
